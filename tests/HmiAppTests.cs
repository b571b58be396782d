/*
 * Drives MainForm end to end. Each test builds a Screen, which prepares an EdgeHome directory,
 * points EDGE_HOME and EDGE_SERVICE at it and runs the form's message loop on its own STA thread.
 * The test thread touches controls only through Form.Invoke. It sees the service through tag files
 * and posted messages in EdgeHome. Because the form updates on its own timer, results are polled
 * with EdgeHome.WaitFor instead of being read once. Disposing a Screen closes the window if it is
 * still open, waits for the thread to end, then disposes the EdgeHome.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using HmiApp;
using Xunit;
using Timer = System.Windows.Forms.Timer;

/// <summary>
/// MainForm as Program creates it, on a window thread of its own, EDGE_HOME a copy of the sample
/// and EDGE_SERVICE HmiApp; run under Xvfb.
/// </summary>
public class HmiAppTests
{
	/// <summary>
	/// Prefix of the tags the service writes for itself, such as Cycle, Status, Live, Run and
	/// Error.
	/// </summary>
	private const string Pfx = "SERVICE.HmiApp.";

	private sealed class Screen : IDisposable
	{
		public readonly EdgeHome Edge;
		public MainForm Form;
		private readonly Thread m_thWindow;

		/// <summary>
		/// fnPrepare runs before the environment is set and before MainForm exists, so tag and
		/// service file edits are in place when the form first reads them.
		/// </summary>
		public Screen(Action<EdgeHome> fnPrepare = null)
		{
			Edge = new EdgeHome();
			if (fnPrepare != null)
			{
				fnPrepare(Edge);
			}
			// These variables are process-wide, so they must be set before MainForm is constructed
			// on the window thread.
			Environment.SetEnvironmentVariable("EDGE_HOME", Edge.Home);
			Environment.SetEnvironmentVariable("EDGE_SERVICE", "HmiApp");
			ManualResetEvent evShown = new ManualResetEvent(false);
			m_thWindow = new Thread(() =>
			{
				// Form is assigned on the window thread, but the test thread reads it only after
				// evShown is set, which happens after this assignment.
				Form = new MainForm();
				Form.Shown += (s, e) => evShown.Set();
				Application.Run(Form);
			});
			m_thWindow.SetApartmentState(ApartmentState.STA);
			m_thWindow.Start();
			// The constructor blocks until the form has been shown and fails the test if that
			// takes more than 15 seconds.
			Assert.True(evShown.WaitOne(15000));
		}

		/// <summary>
		/// Invoke runs fnRead on the window thread and blocks for its result, because WinForms
		/// controls may only be used from the thread that created them.
		/// </summary>
		public T On<T>(Func<T> fnRead)
		{
			return (T)Form.Invoke(fnRead);
		}

		/// <summary>
		/// Find searches all nested controls, and Single throws unless exactly one control has the
		/// name.
		/// </summary>
		public T Control<T>(string srName) where T : Control
		{
			return On(() => (T)Form.Controls.Find(srName, true).Single());
		}

		public string Text(string srName)
		{
			return On(() => Form.Controls.Find(srName, true).Single().Text);
		}

		/// <summary>
		/// Application.Run returns when the form closes, so the thread ending means the window is
		/// closed; returns false if that does not happen within the timeout.
		/// </summary>
		public bool Closed(int inTimeoutMs = 15000)
		{
			return m_thWindow.Join(inTimeoutMs);
		}

		public void Dispose()
		{
			// Closed(0) checks without waiting; Close is then posted to the window thread and the
			// thread is joined.
			if (!Closed(0))
			{
				Form.BeginInvoke(new MethodInvoker(Form.Close));
				Closed();
			}
			Edge.Dispose();
		}
	}

	private static int Interval(Screen clScreen)
	{
		// timUpdate is private, so the Timer is fetched by reflection, while its Interval is still
		// read on the window thread.
		Timer clTimer = (Timer)typeof(MainForm).GetField("timUpdate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(clScreen.Form);
		return clScreen.On(() => clTimer.Interval);
	}

	[Fact]
	public void StartReadsCycleAndTakesTheTagNamesFromTheServiceLists()
	{
		using (Screen clScreen = new Screen(e => e.SetTag(Pfx + "Cycle", 7, 250u)))
		{
			// With Cycle set to 250 before start, the update timer runs at 250 ms; with the Cycle
			// tag file deleted, the expected interval is 100.
			Assert.Equal(250, Interval(clScreen));
			Assert.True(EdgeHome.WaitFor(() => Equals(clScreen.Edge.Tag(Pfx + "Status"), true)));
		}
		using (Screen clScreen = new Screen(e => File.Delete(Path.Combine(e.Home, "tags", Pfx + "Cycle"))))
		{
			Assert.Equal(100, Interval(clScreen));
		}
	}

	[Fact]
	public void EachCycleShowsTheSwitchesAndLedsFromTheirTagsAndWritesTheIndicators()
	{
		using (Screen clScreen = new Screen())
		{
			// A switch shows red when ON and blue when OFF; a LED shows yellow when ON and black
			// when OFF.
			clScreen.Edge.SetTag("HMI.Switch0", 1, true);
			clScreen.Edge.SetTag("HMI.Led1", 1, true);
			Assert.True(EdgeHome.WaitFor(() => clScreen.Text("rdoSwitch_0") == "ON" && clScreen.Text("rdoLight_1") == "ON"));
			RadioButton rdoSwitch = clScreen.Control<RadioButton>("rdoSwitch_0");
			Assert.True(clScreen.On(() => rdoSwitch.Checked));
			Assert.Equal(Color.Red, clScreen.On(() => rdoSwitch.BackColor));
			Assert.Equal(Color.Yellow, clScreen.On(() => clScreen.Control<RadioButton>("rdoLight_1").BackColor));
			Assert.Equal("OFF", clScreen.Text("rdoSwitch_1"));
			Assert.Equal(Color.Blue, clScreen.On(() => clScreen.Control<RadioButton>("rdoSwitch_1").BackColor));
			Assert.Equal("OFF", clScreen.Text("rdoLight_0"));
			Assert.Equal(Color.Black, clScreen.On(() => clScreen.Control<RadioButton>("rdoLight_0").BackColor));

			// Live is sampled and must grow, which shows the cycles keep writing their indicators.
			uint dwLive = (uint)clScreen.Edge.Tag(Pfx + "Live");
			Assert.True(EdgeHome.WaitFor(() => (uint)clScreen.Edge.Tag(Pfx + "Live") > dwLive));
			Assert.Equal(true, clScreen.Edge.Tag(Pfx + "Status"));
			Assert.Equal(false, clScreen.Edge.Tag(Pfx + "Run"));
			Assert.Equal(false, clScreen.Edge.Tag(Pfx + "Error"));

			// A tag that can't be read shows OFF
			File.Delete(Path.Combine(clScreen.Edge.Home, "tags", "HMI.Led1"));
			Assert.True(EdgeHome.WaitFor(() => clScreen.Text("rdoLight_1") == "OFF"));
			Assert.Equal(Color.Black, clScreen.On(() => clScreen.Control<RadioButton>("rdoLight_1").BackColor));
		}
	}

	[Fact]
	public void ControlsMissingFromTheOutListAreLeftAlone()
	{
		Action<EdgeHome> fnTwoOuts = e =>
		{
			string srService = Path.Combine(e.Home, "services", "HmiApp");
			// Drops every line starting with Out=HMI.Led from the service file, so HMI.Led0 being
			// true must not light rdoLight_0.
			File.WriteAllLines(srService, File.ReadAllLines(srService).Where(l => !l.StartsWith("Out=HMI.Led")));
			e.SetTag("HMI.Led0", 1, true);
			e.SetTag("HMI.Switch1", 1, true);
		};
		using (Screen clScreen = new Screen(fnTwoOuts))
		{
			// Waiting for the switch first proves a cycle has run before the untouched LED is
			// checked.
			Assert.True(EdgeHome.WaitFor(() => clScreen.Text("rdoSwitch_1") == "ON"));
			Assert.False(clScreen.On(() => clScreen.Control<RadioButton>("rdoLight_0").Checked));
			Assert.Equal("OFF", clScreen.Text("rdoLight_0"));
		}
	}

	[Fact]
	public void LedOneButtonShowsItsStateAndTheInTagFollowsIt()
	{
		using (Screen clScreen = new Screen())
		{
			CheckBox chkButton = clScreen.Control<CheckBox>("chkDispBtn");
			// Checking the box turns it green and ON; within a few cycles HMI.Led1Button follows
			// it.
			clScreen.On(() => chkButton.Checked = true);
			Assert.Equal("ON", clScreen.Text("chkDispBtn"));
			Assert.Equal(Color.Green, clScreen.On(() => chkButton.BackColor));
			Assert.True(EdgeHome.WaitFor(() => Equals(clScreen.Edge.Tag("HMI.Led1Button"), true)));

			clScreen.On(() => chkButton.Checked = false);
			Assert.Equal("OFF", clScreen.Text("chkDispBtn"));
			Assert.Equal(Color.Gray, clScreen.On(() => chkButton.BackColor));
			Assert.True(EdgeHome.WaitFor(() => Equals(clScreen.Edge.Tag("HMI.Led1Button"), false)));
		}
	}

	[Fact]
	public void StartAndResetSetRunAndStopClosesTheWindow()
	{
		using (Screen clScreen = new Screen())
		{
			// The test expects message 102 to set Run, 103 to clear it, and 101 to close the
			// window and clear Status.
			clScreen.Edge.Post("HmiApp", 102);
			Assert.True(EdgeHome.WaitFor(() => Equals(clScreen.Edge.Tag(Pfx + "Run"), true)));
			clScreen.Edge.Post("HmiApp", 103);
			Assert.True(EdgeHome.WaitFor(() => Equals(clScreen.Edge.Tag(Pfx + "Run"), false)));
			clScreen.Edge.Post("HmiApp", 101);
			Assert.True(clScreen.Closed());
			Assert.True(clScreen.Form.IsDisposed);
			Assert.Equal(false, clScreen.Edge.Tag(Pfx + "Status"));
		}
	}

	[Fact]
	public void ExitButtonAsksThenStartsEgShDownWhichStopsEveryService()
	{
		using (Screen clScreen = new Screen())
		{
			Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
			Button cmdExit = clScreen.Control<Button>("cmdExit");

			// On Cancel only the main form stays open. The button stays enabled and nothing
			// reaches EgSDB; the sleep gives late effects time to appear before their absence is
			// asserted.
			Click(clScreen, cmdExit, "Cancel");
			Assert.True(EdgeHome.WaitFor(() => Application.OpenForms.Count == 1));
			Thread.Sleep(500);
			Assert.True(clScreen.On(() => cmdExit.Enabled));
			Assert.Empty(clScreen.Edge.Messages("EgSDB"));
			Assert.Equal(true, clScreen.Edge.Tag(Pfx + "Status"));

			// On OK exactly one message ending in _101_EgShDown arrives in EgSDB and the window
			// closes.
			Click(clScreen, cmdExit, "OK");
			Assert.True(EdgeHome.WaitFor(() => clScreen.Edge.Messages("EgSDB").Length == 1));
			Assert.EndsWith("_101_EgShDown", clScreen.Edge.Messages("EgSDB")[0]);
			Assert.True(clScreen.Closed());
			Assert.False(cmdExit.Enabled);
			Assert.Equal(false, clScreen.Edge.Tag(Pfx + "Status"));
		}
	}

	// Clicks the button and answers the confirmation from a timer of the window's loop
	private static void Click(Screen clScreen, Button cmdButton, string srAnswer)
	{
		// The timer is created inside BeginInvoke, so it belongs to the window's loop; the modal
		// box keeps pumping that loop, so Tick runs while the box waits. It clicks the button
		// whose text equals srAnswer on the first other open form.
		clScreen.Form.BeginInvoke(new MethodInvoker(() =>
		{
			Timer clTimer = new Timer { Interval = 100 };
			clTimer.Tick += (s, e) =>
			{
				Form clBox = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != clScreen.Form);
				if (clBox != null)
				{
					clTimer.Stop();
					clBox.Controls.OfType<Button>().Single(b => b.Text == srAnswer).PerformClick();
				}
			};
			clTimer.Start();
			cmdButton.PerformClick();
		}));
	}

	[Fact]
	public void ClosingTheWindowBringsTheServiceDown()
	{
		using (Screen clScreen = new Screen())
		{
			Assert.True(EdgeHome.WaitFor(() => Equals(clScreen.Edge.Tag(Pfx + "Status"), true)));
			// After the window closes, a posted 102 is never consumed, so exactly one message
			// remains queued for HmiApp after 500 ms.
			clScreen.Form.BeginInvoke(new MethodInvoker(clScreen.Form.Close));
			Assert.True(clScreen.Closed());
			Assert.Equal(false, clScreen.Edge.Tag(Pfx + "Status"));
			clScreen.Edge.Post("HmiApp", 102);
			Thread.Sleep(500);
			Assert.Single(clScreen.Edge.Messages("HmiApp"));
		}
	}
}
