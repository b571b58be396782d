using System;
using System.Threading;

namespace EgSDB
{
	static class Program
	{
		// Message 101 (Stop) ends the process through ExitEdge.
		static void Main()
		{
			SDBManeger clSDB = new SDBManeger("EgSDB");
			if (clSDB.InitEdge() != 0)
			{
				// Not connected: the finalizer's ExitEdge has nothing to close.
				GC.SuppressFinalize(clSDB);
				Environment.Exit(clSDB.fnGetLastErr());
			}
			clSDB.CreateList();
			clSDB.OpenFile();
			if (clSDB.fnGetAutoRun())
			{
				clSDB.fnSendMyMbox(102); // Start
			}
			Thread.Sleep(Timeout.Infinite);
			GC.KeepAlive(clSDB);
		}
	}
}
