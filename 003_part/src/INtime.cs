/*
 * Wraps the native INtime calls declared in NtxNative as static C# methods that throw
 * INtimeException instead of returning error values. A typical method first copies C# strings or
 * byte arrays into unmanaged memory. It then calls the NtxNative entry point and frees what it
 * allocated. Last, it tests the result against a sentinel: E_OK for status codes,
 * NTX_BAD_NTXHANDLE (-1) for handles, NTX_ERROR for sizes and counts, or false for the queue
 * calls. The failure code comes either from the returned status or from ntxGetLastRtError, which
 * the wrappers read right after the failing call. The constants and structs give the codes, flags
 * and records used with these calls.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// INtimeException
///  
/// A C# exception class that is specific to handling INtime exceptions.
/// </summary>

public class INtimeException : Exception
{
    /// <summary>
    /// Public member variable that contains the INtime exception code
    /// </summary>

    public short status;
    /// <summary>
    /// Filled only by the three-argument string constructor and left null by the other
    /// constructors. The queue and extension wrappers set it from ntxGetLastRtErrorDescription,
    /// which gives null when the native side returns a null pointer.
    /// </summary>
    public string ntxLastErrorMessage;

    /// <summary>
    /// FreeUnmanagedString uses this form to attach the Marshal exception together with its own
    /// message; ntxLastErrorMessage stays null.
    /// </summary>
    public INtimeException(short s, string eMessage, Exception inner)
        : base(eMessage, inner)
    {
        status = s;
    }

    /// <summary>
    /// The queue and extension wrappers pass the native error name as eMessage and the native
    /// description as lastError. ToString then shows the name, while the description can only be
    /// read through ntxLastErrorMessage.
    /// </summary>
    public INtimeException(short s, string eMessage, string lastError)
        : base(eMessage)
    {
        //for detailed error messages
        status = s;
        ntxLastErrorMessage = lastError;
    }

    public INtimeException(short s, string eMessage)
        : base(eMessage)
    {
        status = s;
    }

    /// <summary>
    /// Message becomes the fixed text "No message". GetUnmanagedString, GetUnmanagedStringBuffer,
    /// GetManagedString and FreeBytes wrap Marshal failures this way.
    /// </summary>
    public INtimeException(short s, Exception inner)
        : base("No message", inner)
    {
        status = s;
    }

    /// <summary>
    /// With no message, Message is the default text supplied by Exception. Most status-returning
    /// wrappers throw this form, so the status field carries the only detail.
    /// </summary>
    public INtimeException(short s)
    {
        status = s;
    }  

    public override string ToString()
    {
        // Formats the status as the hexadecimal form of its 16 bits, so negative codes show their
        // two's-complement value: E_PARAM (-32764) prints as "Exception 8004 - Message : ..." and
        // E_MEM prints as "2". InnerException and ntxLastErrorMessage are not part of the text.
        return String.Format("Exception {0} - Message : {1}", status.ToString("X"), Message);
    }
}

/// <summary>
/// INtime
///  
/// The main C# class for INtime. This class contains all of the P/Invoked functions that are needed
/// to extend Windows applications with RT/Link and RPC.
/// </summary>

public partial class INtime
{
    #region consts

    public const short NTX_UNKNOWN_ERROR_CODE_MESSAGE = 0x1101;

    /// <summary>
    /// INtime return codes
    /// </summary>

    public const short E_OK = 0x0000;
    public const short E_TIME = 0x0001;
    public const short E_MEM = 0x0002;
    public const short E_BUSY = 0x0003;
    public const short E_LIMIT = 0x0004;
    public const short E_CONTEXT = 0x0005;
    public const short E_EXIST = 0x0006;
    public const short E_STATE = 0x0007;
    public const short E_NOT_CONFIGURED = 0x0008;
    public const short E_SLOT = 0x000C;
    public const short E_VMEM = 0x00F0;
    public const short E_CANCELLED = 0x00E1;
    public const short E_NO_LOCAL_BUFFER = 0x00E3;
    /// <summary>
    /// The negative codes are 16-bit values with the high bit set. For example, E_TYPE (-32766) is
    /// 0x8002 and E_LOCATION (-28926) is 0x8F02, which is how ToString prints them.
    /// </summary>
    public const short E_TYPE = -32766;
    public const short E_PARAM = -32764;
    public const short E_BAD_CALL = -32763;
    public const short E_PROTECTION = -32755;
    public const short E_BAD_ADDR = -32753;
    public const short E_STRING = -32636;
    public const short E_PROTOCOL = -32544;
    public const short E_PORT_ID_USED = -32543;
    public const short E_NUC_BAD_BUF = -32542;
    public const short E_SEND_NOT_COMPLETE = -32541;
    public const short E_ALIGNMENT = -32527;
    public const short E_LOCATION = -28926;
    public const short E_NTX_INTERNAL_ERROR = 0x1001;
    public const short E_NTX_COMM_FAILURE = 0x1002;
    public const short E_NTX_KERNEL_FAILURE = 0x1003;
    public const short E_NTX_DSM_INTERNAL_ERROR = 0x1004;
    /// <summary>
    /// Every constant from here through E_TRANSMISSION equals 0x1100. A status compared against any
    /// one of them therefore matches all of them. The compiler also rejects two of them as case
    /// labels in the same switch, because they are duplicate values.
    /// </summary>
    public const short E_NOT_AN_NTX_ERROR = 0x1100;
    public const short E_INTERRUPT_SATURATION = 0x1100;
    public const short E_INTERRUPT_OVERFLOW = 0x1100;
    public const short E_DATA_CHAIN = 0x1100;
    public const short E_ZERO_DIVIDE = 0x1100;
    public const short E_OVERFLOW = 0x1100;
    public const short E_ARRAY_BOUNDS = 0x1100;
    public const short E_NDP_ERROR = 0x1100;
    public const short E_ILLEGAL_OPCODE = 0x1100;
    public const short E_EMULATOR_TRAP = 0x1100;
    public const short E_CHECK_EXCEPTION = 0x1100;
    public const short E_NOT_PRESENT = 0x1100;
    public const short E_CPU_XFER_DATA_LIMIT = 0x1100;
    public const short E_TRANSMISSION = 0x1100;
    /// <summary>
    /// Wrappers compare a narrowed native result with this sentinel. ntxGetType and
    /// ntxWaitForRtSemaphore cast to short and ntxGetRtSize casts to int, and in the default
    /// unchecked context an all-ones value becomes -1 in each case.
    /// </summary>
    public const short NTX_ERROR = -1;
    /// <summary>
    /// All 32 bits are set. ntxGetRtSize converts this value to int as -1, so the NTX_ERROR test in
    /// that wrapper catches it.
    /// </summary>
    public const uint NTX_BAD_SIZE = uint.MaxValue;
    public const short NTX_BAD_NTXSTATUS = -1;
    /// <summary>
    /// The map flags are single bits and can be OR-ed: NTX_MAP_WRITE | NTX_MAP_UNALIGNED gives
    /// 0x10004.
    /// </summary>
    public const uint NTX_MAP_WRITE = 0x00000004;
    public const uint NTX_MAP_UNALIGNED = 0x00010000; /* avoid RT alignment requirements */

    /// <summary>
    /// INtime constants
    /// </summary>

    public const int NTX_NULL_NTXHANDLE = 0;
    /// <summary>
    /// Handle-returning wrappers compare against this -1 value and then read the reason from
    /// ntxGetLastRtError. Those checks do not treat NTX_NULL_NTXHANDLE (0) as failure.
    /// </summary>
    public const int NTX_BAD_NTXHANDLE = -1;
    public const int NTX_LOCAL = 0;
    public const int NTX_UNDEFINED_LOCATION = -1;
    public const int NTX_ALL_LOCAL_LOCATIONS = -2;
    /// <summary>
    /// Where a wrapper takes an int timeout it casts it to uint for the native call. NTX_INFINITE
    /// (-1) therefore arrives as 0xFFFFFFFF, while NTX_NO_WAIT stays 0.
    /// </summary>
    public const int NTX_INFINITE = -1;
    public const int NTX_NO_WAIT = 0;
    /// <summary>
    /// Mailbox flags are OR-ed together. Object mailboxes and FIFO queuing are 0, so they are what
    /// a flags value of 0 selects, and NTX_DATA_MAILBOX | NTX_PRIORITY_QUEUING gives 0x21.
    /// ntxCreateRtMailbox passes the combined int on as uint.
    /// </summary>
    public const int NTX_DATA_MAILBOX = 0x20;
    public const int NTX_OBJECT_MAILBOX = 0x00;
    public const int NTX_FIFO_QUEUING = 0x00;
    public const int NTX_PRIORITY_QUEUING = 0x01;
    /// <summary>
    /// Each depth constant is twice its depth, rising by 8 for every 4 levels: 8 gives 0x10, 12
    /// gives 0x18, 64 gives 0x80.
    /// </summary>
    public const int NTX_DEPTH_8 = 0x10;
    public const int NTX_DEPTH_12 = 0x18;
    public const int NTX_DEPTH_16 = 0x20;
    public const int NTX_DEPTH_20 = 0x28;
    public const int NTX_DEPTH_24 = 0x30;
    public const int NTX_DEPTH_28 = 0x38;
    public const int NTX_DEPTH_32 = 0x40;
    public const int NTX_DEPTH_36 = 0x48;
    public const int NTX_DEPTH_40 = 0x50;
    public const int NTX_DEPTH_44 = 0x58;
    public const int NTX_DEPTH_48 = 0x60;
    public const int NTX_DEPTH_52 = 0x68;
    public const int NTX_DEPTH_56 = 0x70;
    public const int NTX_DEPTH_60 = 0x78;
    public const int NTX_DEPTH_64 = 0x80;
    /// <summary>
    /// ntxGetType returns one of these codes as a short. NTX_TYPE_POOL and NTX_TYPE_HEAP are both
    /// 0x0A, so a type test cannot tell them apart. The file, queue and RSL codes use the high
    /// byte, as in 0x0101 and 0x0201.
    /// </summary>
    public const short NTX_TYPE_RT_PROCESS = 0x0001;
    public const short NTX_TYPE_RT_THREAD = 0x0002;
    public const short NTX_TYPE_MAILBOX = 0x0003;
    public const short NTX_TYPE_RT_SEMAPHORE = 0x0004;
    public const short NTX_TYPE_REGION = 0x0005;
    public const short NTX_TYPE_RT_SHARED_MEMORY = 0x0006;
    public const short NTX_TYPE_EXTENSION = 0x07;
    public const short NTX_TYPE_PORT = 0x09;
    public const short NTX_TYPE_POOL = 0x0A;
    public const short NTX_TYPE_HEAP = 0x0A;
    public const short NTX_TYPE_SERVICE = 0x0B;
    public const short NTX_TYPE_REFOBJ = 0x0C;
    public const short NTX_TYPE_ALARM = 0x0D;
    public const short NTX_TYPE_FILE = 0x0101;
    public const short NTX_TYPE_QUEUE = 0x0201;
    public const short NTX_TYPE_RSL_OBJECT = 0x0501;
    public const short NTX_TYPE_RSL_REFERENCE = 0x0502;
    /// <summary>
    /// Process flags are distinct bits from 0x01 to 0x200 and combine with OR. For example,
    /// NTX_PROC_WAIT_FOR_INIT | NTX_PROC_SUSPEND is 0x88, which ntxCreateRtProcess passes to the
    /// native call as uint.
    /// </summary>
    public const int NTX_PROC_DEBUG = 0x01;
    public const int NTX_PROC_EXECUTABLE_DS = 0x02;
    public const int NTX_PROC_SHOW_PROGRESS = 0x04;
    public const int NTX_PROC_WAIT_FOR_INIT = 0x08;
    public const int NTX_PROC_WAIT_FOR_INIT_PARAM = 0x10;
    public const int NTX_PROC_PIPE = 0x20;
    public const int NTX_PROC_STRICTRSL = 0x40;
    public const int NTX_PROC_SUSPEND = 0x80;
    public const int NTX_PROC_XM = 0x100;
    public const int NTX_PROC_NOTXM = 0x200;
    /// <summary>
    /// The notification flags are the bits 0x01, 0x02 and 0x04, and the client and dependent flags
    /// share the bit 0x02.
    /// </summary>
    public const int NTX_SPONSOR_NOTIFICATIONS = 0x01; /* On RT process with no sponsor */
    public const int NTX_CLIENT_NOTIFICATIONS = 0x02;  /* On RT process with sponsor */
    public const int NTX_DEPENDENT_NOTIFICATIONS = 0x02; /* On RT process with no sponsor */
    public const int NTX_SYSTEM_EVENT_NOTIFICATIONS = 0x04;
    /// <summary>
    /// These event codes are plain numbers, not bits. DEPENDENT_REGISTERED (0x07) has the same bits
    /// as the three notification flags OR-ed, so compare them by equality.
    /// </summary>
    public const int DEPENDENT_REGISTERED = 0x07;
    public const int DEPENDENT_UNREGISTERED = 0x02;
    public const int DEPENDENT_TERMINATED = 0x03;
    public const int SPONSOR_TERMINATED = 0x04;
    public const int SPONSOR_UNREGISTERED = 0x05;
    public const int RT_CLIENT_DOWN = 0x06;
    public const int RT_CLIENT_UP = 0x09;
    public const int TERMINATE = 0xFF;
    public const int NTX_WAIT_FOR_IOPROXY = 1;
    public const int NTX_WAIT_FOR_IOSERVICE = 2;
    /// <summary>
    /// NTX_LOCAL_NODE and NTX_SHARED_NODE are both 0, and NTX_REMOTE_NODE and NTX_DEDICATED_NODE
    /// are both 1. They belong in different NTXNODEINFO fields, nodeId and nodeClass.
    /// </summary>
    public const short NTX_LOCAL_NODE = 0;
    public const short NTX_REMOTE_NODE = 1;
    public const short NTX_SHARED_NODE = 0;
    public const short NTX_DEDICATED_NODE = 1;
    public const short NTX_NODE_SUBCLASS_SHARED = 1;
    public const short NTX_NODE_SUBCLASS_DEDICATED = 2;
    public const short NTX_NODE_SUBCLASS_UNKNOWN = 3;
    public const short NTX_NODE_SUBCLASS_PRIMARY = 16;
    public const short NTX_NODE_SUBCLASS_SECONDARY = 17;
    public const short NTX_NETID_TYPE_NONE = 0;
    public const short NTX_NETID_TYPE_MAC = 1;
    public const short NTX_NETID_TYPE_IP4 = 4;
    public const short NTX_NETID_TYPE_IP6 = 6;
    public const short NTX_REMOTE_GOBSNET = 0;
    public const int NTX_START_SEARCH = 1;
    public const int NTX_CONTINUE_SEARCH = 2;
    public const int NTX_THIS_LOCATION = 3;
    public const int NTX_SPECIFIC_LOCATION = 4;

    #endregion

    #region structs

    /// <summary>
    /// INtime structs
    /// </summary>

    public struct NTXPROCATTRIBS
    {
        /// <summary>
        /// ntxCreateRtProcess in this class passes 0 for the attributes argument, so these pool and
        /// size fields do not reach the native call through it.
        /// </summary>
        public int dwPoolMin;
        public int dwPoolMax;
        public int dwVsegSize;
        public int dwObjDirSize;
    }

    public struct NTXPROCATTRIBSEX
    {
        /// <summary>
        /// Holds the same four values as NTXPROCATTRIBS but unsigned, followed by the wait-for-init
        /// timeout.
        /// </summary>
        public uint dwPoolMin;
        public uint dwPoolMax;
        public uint dwVsegSize;
        public uint dwObjDirSize;
        public uint dwWaitForInit; /* timeout value in msec */
    } 

    public struct NTXEVENTINFO
    {
        public int dwNotifyType;
        public int hClient;
        public int dwProcessId;
    }

    public struct NTXLOCATIONINFO
    {
        /* information only valid for INtime v6.0 or greater */
        public String LocationName;
        public String ClassName;
    }

    public struct NTXNODEINFO
    {
        /// <summary>
        /// nodeName and netId are reference types. Copying this struct copies the references, so
        /// both copies share one netId array.
        /// </summary>
        public int hLocation;
        /* Node location on which to send service request, or NtxGetNodeInfo information call */
        public String nodeName;
        /* Node name, could be NULL if location's node is unknown (NTXX_NODE not loaded */
        public byte nodeId;
        /* Eg. NTX_LOCAL_NODE or NTX_REMOTE_NODE to send to NohMgr on location's node. */
        public byte nodeClass;
        /* Normally set to NTX_SHARED_NODE. */
        public byte nodeSubClass;
        /* Normally set to NTX_SHARED_NODE. */
        public byte netIdType;
        /* Only IP4 supported for now. */
        public byte[] netId; /*  IP4 network address. */
    }

    public struct NTXNODEINFOEX
    {
        /// <summary>
        /// Anything stored in netId is boxed, because the field is typed ValueType. Reading it back
        /// needs a cast to the stored type.
        /// </summary>
        public int hLocation;
        /* Node location on which to send service request, or NtxGetNodeInfo information call */
        public String nodeName;
        /* Node name, could be NULL if location's node is unknown (NTXX_NODE not loaded */
        public byte nodeId;
        /* Eg. NTX_LOCAL_NODE or NTX_REMOTE_NODE to send to NohMgr on location's node. */
        public byte nodeClass;
        /* Normally set to NTX_SHARED_NODE. */
        public byte nodeSubClass;
        /* Normally set to NTX_SHARED_NODE. */
        public byte netIdType;
        /* Only IP4 supported for now. */
        //ValueType can be byte[], u_short[], u_int[] etc for UNPACKED data
        public ValueType netId; /*  Network address. */
    }

    public struct NTXQUEUEINFO
    {
        public int location;
        public uint MaxShortMsgSize;
        public uint QueueSize;
        public uint SpaceLeft;
    }

    /// <summary>
    /// Sequential layout with every field on a 4-byte boundary makes this record 32 bytes. Two
    /// 4-byte ids come first, then the two 2-byte request words sharing one 4-byte slot, then five
    /// 4-byte fields. Reordering or retyping any field shifts every later offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct MSG_DESCRIPTOR
    {
        public uint location;
        public uint msgid; //msgid, StreamID for safe-copied long datagrams
        //For clone-copied long datagrams, these two members correspond with
        //the real dwRspSocket[0] field that the server ought to have had.
        //Users of pMsg and dwDataSockets should unpack
        //dwRspSocket[] from these two words.
        //These two fields are in extremely delicate and uninventive order (USHORT and USHORT).
        public ushort request;
        public ushort request_reply;
        //Just a datagram structure
        public uint dwUserParam;
        public uint length;
        public uint data;
        public uint reserved;
        public uint reserved2;
    }

    #endregion

    /// <summary>
    /// The private constructor stops instances being created from outside, so callers reach the
    /// members through the type name.
    /// </summary>
    private
    INtime()
    { }

    /// <summary>
    ///     GetUnmanagedString
    /// 
    ///     Given a C# string, allocates memory for an ANSI C string
    ///     and copies the C# string into the ANSI C string.
    /// 
    /// </summary>
    private static unsafe sbyte* 
    GetUnmanagedString( string str )
    {
        IntPtr stringPtr;
        sbyte* pStr;

        // Allocate memory
        try
        {
            // StringToHGlobalAnsi returns a null pointer for a null string, and the E_BAD_ADDR
            // checks in the callers detect exactly that. Otherwise the copy stays in unmanaged
            // memory until FreeUnmanagedString releases it with the matching FreeHGlobal. An
            // allocation failure is rethrown as E_MEM with the original exception inside.
            stringPtr = Marshal.StringToHGlobalAnsi(str);
            pStr = (sbyte *)(void *)stringPtr;
        }
        catch (Exception ex)
        {
            // Just can't get the memory.
            throw new INtimeException(E_MEM, ex);
        }

        return pStr;
    }

    /// <summary>
    ///     GetUnmanagedStringBuffer
    /// 
    ///     Allocates memory of the specified size.
    /// 
    /// </summary>
    private static unsafe 
    sbyte* GetUnmanagedStringBuffer ( int size )
    {
        IntPtr stringPtr;
        sbyte* pStr;

        // Allocate memory
        try
        {
            // AllocHGlobal returns size bytes of uninitialised memory. Reading it as a string
            // therefore depends on the native side writing a terminator. Failures here are
            // reported as E_NTX_INTERNAL_ERROR, not E_MEM.
            stringPtr = Marshal.AllocHGlobal(size);
            pStr = (sbyte *)(void *)stringPtr;
        }
        catch (Exception ex)
        {
            // Just can't get the memory.
            throw new INtimeException(E_NTX_INTERNAL_ERROR, ex);
        }

        return pStr;
    }

    /// <summary>
    ///     GetManagedString
    /// 
    ///     Given an ANSI C string pointer, allocates memory for an equivalent
    ///     C# string and copies the ANSI C string into the C# string.  
    ///     (This function does NOT free the ANSI C string memory.)
    /// 
    /// </summary>
    private static unsafe string 
    GetManagedString( sbyte* input )
    {
        IntPtr stringPtr;
        string output;

        try
        {
            stringPtr = (IntPtr)input;
            // PtrToStringAnsi copies bytes up to the first zero byte and returns null for a null
            // pointer. A null native string therefore gives a null C# string, not an exception.
            output = Marshal.PtrToStringAnsi(stringPtr);
        }
        catch (Exception ex)
        {
            // Just can't get the memory.
            throw new INtimeException(E_MEM, ex);
        }

        return output;
    }

    /// <summary>
    ///     FreeUnmanagedString
    /// 
    ///     Frees up the memory that has been allocated to an unmanaged string.
    /// 
    /// </summary>
    private static unsafe void 
    FreeUnmanagedString( sbyte* _psz )
    {
        // The null check lets callers free the result of GetUnmanagedString without testing it
        // first, including when a null C# string produced a null pointer.
        if(_psz == null)
            return;
          
        try
        {
            IntPtr ptr = (IntPtr)_psz;
            Marshal.FreeHGlobal(ptr);
        }
        catch (Exception ex)
        {
            // Just can't get the memory. 
            throw new INtimeException(E_MEM, "Exception attempting to FreeUnmanagedString", ex);
        }
    }

    /// <summary>
    ///     FreeBytes
    /// 
    ///     Frees up the memory that has been allocated to an unmanaged "Bytes".
    /// 
    /// </summary>
    private static unsafe void 
    FreeBytes( byte* _p )
    {          
        try
        {
            // Releases buffers obtained from GetBytes. The pointer goes straight to FreeHGlobal
            // with no null test.
            IntPtr ptr = (IntPtr)_p;
            Marshal.FreeHGlobal(ptr);
        }
        catch (Exception ex)
        {
            // Just can't get the memory. 
            throw new INtimeException(E_MEM, ex);
        }
    }

    private static ushort
    BytesToWord(byte a, byte b)
    {
        // Combines two bytes little-endian with a as the low byte: a = 0x34 and b = 0x12 give
        // 0x1234.
        return (ushort)(b * 256 + a);
    }

    private static uint
    BytesToDword(byte a, byte b, byte c, byte d)
    {
        // Builds a 32-bit value with a as the lowest byte and d as the highest: 0x78, 0x56, 0x34,
        // 0x12 give 0x12345678. The arithmetic is in uint and peaks at 0xFFFFFFFF when all four
        // bytes are 0xFF, so it cannot overflow.
        return ((((((uint)d * 256) + c) * 256) + b) * 256) + a;
    }

    /// <summary>
    ///     INtimeImportRtHandle
    /// 
    ///     Failure:  handle=-1, GetLastError != 0
    ///     Success:  handle<> -1, GetLastError = 0
    /// </summary>

    #region ntxinterface

    //[Catalog NtxHandle]
    public static unsafe void ntxCatalogNtxHandle(int hProcess, int hObject, String strName)
    {
        // A null strName gives a null pointer. The call is then refused with E_BAD_ADDR before
        // anything reaches the native side.
        sbyte* szName = GetUnmanagedString(strName);
        if (szName == null)
        {
            throw new INtimeException(E_BAD_ADDR);
        }

        // The name is freed as soon as the native call returns and before the status test, so it
        // is released whether or not the exception follows.
        short liStatus = NtxNative.ntxCatalogNtxHandle(hProcess, hObject, szName);
        FreeUnmanagedString(szName);

        if (liStatus != E_OK)
        {
            throw new INtimeException(liStatus);
        }
    }

    //[Create RT Mailbox]
    public static int ntxCreateRtMailbox( int hLoc, int flags )
    {
        // Handle-returning calls like this one report failure as -1 and leave the reason to
        // ntxGetLastRtError. That is read before any other native call is made.
        int hMbx = NtxNative.ntxCreateRtMailbox(hLoc, (uint)flags);
        if (NTX_BAD_NTXHANDLE == hMbx)
            throw new INtimeException( NtxNative.ntxGetLastRtError() );

        return hMbx;
    }

    //[Create RT Process]
    public static unsafe int ntxCreateRtProcess( int       hLoc,
                                        String    strName,
                                        String    strArgs,
                                        int          flags )
    {
        int  hObject;

        sbyte* szName = GetUnmanagedString( strName);
        sbyte* szArgs = GetUnmanagedString( strArgs );
        // The attributes argument is fixed at 0 and the flags go over as uint. Either string may
        // be null, which passes a null pointer that FreeUnmanagedString then skips.
        hObject = NtxNative.ntxCreateRtProcess( hLoc, szName, szArgs, 0, (uint)flags);

        FreeUnmanagedString(szName);
        FreeUnmanagedString(szArgs);

        if (NTX_BAD_NTXHANDLE == hObject)
            throw new INtimeException( NtxNative.ntxGetLastRtError() );

        return hObject;
    }

    //[Create Semaphore]
    public static int ntxCreateRtSemaphore( int hLoc,
                                    int dwInitCount,
                                    int dwMaxCount,
                                    int dwFlags )
    {
        // Counts and flags are reinterpreted as uint, so a count of -1 arrives as 0xFFFFFFFF.
        int  hSemaphore =
          NtxNative.ntxCreateRtSemaphore( hLoc,
                                (uint)dwInitCount,
                                (uint)dwMaxCount,
                                (uint)dwFlags );

        if (NTX_BAD_NTXHANDLE == hSemaphore)
            throw new INtimeException( NtxNative.ntxGetLastRtError() );

        return hSemaphore;
    }

    //[Delete Mailbox]
    public static void ntxDeleteRtMailbox ( int hMailbox )
    {
        // The delete wrappers throw the returned status directly and do not consult
        // ntxGetLastRtError.
        short liStatus = NtxNative.ntxDeleteRtMailbox(hMailbox);

        if ( liStatus != E_OK )
            throw new INtimeException(liStatus);
    }

    //[Delete Semaphore]
    public static void ntxDeleteRtSemaphore(int hSema)
    {
        short liStatus = NtxNative.ntxDeleteRtSemaphore(hSema);

        if (liStatus != E_OK)
            throw new INtimeException(liStatus);

    }

    //[Get First Location]
    public static int ntxGetFirstLocation()
    {
        // NTX_BAD_NTXHANDLE is the failure sentinel; the reason comes from ntxGetLastRtError.
        int location = NtxNative.ntxGetFirstLocation();

        if (NTX_BAD_NTXHANDLE == location)
            throw new INtimeException(NtxNative.ntxGetLastRtError());

        return location;
    }

    //[Get Location By Name]
    public static unsafe int ntxGetLocationByName(String strName)
    {
        int liLocation;

        sbyte* szName = GetUnmanagedString(strName);
        // There is no null check here, unlike the catalog wrappers, so a null name reaches the
        // native call as a null pointer.
        liLocation = NtxNative.ntxGetLocationByName(szName);
        FreeUnmanagedString(szName);

        if (NTX_BAD_NTXHANDLE == liLocation)
            throw new INtimeException(NtxNative.ntxGetLastRtError());

        return liLocation;
    }

    //[Get/Set Location Name]
    public static unsafe String ntxGetNameOfLocation(int hLoc)
    {
        // The returned pointer is not freed here, and new String copies the characters up to the
        // terminating zero. A null pointer is turned into an exception carrying the last RT error.
        sbyte* szName = NtxNative.ntxGetNameOfLocation(hLoc);

        if (szName == null)
            throw new INtimeException(NtxNative.ntxGetLastRtError());

        return new String(szName);
    }

    //[Get Next Location]
    public static int ntxGetNextLocation(int hLoc)
    {
        // A walk over locations starts from ntxGetFirstLocation and passes each result back here.
        // A -1 result is thrown rather than returned, so a loop over locations has to stop on
        // INtimeException.
        int liLocation = NtxNative.ntxGetNextLocation(hLoc);

        if (NTX_BAD_NTXHANDLE == liLocation)
            throw new INtimeException(NtxNative.ntxGetLastRtError());

        return liLocation;
    }

    //[Get Root Process]
    public static int ntxGetRootRtProcess(int hLoc)
    {
        int hObj = NtxNative.ntxGetRootRtProcess(hLoc);
        if (NTX_BAD_NTXHANDLE == hObj)
            throw new INtimeException(NtxNative.ntxGetLastRtError());

        return hObj;
    }

    //[Get Error Name]
    public static unsafe String ntxGetRtErrorName(short Status)
    {
        // The queue and extension wrappers call this while building their own exception. If no
        // name comes back, this throws its own INtimeException, and that one replaces the error
        // being reported.
        sbyte *szName = NtxNative.ntxGetRtErrorName(Status);

        if (szName == null)
            throw new INtimeException(NtxNative.ntxGetLastRtError());

        return new String(szName);
    }

    //[Get Size]
    public static int ntxGetRtSize(int hObject)
    {
        // The native size is uint. Converting it to int turns NTX_BAD_SIZE into -1 for the test
        // below. Any other value of 0x80000000 or more also comes back negative, but without
        // throwing.
        int liSize = (int)NtxNative.ntxGetRtSize( hObject );

        if ( NTX_ERROR == liSize )
            throw new INtimeException( NtxNative.ntxGetLastRtError() );

        return liSize;
    }

    //[Get Status]
    public static void ntxGetRtStatus(int hLoc)
    {
        short liStatus = NtxNative.ntxGetRtStatus(hLoc);

        if (liStatus != E_OK)
            throw new INtimeException(liStatus);
    }

    //[Get Object Type]
    public static short ntxGetType(int hObj)
    {
        // The int result is narrowed to short. -1 stays -1, and every type code listed above is
        // below 0x8000, so each keeps its value.
        short liType = (short)NtxNative.ntxGetType(hObj);

        if (NTX_ERROR == liType)
            throw new INtimeException(NtxNative.ntxGetLastRtError());

        return liType;
    }

    //[Import]
    public static int ntxImportRtHandle(short IncomingObject,
                               int   hObjectSource)
    {
        // The native entry point is spelled ntxImportRthandle, with a lowercase h.
        int hIMPObj = NtxNative.ntxImportRthandle(IncomingObject, hObjectSource);

        if (NTX_BAD_NTXHANDLE == hIMPObj)
            throw new INtimeException(NtxNative.ntxGetLastRtError());

        return hIMPObj;
    }

    //[Lookup]
    public static unsafe int ntxLookupNtxhandle(int hProc, String strName, int time)
    {
        int liLookup;

        sbyte *szName = GetUnmanagedString(strName);

        if (szName == null)
            throw new INtimeException(E_BAD_ADDR);

        liLookup = NtxNative.ntxLookupNtxhandle(hProc, szName, (uint)time);

        FreeUnmanagedString(szName);

        if (NTX_BAD_NTXHANDLE == liLookup)
            throw new INtimeException(NtxNative.ntxGetLastRtError());
        
        return liLookup;
    }

    //[Read .NET(C#) proxy]
    public static unsafe void ntxReadRtBytes(int hSrc, int pSrc, Byte[] pDst, int len)
    {
        
        // The bytes are copied into a local unmanaged buffer, with handle 0 paired with that
        // buffer on the destination side. pSrc is an int address widened through uint into a
        // pointer.
        byte* pBegin = GetBytes(len);
        short status = NtxNative.ntxCopyRtData(hSrc, (void*)(uint)pSrc, 0, pBegin, (uint)len);
        // The status test and the copy into pDst sit inside the try, so the finally block frees
        // the buffer both when the status throws and when indexing pDst fails.
        try
        {
            if (status != E_OK)
            {
                throw new INtimeException(status);
            }

            // pDst must hold at least len elements.
            for (int i = 0; i < len; ++i)
            {
                pDst[i] = *(pBegin + i);
            }
        }
        finally
        {
            FreeBytes(pBegin);
        }
    }

    //[Receive Handle]
    public static unsafe int ntxReceiveRtHandle(int hMailbox, int dwMilliseconds)
    {
        // The receive flags argument is fixed at 0, and a timeout of NTX_INFINITE arrives as
        // 0xFFFFFFFF.
        int hObj = NtxNative.ntxReceiveRtHandle(hMailbox, (uint)dwMilliseconds, 0);

        if (NTX_BAD_NTXHANDLE == hObj)
            throw new INtimeException(NtxNative.ntxGetLastRtError());

        return hObj;
    }

    //[Register Dependency]
    public static unsafe void ntxRegisterDependency(String strName, int dwMilliseconds)
    {
        short liStatus;
        sbyte *_psz = GetUnmanagedString(strName);

        liStatus = NtxNative.ntxRegisterDependency(_psz, (uint)dwMilliseconds);

        FreeUnmanagedString(_psz);

        if (liStatus != E_OK)
            throw new INtimeException(liStatus);
    }

    //[Register Sponsor]
    public static unsafe void ntxRegisterSponsor(String strName)
    {
        short liStatus;
        sbyte *_psz = GetUnmanagedString(strName);

        liStatus = NtxNative.ntxRegisterSponsor(_psz);

        FreeUnmanagedString(_psz);

        if (liStatus != E_OK)
            throw new INtimeException(liStatus);
    }

    //[Release Semaphore]
    public static void ntxReleaseRtSemaphore(int hSemaphore, short wUnits)
    {
        // wUnits is reinterpreted as ushort, so -1 sends 65535 units.
        short liStatus = NtxNative.ntxReleaseRtSemaphore(hSemaphore, (ushort)wUnits);

        if (liStatus != E_OK)
            throw new INtimeException(liStatus);
    }

    //[Send]
    public static void ntxSendRtHandle(int hMbx, int hObject, int hResponse)
    {
        short liStatus = NtxNative.ntxSendRtHandle(hMbx, hObject, hResponse);

        if (liStatus != E_OK)
            throw new INtimeException(liStatus);
    }

    //[Uncatalog NtxHandle]
    public static unsafe void ntxUncatalogNtxHandle(int hProcess, int hObject, String strName)
    {
        sbyte* szName = GetUnmanagedString(strName);
        if (szName == null)
        {
            throw new INtimeException(E_BAD_ADDR);
        }
        short liStatus = NtxNative.ntxUncatalogNtxHandle(hProcess, hObject, szName);

        FreeUnmanagedString(szName);

        if (liStatus != E_OK)
        {
            throw new INtimeException(liStatus);
        }
    }

    //[Unregister Dependency]
    public static unsafe void ntxUnregisterDependency(String strName)
    {
        short liStatus;
        sbyte* _psz = GetUnmanagedString( strName );

        liStatus = NtxNative.ntxUnregisterDependency( _psz);

        FreeUnmanagedString( _psz );

        if ( liStatus != E_OK )
            throw new INtimeException( liStatus );
    }

    //[Unregister Sponsor]
    public static unsafe void ntxUnregisterSponsor(String strName)
    {
        short liStatus;
        sbyte *_psz = GetUnmanagedString( strName );

        liStatus = NtxNative.ntxUnregisterSponsor( _psz );

        FreeUnmanagedString( _psz );

        if ( liStatus != E_OK )
            throw new INtimeException( liStatus );
    }

    //[Wait For Semaphore]
    public static short ntxWaitForRtSemaphore(int hSemaphore, short wUnits, int dwMilliseconds)
    {
        // The uint result is narrowed to short. 0xFFFFFFFF becomes -1 and throws, while a
        // remaining count such as 3 passes through unchanged.
        short remaining = (short)NtxNative.ntxWaitForRtSemaphore(hSemaphore, (ushort)wUnits, (uint)dwMilliseconds);
        if (NTX_ERROR == remaining)
            throw new INtimeException(NtxNative.ntxGetLastRtError());

        return remaining;
    }

    //[Write]
    public static unsafe void ntxWriteRtBytes(byte[] pSr, int hDst, int pDst, int len)
    {
        // Fills a local unmanaged buffer from pSr and copies it to address pDst in hDst, with
        // handle 0 on the source side. pSr must hold at least len elements.
        byte* pBegin = GetBytes(len);

        for (int i = 0; i < len; ++i)
        {
            *(pBegin + i) = pSr[i];
        }

        short status = NtxNative.ntxCopyRtData(0, pBegin, hDst, (void*)(uint)pDst, (uint)len);
        // The buffer is freed before the status test, so it is already released when the exception
        // is thrown.
        FreeBytes(pBegin);
    
        if (status != E_OK)
        {
            throw new INtimeException(status);
        }
    }
    #endregion

    #region theseHaveNoApparentDefinition

    public static void ntxTerminateRtProcess(int hProcess)
    {
        short status = NtxNative.ntxTerminateRtProcess(hProcess);
        if (status != E_OK)
        {
            throw new INtimeException(status);
        }
    }

    public static void ntxDeleteRtProcess(int hProcess)
    {
        short status = NtxNative.ntxDeleteRtProcess(hProcess);
        if (status != E_OK)
        {
            throw new INtimeException(status);
        }
    }

    /// <summary>
    ///     Start a Local Node to service location.
    /// 
    /// </summary>
    public static short ntxStartLocalRtNode(int hLoc)
    {
        // The returned short is only compared with E_OK. The code that is thrown comes from
        // ntxGetLastRtError, not from that value, and success returns 0.
        if (NtxNative.ntxStartLocalRtNode(hLoc) != E_OK)
        {
            throw new INtimeException(NtxNative.ntxGetLastRtError());
        }

        return 0;
    }

    /// <summary>
    ///     Stop a Local Node to service location.
    /// 
    /// </summary>
    public static short ntxStopLocalRtNode(int hLoc)
    {
        if (NtxNative.ntxStopLocalRtNode(hLoc) != E_OK)
        {
            throw new INtimeException(NtxNative.ntxGetLastRtError());
        }

        return 0;
    }

    /// <summary>
    ///     Get INtime product version number.
    /// 
    /// </summary>
    public static int ntxGetINtimeVersionNumber()
    {
        // Any negative version number is treated as failure.
        int ver = NtxNative.ntxGetINtimeVersionNumber();

        if (ver < 0)
            throw new INtimeException(NtxNative.ntxGetLastRtError());

        return ver;
    }

    /// <summary>
    ///     Wait for an I/O service request to be sent to specified location.
    /// 
    /// </summary>
    public static short ntxWaitForIoService(int hLoc, uint dwFlags, uint dwMilliseconds)
    {
        // Flags and timeout pass through unchanged. The returned short is only compared with E_OK,
        // the thrown code comes from ntxGetLastRtError, and success returns 0.
        if (NtxNative.ntxWaitForIoService(hLoc, dwFlags, dwMilliseconds) != E_OK)
        {
            throw new INtimeException(NtxNative.ntxGetLastRtError());
        }

        return 0;
    }

    /// <summary>
    ///     Create a queue of specific size
    /// 
    ///   Failure:  queue=-1, GetLastError != 0
    ///   Success:  queue<> -1, GetLastError = 0
    /// </summary>
    public static unsafe int ntxCreateRtQueue(int hLoc, uint queueSize, uint msgThreshold, uint flags)
    {
        int queue = NtxNative.ntxCreateRtQueue(hLoc, queueSize, msgThreshold, flags);

        if (NTX_BAD_NTXHANDLE == queue)
        {
            // The error code is read first, before the name and description calls make further
            // native calls. The exception then carries the code as status, the name as Message and
            // the description in ntxLastErrorMessage.
            short rterr = NtxNative.ntxGetLastRtError();
            throw new INtimeException(rterr, ntxGetRtErrorName(rterr), GetManagedString(NtxNative.ntxGetLastRtErrorDescription()));
        }

        return queue;
    }

    /// <summary>
    ///     Delete queue
    /// 
    ///   Failure:  False
    ///   Success:  True
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool
    ntxDeleteRtQueue(int hQueue)
    {
        // A native bool return is marshalled by default as a 4-byte Win32 BOOL. This wrapper
        // returns true whenever it returns at all, because false throws.
        bool isDeleted = NtxNative.ntxDeleteRtQueue(hQueue);

        if (!isDeleted)
        {
            short rterr = NtxNative.ntxGetLastRtError();
            throw new INtimeException(rterr, ntxGetRtErrorName(rterr), GetManagedString(NtxNative.ntxGetLastRtErrorDescription()));
        }

        return isDeleted;
    }

    /// <summary>
    ///     Send a short data message to queue
    /// 
    ///   Failure:  False
    ///   Success:  True
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool
    ntxSendRtShortDataMessage(int hQueue, byte[] msg, uint msgLength)
    {
        // msgLength sets both the buffer size and the number of bytes copied, so msg must hold at
        // least msgLength elements.
        byte* pMessage = GetBytes((int)msgLength);
        for (int i = 0; i < msgLength; i++)
        {
            *(pMessage + i) = msg[i];
        }

        bool isWritten = NtxNative.ntxSendRtShortDataMessage(hQueue, (void*)pMessage, msgLength);

        // The buffer is freed before the result test, so it is released whether or not the send
        // failed.
        FreeBytes(pMessage);
        if (!isWritten)
        {
            short rterr = NtxNative.ntxGetLastRtError();
            throw new INtimeException(rterr, ntxGetRtErrorName(rterr), GetManagedString(NtxNative.ntxGetLastRtErrorDescription()));
        }

        return isWritten;
    }

    /// <summary>
    ///     Send a long data message to queue
    /// 
    ///   Failure:  False
    ///   Success:  True
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool
    ntxSendRtLongDataMessage(int hQueue, byte[] msg, uint msgLength, uint msWait)
    {
        byte* pMessage = GetBytes((int)msgLength);
        for (int i = 0; i < msgLength; i++)
        {
            *(pMessage + i) = msg[i];
        }

        // Works like the short send with one addition: msWait is passed unchanged to the native
        // call.
        bool isWritten = NtxNative.ntxSendRtLongDataMessage(hQueue, (void*)pMessage, msgLength, msWait);

        FreeBytes(pMessage);
        if (!isWritten)
        {
            short rterr = NtxNative.ntxGetLastRtError();
            throw new INtimeException(rterr, ntxGetRtErrorName(rterr), GetManagedString(NtxNative.ntxGetLastRtErrorDescription()));
        }

        return isWritten;
    }

    /// <summary>
    ///     Flush a queue
    /// 
    ///   Failure:  False
    ///   Success:  True
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool
    ntxFlushRtQueue(int hQueue)
    {
        // Returns true or throws; false never reaches the caller.
        bool isFlushed = NtxNative.ntxFlushRtQueue(hQueue);

        if (!isFlushed)
        {
            short rterr = NtxNative.ntxGetLastRtError();
            throw new INtimeException(rterr, ntxGetRtErrorName(rterr), GetManagedString(NtxNative.ntxGetLastRtErrorDescription()));
        }

        return isFlushed;
    }

    /// <summary>
    ///     Get message descriptor
    /// 
    ///   Failure:  False
    ///   Success:  True
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool
    ntxGetMessageDescriptor(ref MSG_DESCRIPTOR desc, byte[] msgBuffer, uint msgBufferSize)
    {
        // Copies msgBuffer into an unmanaged buffer and converts it through
        // GetMessageDescriptorFromBytes and then GetManagedMsgDesc. The result is handed back
        // through desc before the buffer is freed. The method returns true whenever it does not
        // throw, and msgBuffer must hold at least msgBufferSize elements.
        byte* pMsgBuffer = GetBytes((int)msgBufferSize);
        for (uint i = 0; i < msgBufferSize; i++)
        {
            *(pMsgBuffer + i) = msgBuffer[i];
        }

        MSG_DESCRIPTOR msgdesc = GetManagedMsgDesc(GetMessageDescriptorFromBytes(pMsgBuffer, msgBufferSize));

        desc = msgdesc;

        FreeBytes(pMsgBuffer);

        return true;
    }
    #endregion

    #region extension
    /*   *****************************************
    * Extension for ntx v6.2.6497
    * predefined functions that provide additional features for IntimeDotNET that are not
    * available for ntx libraries
    * ********************************************/

    /// <summary>
    ///     Lookup a queue handle
    /// 
    ///   Failure:  -1
    ///   Success:  queue= valid queue handle
    /// </summary>
    public static unsafe int
    ntxLookupRtQueueHandle(int hLoc, String QueueName, uint dwMilliseconds)
    {
        // A null QueueName gives a null pointer and is refused with E_BAD_ADDR. Otherwise the copy
        // is freed right after the lookup, before the result is tested.
        sbyte* szQueueName = GetUnmanagedString(QueueName);

        if (szQueueName == null)
        {
            throw new INtimeException(E_BAD_ADDR);
        }

        short rterr;

        // NTX_BAD_NTXHANDLE is the failure sentinel, as it is for other handles.
        int queue = NtxNative.ntxLookupRtQueueHandle(hLoc, szQueueName, dwMilliseconds);

        FreeUnmanagedString(szQueueName);

        if (queue == NTX_BAD_NTXHANDLE)
        {
            rterr = NtxNative.ntxGetLastRtError();
            throw new INtimeException(rterr, ntxGetRtErrorName(rterr), GetManagedString(NtxNative.ntxGetLastRtErrorDescription()));
        }
        return queue;
    }

    /// <summary>
    ///     Register queue handle
    /// 
    ///   Failure:  False
    ///   Success:  True
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool 
    ntxCatalogRtQueueHandle(int hQueue, String queueName)
    {
        sbyte* szQueueName = GetUnmanagedString(queueName);

        if (szQueueName == null)
        {
            throw new INtimeException(E_BAD_ADDR);
        }

        // Catalog and uncatalog return only true; on failure the exception carries the error name
        // and description.
        bool isRegistered = NtxNative.ntxCatalogRtQueueHandle(hQueue, szQueueName);

        FreeUnmanagedString(szQueueName);

        if (!isRegistered)
        {
            short rterr = NtxNative.ntxGetLastRtError();
            throw new INtimeException(rterr, ntxGetRtErrorName(rterr), GetManagedString(NtxNative.ntxGetLastRtErrorDescription()));
        }

        return isRegistered;
    }

    /// <summary>
    ///     Unregister queue handle
    /// 
    ///   Failure:  False
    ///   Success:  True
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool
    ntxUncatalogRtQueueHandle(int hQueue, String queueName)
    {
        sbyte* szQueueName = GetUnmanagedString(queueName);

        if (szQueueName == null)
        {
            throw new INtimeException(E_BAD_ADDR);
        }

        bool isUnregistered = NtxNative.ntxUncatalogRtQueueHandle(hQueue, szQueueName);

        FreeUnmanagedString(szQueueName);

        if (!isUnregistered)
        {
            short rterr = NtxNative.ntxGetLastRtError();
            throw new INtimeException(rterr, ntxGetRtErrorName(rterr), GetManagedString(NtxNative.ntxGetLastRtErrorDescription()));
        }
        return isUnregistered;
    }

    /// <summary>
    ///     Gets the version of INtime
    /// </summary>
    public static unsafe int 
    ntxGetINtimeVersion(ref String productVersion, ref String updateVersion)
    {
        // Both buffers are 64 bytes, and that size is passed to the native call as the limit for
        // each string. They come from AllocHGlobal and go back through FreeUnmanagedString, which
        // uses the matching FreeHGlobal.
        sbyte* productVer = GetUnmanagedStringBuffer(64);
        sbyte* updateVer = GetUnmanagedStringBuffer(64);

        int status = NtxNative.ntxGetINtimeVersion(productVer, 64u, updateVer, 64u);
        // On failure both buffers are freed before it throws.
        if (status != E_OK)
        {
            FreeUnmanagedString(productVer);
            FreeUnmanagedString(updateVer);
            short rterr = NtxNative.ntxGetLastRtError();
            throw new INtimeException(rterr, ntxGetRtErrorName(rterr), GetManagedString(NtxNative.ntxGetLastRtErrorDescription()));
        }

        // Both strings are copied into managed strings before the buffers are freed, because
        // freeing first would leave these reads on released memory.
        productVersion = GetManagedString(productVer);
        updateVersion = GetManagedString(updateVer);


        FreeUnmanagedString(productVer);
        FreeUnmanagedString(updateVer);

        // Always returns 0; the versions come back only through the ref parameters.
        return 0;
    }

    /// <summary>
    ///     Gets the location of an RT object
    /// </summary>
    public static unsafe int 
    ntxGetLocationOfRtObject(int hObj)
    {
        // Location handles use the same -1 failure value as object handles.
        int location = NtxNative.ntxGetLocationOfRtObject(hObj);

        if (location == NTX_BAD_NTXHANDLE)
        {
            short rterr = NtxNative.ntxGetLastRtError();
            throw new INtimeException(rterr, ntxGetRtErrorName(rterr), GetManagedString(NtxNative.ntxGetLastRtErrorDescription()));
        }

        return location;
    }

    public static unsafe short
    ntxRegisterDependencyEx(String sponsor, uint dwMilliseconds, int hLoc)
    {
        sbyte *szSponsor = GetUnmanagedString(sponsor);

        // The sponsor name may be null and then goes over as a null pointer, since no null check
        // is made. Returns 0 or throws.
        short liStatus = NtxNative.ntxRegisterDependencyEx(szSponsor, dwMilliseconds, hLoc);

        FreeUnmanagedString(szSponsor);

        if (liStatus != E_OK)
        {
            short rterr = NtxNative.ntxGetLastRtError();
            throw new INtimeException(rterr, ntxGetRtErrorName(rterr), GetManagedString(NtxNative.ntxGetLastRtErrorDescription()));
        }
        return 0;
    }

    public static unsafe short
    ntxUnregisterDependencyEx(String sponsor, int hLoc)
    {
        sbyte *szSponsor = GetUnmanagedString(sponsor);

        short liStatus = NtxNative.ntxUnregisterDependencyEx(szSponsor, hLoc);

        FreeUnmanagedString(szSponsor);

        if (liStatus != E_OK)
        {
            short rterr = NtxNative.ntxGetLastRtError();
            throw new INtimeException(rterr, ntxGetRtErrorName(rterr), GetManagedString(NtxNative.ntxGetLastRtErrorDescription()));
        }
        return 0;
    }

    public static unsafe int
    ntxFindSponsor(int hLoc, String sponsor, uint flags)
    {
        sbyte *szSponsor = GetUnmanagedString(sponsor);

        // flags pass through unchanged. A null sponsor reaches the native call as a null pointer,
        // and a -1 result throws with name and description.
        int hFind = NtxNative.ntxFindSponsor(hLoc, szSponsor, flags);

        FreeUnmanagedString(szSponsor);

        if (hFind == NTX_BAD_NTXHANDLE)
        {
            short rterr = NtxNative.ntxGetLastRtError();
            throw new INtimeException(rterr, ntxGetRtErrorName(rterr), GetManagedString(NtxNative.ntxGetLastRtErrorDescription()));
        }
        return hFind;
    }

    public static unsafe String
    ntxGetLastRtErrorDescription()
    {
        // The description pointer is not freed here, and a null pointer yields null.
        return GetManagedString(NtxNative.ntxGetLastRtErrorDescription());
    }


    /*    ************End of Extension ***********/
    #endregion
}
