/*
 * Declares the native entry points of main_v4.dll through P/Invoke, each with the StdCall
 * convention, for the INtime wrappers to call. Results come back in three shapes: short status
 * codes compared with E_OK, int handles that are -1 on failure, and bools for the queue calls.
 * Those bools marshal by default as 4-byte Win32 BOOL values. Strings and buffers travel as raw
 * sbyte* and void* pointers, so the callers allocate, convert and free them, and the CharSet
 * settings have no effect on these pointer parameters. No declaration sets SetLastError, so
 * failure reasons come from ntxGetLastRtError, not Marshal.GetLastWin32Error.
 */
using System;
using System.Diagnostics;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security;

/// <summary>
/// Each extern binds to the export of the same name, so renaming a method needs an EntryPoint
/// setting to keep the binding. ntxGetRtSize and ntxWaitForRtSemaphore return uint and ntxGetType
/// returns int, and the wrappers narrow these before comparing with NTX_ERROR. ntxCopyRtData takes
/// a handle and a pointer for each side, and the wrappers put handle 0 on the local side.
/// ntxGetINtimeVersion takes a buffer and its size for each string. The wrappers do not free memory
/// returned by the pointer-returning calls.
/// </summary>
public class NtxNative
{
    #region ntx-functions (ntxAPI)
    //ntxAPI-AttachNtxDebugger
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int ntxAttachNtxDebugger();

    //ntxAPI-AttachRtDebugger
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int ntxAttachRtDebugger(int hProcess);

    //ntxAPI-Catalog NtxHandle
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe short ntxCatalogNtxHandle(int hProcess, int hObject, sbyte* name);

    //ntxAPI-CopyRtData
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe short ntxCopyRtData(int hSrc, void* pSrc, int hDst, void* pDst, uint dwBytes);

    //ntxAPI-CallRtProcedure
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe short ntxCallRtProcedure(int hLoc, void* pProcAddr, void* pParam, uint flags, void* pResult);

    //ntxAPI-Create Mailbox
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int ntxCreateRtMailbox(int hLoc, uint dwFlags);

    //ntxAPI-Create Process
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int ntxCreateRtProcess(int hLoc, sbyte* szName, sbyte* pszArgs, int pRtAttribs, uint dwFlags);

    //ntxAPI-Create Semaphore
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int ntxCreateRtSemaphore(int hLoc, uint InitialCount, uint MaximumCount, uint Flags);

    //ntxAPI-Delete Mailbox
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern short ntxDeleteRtMailbox(int hMailbox);

    //ntxAPI-Delete Semaphore
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern short ntxDeleteRtSemaphore(int hSema);

    //ntxAPI-End Process
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern short ntxEndRtProcess(short Status);

    //ntxAPI-Get First Location
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int ntxGetFirstLocation();

    //ntxAPI-Get Last Internal RT Error
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern short ntxGetLastRtError();

    //ntxAPI-Get Location By Name
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int ntxGetLocationByName(sbyte* strName);

    //ntxAPI-Get/Set Location Name
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern unsafe sbyte* ntxGetNameOfLocation(int hLocation);

    //ntxAPI-Get Next Location
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern int ntxGetNextLocation(int hLoc);

    //ntxAPI-Get Root Process
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern int ntxGetRootRtProcess(int hLoc);

    //ntxAPI-Get Error Name
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern unsafe sbyte* ntxGetRtErrorName(short Status);

    //ntxAPI-Get Size
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern uint ntxGetRtSize(int hObject);

    //ntxAPI-Get Status
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern short ntxGetRtStatus(int hObject);

    //ntxAPI-Get Object Type
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern int ntxGetType(int hObj);

    //ntxAPI-Import
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern int ntxImportRthandle(short incomingType, int hObjectSource);
    
    //ntxAPI-Lookup
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern unsafe int ntxLookupNtxhandle(int hProcess, sbyte* name, uint dwMilliseconds);
    
    //ntxAPI-Receive Handle
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern unsafe int ntxReceiveRtHandle(int hMailbox, uint dwMilliseconds, uint dwFlags);

    //ntxAPI-Register Dependency
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern unsafe short ntxRegisterDependency(sbyte* szSponsor, uint dwMilliseconds);

    //ntxAPI-Register Sponsor
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern unsafe short ntxRegisterSponsor(sbyte* _psz);

    //ntxAPI-Release Semaphore
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern short ntxReleaseRtSemaphore(int hSemaphore, ushort wUnits);

