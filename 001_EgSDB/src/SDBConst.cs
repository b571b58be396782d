using System;

namespace EgSDB
{
    public static class SDBCONST
    {
        /// <summary>
        /// 512 * 1024 * 1024 = 536,870,912 still fits in int arithmetic before widening to Int64.
        /// </summary>
        public const Int64 FRAGMENT_SIZE = 512 * 1024 * 1024; // Maximum file size : 512 MByte
        /// <summary>
        /// The L suffix keeps the product in 64 bits; 4096 * 1024 * 1024 in int would overflow.
        /// </summary>
        public const Int64 CAPACITY_SIZE = 4096L * 1024 * 1024; // SDB Maximum file size : 4096 MByte

        public const string FILEHEADER_ID = "SDB1"; // File header ID
        public const byte FILEHEADER_SIZE = 32;  // File header Size

        public const string FILE_EXT = "SDB"; // file extension(*.SDB)
        public const string FILE_SUFFIX = "SDB"; // file suffix(.SDB)
    }
}
