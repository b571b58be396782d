using System;
using System.Linq;
using System.Text;

namespace EgSDB
{
	/// <summary>
	/// A record layout: its number and its tags in order, as AddRecordFormat writes it.
	/// </summary>
	public class SDBRecordFormat
	{
		public int Number { get; set; }
		public UInt16 TagCount { get; private set; }
		public bool Configure { get; set; }
		public SDBTagFormat[] Tags { get; private set; }

		// Bytes written for the layout: size, number, tag count, then name, type and size per tag
		public UInt16 Size
		{
			get { return (UInt16)(2 + 4 + 2 + Tags.Sum(t => t.Name.GetLength() + 2)); }
		}

		public void Init(byte byTagCount)
		{
			TagCount = byTagCount;
			Tags = new SDBTagFormat[byTagCount];
			Configure = false;
		}

		public void AddTags(UInt16 woIndex, string srName, byte byType, byte bySize)
		{
			Tags[woIndex] = new SDBTagFormat { Name = new SDBTagName(srName), Type = byType, Size = bySize };
		}
	}

	public class SDBTagFormat
	{
		public SDBTagName Name;
		public byte Type;
		public byte Size;

		public string GetName()
		{
			return Name.Name;
		}
	}

	/// <summary>
	/// A tag name as it is written: a length byte, then its Shift_JIS bytes, as the 20000 message
	/// carries it.
	/// </summary>
	public class SDBTagName
	{
		public readonly string Name;
		private readonly byte[] m_byData;

		public SDBTagName(string srName)
		{
			Name = srName;
			byte[] byName = Encoding.GetEncoding("Shift_JIS").GetBytes(srName);
			m_byData = new byte[byName.Length + 1];
			m_byData[0] = (byte)byName.Length;
			byName.CopyTo(m_byData, 1);
		}

		public byte[] GetBytes()
		{
			return m_byData;
		}

		public UInt16 GetLength()
		{
			return (UInt16)m_byData.Length;
		}
	}
}
