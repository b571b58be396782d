// Stand-in for the edge server's API: only the members that the services call, each done on the
// server's state in the folder named by EDGE_HOME (egapiWrap.EdgeStore). Messages 202 and 203 in a
// service's mailbox are its requests to start and to stop its collectors, taken by the server.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using egapiWrap;

namespace RTedge
{
	public enum EgFwCode
	{
		EG_EOK = 0,
		EG_ENOENT = 2,
	}

	public class EgHgObject
	{
		public string Name;
	}

	public class EgHgClctRef : EgHgObject
	{
		public string DatasetName;
	}

	public class EgFwInfo
	{
		public string ServiceRealName;
		public string ServiceMboxName;
		public List<EgHgObject> tagRef_IN_List = new List<EgHgObject>();
		public List<EgHgObject> tagRef_OUT_List = new List<EgHgObject>();
		public List<EgHgClctRef> clctRefList = new List<EgHgClctRef>();
	}

	public static class edge_FW
	{
		public const int EG_LOG_ERR = 3;
		public const int EG_LOG_WRN = 4;
		public const int EG_LOG_DBG = 7;

		public static void _C_EgFW_PrintLog(string srService, int inLevel, string srText)
		{
			Console.WriteLine(srService + " [" + (inLevel == EG_LOG_ERR ? "ERR" : inLevel == EG_LOG_WRN ? "WRN" : "DBG") + "] " + srText);
		}
	}

	public class edge_API
	{
		public delegate int InstanceMessageHandler(string senderName, int messNo, byte[] paramArray);

		public struct EDGECONFIG
		{
			public InstanceMessageHandler mInstMessFunc;
		}

		public struct TDSLINK
		{
			public string pTagName;
			public UInt16 offset;
		}

		public EgFwInfo EGFW = new EgFwInfo();
		private readonly EdgeStore m_clStore = new EdgeStore(Environment.GetEnvironmentVariable("EDGE_HOME"));
		private EDGECONFIG m_stConfig;
		private volatile bool m_boRunning;
		private volatile bool m_boCollecting;
		private List<string[]> m_lsDataset;
		private int m_inDatasetPos;

		public EDGECONFIG EDGE_CONFIG_DEFAULT
		{
			get { return new EDGECONFIG(); }
		}

		// Loads the calling service, EDGE_SERVICE or else the program's name, and starts handing
		// the messages of its mailbox to the handler.
		public int EgInit(EDGECONFIG stConfig)
		{
			string srService = Environment.GetEnvironmentVariable("EDGE_SERVICE");
			if (string.IsNullOrEmpty(srService) && Assembly.GetEntryAssembly() != null)
			{
				srService = Assembly.GetEntryAssembly().GetName().Name;
			}
			List<string[]> lsDefinition = m_clStore.ReadDefinition("services", srService, '=');
			if (lsDefinition == null)
			{
				return (int)EgFwCode.EG_ENOENT;
			}
			EGFW = new EgFwInfo { ServiceRealName = srService, ServiceMboxName = srService };
			foreach (string[] arItem in lsDefinition)
			{
				switch (arItem[0])
				{
					case "Mailbox":
						EGFW.ServiceMboxName = arItem[1];
						break;
					case "In":
						EGFW.tagRef_IN_List.Add(new EgHgObject { Name = arItem[1] });
						break;
					case "Out":
						EGFW.tagRef_OUT_List.Add(new EgHgObject { Name = arItem[1] });
						break;
					case "Collector":
						string[] arCollector = arItem[1].Split(' ');
						EGFW.clctRefList.Add(new EgHgClctRef { Name = arCollector[0], DatasetName = arCollector[1] });
						break;
				}
			}
			m_stConfig = stConfig;
			m_boCollecting = false;
			m_boRunning = true;
			new Thread(MessageLoop) { IsBackground = true }.Start();
			return 0;
		}

		public int EgFinalize()
		{
			m_boRunning = false;
			return 0;
		}

