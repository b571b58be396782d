using System;

namespace EgSDB
{
	// One SDB file in the store folder
	public class SDBItem
	{
		public string FileName { get; set; }
		public long FileSize { get; set; }
		public DateTime UpdateTime { get; set; }
		// A field, so that its members can be set in place
		public FileHeader m_stFileHeader;
		public FileHeader FileHeader
		{
			get { return m_stFileHeader; }
		}
	}
}
