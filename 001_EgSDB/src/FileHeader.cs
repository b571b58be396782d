using System;
using System.Runtime.InteropServices;
using System.Text;

namespace EgSDB
{
	/// <summary>
	/// The header at the start of every SDB file, moved through a buffer of
	/// SDBCONST.FILEHEADER_SIZE bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = SDBCONST.FILEHEADER_SIZE)]
	public struct FileHeader
	{
		// Byte offsets of the fields in that layout
		public const int PosHeadSize = 4;
		public const int PosFormatNumber = 8;
		public const int PosAddPointer = 12;

		// File header ID, all four characters of SDBCONST.FILEHEADER_ID
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
		public byte[] ID;
		public UInt16 HeadSize;
		public int FormatNumber;
		public UInt32 AddPointer;

		public void Init()
		{
			ID = Encoding.ASCII.GetBytes(SDBCONST.FILEHEADER_ID);
			HeadSize = SDBCONST.FILEHEADER_SIZE;
			FormatNumber = 0;
			AddPointer = 0;
		}
	}
}
