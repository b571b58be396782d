/*
 * Error codes with zero, one and negative values, and two message numbers from 20000.
 */
namespace EgSDB
{
    public enum SDBErr
    {
        Ok = 0,
        ResultOk = 1,
        OpenFile = -1,
        IndicatorNotConfig = -2,
        TagCreate = -3,
    }
    public enum SDBMsgNo
    {
        CreateFormat = 20000,
        InsertBinary = 20001,
    }
}
