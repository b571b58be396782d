/*
 * Stores collected records in a rotating set of memory-mapped files under StorePath. Each file is
 * named by timestamp and is FragmentSize bytes, and the oldest files are deleted to keep the whole
 * set within CapacitySize. InitEdge registers MsgHandler, reads and creates the module's tags, and
 * starts ThreadCollector. ThreadCollector drains the first collector mailbox, sends a format
 * message built from the dataset's tag list on the first receipt, then a record message for each
 * receipt, all to this service's own mailbox. MsgHandler consumes those messages: a format is
 * matched against m_Record by tag names or written as a new block, and a record is appended at the
 * current file's AddPointer, rolling to a new file when it would not fit. OpenFile must have run
 * before any format or record arrives, since those paths index the last list entry and write
 * through the open view.
 */
using RTedge;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace EgSDB
{
	// SDB Manager
	public class SDBManeger
	{
		/// <summary>
		/// Type codes handed to EgTagCreateEx for the tags this class creates; each constant is
		/// used only as that argument.
		/// </summary>
		private const ushort TYPE_BOOL = 1;
		private const ushort TYPE_INT = 6;
		private const ushort TYPE_UINT32 = 7;
		private const ushort TYPE_LONG = 8;
		private const ushort TYPE_DBL = 11;
		private EgSDBIndName m_clIndName;
		private EgSDBIndVal m_clIndVal;
		private EgSDBTagName m_clTagName;
		private EgSDBTagVal m_clTagVal;
		private string ServiceRealName = "EgSDB";
		private string m_srMyName = "";
		/// <summary>
		/// The mapping and view of the current file; every header and body write goes through
		/// m_SDBView, so only one file is open at a time and DisposeMmf clears both.
		/// </summary>
		private MemoryMappedFile m_SDBMmf;
		private MemoryMappedViewStream m_SDBView;
		edge_API m_EgApi;
		/// <summary>
		/// Known files, oldest first: CreateList sorts by last write time and new files are
		/// appended. Index 0 is what DeleteFile removes and the last entry is the file being
		/// written.
		/// </summary>
		private List<SDBItem> m_SDBList;
		/// <summary>
		/// Registered record formats; Configure marks whether a format's definition is already in
		/// the current file, and CloseFile clears it for all of them so the next file gets its own
		/// copies.
		/// </summary>
		private List<SDBRecordFormat> m_Record;
		private string m_srStorePath;
		private long m_loFragmentSize;
		private long m_loCapacitySize;
		private System.Threading.CancellationTokenSource m_thCollectorTS;
		/// <summary>
		/// Suffix for the response and format-number tag names created per dbCreateFormat call, so
		/// each request polls its own pair of tags.
		/// </summary>
		private UInt32 m_dwCreateCount;
		/// <summary>
		/// Format number returned by the last successful dbCreateFormat; dbInsertBinary stamps it
		/// into every record.
		/// </summary>
		private int m_inTagFormatVal;
		/// <summary>
		/// Names, dataset offsets and sizes of the collector's tags in dataset order, filled by
		/// dbCreateFormat and used by dbInsertBinary to cut each value out of a received block;
		/// m_woTagDataSize is the sum of the sizes.
		/// </summary>
		private List<String> m_lsTagName;
		private List<UInt16> m_lsTagOffs;
		private List<UInt16> m_lsTagSize;
		private UInt16 m_woTagDataSize;
		public int fnGetLastErr()
		{
			// Holds the code InitEdge stored on its first failing step.
			return m_clTagVal.m_inLastErr;
		}
		public bool fnGetAutoRun()
		{
			return m_clTagVal.m_boAutoRun;
		}

		public string StorePath
		{
			get { return m_srStorePath; }
			// Creates the folder when missing, so assigning a path is enough before CreateList
			// enumerates it.
			set
			{
				m_srStorePath = value;
				if (!Directory.Exists(m_srStorePath))
				{
					Directory.CreateDirectory(m_srStorePath);
				}
			}
		}
		public long FragmentSize
		{
			get { return m_loFragmentSize; }
			set { m_loFragmentSize = value; }
		}
		public long CapacitySize
		{
			get { return m_loCapacitySize; }
			set { m_loCapacitySize = value; }
		}
		/// <summary>
		/// Selects the capacity rule in DeleteFile: ChangeFile needs strictly positive free
		/// capacity because another file is about to be created, while ExitContainer accepts zero.
		/// </summary>
		public enum CloseFileFactor
		{
			ChangeFile, // 他のファイルに変更
			ExitContainer, // コンテナ終了
		}
		// Constructor
		public SDBManeger(string srMyName)
		{
			// Only builds in-memory helpers; nothing touches the framework until InitEdge runs.
			m_srMyName = srMyName;
			m_SDBList = new List<SDBItem>();
			m_Record = new List<SDBRecordFormat>();
			m_EgApi = new edge_API();
			m_clIndName = new EgSDBIndName(srMyName);
			m_clIndVal = new EgSDBIndVal();
			m_clTagName = new EgSDBTagName(srMyName);
			m_clTagVal = new EgSDBTagVal();
		}

		~SDBManeger()
		{
			// Releases the mapping and runs the full shutdown if the object is collected before
			// ExitEdge was called.
			DisposeMmf();
			ExitEdge();
		}

		private SDBItem GetSDBItem(string srFilePath)
		{
			// Snapshot of name, length and last write time taken at call time; FileSize is never
			// refreshed afterwards, and GetCapacityFreeSize sums these snapshots.
			FileInfo fileInfo = new FileInfo(srFilePath);
			return new SDBItem
			{
				FileName = fileInfo.Name,
				FileSize = fileInfo.Length,
				UpdateTime = fileInfo.LastWriteTime,
			};
		}
		// Message Handler
		private int MsgHandler(string senderName, int messNo, byte[] paramArray)
		{
			// Registered as the instance message handler in InitEdge; every message bumps and
			// publishes the Live counter first, then the number selects the action, and 0 is
			// returned in every case.
			int inRet;
			byte byLen;
			object obValue = new Object();
			Stopwatch Sw = new Stopwatch();
			ushort woArrayOfs;
			bool boLoop;
			m_clIndVal.m_dwLive++;
			m_EgApi.EgTagWrite(m_clIndName.Live, m_clIndVal.m_dwLive);

			switch (messNo)
			{
				// Acts only on a change of state, publishing Run and posting 202 to this service's
				// own mailbox.
				case 102: // Start
					if (m_clIndVal.m_boRun == false)
					{
						m_clIndVal.m_boRun = true;
						m_EgApi.EgTagWrite(m_clIndName.Run, m_clIndVal.m_boRun);
						StartCollector();
					}
					break;
				// Stop also calls ExitEdge whether or not it was running, which ends the process.
				case 101: // Stop
					if (m_clIndVal.m_boRun == true)
					{
						m_clIndVal.m_boRun = false;
						m_EgApi.EgTagWrite(m_clIndName.Run, m_clIndVal.m_boRun);
						StopCollector();
					}
					ExitEdge();
					break;
				// Reset stops like Stop but keeps the process alive.
				case 103: // Reset
					if (m_clIndVal.m_boRun == true)
					{
						m_clIndVal.m_boRun = false;
						m_EgApi.EgTagWrite(m_clIndName.Run, m_clIndVal.m_boRun);
						StopCollector();
					}
					break;
				// Parses the message dbCreateFormat builds. After the 4-byte message number and
				// 2-byte size come a count byte (tag count plus two), then length-prefixed names
				// of the response tag, the format-number tag and each dataset tag. A truncated
				// field breaks out without writing any response, so the waiting dbCreateFormat
				// times out.
				case (int)SDBMsgNo.CreateFormat: // Create Format of SDB Play
					int dwParam;
					string srTagResponse = "";
					string srTagFormatNumber = "";
					const string encoding = "Shift_JIS";
					object tmpType = new Object();
					object tmpSize = new Object();
					woArrayOfs = 6;
					SDBRecordFormat tmpRecFormat = new SDBRecordFormat();

					// A count below 2 cannot cover the two response tag names.
					if (!HasBytes(paramArray, woArrayOfs, 1) || paramArray[woArrayOfs] < 2)
					{
						break;
					}
					// Example: three dataset tags arrive as count 5, giving a format of 3 tags.
					tmpRecFormat.Init((byte)(paramArray[woArrayOfs] - 2));
					// Provisional number is the current file's header FormatNumber, which
					// AddRecordFormat advances once the format is registered; this needs an open
					// file.
					tmpRecFormat.Number = m_SDBList[m_SDBList.Count - 1].FileHeader.FormatNumber;
					woArrayOfs++;
					if (!HasBytes(paramArray, woArrayOfs, 1))
					{
						break;
					}
					byLen = paramArray[woArrayOfs];
					woArrayOfs++;
					if (!HasBytes(paramArray, woArrayOfs, byLen))
					{
						break;
					}
					srTagResponse = Encoding.GetEncoding(encoding).GetString(paramArray, woArrayOfs, byLen);
					woArrayOfs += byLen;
					if (!HasBytes(paramArray, woArrayOfs, 1))
					{
						break;
					}
					byLen = paramArray[woArrayOfs];
					woArrayOfs++;
					if (!HasBytes(paramArray, woArrayOfs, byLen))
					{
						break;
					}
					srTagFormatNumber = Encoding.GetEncoding(encoding).GetString(paramArray, woArrayOfs, byLen);
					woArrayOfs += byLen;
					boLoop = true;
					for (int inCountTag = 0; inCountTag < tmpRecFormat.TagCount; inCountTag++)
					{
						if (!HasBytes(paramArray, woArrayOfs, 1))
						{
							boLoop = false;
							break;
						}
						byLen = paramArray[woArrayOfs];
						woArrayOfs++;
						if (!HasBytes(paramArray, woArrayOfs, byLen))
						{
							boLoop = false;
							break;
						}
						string tmpName = Encoding.GetEncoding(encoding).GetString(paramArray, woArrayOfs, byLen);
						// Type and Size come from the framework's tag properties; the casts
						// require both to be boxed UInt16 and keep only the low byte.
						GetTagProperty(tmpName, "Type", ref tmpType);
						GetTagProperty(tmpName, "Size", ref tmpSize);
						tmpRecFormat.AddTags((UInt16)inCountTag, tmpName, (byte)(UInt16)tmpType, (byte)(UInt16)tmpSize);
						woArrayOfs += byLen;
					}
					if (boLoop == false)
					{
						break;
					}
					// Looks for a registered format with the same tag count and the same names in
					// the same order; types and sizes are not compared.
					boLoop = false;
					dwParam = 0;
					foreach (SDBRecordFormat item in m_Record)
					{
						if (item.TagCount == tmpRecFormat.TagCount)
						{
							boLoop = true;
							for (int inCountTag = 0; inCountTag < item.Tags.Length; inCountTag++)
							{
								if (item.Tags[inCountTag].GetName() != tmpRecFormat.Tags[inCountTag].GetName())
								{
									boLoop = false;
									break;
								}
							}
							if (boLoop == true)
							{
								// A match whose layout is not configured in the current file is
								// written into it again under its own number, not registered a
								// second time; a configured match replies 1 with no write.
								if (item.Configure == false)
								{
									AddRecordFormat(item, false);
									item.Configure = true;
								}
								tmpRecFormat.Number = item.Number;
								dwParam = 1;
								break;
							}
						}
					}
					// No match: register the format, which writes it into the current file and
					// advances the header counter; AddRecordFormat returns 0 in every path, so the
					// reply is 1.
					if (boLoop == false)
					{
						inRet = AddRecordFormat(tmpRecFormat);
						if (inRet == 0)
						{
							dwParam = 1;
						}
						else
						{
							dwParam = inRet;
						}
					}
					// The value 1 ends dbCreateFormat's polling as success, and the second tag
					// carries the matched or newly assigned number.
					m_EgApi.EgTagWrite(srTagResponse, dwParam);
					m_EgApi.EgTagWrite(srTagFormatNumber, tmpRecFormat.Number);
					break;
				// Appends one record from dbInsertBinary's message. While MeasureCount is
				// positive, the work is timed, the milliseconds are added to TotalRecTime and
				// MeasureCount is decremented, so setting it to N measures the next N messages.
				case (int)SDBMsgNo.InsertBinary: // Add Record
					m_EgApi.EgTagRead(m_clTagName.MeasureCount, ref obValue, false);
					m_clTagVal.m_inMeasureCount = (Int32)obValue;
					m_EgApi.EgTagRead(m_clTagName.TotalRecTime, ref obValue, false);
					m_clTagVal.m_doTotalRecTime = (Double)obValue;
					if (0 < m_clTagVal.m_inMeasureCount)
					{
						Sw.Start();
					}
					UInt16 woSize = 0;
					boLoop = true;
					// 10 bytes is the smallest message holding the message number, the size field
					// and the format number.
					if (paramArray.Length < 10)
					{
						boLoop = false;
					}
					if (boLoop == true)
					{
						woArrayOfs = 4;
						// The size at offset 4 counts from that offset to the message end, so the
						// stored record is the size field, the format number and the tag data.
						woSize = BitConverter.ToUInt16(paramArray, woArrayOfs);
						if (woSize == 0)
						{
							boLoop = false;
						}
					}
					if (boLoop == true)
					{
						if (!HasBytes(paramArray, 4, woSize))
						{
							boLoop = false;
						}
					}
					if (boLoop == true)
					{
						AddRecord(paramArray, 4, woSize);
					}
					// Messages dropped as malformed still count toward the timing and the
					// MeasureCount decrement.
					if (0 < m_clTagVal.m_inMeasureCount)
					{
						Sw.Stop();
						m_clTagVal.m_doTotalRecTime += Sw.Elapsed.TotalMilliseconds;
						m_EgApi.EgTagWrite(m_clTagName.TotalRecTime, m_clTagVal.m_doTotalRecTime);
						m_clTagVal.m_inMeasureCount--;
						m_EgApi.EgTagWrite(m_clTagName.MeasureCount, m_clTagVal.m_inMeasureCount);
					}
					break;
				case 104: // Service Number
					break;
			}
			return 0;
		}
		private static bool HasBytes(byte[] byData, int inOffset, int inCount)
		{
			// Bounds check for parsing; the long sum avoids int overflow, and a null array or
			// negative argument gives false.
			return byData != null && inOffset >= 0 && inCount >= 0 && (long)inOffset + inCount <= byData.Length;
		}
		// Create MemoryMappedFile
		private int CreateMmf(string srFilePath)
		{
			// Opens or creates the file and maps it with capacity FragmentSize, so a new or
			// shorter file is extended to that size; the file name doubles as the map name.
			m_SDBMmf = MemoryMappedFile.CreateFromFile(srFilePath, FileMode.OpenOrCreate, Path.GetFileName(srFilePath), FragmentSize);
			if (m_SDBMmf == null)
			{
				return (int)SDBErr.OpenFile;
			}
			m_SDBView = m_SDBMmf.CreateViewStream();
			if (m_SDBView == null)
			{
				DisposeMmf();
				return (int)SDBErr.OpenFile;
			}
			return 0;
		}
		// Dispose MemoryMappedFile
		private int DisposeMmf()
		{
			// Clears both handles so it can run repeatedly, from CloseFile, the finalizer or a
			// failed CreateMmf.
			if (m_SDBMmf != null)
			{
				m_SDBMmf.Dispose();
				m_SDBMmf = null;
			}
			if (m_SDBView != null)
			{
				m_SDBView.Dispose();
				m_SDBView = null;
			}
			return 0;
		}
		public int InitEdge()
		{
			// Order matters: tag names depend on ServiceRealName from EgInit, indicator tags are
			// read before this module's tags are created, settings come next, and the collector
			// starts last. The first failing step's code is kept in m_inLastErr and returned;
			// success publishes Status 1.
			int inRet;
			//Initialize EGSFW
			{
				// Default Value Settin
				edge_API.EDGECONFIG EgConfigure = m_EgApi.EDGE_CONFIG_DEFAULT;
				// MsgHandler receives the framework's messages, including the format and record
				// messages this class posts to its own mailbox.
				EgConfigure.mInstMessFunc = new RTedge.edge_API.InstanceMessageHandler(MsgHandler);
				if ((inRet = m_EgApi.EgInit(EgConfigure)) != 0)
				{
					m_clTagVal.m_inLastErr = inRet;
					return inRet;
				}
				// Keeps the default name unless the framework supplies a non-empty one.
				if (m_EgApi.EGFW.ServiceRealName != null && m_EgApi.EGFW.ServiceRealName.Length > 0)
				{
					ServiceRealName = m_EgApi.EGFW.ServiceRealName;
				}
			}
			m_clIndName.ReSetEgSDBIndName(ServiceRealName);
			m_clTagName.ReSetEgSDBTagName(ServiceRealName);
			// モジュールの状態読み込み
			inRet = fnReadIndVal();
			if (inRet != 0)
			{
				m_clTagVal.m_inLastErr = inRet;
				return inRet;
			}
			// 作成タグの生成
			inRet = fnCreateTagVal();
			if (inRet != 0)
			{
				m_clTagVal.m_inLastErr = inRet;
				return inRet;
			}
			// 保存タグの読み込み
			inRet = fnReadTagVal();
			if (inRet != 0)
			{
				m_clTagVal.m_inLastErr = inRet;
				return inRet;
			}

			m_thCollectorTS = new System.Threading.CancellationTokenSource();
			var token = m_thCollectorTS.Token;
			// Not awaited: the collector loop runs on a pool thread until ExitEdge cancels the
			// token.
			ThreadCollector(token);
			m_clIndVal.m_byStatus = 1;
			m_EgApi.EgTagWrite(m_clIndName.Status, m_clIndVal.m_byStatus);
			return 0;
		}
		private int fnReadIndVal()
		{
			// Reads the four indicator tags in order; they are only read, never created here, so
			// any read failure is logged and stops initialisation with IndicatorNotConfig. The
			// casts expect byte, bool, bool and UInt32 values.
			int inRet = 0;
			object value = new Object();
			string srDesc = "";

			srDesc = "TagRead " + m_clIndName.Status;
			inRet = m_EgApi.EgTagRead(m_clIndName.Status, ref value, false);
			if (inRet == (int)RTedge.EgFwCode.EG_EOK)
			{
				m_clIndVal.m_byStatus = (byte)value;
			}
			else
			{
				edge_FW._C_EgFW_PrintLog(ServiceRealName, edge_FW.EG_LOG_ERR, "Failed: " + srDesc + " 0x" + inRet.ToString("X8"));
				return (int)SDBErr.IndicatorNotConfig;
			}
			srDesc = "TagRead " + m_clIndName.Error;
			inRet = m_EgApi.EgTagRead(m_clIndName.Error, ref value, false);
			if (inRet == (int)RTedge.EgFwCode.EG_EOK)
			{
				m_clIndVal.m_boError = (bool)value;
			}
			else
			{
				edge_FW._C_EgFW_PrintLog(ServiceRealName, edge_FW.EG_LOG_ERR, "Failed: " + srDesc + " 0x" + inRet.ToString("X8"));
				return (int)SDBErr.IndicatorNotConfig;
			}
			srDesc = "TagRead " + m_clIndName.Run;
			inRet = m_EgApi.EgTagRead(m_clIndName.Run, ref value, false);
			if (inRet == (int)RTedge.EgFwCode.EG_EOK)
			{
				m_clIndVal.m_boRun = (bool)value;
			}
			else
			{
				edge_FW._C_EgFW_PrintLog(ServiceRealName, edge_FW.EG_LOG_ERR, "Failed: " + srDesc + " 0x" + inRet.ToString("X8"));
				return (int)SDBErr.IndicatorNotConfig;
			}
			srDesc = "TagRead " + m_clIndName.Live;
			inRet = m_EgApi.EgTagRead(m_clIndName.Live, ref value, false);
			if (inRet == (int)RTedge.EgFwCode.EG_EOK)
			{
				m_clIndVal.m_dwLive = (UInt32)value;
			}
			else
			{
				edge_FW._C_EgFW_PrintLog(ServiceRealName, edge_FW.EG_LOG_ERR, "Failed: " + srDesc + " 0x" + inRet.ToString("X8"));
				return (int)SDBErr.IndicatorNotConfig;
			}
			return inRet;
		}
		private int fnCreateTagVal()
		{
			// Creates the eight status tags this module publishes, returning TagCreate on the
			// first failure. An exception is only logged as a warning, and the last framework
			// code, possibly EG_EOK, is returned.
			int inRet = 0;
			object value = new Object();
			string srDesc = "";

			try
			{
				// 最終エラーコードタグ LastErr
				srDesc = "TagCreate " + m_clTagName.LastErr;
				inRet = m_EgApi.EgTagCreateEx(
					m_clTagName.LastErr,
					TYPE_INT,
					"",
					""
					);
				if (inRet != (int)RTedge.EgFwCode.EG_EOK)
				{
					edge_FW._C_EgFW_PrintLog(ServiceRealName, edge_FW.EG_LOG_ERR, "Failed: " + srDesc + " 0x" + inRet.ToString("X8"));
					return (int)SDBErr.TagCreate;
				}
				// Publishes the current error code straight away; the write result is not checked.
				inRet = m_EgApi.EgTagWrite(m_clTagName.LastErr, m_clTagVal.m_inLastErr);

				// 現ファイル空き容量 FileFreeSize
				srDesc = "TagCreate " + m_clTagName.FileFreeSize;
				inRet = m_EgApi.EgTagCreateEx(
					m_clTagName.FileFreeSize,
					TYPE_LONG,
					"",
					""
					);
				if (inRet != (int)RTedge.EgFwCode.EG_EOK)
				{
					edge_FW._C_EgFW_PrintLog(ServiceRealName, edge_FW.EG_LOG_ERR, "Failed: " + srDesc + " 0x" + inRet.ToString("X8"));
					return (int)SDBErr.TagCreate;
				}

				// X FormatNumber
				srDesc = "TagCreate " + m_clTagName.FormatNumber;
				inRet = m_EgApi.EgTagCreateEx(
					m_clTagName.FormatNumber,
					TYPE_INT,
					"",
					""
					);
				if (inRet != (int)RTedge.EgFwCode.EG_EOK)
				{
					edge_FW._C_EgFW_PrintLog(ServiceRealName, edge_FW.EG_LOG_ERR, "Failed: " + srDesc + " 0x" + inRet.ToString("X8"));
					return (int)SDBErr.TagCreate;
				}

				// X AddPointer
				srDesc = "TagCreate " + m_clTagName.AddPointer;
				inRet = m_EgApi.EgTagCreateEx(
					m_clTagName.AddPointer,
					TYPE_UINT32,
					"",
					""
					);
				if (inRet != (int)RTedge.EgFwCode.EG_EOK)
				{
					edge_FW._C_EgFW_PrintLog(ServiceRealName, edge_FW.EG_LOG_ERR, "Failed: " + srDesc + " 0x" + inRet.ToString("X8"));
					return (int)SDBErr.TagCreate;
				}

				// X FileCount
				srDesc = "TagCreate " + m_clTagName.FileCount;
				inRet = m_EgApi.EgTagCreateEx(
					m_clTagName.FileCount,
					TYPE_INT,
					"",
					""
					);
				if (inRet != (int)RTedge.EgFwCode.EG_EOK)
				{
					edge_FW._C_EgFW_PrintLog(ServiceRealName, edge_FW.EG_LOG_ERR, "Failed: " + srDesc + " 0x" + inRet.ToString("X8"));
					return (int)SDBErr.TagCreate;
				}

				// X CapacityFreeSize
				srDesc = "TagCreate " + m_clTagName.CapacityFreeSize;
				inRet = m_EgApi.EgTagCreateEx(
					m_clTagName.CapacityFreeSize,
					TYPE_LONG,
					"",
					""
					);
				if (inRet != (int)RTedge.EgFwCode.EG_EOK)
				{
					edge_FW._C_EgFW_PrintLog(ServiceRealName, edge_FW.EG_LOG_ERR, "Failed: " + srDesc + " 0x" + inRet.ToString("X8"));
					return (int)SDBErr.TagCreate;
				}

				// X MeasureCount
				srDesc = "TagCreate " + m_clTagName.MeasureCount;
				inRet = m_EgApi.EgTagCreateEx(
					m_clTagName.MeasureCount,
					TYPE_INT,
					"",
					""
					);
				if (inRet != (int)RTedge.EgFwCode.EG_EOK)
				{
					edge_FW._C_EgFW_PrintLog(ServiceRealName, edge_FW.EG_LOG_ERR, "Failed: " + srDesc + " 0x" + inRet.ToString("X8"));
					return (int)SDBErr.TagCreate;
				}

				// X TotalRecTime
				srDesc = "TagCreate " + m_clTagName.TotalRecTime;
				inRet = m_EgApi.EgTagCreateEx(
					m_clTagName.TotalRecTime,
					TYPE_DBL,
					"",
					""
					);
				if (inRet != (int)RTedge.EgFwCode.EG_EOK)
				{
					edge_FW._C_EgFW_PrintLog(ServiceRealName, edge_FW.EG_LOG_ERR, "Failed: " + srDesc + " 0x" + inRet.ToString("X8"));
					return (int)SDBErr.TagCreate;
				}
			}
			catch (Exception err)
			{
				edge_FW._C_EgFW_PrintLog(ServiceRealName, edge_FW.EG_LOG_WRN, "Failed: " + srDesc + " 0x" + err.HResult.ToString("X8"));
			} //エラー処理終了
			return inRet;
		}
		private int fnReadTagVal()
		{
			// Loads the settings tags, creating any unreadable one with a default (AutoRun true,
			// FRAGMENT_SIZE, CAPACITY_SIZE) and writing that default back. Creation results are
			// ignored and EG_EOK is returned in every path.
			int inRet = 0;
			object value = new Object();
			string srDesc = "";

			// 自動実行 nAutoRun
			srDesc = "TagRead " + m_clTagName.AutoRun;
			inRet = m_EgApi.EgTagRead(m_clTagName.AutoRun, ref value, false);
			if (inRet == (int)RTedge.EgFwCode.EG_EOK)
			{
				m_clTagVal.m_boAutoRun = (bool)value;
			}
			else
			{
				edge_FW._C_EgFW_PrintLog(ServiceRealName, edge_FW.EG_LOG_WRN, "Failed: " + srDesc + " 0x" + inRet.ToString("X8"));
				inRet = m_EgApi.EgTagCreateEx(
					m_clTagName.AutoRun,
					TYPE_BOOL,
					"",
					"EgSDB AutoRun"
					);
				m_clTagVal.m_boAutoRun = true;
				m_EgApi.EgTagWrite(m_clTagName.AutoRun, m_clTagVal.m_boAutoRun);
			}
			// フラグメント容量 tFragmentSize
			srDesc = "TagRead " + m_clTagName.FragmentSize;
			inRet = m_EgApi.EgTagRead(m_clTagName.FragmentSize, ref value, false);
			if (inRet == (int)RTedge.EgFwCode.EG_EOK)
			{
				FragmentSize = (long)value;
			}
			else
			{
				edge_FW._C_EgFW_PrintLog(ServiceRealName, edge_FW.EG_LOG_WRN, "Failed: " + srDesc + " 0x" + inRet.ToString("X8"));
				// タグ作成
				inRet = m_EgApi.EgTagCreateEx(
					m_clTagName.FragmentSize,
					TYPE_LONG,
					"",
					"EgSDB FragmentSize"
					);
				FragmentSize = SDBCONST.FRAGMENT_SIZE;
				m_EgApi.EgTagWrite(m_clTagName.FragmentSize, FragmentSize);
			}
			// データ格納容量 tCapacitySize
			srDesc = "TagRead " + m_clTagName.CapacitySize;
			inRet = m_EgApi.EgTagRead(m_clTagName.CapacitySize, ref value, false);
			if (inRet == (int)RTedge.EgFwCode.EG_EOK)
			{
				CapacitySize = (long)value;
			}
			else
			{
				edge_FW._C_EgFW_PrintLog(ServiceRealName, edge_FW.EG_LOG_WRN, "Failed: " + srDesc + " 0x" + inRet.ToString("X8"));
				// タグ作成
				inRet = m_EgApi.EgTagCreateEx(
					m_clTagName.CapacitySize,
					TYPE_LONG,
					"",
					"EgSDB CapacitySize"
					);
				CapacitySize = SDBCONST.CAPACITY_SIZE;
				m_EgApi.EgTagWrite(m_clTagName.CapacitySize, CapacitySize);
			}
			// 置き場所 tStorePath
			srDesc = "TagRead " + m_clTagName.StorePath;
			// The path comes from the tag's Address property, not its value; any failure falls
			// back to the current directory, and the StorePath setter creates the folder.
			inRet = m_EgApi.EgTagRead(m_clTagName.StorePath, ref value, false);
			if (inRet == (int)RTedge.EgFwCode.EG_EOK)
			{
				srDesc = "TagGetProperty.Address " + m_clTagName.StorePath;
				inRet = m_EgApi.EgTagGetProperty(m_clTagName.StorePath, "Address", ref value);
				if (inRet == (int)RTedge.EgFwCode.EG_EOK)
				{
					StorePath = (string)value;
				}
				else
				{
					edge_FW._C_EgFW_PrintLog(ServiceRealName, edge_FW.EG_LOG_WRN, "Failed: " + srDesc + " 0x" + inRet.ToString("X8"));
					StorePath = Directory.GetCurrentDirectory();
				}
			}
			else
			{
				edge_FW._C_EgFW_PrintLog(ServiceRealName, edge_FW.EG_LOG_WRN, "Failed: " + srDesc + " 0x" + inRet.ToString("X8"));
				StorePath = Directory.GetCurrentDirectory();
			}
			edge_FW._C_EgFW_PrintLog(ServiceRealName, edge_FW.EG_LOG_DBG, "StorePath: " + StorePath);
			srDesc = "";
			inRet = (int)RTedge.EgFwCode.EG_EOK;
			return inRet;
		}

		// EGWorks終了
		public int ExitEdge()
		{
			// Cancels the collector so it stops at its next check, publishes Status 0, closes the
			// current file under the ExitContainer rule, finalizes the framework and terminates
			// the process.
			if (m_thCollectorTS != null)
			{
				m_thCollectorTS.Cancel();
				m_thCollectorTS = null;
			}
			m_clIndVal.m_byStatus = 0; //① unload
			m_EgApi.EgTagWrite(m_clIndName.Status, m_clIndVal.m_byStatus);

			CloseFile(CloseFileFactor.ExitContainer); // ファイルを閉じる
			m_EgApi.EgFinalize();
			// Process Exit; the finalizer must not run ExitEdge a second time while it exits.
			GC.SuppressFinalize(this);
			Environment.Exit(0);
			return 0;
		}
		public int GetTagProperty(string srTagName, string srPropName, ref object obVal)
		{
			// Thin wrapper used by MsgHandler for each tag's Type and Size.
			return m_EgApi.EgTagGetProperty(srTagName, srPropName, ref obVal);
		}
		public int CreateList()
		{
			// Rebuilds the file list from disk, oldest write first, and also forgets all
			// registered formats, so matching in MsgHandler starts empty.
			m_SDBList.Clear();
			m_Record.Clear();
			string srPattern = "*_SDB.SDB";
			IEnumerable<string> filesLastWriteOrdered = Directory
				.EnumerateFiles(StorePath, srPattern)
				.OrderBy(f => File.GetLastWriteTime(f));

			foreach (var item in filesLastWriteOrdered)
			{
				m_SDBList.Add(GetSDBItem(item));
			}
			return 0;
		}
		public long GetCapacityFreeSize()
		{
			// Free capacity is CapacitySize minus the listed file sizes, published as a tag. It
			// can go negative: CapacitySize 50 MB with six 10 MB files gives -10 MB.
			long longReturn = 0;
			foreach (SDBItem item in m_SDBList)
			{
				longReturn += item.FileSize;
			}
			longReturn = CapacitySize - longReturn;
			m_EgApi.EgTagWrite(m_clTagName.CapacityFreeSize, longReturn);
			return longReturn;
		}
		public long GetFileFreeSize()
		{

			// Bytes left in the current file, FragmentSize minus the next-write offset, e.g.
			// 1,048,576 - 1,048,500 = 76. Requires at least one listed file.
			long longReturn = (FragmentSize - m_SDBList[m_SDBList.Count - 1].FileHeader.AddPointer);
			m_EgApi.EgTagWrite(m_clTagName.FileFreeSize, longReturn);
			return longReturn;
		}
		public string GetUseFileName()
		{
			string srReturn;
			// Continues the newest listed file, or names a new one when none exist.
			if (m_SDBList.Count > 0)
			{
				srReturn = m_SDBList[m_SDBList.Count - 1].FileName;
			}
			else
			{
				srReturn = GetNextFileName();
			}
			return srReturn;
		}
		public string GetNextFileName()
		{
			// 14-digit local timestamp to the second plus the suffix that matches the pattern
			// CreateList enumerates.
			return DateTime.Now.ToString("yyyyMMddHHmmss") + "_SDB.SDB";
		}

		private void AddHeaderFormatNumber()
		{
			// Advances the counter by one after a new format is registered, so the number just
			// used belongs to that format.
			AddHeaderFormatNumber(m_SDBList[m_SDBList.Count - 1].m_stFileHeader.FormatNumber + 1);
		}
		private void AddHeaderFormatNumber(int inFormatNumber)
		{
			// Updates the number in memory, publishes it and rewrites it at its fixed header
			// offset so reopening the file restores it.
			m_SDBList[m_SDBList.Count - 1].m_stFileHeader.FormatNumber = inFormatNumber;
			m_EgApi.EgTagWrite(m_clTagName.FormatNumber, m_SDBList[m_SDBList.Count - 1].m_stFileHeader.FormatNumber);
			m_SDBView.Position = FileHeader.PosFormatNumber;
			m_SDBView.WriteAsync(
				BitConverter.GetBytes(m_SDBList[m_SDBList.Count - 1].m_stFileHeader.FormatNumber),
				0,
				Marshal.SizeOf(m_SDBList[m_SDBList.Count - 1].m_stFileHeader.FormatNumber));
		}
		private void AddHeaderSize(byte bySize)
		{
			// Same pattern for HeadSize: add, then rewrite the field at its header offset.
			m_SDBList[m_SDBList.Count - 1].m_stFileHeader.HeadSize += bySize;
			m_SDBView.Position = FileHeader.PosHeadSize;
			m_SDBView.WriteAsync(
				BitConverter.GetBytes(m_SDBList[m_SDBList.Count - 1].m_stFileHeader.HeadSize),
				0,
				Marshal.SizeOf(m_SDBList[m_SDBList.Count - 1].m_stFileHeader.HeadSize));
		}
		private void AddHeaderPointer(UInt32 dwAddPointer)
		{
			// Every body write is followed by this call with the bytes just written, keeping
			// AddPointer at the next free offset both in memory and in the file header. Writers
			// set Position from AddPointer first, so skipping the call would let the next write
			// overwrite data.
			m_SDBList[m_SDBList.Count - 1].m_stFileHeader.AddPointer += dwAddPointer;
			m_EgApi.EgTagWrite(m_clTagName.AddPointer, m_SDBList[m_SDBList.Count - 1].m_stFileHeader.AddPointer);
			m_SDBView.Position = FileHeader.PosAddPointer;
			m_SDBView.WriteAsync(
				BitConverter.GetBytes(m_SDBList[m_SDBList.Count - 1].m_stFileHeader.AddPointer),
				0,
				Marshal.SizeOf(m_SDBList[m_SDBList.Count - 1].m_stFileHeader.AddPointer));
		}
		public int WriteHeader()
		{
			// Initialises the last list entry's header, marshals it to exactly FILEHEADER_SIZE
			// bytes at offset 0, then advances AddPointer by HeadSize so body data starts after
			// the header; OpenFile appends the new item before calling this.
			byte[] bdataOut = new byte[SDBCONST.FILEHEADER_SIZE];
			m_SDBList[m_SDBList.Count - 1].m_stFileHeader.Init();
			IntPtr ptr = Marshal.AllocHGlobal(SDBCONST.FILEHEADER_SIZE);
			Marshal.StructureToPtr(m_SDBList[m_SDBList.Count - 1].m_stFileHeader, ptr, false);
			Marshal.Copy(ptr, bdataOut, 0, SDBCONST.FILEHEADER_SIZE);
			m_SDBView.Position = 0;
			m_SDBView.WriteAsync(bdataOut, 0, SDBCONST.FILEHEADER_SIZE);
			Marshal.FreeHGlobal(ptr);
			AddHeaderPointer(m_SDBList[m_SDBList.Count - 1].m_stFileHeader.HeadSize);
			return 0;
		}
		public FileHeader ReadHeader(int inFileNumber)
		{
			// An out-of-range index yields a default header rather than an exception.
			if (inFileNumber < 0 || inFileNumber >= m_SDBList.Count)
			{
				return new FileHeader();
			}
			return m_SDBList[inFileNumber].FileHeader;
		}
		private void ChangeFile(long loSize)
		{
			// Rolls over when loSize bytes no longer fit. The old file is closed, which may delete
			// the oldest files, then a new timestamped file is opened and the format counter
			// carried over so numbers keep rising across files.
			if (loSize > GetFileFreeSize())
			{
				int inFormatNumber = m_SDBList[m_SDBList.Count - 1].m_stFileHeader.FormatNumber;
				CloseFile(m_SDBList.Count - 1, CloseFileFactor.ChangeFile);
				OpenFile(Path.Combine(StorePath, GetNextFileName()));
				AddHeaderFormatNumber(inFormatNumber);
			}
		}
		public int AddRecordFormat(SDBRecordFormat clRecordFormat, bool boAdd = true)
		{
			// After making room via ChangeFile, writes a format block at AddPointer: size, number,
			// tag count, then each tag's name, type and size, advancing after each field. With
			// boAdd the format is also registered and the counter advanced; without it an existing
			// format is only re-emitted into this file.
			ChangeFile(clRecordFormat.Size);
			m_SDBView.Position = m_SDBList[m_SDBList.Count - 1].FileHeader.AddPointer;
			m_SDBView.WriteAsync(BitConverter.GetBytes(clRecordFormat.Size), 0, Marshal.SizeOf(clRecordFormat.Size));
			AddHeaderPointer((UInt16)Marshal.SizeOf(clRecordFormat.Size));
			m_SDBView.Position = m_SDBList[m_SDBList.Count - 1].FileHeader.AddPointer;
			m_SDBView.WriteAsync(BitConverter.GetBytes(clRecordFormat.Number), 0, Marshal.SizeOf(clRecordFormat.Number));
			AddHeaderPointer((UInt16)Marshal.SizeOf(clRecordFormat.Number));
			m_SDBView.Position = m_SDBList[m_SDBList.Count - 1].FileHeader.AddPointer;
			m_SDBView.WriteAsync(BitConverter.GetBytes(clRecordFormat.TagCount), 0, Marshal.SizeOf(clRecordFormat.TagCount));
			AddHeaderPointer((UInt16)Marshal.SizeOf(clRecordFormat.TagCount));
			for (int inCountTag = 0;inCountTag < clRecordFormat.TagCount;inCountTag++)
			{
				m_SDBView.Position = m_SDBList[m_SDBList.Count - 1].FileHeader.AddPointer;
				m_SDBView.WriteAsync(clRecordFormat.Tags[inCountTag].Name.GetBytes(), 0, clRecordFormat.Tags[inCountTag].Name.GetLength());
				AddHeaderPointer(clRecordFormat.Tags[inCountTag].Name.GetLength());
				m_SDBView.Position = m_SDBList[m_SDBList.Count - 1].FileHeader.AddPointer;
				m_SDBView.WriteAsync(BitConverter.GetBytes((Int16)clRecordFormat.Tags[inCountTag].Type), 0, Marshal.SizeOf(clRecordFormat.Tags[inCountTag].Type));
				AddHeaderPointer((UInt16)Marshal.SizeOf(clRecordFormat.Tags[inCountTag].Type));
				m_SDBView.Position = m_SDBList[m_SDBList.Count - 1].FileHeader.AddPointer;
				m_SDBView.WriteAsync(BitConverter.GetBytes((Int16)clRecordFormat.Tags[inCountTag].Size), 0, Marshal.SizeOf(clRecordFormat.Tags[inCountTag].Size));
				AddHeaderPointer((UInt16)Marshal.SizeOf(clRecordFormat.Tags[inCountTag].Size));
			}
			if (boAdd)
			{
				clRecordFormat.Configure = true;
				m_Record.Add(clRecordFormat);
				AddHeaderFormatNumber();
			}
			return 0;
		}
		public int AddRecord(byte[] byRecordBinary, int inRecordOffset,int inRecordLength)
		{
			// Rolls over first, then re-emits any registered format that matches the record's
			// number (read 2 bytes in, after the size field) and is not yet in this file, so the
			// definition precedes that format's records in each file.
			ChangeFile(inRecordLength);
			for (int inLoop = 0; inLoop < m_Record.Count; inLoop++)
			{
				if (BitConverter.ToInt32(byRecordBinary, inRecordOffset + 2) == m_Record[inLoop].Number)
				{
					if (m_Record[inLoop].Configure == false)
					{
						AddRecordFormat(m_Record[inLoop],false);
						m_Record[inLoop].Configure = true;
					}
				}
			}
			m_SDBView.Position = m_SDBList[m_SDBList.Count - 1].FileHeader.AddPointer;
			m_SDBView.WriteAsync(byRecordBinary, inRecordOffset, inRecordLength);
			// The UInt16 cast matches the 16-bit size field, so one advance is at most 65535
			// bytes.
			AddHeaderPointer((UInt16)inRecordLength);
			return 0;
		}
		public int OpenFile()
		{
			// Opens the newest file in the list CreateList built, or a new one when the list is
			// empty.
			return OpenFile(Path.Combine(StorePath, GetUseFileName()));
		}
		public int OpenFile(string srFilePath)
		{
			// Maps the file, then finds it in the list by name or appends it and writes a fresh
			// header. It reloads the header struct from the file's first FILEHEADER_SIZE bytes,
			// publishes sizes, pointer, format number and file count, and returns the file's list
			// index.
			int inReturn = 0;
			// Create MMF
			inReturn = CreateMmf(srFilePath);
			if (inReturn != 0)
			{
				return inReturn;
			}
			// FileInfo作成
			SDBItem tmpSDBItem = GetSDBItem(srFilePath);
			bool boFlag = false;
			// 一覧から確認
			for (int inLoop = 0; inLoop < m_SDBList.Count; inLoop++)
			{
				if (m_SDBList[inLoop].FileName == tmpSDBItem.FileName)
				{
					boFlag = true;
					inReturn = inLoop;
					break;
				}
			}
			// なかったらリストに登録
			if (boFlag == false) // Write Header
			{
				m_SDBList.Add(tmpSDBItem);
				WriteHeader();
				inReturn = m_SDBList.Count - 1;
			}

			// The struct is marshalled first only to fill a block of the right size; the file
			// bytes overwrite it before it is read back.
			byte[] bdata = new byte[SDBCONST.FILEHEADER_SIZE];
			IntPtr ptr = Marshal.AllocHGlobal(SDBCONST.FILEHEADER_SIZE);
			Marshal.StructureToPtr(m_SDBList[inReturn].m_stFileHeader, ptr, false);
			m_SDBView.Position = 0;
			m_SDBView.Read(bdata, 0, SDBCONST.FILEHEADER_SIZE);
			Marshal.Copy(bdata, 0, ptr, SDBCONST.FILEHEADER_SIZE);
			m_SDBList[inReturn].m_stFileHeader = (FileHeader)Marshal.PtrToStructure(ptr, m_SDBList[inReturn].m_stFileHeader.GetType());
			Marshal.FreeHGlobal(ptr);
			GetCapacityFreeSize();
			GetFileFreeSize();
			m_EgApi.EgTagWrite(m_clTagName.AddPointer, m_SDBList[inReturn].m_stFileHeader.AddPointer);
			m_EgApi.EgTagWrite(m_clTagName.FormatNumber, m_SDBList[inReturn].m_stFileHeader.FormatNumber);
			m_EgApi.EgTagWrite(m_clTagName.FileCount, m_SDBList.Count);
			return inReturn;
		}
		public int CloseFile(CloseFileFactor enFactor)
		{
			int inReturn = 0;
			// Closes the current file; with an empty list nothing happens.
			if (m_SDBList.Count > 0)
			{
				CloseFile(m_SDBList.Count - 1, enFactor);
			}
			return inReturn;
		}
		public int CloseFile(int inFileNumber, CloseFileFactor enFactor)
		{
			// Only one mapping exists, so the index is just range-checked. Closing marks every
			// format unconfigured so the next file gets its definitions again, then applies the
			// capacity rule.
			if (inFileNumber < 0 || inFileNumber >= m_SDBList.Count)
			{
				return -1;
			}
			DisposeMmf();
			for (int inLoop = 0; inLoop < m_Record.Count; inLoop++)
			{
				m_Record[inLoop].Configure = false;
			}
			DeleteFile(enFactor);
			return 0;
		}
		public int DeleteFile(CloseFileFactor enFactor)
		{
			// Deletes the oldest files until enFactor's rule holds. Example: CapacitySize 30 MB
			// with four 10 MB files gives -10; one delete reaches 0, which ends ExitContainer,
			// while ChangeFile deletes one more to reach 10.
			long loReturn = 0;
			bool boFlag;
			while (true)
			{
				loReturn = GetCapacityFreeSize();
				boFlag = false;
				switch (enFactor)
				{
					case CloseFileFactor.ChangeFile:
						if (loReturn > 0)
						{
							boFlag = false;
						}
						else
						{
							boFlag = true;
						}
						break;
					case CloseFileFactor.ExitContainer:
						if (loReturn >= 0)
						{
							boFlag = false;
						}
						else
						{
							boFlag = true;
						}
						break;
				}
				if (boFlag == false) // ディスク空き容量 問題なし
				{
					break;
				}
				// 一番古いファイルを削除
				File.Delete(Path.Combine(StorePath, m_SDBList[0].FileName));
				m_SDBList.RemoveAt(0);
				m_EgApi.EgTagWrite(m_clTagName.FileCount, m_SDBList.Count);
			}
			return 0;
		}
		// SDBの取り込みスレッド 開始
		private async void ThreadCollector(System.Threading.CancellationToken cancelToken)
		{
			// Drains the first collector's mailbox without waiting, sleeps 100 ms and checks
			// cancellation again. The first message ever received triggers dbCreateFormat; on
			// failure that message is dropped and the next retries, because the counter is still
			// zero. srDesc names the current step for the exception log.
			int inRet = 0;
			string srDesc = "";
			try
			{
				await Task.Run(() =>
				{
					if (m_EgApi.EGFW.clctRefList.Count == 0)
					{
						edge_FW._C_EgFW_PrintLog(ServiceRealName, edge_FW.EG_LOG_WRN, "Warning: Collector is none. ");
						return;
					}
					UInt32 inReceiveCount = 0;
					for (; ; )
					{
						srDesc = "Check Token IsCancellationRequested";
						if (cancelToken.IsCancellationRequested)
						{
							break;
						}
						srDesc = "Task Start";
						UInt16 wTimeout = 0;
						bool boFormatError = false;
						for (; ; )
						{
							byte[] byData = new byte[2048];
							string srSenderName = "";
							int outMsgNo = 0;
							// A zero timeout returns at once when the mailbox is empty; any non-OK
							// code ends the burst.
							inRet = m_EgApi.EgMailboxReceive(m_EgApi.EGFW.clctRefList[0].Name, ref srSenderName, ref outMsgNo, ref byData, wTimeout);
							if (inRet != (int)EgFwCode.EG_EOK)
							{
								break;
							}
							srDesc = "Receive Message";
							// Create Format
							if (inReceiveCount == 0)
							{
								srDesc = "Create Format";
								inRet = dbCreateFormat(m_EgApi.EGFW.clctRefList[0].DatasetName);
								if (inRet != 0)
								{
									edge_FW._C_EgFW_PrintLog(ServiceRealName, edge_FW.EG_LOG_WRN, "dbCreateFormat " + inRet.ToString());
									boFormatError = true;
									break;
								}
							}
							srDesc = "Insert Binary";
							inRet = dbInsertBinary(byData);
							inReceiveCount++;
						}
						if (boFormatError)
						{
							continue;
						}
						// ここからは遅延処理
						srDesc = "Receive error 0x" + inRet.ToString("X8");
						System.Threading.Thread.Sleep(100);
					}
				});
			}
			catch (Exception err)
			{
				edge_FW._C_EgFW_PrintLog(ServiceRealName, edge_FW.EG_LOG_WRN, "Failed: " + srDesc + " 0x" + err.HResult.ToString("X8"));
			} //エラー処理終了
		}
		// Create Format of SDB Play
		private int dbCreateFormat(string srDatasetName)
		{
			// Builds the format message for a dataset, posts it to this service's own mailbox and
			// polls the response tag until MsgHandler answers. Negative results mark the failing
			// step: -1/-2 tag creation, -3 empty dataset, -4 send, -5 timeout; a reply other than
			// 1 is returned as is.
			int inRet = 0;
			int inLoop;
			object Value = new Object();
			string srTagResponse = "";
			string srTagFormatNumber = "";
			srTagResponse = ServiceRealName + ".SDB.Result" + m_dwCreateCount.ToString();
			inRet = m_EgApi.EgTagCreateEx(
				srTagResponse,
				TYPE_INT,
				"",
				"Response result"
				);
			if (inRet != 0)
			{
				return -1;
			}
			srTagFormatNumber = ServiceRealName + ".SDB.Format" + m_dwCreateCount.ToString();
			inRet = m_EgApi.EgTagCreateEx(
				srTagFormatNumber,
				TYPE_INT,
				"",
				"Response format number"
				);
			if (inRet != 0)
			{
				return -2;
			}
			m_dwCreateCount++;

			// wLength counts every byte after the 4-byte message number, its own two included.
			// Example: 17-character response and format tag names plus one 5-character tag give
			// 2+1+1+17+1+17+1+5 = 45, and byData holds 49 bytes.
			UInt16 wLength = 2; //TagCount;
			wLength++;
			wLength++;
			wLength = (UInt16)(wLength + srTagResponse.Length);
			wLength++;
			wLength = (UInt16)(wLength + srTagFormatNumber.Length);

			edge_API.TDSLINK dsLink = new edge_API.TDSLINK();

			m_lsTagName = new List<String>();
			m_lsTagOffs = new List<UInt16>();
			m_lsTagSize = new List<UInt16>();
			m_woTagDataSize = 0;
			inRet = m_EgApi.EgDatasetGetFirst(srDatasetName, ref dsLink);
			// Each tag's dataset offset and Size property are kept for dbInsertBinary; the walk
			// ends at the first failed or empty entry.
			if ((inRet == (int)EgFwCode.EG_EOK) && (dsLink.pTagName.Length > 0))
			{
				m_lsTagName.Add(dsLink.pTagName);
				m_lsTagOffs.Add(dsLink.offset);
				wLength++;
				wLength = (UInt16)(wLength + dsLink.pTagName.Length);

				object obValue = new Object();
				m_EgApi.EgTagGetProperty(dsLink.pTagName, "Size", ref obValue);
				m_lsTagSize.Add((UInt16)obValue);
				m_woTagDataSize += (UInt16)obValue;
				for (; ; )
				{
					inRet = m_EgApi.EgDatasetGetNext(srDatasetName, ref dsLink);
					if ((inRet != (int)EgFwCode.EG_EOK) || (dsLink.pTagName.Length == 0))
					{
						inRet = (int)EgFwCode.EG_EOK;
						break;
					}
					m_lsTagName.Add(dsLink.pTagName);
					m_lsTagOffs.Add(dsLink.offset);
					wLength++;
					wLength = (UInt16)(wLength + dsLink.pTagName.Length);

					obValue = new Object();
					m_EgApi.EgTagGetProperty(dsLink.pTagName, "Size", ref obValue);
					m_lsTagSize.Add((UInt16)obValue);
					m_woTagDataSize += (UInt16)obValue;
				}
			}
			else
			{
				return -3;
			}
			byte[] byData = new byte[wLength + 4];
			UInt16 tmpOfs = 0;
			// Header
			// 明細番号
			Array.Copy(BitConverter.GetBytes((UInt32)SDBMsgNo.CreateFormat), 0, byData, tmpOfs, 4);
			tmpOfs += 4;
			//サイズ
			Array.Copy(BitConverter.GetBytes(wLength), 0, byData, tmpOfs, 2);
			tmpOfs += 2;
			// Tag Count
			byData[tmpOfs] = (byte)(m_lsTagName.Count + 2);
			tmpOfs++;
			// TagResponse Length
			byData[tmpOfs] = (byte)srTagResponse.Length;
			tmpOfs++;
			// TagResponse Name
			Array.Copy(Encoding.GetEncoding("Shift_JIS").GetBytes(srTagResponse), 0, byData, tmpOfs, srTagResponse.Length);
			tmpOfs += (byte)srTagResponse.Length;
			// TagFormatNumber Length
			byData[tmpOfs] = (byte)srTagFormatNumber.Length;
			tmpOfs++;
			// TagFormatNumber Name
			Array.Copy(Encoding.GetEncoding("Shift_JIS").GetBytes(srTagFormatNumber), 0, byData, tmpOfs, srTagFormatNumber.Length);
			tmpOfs += (byte)srTagFormatNumber.Length;
			for (inLoop = 0; inLoop < m_lsTagName.Count; inLoop++)
			{
				// Tag Name Length
				byData[tmpOfs] = (byte)m_lsTagName[inLoop].Length;
				tmpOfs++;
				// Tag Name
				Array.Copy(Encoding.GetEncoding("Shift_JIS").GetBytes(m_lsTagName[inLoop]), 0, byData, tmpOfs, m_lsTagName[inLoop].Length);
				tmpOfs += (byte)m_lsTagName[inLoop].Length;
			}
			inRet = m_EgApi.EgMailboxSend(m_EgApi.EGFW.ServiceMboxName, m_EgApi.EGFW.ServiceMboxName, (int)SDBMsgNo.CreateFormat, byData);
			if (inRet != 0)
			{
				return -4;
			}
			// レスポンス
			int inTmpRet = 0;
			// 100 polls 100 ms apart give about ten seconds; 0 means no answer yet.
			int inTimeOut = 100; // 10秒
			for (; ; )
			{
				m_EgApi.EgTagRead(srTagResponse, ref Value, false);
				inTmpRet = (int)Value;
				if (inTmpRet == 0) // 応答待ち
				{
					inTimeOut--;
					if (inTimeOut <= 0)
					{
						return -5;
					}
					System.Threading.Thread.Sleep(100);
					continue;
				}
				break; // 応答待ち以外
			}
			if (inTmpRet == 1) // 正常終了
			{
				Value = new Object();
				m_EgApi.EgTagRead(srTagFormatNumber, ref Value, false);
				m_inTagFormatVal = (int)Value;
			}
			else // 登録エラー
			{
				inRet = inTmpRet;
			}
			return inRet;
		}
		// Insert Binary of SDB Play
		private int dbInsertBinary(byte[] byData)
		{
			// Packs one received block into the record message MsgHandler expects: message number,
			// 16-bit size counting from itself, the stored format number, then each tag's decoded
			// bytes in dataset order. Example: tags of 4 and 8 bytes give a 22-byte message with
			// size 18.
			int inLoop;
			UInt16 wHeader = 10;
			UInt16 wLength = (UInt16)(m_woTagDataSize + wHeader);
			byte[] byOut = new byte[wLength];
			UInt16 woOutOfs = 0;
			//-------------------------------------------------//
			// Header
			// 明細番号
			Array.Copy(BitConverter.GetBytes((UInt32)SDBMsgNo.InsertBinary), 0, byOut, woOutOfs, 4);
			woOutOfs += 4;
			//サイズ
			Array.Copy(BitConverter.GetBytes((UInt16)(wLength - 4)), 0, byOut, woOutOfs, 2);
			woOutOfs += 2;
			//-------------------------------------------------//
			// FormatNumber
			Array.Copy(BitConverter.GetBytes(m_inTagFormatVal), 0, byOut, woOutOfs, 4);
			woOutOfs += 4;
			//-------------------------------------------------//
			UInt32 dwParam = 0;
			byte[] byWork = new byte[128];
			for (inLoop = 0; inLoop < m_lsTagOffs.Count; inLoop++)
			{
				// Each value is decoded into a 128-byte work buffer, then exactly the tag's size
				// is copied out.
				m_EgApi.EgDecode(ref byWork, byData, m_EgApi.EgMakeAddress(m_lsTagOffs[inLoop], (Int16)(m_lsTagSize[inLoop])), ref dwParam);
				Array.Copy(byWork, 0, byOut, woOutOfs, m_lsTagSize[inLoop]);
				woOutOfs += m_lsTagSize[inLoop];
			}
			return m_EgApi.EgMailboxSend(m_EgApi.EGFW.ServiceMboxName, m_EgApi.EGFW.ServiceMboxName, (int)SDBMsgNo.InsertBinary, byOut);
		}
		// 動作開始
		private void StartCollector()
		{
			// 202 and 203 go to this service's own mailbox with no payload; MsgHandler's switch
			// has no case for either.
			fnSendMyMbox(202); //202 Action Start
		}
		// 動作終了
		private void StopCollector()
		{
			fnSendMyMbox(203);
		}
		public int fnSendMyMbox(int inMsgNo)
		{
			// Sends a payload-free message to this service's own mailbox, logs the number at debug
			// level and returns the send code.
			int iRet = 0;
			iRet = m_EgApi.EgMailboxSend(m_EgApi.EGFW.ServiceMboxName, m_EgApi.EGFW.ServiceMboxName, inMsgNo);
			edge_FW._C_EgFW_PrintLog(ServiceRealName, edge_FW.EG_LOG_DBG, "EgMailboxSend " + inMsgNo.ToString());
			return iRet;
		}
		public struct RecFmt
		{
			public byte[] m_byData;
		}
	}
}
