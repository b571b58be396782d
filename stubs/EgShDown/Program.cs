// Stand-in for the edge server's shutdown program: posts message 101 (Stop) to the mailbox of
// every service that EDGE_HOME defines.
using System;
using egapiWrap;

namespace EgShDown
{
	static class Program
	{
		static int Main()
		{
			EdgeStore clStore = new EdgeStore(Environment.GetEnvironmentVariable("EDGE_HOME"));
			foreach (string srService in clStore.ServiceNames())
			{
				string srMbox = srService;
				foreach (string[] arItem in clStore.ReadDefinition("services", srService, '='))
				{
					if (arItem[0] == "Mailbox")
					{
						srMbox = arItem[1];
					}
				}
				clStore.Send(srMbox, "EgShDown", 101, null);
				Console.WriteLine("EgShDown: 101 to " + srMbox);
			}
			return 0;
		}
	}
}