    //ntxAPI-Send Handle
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern short ntxSendRtHandle(int hMbx, int hObject, int hResponse);

    //ntxAPI-TerminateRtProcess
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern short ntxTerminateRtProcess(int hProcess);

    //ntxAPI-Uncatalog NtxHandle
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern unsafe short ntxUncatalogNtxHandle(int hProcess, int hObject, sbyte* name);

    //ntxAPI-Unregister Dependency
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern unsafe short ntxUnregisterDependency(sbyte* szSponsor);

    //ntxAPI-Unregister Sponsor
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern unsafe short ntxUnregisterSponsor(sbyte* _psz);

    //ntxAPI-Wait For Semaphore
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern uint ntxWaitForRtSemaphore(int hSemaphore, ushort wUnits, uint dwMilliseconds);

    //ntxAPI-Terminate & Delete RT Process
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern short ntxDeleteRtProcess(int hProcess);

    //ntxAPI-Start a Local Node to service location.
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern short ntxStartLocalRtNode(int hLoc);

    //ntxAPI-Stop a Local Node to service location.
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern short ntxStopLocalRtNode(int hLoc);

    //ntxAPI-Return the product version number.
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern int ntxGetINtimeVersionNumber();

    //ntxAPI-Wait for an I/O service request to be sent to specified location.
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern short ntxWaitForIoService(int hLoc, uint dwFlags, uint dwMilliseconds);

    //ntxAPI-Create a queue
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int ntxCreateRtQueue(int location, uint QueueSize, uint MsgThreshold, uint flags);

    //ntxAPI-Delete a queue
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern bool ntxDeleteRtQueue(int hQueue);

    //ntxAPI-Send a short message queue
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall)]
    public static unsafe extern bool ntxSendRtShortDataMessage(int hQueue, void* pShortMessage, uint munSize);

    //ntxAPI-Send a long message queue with default timeout
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall)]
    public static unsafe extern bool ntxSendRtLongDataMessage(int hQueue, void* pLongMessage, uint munSize, uint msWait);
    
    #endregion
    
    #region Extention
            /*******
            *
            * Extension for ntx v6.2.6497
            *
            * Contains some predefined functions that can be used independtly to use with C#.
            * These functions bind some of the ntx to IntimeDotNET.
            *
            * *******/
    //Extension
    //ntx v6.2.6497
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall)]
    public static unsafe extern bool ntxFlushRtQueue(int hQueue);

    //Extension
    //ntx v6.2.6497
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall)]
    public static unsafe extern bool ntxGetMessageDescriptor(int *pMSGDESCRIPTOR, void *pShortMessage, uint munSize);
    
    //Extension
    //ntx v6.2.6497
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall)]
    public static unsafe extern int ntxLookupRtQueueHandle(int hLoc, sbyte *QueueName, uint dwMilliseconds);   
    
    //Extension
    //ntx v6.2.6497
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall)]
    public static unsafe extern bool ntxCatalogRtQueueHandle(int hQueue, sbyte *queueName);

    //Extension
    //ntx v6.2.6497
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall)]
    public static unsafe extern bool ntxUncatalogRtQueueHandle(int hQueue, sbyte *queueName);

    //Extension
    //ntx v6.2.6497
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall)]
    public static unsafe extern int ntxGetINtimeVersion(sbyte* pProductVersion, uint bufProductVer, sbyte* pUpdateVersion, uint bufUpdateVer);
    
    //Extension
    //ntx v6.2.6497
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall)]
    public static unsafe extern int ntxGetLocationOfRtObject(int hObj);

    //Extension
    //ntx v6.2.6497
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall)]
    public static unsafe extern short ntxRegisterDependencyEx(sbyte *szSponsor, uint dwMilliseconds, int hLoc);

    //Extension
    //ntx v6.2.6497
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall)]
    public static unsafe extern short ntxUnregisterDependencyEx(sbyte * szSponsor, int hLoc); 

    //Extension
    //ntx v6.2.6497
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall)]
    public static unsafe extern int ntxFindSponsor(int hLoc, sbyte *szSponsor, uint flags);

    //Extension
    //ntx v6.2.6497
    [DllImport("main_v4.dll", CallingConvention = CallingConvention.StdCall)]
    public static unsafe extern sbyte* ntxGetLastRtErrorDescription();

    /*   *******************End of Extension*****************************/
    #endregion
}
