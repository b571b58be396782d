/*
 * Each test copies the sample edge folder to a new EdgeHome, starts EgSDB.exe as its own process
 * and drives it only from outside. It posts control and 20000/20001 messages to the service's
 * mailbox "EgSDB", posts data blocks to the collector's mailbox, and then checks the
 * SERVICE.EgSDB. tags, the reply tags and the bytes of the .SDB files. The messages used on the
 * service's mailbox are 101 (Stop), 102 (Start), 103 (Reset) and 104. A started process must be
 * stopped with 101 or left to EdgeHome.Dispose, which kills it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

/// <summary>
/// EgSDB.exe started as its own process on a copy of the sample edge folder, fed through the
/// collector's mailbox (dataset Line1: Int32 at 0 and 4, double at 8 and 16) and its own.
/// </summary>
public class EgSDBTests
{
	private const string Collector = "EgSDB.Collector";
	private const string Pfx = "SERVICE.EgSDB.";
	// 32-byte header, then the layout of Line1: 2+4+2 and per tag a length byte, name, type, size
	private const uint LayoutEnd = 32 + 75;
	/// <summary>
	/// Line1's names have 13, 11, 17 and 14 characters, so its layout is 8 + 16 + 14 + 20 + 17 = 75
	/// bytes. A record is a 2-byte size, the 4-byte format number and the 24-byte block, 30 bytes
	/// in all, so the first record ends at 107 + 30 = 137.
	/// </summary>
	private const uint RecordSize = 30;

	/// <summary>
	/// Builds the 24 bytes the dataset expects, in the machine's byte order. For example, Block(2)
	/// holds 2, 102, 22.5 and 1.25, so each block can be told apart in the file.
	/// </summary>
	private static byte[] Block(int inCounter)
	{
		return BitConverter.GetBytes(inCounter).Concat(BitConverter.GetBytes(100 + inCounter))
			.Concat(BitConverter.GetBytes(20.5 + inCounter)).Concat(BitConverter.GetBytes(1.25)).ToArray();
	}

	// A 20000 message: number, size, tag count + 2, the two reply tag names, then the tag names
	private static byte[] FormatMessage(byte byCount, params string[] arNames)
	{
		// The count byte is taken as given, not counted from the names, so a test can send a count
		// that does not match them. The size is filled in afterwards.
		List<byte> lsData = new List<byte>(BitConverter.GetBytes(20000)) { 0, 0, byCount };
		foreach (string srName in arNames)
		{
			lsData.Add((byte)srName.Length);
			lsData.AddRange(Encoding.ASCII.GetBytes(srName));
		}
		byte[] byData = lsData.ToArray();
		// The size counts the bytes after the 4-byte message number. For FormatMessage(1,
		// "T.Result", "T.Format") that is 2 + 1 + 9 + 9 = 21 of 25 bytes.
		BitConverter.GetBytes((UInt16)(byData.Length - 4)).CopyTo(byData, 4);
		return byData;
	}

	private static void StartReady(EdgeHome clEdge)
	{
		clEdge.StartEgSDB();
		// Status 1 together with FileCount 1 means the service is up and has opened its file. Run
		// must then match the AutoRun tag, so a test that sets AutoRun false waits for Run to be
		// false.
		Assert.True(EdgeHome.WaitFor(() => Equals(clEdge.Tag(Pfx + "Status"), (byte)1) && Equals(clEdge.Tag(Pfx + "FileCount"), 1)));
		WaitRun(clEdge, Equals(clEdge.Tag(Pfx + "AutoRun"), true));
	}

	// Run set and the service's mailbox empty: the server has taken Start's 202 or Reset's 203
	private static void WaitRun(EdgeHome clEdge, bool boRun)
	{
		// Without the empty-mailbox check, a block fed straight after Start could still be drained
		// as if collecting were stopped, because collecting changes only once the 202 is taken.
		Assert.True(EdgeHome.WaitFor(() => Equals(clEdge.Tag(Pfx + "Run"), boRun) && clEdge.Messages("EgSDB").Length == 0));
	}

	private static void Feed(EdgeHome clEdge, int inFirst, int inCount)
	{
		for (int i = inFirst; i < inFirst + inCount; i++)
		{
			clEdge.Post(Collector, 0, Block(i));
		}
	}

	private static void WaitAddPointer(EdgeHome clEdge, uint dwAddPointer)
	{
		// The last AddPointer read goes into the failure message, so a timeout shows how far the
		// file got.
		Assert.True(EdgeHome.WaitFor(() => Equals(clEdge.Tag(Pfx + "AddPointer"), dwAddPointer)), "AddPointer " + clEdge.Tag(Pfx + "AddPointer"));
	}

	private static void Stop(EdgeHome clEdge, System.Diagnostics.Process clProcess)
	{
		clEdge.Post("EgSDB", 101);
		// The process must end on its own within 15 seconds. Dispose would only kill one that is
		// still running.
		Assert.True(clProcess.WaitForExit(15000));
	}

	[Fact]
	public void StartCreatesItsSettingsAndFileThenResumesTheFileAtItsAddPointer()
	{
		using (EdgeHome clEdge = new EdgeHome())
		{
			System.Diagnostics.Process clProcess = clEdge.StartEgSDB();
			// AddPointer 32 means the new file holds only its header so far.
			Assert.True(EdgeHome.WaitFor(() => Equals(clEdge.Tag(Pfx + "Status"), (byte)1) && Equals(clEdge.Tag(Pfx + "AddPointer"), 32u)));
			// AutoRun: the service sends itself Start
			WaitRun(clEdge, true);
			// These three are the values the service sets when it creates its settings tags: 512
			// MiB per file, 4 GiB in all and no measure count.
			Assert.Equal(0x20000000L, clEdge.Tag(Pfx + "FragmentSize"));
			Assert.Equal(0x100000000L, clEdge.Tag(Pfx + "CapacitySize"));
			Assert.Equal(0, clEdge.Tag(Pfx + "MeasureCount"));
			// Only the first 16 bytes are checked: the ID at 0, HeadSize at 4 and AddPointer at
			// 12.
			byte[] byHeader = File.ReadAllBytes(Assert.Single(clEdge.SdbFiles())).Take(16).ToArray();
			Assert.Equal("SDB1", Encoding.ASCII.GetString(byHeader, 0, 4));
			Assert.Equal(32, BitConverter.ToUInt16(byHeader, 4));
			Assert.Equal(32u, BitConverter.ToUInt32(byHeader, 12));

			Feed(clEdge, 1, 1);
			WaitAddPointer(clEdge, LayoutEnd + RecordSize);
			Stop(clEdge, clProcess);

			// The restart reads AddPointer back from the file, not from the tag
			clEdge.SetTag(Pfx + "AddPointer", 7, 0u);
			// The AddPointer tag was set to 0 before this start. Getting 137 back, with still only
			// one file, shows that the service reopened the existing file.
			clEdge.StartEgSDB();
			WaitAddPointer(clEdge, LayoutEnd + RecordSize);
			Assert.Single(clEdge.SdbFiles());
			Assert.Equal(1, clEdge.Tag(Pfx + "FileCount"));
		}
	}

	[Fact]
	public void StartEndsWithInitEdgesErrorWhenAnIndicatorIsMissing()
	{
		using (EdgeHome clEdge = new EdgeHome())
		{
			File.Delete(Path.Combine(clEdge.Home, "tags", Pfx + "Live"));
			System.Diagnostics.Process clProcess = clEdge.StartEgSDB();
			Assert.True(clProcess.WaitForExit(15000));
			// The exit status is compared as a byte because a process exit status keeps only 8
			// bits, so -2 reads back as 254. No file exists because the service ends before it
			// creates one.
			Assert.Equal(unchecked((byte)-2), clProcess.ExitCode);
			Assert.Empty(clEdge.SdbFiles());
		}
	}

	[Fact]
	public void ControlMessagesStartResetAndStopAndEachCountsLiveUp()
	{
		using (EdgeHome clEdge = new EdgeHome())
		{
			clEdge.SetTag(Pfx + "AutoRun", 1, false);
			System.Diagnostics.Process clProcess = clEdge.StartEgSDB();
			Assert.True(EdgeHome.WaitFor(() => Equals(clEdge.Tag(Pfx + "FileCount"), 1)));
			// The pause leaves time for a Start that should not come, so Run false is not read too
			// early.
			Thread.Sleep(300);
			Assert.Equal(false, clEdge.Tag(Pfx + "Run"));
			uint dwLive = (uint)clEdge.Tag(Pfx + "Live");
			// Blocks fed while collecting is stopped are taken and not recorded
			Feed(clEdge, 1, 1);
			// The drained mailbox shows that the block was taken. The final checks show that it
			// was not written.
			Assert.True(EdgeHome.WaitFor(() => clEdge.Messages(Collector).Length == 0));

			clEdge.Post("EgSDB", 102);
			WaitRun(clEdge, true);
			Assert.Equal(dwLive + 1, clEdge.Tag(Pfx + "Live"));
			Feed(clEdge, 2, 1);
			WaitAddPointer(clEdge, LayoutEnd + RecordSize);
			dwLive = (uint)clEdge.Tag(Pfx + "Live");
			clEdge.Post("EgSDB", 103);
			WaitRun(clEdge, false);
			Assert.Equal(dwLive + 1, clEdge.Tag(Pfx + "Live"));
			Feed(clEdge, 3, 1);
			Assert.True(EdgeHome.WaitFor(() => clEdge.Messages(Collector).Length == 0));
			clEdge.Post("EgSDB", 104);
			// Message 104 leaves Run as it was, but it still counts Live up by one.
			Assert.True(EdgeHome.WaitFor(() => Equals(clEdge.Tag(Pfx + "Live"), dwLive + 2)));

			Stop(clEdge, clProcess);
			Assert.Equal((byte)0, clEdge.Tag(Pfx + "Status"));
			Assert.Equal(LayoutEnd + RecordSize, clEdge.Tag(Pfx + "AddPointer"));
			// Only Block(2), fed while collecting ran, is in the file, right after the first
			// record's 6-byte size and format number.
			Assert.Equal(Block(2), File.ReadAllBytes(clEdge.SdbFiles()[0]).Skip((int)LayoutEnd + 6).Take(24));
		}
	}

	[Fact]
	public void RecordLayoutIsWrittenOnceAndAnsweredThroughTheReplyTags()
	{
		using (EdgeHome clEdge = new EdgeHome())
		{
			StartReady(clEdge);
			Feed(clEdge, 1, 2);
			WaitAddPointer(clEdge, LayoutEnd + 2 * RecordSize);
			// The two blocks of the first layout get answers in EgSDB.SDB.Result0 and Format0,
			// with format number 0. No second pair of reply tags exists, and FormatNumber is now
			// 1, the next number to give out.
			Assert.Equal(1, clEdge.Tag("EgSDB.SDB.Result0"));
			Assert.Equal(0, clEdge.Tag("EgSDB.SDB.Format0"));
			Assert.Null(clEdge.Tag("EgSDB.SDB.Result1"));
			Assert.Equal(1, clEdge.Tag(Pfx + "FormatNumber"));

			byte[] byFile = File.ReadAllBytes(clEdge.SdbFiles()[0]).Take((int)LayoutEnd).ToArray();
			// Offset 32 is where the layout starts: its size of 75, format number 0 and 4 tags,
			// then each tag's length, name, type and size. Type 6 with size 4 is an Int32, and
			// type 11 with size 8 is a double.
			Assert.Equal(75, BitConverter.ToUInt16(byFile, 32));
			Assert.Equal(0, BitConverter.ToInt32(byFile, 34));
			Assert.Equal(4, BitConverter.ToUInt16(byFile, 38));
			Assert.Equal(13, byFile[40]);
			Assert.Equal("Line1.Counter", Encoding.ASCII.GetString(byFile, 41, 13));
			Assert.Equal(new byte[] { 6, 4 }, byFile.Skip(54).Take(2));
			Assert.Equal(new byte[] { 11, 8 }, byFile.Skip(88).Take(2));
			Assert.Equal(new byte[] { 14, (byte)'L' }, byFile.Skip(90).Take(2));
			Assert.Equal(new byte[] { 11, 8 }, byFile.Skip(105).Take(2));

			// The same layout again is answered with its number and not written
			clEdge.SetTag("T.Result", 6, 0);
			// T.Format is preset to 7 so that the answer of 0 shows up as a real write. A count of
			// 6 is the 4 tags plus the 2 reply names.
			clEdge.SetTag("T.Format", 6, 7);
			clEdge.Post("EgSDB", 20000, FormatMessage(6, "T.Result", "T.Format", "Line1.Counter", "Line1.Speed", "Line1.Temperature", "Line1.Pressure"));
			Assert.True(EdgeHome.WaitFor(() => Equals(clEdge.Tag("T.Result"), 1)));
			Assert.Equal(0, clEdge.Tag("T.Format"));
			Assert.Equal(LayoutEnd + 2 * RecordSize, clEdge.Tag(Pfx + "AddPointer"));
		}
	}

	[Fact]
	public void ShortOrMalformedLayoutMessagesGetNoAnswer()
	{
		using (EdgeHome clEdge = new EdgeHome())
		{
			clEdge.SetTag(Pfx + "AutoRun", 1, false);
			StartReady(clEdge);
			Thread.Sleep(300);
			clEdge.SetTag("T.Result", 6, 0);
			uint dwLive = (uint)clEdge.Tag(Pfx + "Live");
			// The first message gives a count of 1 although it carries two reply names. The second
			// gives a name length of 20 but has one byte after it. The third ends before any tag
			// count.
			clEdge.Post("EgSDB", 20000, FormatMessage(1, "T.Result", "T.Format"));
			clEdge.Post("EgSDB", 20000, FormatMessage(3, "T.Result", "T.Format").Concat(new byte[] { 20, (byte)'L' }).ToArray());
			clEdge.Post("EgSDB", 20000, new byte[] { 0x20, 0x4E, 0, 0, 2, 0 });
			// Live rising by 3 shows that all three messages were taken. T.Result staying 0 and
			// AddPointer staying 32 show that none of them was answered or written.
			Assert.True(EdgeHome.WaitFor(() => Equals(clEdge.Tag(Pfx + "Live"), dwLive + 3)));
			Assert.Equal(0, clEdge.Tag("T.Result"));
			Assert.Equal(32u, clEdge.Tag(Pfx + "AddPointer"));
		}
	}

	[Fact]
	public void RecordsAreAppendedAtAddPointerAndMeasureCountCountsDown()
	{
		using (EdgeHome clEdge = new EdgeHome())
		{
			StartReady(clEdge);
			// With 2 left, three records count MeasureCount down to 0. The third record is still
			// written.
			clEdge.SetTag(Pfx + "MeasureCount", 6, 2);
			Feed(clEdge, 1, 3);
			WaitAddPointer(clEdge, LayoutEnd + 3 * RecordSize);
			Assert.Equal(0, clEdge.Tag(Pfx + "MeasureCount"));
			Assert.True((double)clEdge.Tag(Pfx + "TotalRecTime") > 0);

			byte[] byFile = File.ReadAllBytes(clEdge.SdbFiles()[0]).Take((int)(LayoutEnd + 3 * RecordSize)).ToArray();
			for (int i = 0; i < 3; i++)
			{
				int inAt = (int)(LayoutEnd + i * RecordSize);
				// Each record starts with its own size of 30 and format number 0, then holds the
				// block as it was fed.
				Assert.Equal(RecordSize, BitConverter.ToUInt16(byFile, inAt));
				Assert.Equal(0, BitConverter.ToInt32(byFile, inAt + 2));
				Assert.Equal(Block(i + 1), byFile.Skip(inAt + 6).Take(24));
			}
		}
	}

	[Fact]
	public void ShortRecordMessagesAndSizeZeroAreIgnored()
	{
		using (EdgeHome clEdge = new EdgeHome())
		{
			StartReady(clEdge);
			Feed(clEdge, 1, 1);
			WaitAddPointer(clEdge, LayoutEnd + RecordSize);
			uint dwLive = (uint)clEdge.Tag(Pfx + "Live");
			// The first 20001 message declares 30 bytes but carries far fewer. The second declares
			// size 0. Live shows that both were taken, and the unchanged AddPointer shows that
			// neither was written.
			clEdge.Post("EgSDB", 20001, new byte[] { 0x21, 0x4E, 0, 0, 30, 0, 0, 0, 0 });
			clEdge.Post("EgSDB", 20001, new byte[] { 0x21, 0x4E, 0, 0, 0, 0, 0, 0, 0, 0, 1, 2 });
			Assert.True(EdgeHome.WaitFor(() => Equals(clEdge.Tag(Pfx + "Live"), dwLive + 2)));
			Assert.Equal(LayoutEnd + RecordSize, clEdge.Tag(Pfx + "AddPointer"));
		}
	}

	[Fact]
	public void FullFilesRollOverAndTheOldestIsDeletedPastCapacity()
	{
		using (EdgeHome clEdge = new EdgeHome())
		{
			// Six records fit in a 300-byte file; two files fill the capacity
			clEdge.SetTag(Pfx + "FragmentSize", 8, 300L);
			// In a 300-byte file, 107 + 6 × 30 = 287 bytes fit. The seventh record would reach
			// 317, so it starts a second file.
			clEdge.SetTag(Pfx + "CapacitySize", 8, 600L);
			StartReady(clEdge);
			string srFirst = clEdge.SdbFiles()[0];
			// The test later takes SdbFiles()[1] as the newer file, so it relies on name order.
			// The waits of over a second come before each rollover.
			Thread.Sleep(1100);
			Feed(clEdge, 1, 7);
			Assert.True(EdgeHome.WaitFor(() => Equals(clEdge.Tag(Pfx + "FileCount"), 2) && Equals(clEdge.Tag(Pfx + "AddPointer"), LayoutEnd + RecordSize)));
			Assert.Equal(2, clEdge.SdbFiles().Length);
			// Two files of 300 bytes use up the full capacity of 600.
			Assert.Equal(0L, clEdge.Tag(Pfx + "CapacityFreeSize"));
			// Free space is taken before each write, here before the new file's layout
			Assert.Equal(300L - 32, clEdge.Tag(Pfx + "FileFreeSize"));

			Thread.Sleep(1100);
			// The second file already holds block 7 at 137. Blocks 8 to 12 fill it to 287, so
			// block 13 starts a third file, and the first file is deleted to stay within capacity.
			Feed(clEdge, 8, 6);
			Assert.True(EdgeHome.WaitFor(() => !File.Exists(srFirst) && Equals(clEdge.Tag(Pfx + "AddPointer"), LayoutEnd + RecordSize)));
			Assert.Equal(2, clEdge.Tag(Pfx + "FileCount"));
			// FormatNumber stays 1 because writing the same layout into a new file does not create
			// a new format.
			Assert.Equal(1, clEdge.Tag(Pfx + "FormatNumber"));

			// The new file carries the format number and holds the layout again before its record
			byte[] byFile = File.ReadAllBytes(clEdge.SdbFiles()[1]);
			// Offset 8 of the header holds the format number, 1 here. The layout follows at 32,
			// and Block(13) is the new file's first record.
			Assert.Equal(1, BitConverter.ToInt32(byFile, 8));
			Assert.Equal(75, BitConverter.ToUInt16(byFile, 32));
			Assert.Equal(Block(13), byFile.Skip((int)LayoutEnd + 6).Take(24));
		}
	}
}
