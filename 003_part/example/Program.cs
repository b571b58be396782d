using System;

/// <summary>
/// Uses the INtime wrapper as a Windows program would: finds the location, passes a semaphore
/// through a mailbox and writes and reads an RT object's bytes.
/// </summary>
class Program
{
    static int Main()
    {
        try
        {
            int hLoc = INtime.ntxGetFirstLocation();
            Console.WriteLine("Location: " + INtime.ntxGetNameOfLocation(hLoc));

            int hMbx = INtime.ntxCreateRtMailbox(hLoc, INtime.NTX_OBJECT_MAILBOX);
            int hSem = INtime.ntxCreateRtSemaphore(hLoc, 1, 4, INtime.NTX_FIFO_QUEUING);
            INtime.ntxSendRtHandle(hMbx, hSem, INtime.NTX_NULL_NTXHANDLE);
            int hReceived = INtime.ntxReceiveRtHandle(hMbx, 1000);
            Console.WriteLine("Sent semaphore 0x" + hSem.ToString("X") + ", received 0x" + hReceived.ToString("X"));

            byte[] data = { 0x52, 0x54, 0x21 };
            byte[] back = new byte[data.Length];
            INtime.ntxWriteRtBytes(data, hReceived, 16, data.Length);
            INtime.ntxReadRtBytes(hReceived, 16, back, back.Length);
            Console.WriteLine("Wrote " + BitConverter.ToString(data) + ", read " + BitConverter.ToString(back));

            INtime.ntxDeleteRtSemaphore(hSem);
            INtime.ntxDeleteRtMailbox(hMbx);
            return 0;
        }
        catch (INtimeException ex)
        {
            Console.WriteLine(ex.ToString());
            return 1;
        }
    }
}
