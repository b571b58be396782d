using System;
using System.Runtime.InteropServices;

public partial class INtime
{
    /// <summary>
    ///     GetBytes
    /// 
    ///     Allocates unmanaged memory of the specified size; FreeBytes releases it.
    /// 
    /// </summary>
    private static unsafe byte*
    GetBytes( int size )
    {
        try
        {
            return (byte*)(void*)Marshal.AllocHGlobal(size);
        }
        catch (Exception ex)
        {
            // Just can't get the memory.
            throw new INtimeException(E_MEM, ex);
        }
    }

    /// <summary>
    ///     GetMessageDescriptorFromBytes
    /// 
    ///     Copies the bytes of a MSG_DESCRIPTOR from the start of an unmanaged buffer.
    /// 
    /// </summary>
    private static unsafe byte[]
    GetMessageDescriptorFromBytes( byte* pBuffer, uint size )
    {
        int descSize = Marshal.SizeOf(typeof(MSG_DESCRIPTOR));
        if (size < descSize)
            throw new INtimeException(E_PARAM);

        byte[] desc = new byte[descSize];
        Marshal.Copy((IntPtr)pBuffer, desc, 0, descSize);
        return desc;
    }

    /// <summary>
    ///     GetManagedMsgDesc
    /// 
    ///     Reads the fields of a MSG_DESCRIPTOR in their sequential order, little-endian.
    /// 
    /// </summary>
    private static MSG_DESCRIPTOR
    GetManagedMsgDesc( byte[] b )
    {
        MSG_DESCRIPTOR desc = new MSG_DESCRIPTOR();
        desc.location = BytesToDword(b[0], b[1], b[2], b[3]);
        desc.msgid = BytesToDword(b[4], b[5], b[6], b[7]);
        desc.request = BytesToWord(b[8], b[9]);
        desc.request_reply = BytesToWord(b[10], b[11]);
        desc.dwUserParam = BytesToDword(b[12], b[13], b[14], b[15]);
        desc.length = BytesToDword(b[16], b[17], b[18], b[19]);
        desc.data = BytesToDword(b[20], b[21], b[22], b[23]);
        desc.reserved = BytesToDword(b[24], b[25], b[26], b[27]);
        desc.reserved2 = BytesToDword(b[28], b[29], b[30], b[31]);
        return desc;
    }
}