		private void MessageLoop()
		{
			while (m_boRunning)
			{
				string srSender = "";
				int inMsgNo = 0;
				byte[] byData = null;
				if (m_clStore.Receive(EGFW.ServiceMboxName, ref srSender, ref inMsgNo, ref byData, 0) != 0 || m_stConfig.mInstMessFunc == null)
				{
					Thread.Sleep(10);
					continue;
				}
				if (inMsgNo == 202 || inMsgNo == 203)
				{
					m_boCollecting = inMsgNo == 202;
					continue;
				}
				try
				{
					m_stConfig.mInstMessFunc(srSender, inMsgNo, byData);
				}
				catch (Exception ex)
				{
					edge_FW._C_EgFW_PrintLog(EGFW.ServiceRealName, edge_FW.EG_LOG_ERR, "Message " + inMsgNo + ": " + ex);
				}
			}
		}

		public int EgTagRead(string srName, ref object obValue, bool boRefresh = false)
		{
			ushort woType;
			string srAddress;
			object obRead;
			int inRet = m_clStore.ReadTag(srName, out obRead, out woType, out srAddress);
			if (inRet == 0)
			{
				obValue = obRead;
			}
			return inRet;
		}

		public int EgTagWrite(string srName, object obValue)
		{
			return m_clStore.WriteTag(srName, obValue);
		}

		// Creates the tag, or resets one that exists, to 0.
		public int EgTagCreateEx(string srName, ushort woType, string srAddress, string srComment)
		{
			return m_clStore.CreateTag(srName, woType, srAddress);
		}

		public int EgTagGetProperty(string srName, string srProperty, ref object obValue)
		{
			object obRead;
			ushort woType;
			string srAddress;
			int inRet = m_clStore.ReadTag(srName, out obRead, out woType, out srAddress);
			if (inRet != 0)
			{
				return inRet;
			}
			switch (srProperty)
			{
				case "Type":
					obValue = woType;
					return 0;
				case "Size":
					obValue = EdgeStore.SizeOf(woType);
					return 0;
				case "Address":
					obValue = srAddress;
					return 0;
			}
			return (int)EgFwCode.EG_ENOENT;
		}

		public int EgDatasetGetFirst(string srDataset, ref TDSLINK stLink)
		{
			m_lsDataset = m_clStore.ReadDefinition("datasets", srDataset, ' ');
			m_inDatasetPos = 0;
			return EgDatasetGetNext(srDataset, ref stLink);
		}

		public int EgDatasetGetNext(string srDataset, ref TDSLINK stLink)
		{
			if (m_lsDataset == null || m_inDatasetPos >= m_lsDataset.Count)
			{
				return (int)EgFwCode.EG_ENOENT;
			}
			stLink.pTagName = m_lsDataset[m_inDatasetPos][0];
			stLink.offset = UInt16.Parse(m_lsDataset[m_inDatasetPos][1]);
			m_inDatasetPos++;
			return 0;
		}

		// Packs a byte offset in a collector's block and a byte count into one address.
		public UInt32 EgMakeAddress(UInt16 woOffset, Int16 inSize)
		{
			return ((UInt32)woOffset << 16) | (UInt16)inSize;
		}

		public int EgDecode(ref byte[] byDst, byte[] bySrc, UInt32 dwAddress, ref UInt32 dwParam)
		{
			int inOffset = (int)(dwAddress >> 16);
			int inSize = (int)(dwAddress & 0xFFFF);
			if (bySrc == null || inOffset + inSize > bySrc.Length || inSize > byDst.Length)
			{
				return (int)EgFwCode.EG_ENOENT;
			}
			Array.Copy(bySrc, inOffset, byDst, 0, inSize);
			return 0;
		}

		public int EgMailboxSend(string srMbox, string srSender, int inMsgNo, byte[] byData = null)
		{
			return m_clStore.Send(srMbox, srSender, inMsgNo, byData);
		}

		// While the service's collectors are stopped, the blocks posted to them are dropped and no
		// message is waiting.
		public int EgMailboxReceive(string srMbox, ref string srSender, ref int inMsgNo, ref byte[] byData, int inTimeoutMs)
		{
			if (!m_boCollecting && EGFW.clctRefList.Exists(c => c.Name == srMbox))
			{
				string srDropSender = "";
				int inDropMsgNo = 0;
				byte[] byDropData = null;
				while (m_clStore.Receive(srMbox, ref srDropSender, ref inDropMsgNo, ref byDropData, 0) == 0)
				{
				}
				return 1;
			}
			return m_clStore.Receive(srMbox, ref srSender, ref inMsgNo, ref byData, inTimeoutMs);
		}
	}
}
