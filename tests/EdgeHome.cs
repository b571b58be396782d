/*
 * Each EdgeHome is a private copy of stubs/edge in a new temp folder, which the tests read and
 * change with the same EdgeStore calls the services use. It finds the sample folder by climbing up
 * from the test binaries' folder, and copies every file under it with its relative path kept. It
 * can start EgSDB.exe processes against the copy. Dispose kills any of them still running and then
 * deletes the whole folder, so each instance belongs in a using block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using egapiWrap;

/// <summary>
/// A temporary copy of the sample edge folder (stubs/edge) with the tag, mailbox and process
/// calls the tests make on it.
/// </summary>
sealed class EdgeHome : IDisposable
{
	public readonly string Home;
	public readonly string SdbPath;
	private readonly EdgeStore m_clStore;
	private readonly List<Process> m_lsProcesses = new List<Process>();

	public EdgeHome()
	{
		string srDir = AppDomain.CurrentDomain.BaseDirectory;
		// If no parent folder holds stubs/edge, GetDirectoryName reaches null above the root and
		// Path.Combine then throws.
		while (!Directory.Exists(Path.Combine(srDir, "stubs", "edge")))
		{
			srDir = Path.GetDirectoryName(srDir);
		}
		Home = Path.Combine(Path.GetTempPath(), "edge-" + Guid.NewGuid().ToString("N"));
		foreach (string srFile in Directory.GetFiles(Path.Combine(srDir, "stubs", "edge"), "*", SearchOption.AllDirectories))
		{
			// The relative part keeps its leading separator, so it is appended to Home with +
			// rather than Path.Combine, which would drop Home for a rooted second part.
			string srCopy = Home + srFile.Substring(Path.Combine(srDir, "stubs", "edge").Length);
			Directory.CreateDirectory(Path.GetDirectoryName(srCopy));
			File.Copy(srFile, srCopy);
		}
		m_clStore = new EdgeStore(Home);
		SdbPath = Path.Combine(Home, "sdb");
	}

	/// <summary>
	/// CreateTag rewrites the tag with value 0 and the given address, even if it already exists.
	/// WriteTag then converts the value to the tag's type, so SetTag both creates and resets a tag.
	/// </summary>
	public void SetTag(string srName, ushort woType, object obValue, string srAddress = "")
	{
		m_clStore.CreateTag(srName, woType, srAddress);
		m_clStore.WriteTag(srName, obValue);
	}

	/// <summary>
	/// The value comes back boxed in the tag's own type, so callers compare it with Equals against
	/// a value of that type, such as (byte)1 for type 3. A missing or unreadable tag gives null.
	/// </summary>
	public object Tag(string srName)
	{
		object obValue;
		ushort woType;
		string srAddress;
		return m_clStore.ReadTag(srName, out obValue, out woType, out srAddress) == 0 ? obValue : null;
	}

	public void Post(string srMbox, int inMsgNo, byte[] byData = null)
	{
		m_clStore.Send(srMbox, "test", inMsgNo, byData);
	}

	/// <summary>
	/// Files whose names start with a dot are sends not yet renamed into place, so they are not
	/// counted as messages.
	/// </summary>
	public string[] Messages(string srMbox)
	{
		string srDir = Path.Combine(Home, "mbox", srMbox);
		return Directory.Exists(srDir) ? Directory.GetFiles(srDir).Where(f => !Path.GetFileName(f).StartsWith(".")).ToArray() : new string[0];
	}

	public string[] SdbFiles()
	{
		return Directory.Exists(SdbPath) ? Directory.GetFiles(SdbPath, "*.SDB").OrderBy(f => f, StringComparer.Ordinal).ToArray() : new string[0];
	}

	/// <summary>
	/// The condition is checked before the clock, so one that is already true returns at once.
	/// Otherwise it is polled every 50 ms until more than the timeout has passed.
	/// </summary>
	public static bool WaitFor(Func<bool> fnDone, int inTimeoutMs = 15000)
	{
		Stopwatch clWatch = Stopwatch.StartNew();
		while (!fnDone())
		{
			if (clWatch.ElapsedMilliseconds > inTimeoutMs)
			{
				return false;
			}
			Thread.Sleep(50);
		}
		return true;
	}

	/// <summary>
	/// EgSDB.exe as its own process, started in this folder, its SDB files under sdb/.
	/// </summary>
	public Process StartEgSDB()
	{
		// EgSDB.exe is run under mono from the tests' own output folder, with the copy as its
		// working folder.
		ProcessStartInfo clInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EgSDB.exe") + "\"")
		{
			UseShellExecute = false,
			RedirectStandardOutput = true,
			WorkingDirectory = Home,
		};
		clInfo.EnvironmentVariables["EDGE_HOME"] = Home;
		// Without EDGE_SERVICE, the service is chosen by the program's own assembly name, so a
		// value inherited from the test runner cannot redirect it.
		clInfo.EnvironmentVariables.Remove("EDGE_SERVICE");
		Process clProcess = Process.Start(clInfo);
		// The output is read and thrown away so that the redirected pipe never fills and blocks
		// the child.
		clProcess.OutputDataReceived += (s, e) => { };
		clProcess.BeginOutputReadLine();
		m_lsProcesses.Add(clProcess);
		return clProcess;
	}

	/// <summary>
	/// Only processes that have not exited are killed. Each kill is waited for before the folder is
	/// deleted.
	/// </summary>
	public void Dispose()
	{
		foreach (Process clProcess in m_lsProcesses.Where(p => !p.HasExited))
		{
			clProcess.Kill();
			clProcess.WaitForExit();
		}
		Directory.Delete(Home, true);
	}
}
