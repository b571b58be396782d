// Stand-in for the edge server: its state kept as files in one folder (EDGE_HOME), so that the
// services, a test and a shell share it.
//   tags/<name>       one tag a file: type code, value and address, a line each
//   services/<name>   Mailbox=, In=, Out= and Collector=<mailbox> <dataset> lines, lists in order
//   datasets/<name>   one "<tag> <byte offset>" line a tag, in order
//   mbox/<name>/      one message a file, <order>_<message number>_<sender>, holding its bytes
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace egapiWrap
{
	public class EdgeStore
	{
		// Tag types by type code: 1 bool, 3 byte, 6 Int32, 7 UInt32, 8 Int64, 11 double.
		private static readonly Type[] m_arTypes = { null, typeof(bool), null, typeof(byte), null, null, typeof(Int32), typeof(UInt32), typeof(Int64), null, null, typeof(double) };
		private static readonly object m_obSendLock = new object();
		private static long m_loLastOrder;
		private readonly string m_srHome;

		public EdgeStore(string srHome)
		{
			m_srHome = srHome ?? "";
		}

		public int CreateTag(string srName, ushort woType, string srAddress)
		{
			if (woType >= m_arTypes.Length || m_arTypes[woType] == null)
			{
				return 1;
			}
			WriteText(Path.Combine(m_srHome, "tags", srName), woType + "\n" + Format(Convert.ChangeType(0, m_arTypes[woType])) + "\n" + srAddress + "\n");
			return 0;
		}

		// Gives the value boxed in the tag's own type.
		public int ReadTag(string srName, out object obValue, out ushort woType, out string srAddress)
		{
			obValue = null;
			woType = 0;
			srAddress = "";
			string[] arLines = ReadLines(Path.Combine(m_srHome, "tags", srName));
			if (arLines == null || arLines.Length < 2 || !ushort.TryParse(arLines[0], out woType) || woType >= m_arTypes.Length || m_arTypes[woType] == null)
			{
				return 1;
			}
			Type tyTag = m_arTypes[woType];
			string srValue = arLines[1].Trim();
			obValue = tyTag == typeof(bool) ? (object)(srValue == "1" || srValue.Equals("true", StringComparison.OrdinalIgnoreCase)) : Convert.ChangeType(srValue, tyTag, CultureInfo.InvariantCulture);
			srAddress = arLines.Length > 2 ? arLines[2] : "";
			return 0;
		}

		// Converts the value to the tag's type.
		public int WriteTag(string srName, object obValue)
		{
			object obOld;
			ushort woType;
			string srAddress;
			if (ReadTag(srName, out obOld, out woType, out srAddress) != 0)
			{
				return 1;
			}
			try
			{
				obValue = Convert.ChangeType(obValue, m_arTypes[woType], CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				return 2;
			}
			WriteText(Path.Combine(m_srHome, "tags", srName), woType + "\n" + Format(obValue) + "\n" + srAddress + "\n");
			return 0;
		}

		// The value's byte count; a bit has size 0.
		public static ushort SizeOf(ushort woType)
		{
			return (ushort)(m_arTypes[woType] == typeof(bool) ? 0 : Marshal.SizeOf(m_arTypes[woType]));
		}

		// The lines of a service or dataset definition split at their first separator, or null.
		public List<string[]> ReadDefinition(string srKind, string srName, char chSeparator)
		{
			string[] arLines = string.IsNullOrEmpty(srName) ? null : ReadLines(Path.Combine(m_srHome, srKind, srName));
			if (arLines == null)
			{
				return null;
			}
			return arLines.Where(l => l.Trim().Length > 0).Select(l => l.Trim().Split(new[] { chSeparator }, 2)).ToList();
		}

		public string[] ServiceNames()
		{
			string srDir = Path.Combine(m_srHome, "services");
			return Directory.Exists(srDir) ? Directory.GetFiles(srDir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray() : new string[0];
		}

		// Written under a temporary name and renamed, so that no reader sees half a message.
		public int Send(string srMbox, string srSender, int inMsgNo, byte[] byData)
		{
			string srDir = Path.Combine(m_srHome, "mbox", srMbox);
			Directory.CreateDirectory(srDir);
			string srTemp = Path.Combine(srDir, "." + Guid.NewGuid().ToString("N"));
			File.WriteAllBytes(srTemp, byData ?? new byte[0]);
			lock (m_obSendLock)
			{
				// Nanoseconds since 1970, as `date +%s%N` gives them in a shell.
				long loOrder = Math.Max((DateTime.UtcNow - new DateTime(1970, 1, 1)).Ticks * 100, m_loLastOrder + 1);
				string srFile;
				while (File.Exists(srFile = Path.Combine(srDir, loOrder.ToString("D19") + "_" + inMsgNo + "_" + srSender)))
				{
					loOrder++;
				}
				File.Move(srTemp, srFile);
				m_loLastOrder = loOrder;
			}
			return 0;
		}

		// Takes the oldest message, or gives 1 once the timeout passes.
		public int Receive(string srMbox, ref string srSender, ref int inMsgNo, ref byte[] byData, int inTimeoutMs)
		{
			string srDir = Path.Combine(m_srHome, "mbox", srMbox ?? "");
			DateTime dtEnd = DateTime.UtcNow.AddMilliseconds(inTimeoutMs);
			for (; ; )
			{
				string srFile = Directory.Exists(srDir) ? Directory.GetFiles(srDir).Select(Path.GetFileName).Where(n => !n.StartsWith(".")).OrderBy(n => n, StringComparer.Ordinal).FirstOrDefault() : null;
				if (srFile != null)
				{
					string[] arParts = srFile.Split(new[] { '_' }, 3);
					byData = File.ReadAllBytes(Path.Combine(srDir, srFile));
					File.Delete(Path.Combine(srDir, srFile));
					inMsgNo = int.Parse(arParts[1]);
					srSender = arParts.Length > 2 ? arParts[2] : "";
					return 0;
				}
				if (DateTime.UtcNow >= dtEnd)
				{
					return 1;
				}
				Thread.Sleep(10);
			}
		}

		private static string Format(object obValue)
		{
			if (obValue is bool)
			{
				return (bool)obValue ? "1" : "0";
			}
			return obValue is double ? ((double)obValue).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(obValue, CultureInfo.InvariantCulture);
		}

		private static string[] ReadLines(string srPath)
		{
			return File.Exists(srPath) ? File.ReadAllText(srPath).Split('\n') : null;
		}

		private static void WriteText(string srPath, string srText)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(srPath));
			string srTemp = Path.Combine(Path.GetDirectoryName(srPath), "." + Guid.NewGuid().ToString("N"));
			File.WriteAllText(srTemp, srText);
			if (File.Exists(srPath))
			{
				File.Replace(srTemp, srPath, null);
			}
			else
			{
				File.Move(srTemp, srPath);
			}
		}
	}
}
