/*
 * Shows two switch tags and two LED tags from the edge server on screen, sends one on-screen
 * toggle back as a tag, and refreshes on a timer. The constructor creates edgeCode, registers
 * MainClose as its close callback, runs InitService and sizes the timer from STATE.Cycle. It then
 * takes tag names by position from the server's output and input tag lists. Each tick reads the
 * four tags into radio buttons, writes the toggle's state, repaints text and colour, and calls
 * UpdateIndicator as a heartbeat. Any close of the window runs Stop, which ends the service
 * through KillService.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using EdgeCode;

namespace HmiApp
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// A tag name stays null when the server lists too few tags, and the tick then skips that
        /// tag entirely.
        /// </summary>
        private string strTagSw0 = null;
        private string strTagSw1 = null;
        private string strTagDispBt = null;
        private string strTagLed0 = null;
        private string strTagLed1 = null;
        private Color colSwitchOff, colSwitchOn;
        private Color colLEDOff, colLEDOn;
        private Color colBtnOff, colBtnOn;

        /// <summary>
        /// The form's only edgeCode; its STATE and EGAPI are used both by the timer and by the
        /// server's message callback.
        /// </summary>
        private EdgeCode.edgeCode EgTEMP = null;
        /// <summary>
        /// objValue is reused by every read and by the write in a tick, so its content is only
        /// meaningful right after the call that set it.
        /// </summary>
        private Object objValue = null;

        public MainForm()
        {
            InitializeComponent();

            // 出力値初期化
            objValue = new Object();


            // エッジサーバサービスの初期化
            EgTEMP = new EdgeCode.edgeCode();
            // Registered before InitService so that a 101 message arriving right after the
            // connection closes the window instead of ending the service directly.
            EgTEMP.mInstMainClose = new EdgeCode.edgeCode.CallbackMainClose(MainClose);
            EgTEMP.InitService();
            // With the default Cycle of 100, the timer ticks every 100 ms, but it stays disabled
            // until the form's Load event.
            timUpdate.Interval = (int)EgTEMP.STATE.Cycle;


            // 表示名確保
            try
            {
                // タグ名の取得が成功したら、条件OKとする
                if (0 < EgTEMP.EGAPI.EGFW.tagRef_OUT_List.Count) strTagSw0 = EgTEMP.EGAPI.EGFW.tagRef_OUT_List[0].Name;
                // Position gives each tag its meaning: output tags 0 to 3 become Sw0, Sw1, Led0
                // and Led1, and input tag 0 becomes the toggle. With three output tags, only
                // strTagLed1 stays null.
                if (1 < EgTEMP.EGAPI.EGFW.tagRef_OUT_List.Count) strTagSw1 = EgTEMP.EGAPI.EGFW.tagRef_OUT_List[1].Name;
                if (2 < EgTEMP.EGAPI.EGFW.tagRef_OUT_List.Count) strTagLed0 = EgTEMP.EGAPI.EGFW.tagRef_OUT_List[2].Name;
                if (3 < EgTEMP.EGAPI.EGFW.tagRef_OUT_List.Count) strTagLed1 = EgTEMP.EGAPI.EGFW.tagRef_OUT_List[3].Name;
                if (0 < EgTEMP.EGAPI.EGFW.tagRef_IN_List.Count)  strTagDispBt = EgTEMP.EGAPI.EGFW.tagRef_IN_List[0].Name;

                // コントロールの背景色条件
                colSwitchOff = Color.Blue;
                colSwitchOn = Color.Red;
                // コントロールの背景色条件
                colLEDOff = Color.Black;
                colLEDOn = Color.Yellow;
                // コントロールの背景色条件
                colBtnOff = Color.Gray;
                colBtnOn = Color.Green;

                // Check/Uncheck表示内容・背景色を事前に設定
                rdoSwitch_0.Text = "OFF";
                // BackColor holds the off colour and CheckedBackColor the on colour. The tick
                // reassigns BackColor on every pass as well.
                rdoSwitch_0.BackColor = colSwitchOff;
                rdoSwitch_0.FlatAppearance.CheckedBackColor = colSwitchOn;
                rdoSwitch_1.Text = "OFF";
                rdoSwitch_1.BackColor = colSwitchOff;
                rdoSwitch_1.FlatAppearance.CheckedBackColor = colSwitchOn;

                // Check/Uncheck表示内容を事前に設定
                rdoLight_0.Text = "OFF";
                rdoLight_0.BackColor = colLEDOff;
                rdoLight_0.FlatAppearance.CheckedBackColor = colLEDOn;
                rdoLight_1.Text = "OFF";
                rdoLight_1.BackColor = colLEDOff;
                rdoLight_1.FlatAppearance.CheckedBackColor = colLEDOn;

                // Check/Uncheck表示内容・背景色を事前に設定
                chkDispBtn.Text = "OFF";
                chkDispBtn.BackColor = colBtnOff;
                chkDispBtn.FlatAppearance.CheckedBackColor = colBtnOn;
            }
            catch (Exception ex)
            {
                // The screen keeps its defaults; the failure is reported like the service's own.
                EgTEMP.LOG("MainForm : " + ex.Message);
            }
        }
        /// <summary>
        /// Invoked through mInstMainClose when the close message (101) arrives. It comes on the
        /// server's thread, so the close is handed to the window's thread; FormClosed then runs
        /// Stop().
        /// </summary>
        public void MainClose()
        {
            // BeginInvoke queues Close and returns at once, so MsgHandler finishes and releases
            // its lock while the close is still pending.
            BeginInvoke(new MethodInvoker(Close));
        }
        /// <summary>
        /// Invoked from FormClosed, however the window is closed.
        /// </summary>
        public void Stop()
        {
            if (EgTEMP != null)
            {
                // KillService pauses, marks the service down, writes the indicators, and then
                // finalizes the server connection.
                EgTEMP.KillService();
            }
        }

        /// <summary>
        /// Polling starts only once the form has loaded.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // 更新タイマ開始
            timUpdate.Enabled = true;
        }

        private void timUpdate_Tick(object sender, EventArgs e)
        {
            // タグの読み取りから設定
            try
            {
                #region タグリード
                // Switch Input
                if (null != strTagSw0)
                {
                    // DI 0 Check
                    if (0 == EgTEMP.EGAPI.EgTagRead(strTagSw0, ref objValue))
                    {
                        // The (bool) unboxing throws if the tag value is not a boxed bool. The
                        // catch below then clears all four buttons, not just this one.
                        rdoSwitch_0.Checked = (bool)objValue;
                    }
                    else
                        rdoSwitch_0.Checked = false;
                }
                if (null != strTagSw1)
                {
                    // DI 1 Check
                    if (0 == EgTEMP.EGAPI.EgTagRead(strTagSw1, ref objValue))
                    {
                        rdoSwitch_1.Checked = (bool)objValue;
                    }
                    else
                        rdoSwitch_1.Checked = false;
                }

                // LED Output
                if (null != strTagLed0)
                {
                    // LED 0 Check
                    if (0 == EgTEMP.EGAPI.EgTagRead(strTagLed0, ref objValue))
                    {
                        rdoLight_0.Checked = (bool)objValue;
                    }
                    else
                        rdoLight_0.Checked = false;
                }
                if (null != strTagLed1)
                {
                    // LED 1 Check
                    if (0 == EgTEMP.EGAPI.EgTagRead(strTagLed1, ref objValue))
                    {
                        rdoLight_1.Checked = (bool)objValue;
                    }
                    else
                        rdoLight_1.Checked = false;
                }

                // DispBt Input
                if (null != strTagDispBt)
                {
                    // DispButton Update
                    objValue = chkDispBtn.Checked;
                    // The toggle's state is written on every tick whether or not it changed, and
                    // the write's result is not checked.
                    EgTEMP.EGAPI.EgTagWrite(strTagDispBt, objValue);
                }

                #endregion
            }
            catch
            {
                // After an exception, the rest of the tick's reads and the toggle write are
                // skipped, and all four buttons show off.
                rdoSwitch_0.Checked = false;
                rdoSwitch_1.Checked = false;
                rdoLight_0.Checked = false;
                rdoLight_1.Checked = false;
            }
            #region コントロール更新

            try
            {
                // コントロール反映

                // SW0 control
                rdoSwitch_0.Text = (rdoSwitch_0.Checked) ? "ON" : "OFF";
                // The ON colour is set as BackColor too: CheckedBackColor alone is not drawn for a
                // RadioButton under Mono.
                rdoSwitch_0.BackColor = (rdoSwitch_0.Checked) ? colSwitchOn : colSwitchOff;

                // SW1 control
                rdoSwitch_1.Text = (rdoSwitch_1.Checked) ? "ON" : "OFF";
                rdoSwitch_1.BackColor = (rdoSwitch_1.Checked) ? colSwitchOn : colSwitchOff;

                // LED0 control
                rdoLight_0.Text = (rdoLight_0.Checked) ? "ON" : "OFF";
                rdoLight_0.BackColor = (rdoLight_0.Checked) ? colLEDOn : colLEDOff;

                // LED1 control
                rdoLight_1.Text = (rdoLight_1.Checked) ? "ON" : "OFF";
                rdoLight_1.BackColor = (rdoLight_1.Checked) ? colLEDOn : colLEDOff;

                #region 状態管理 - System status
                // Called once per tick, so Live rises by one per Cycle, about 10 per second at 100
                // ms, alongside the Run and State values set by messages.
                EgTEMP.UpdateIndicator();
                #endregion

            }
            catch
            {
                // SW0 control
                rdoSwitch_0.Text = "OFF";
                // If repainting fails, every indicator falls back to its off text and colour.
                rdoSwitch_0.BackColor = colSwitchOff;

                // SW1 control
                rdoSwitch_1.Text = "OFF";
                rdoSwitch_1.BackColor = colSwitchOff;

                // LED0 control
                rdoLight_0.Text = "OFF";
                rdoLight_0.BackColor = colLEDOff;

                // LED1 control
                rdoLight_1.Text = "OFF";
                rdoLight_1.BackColor = colLEDOff;
            }
            #endregion
        }

        /// <summary>
        /// Button2 (Cancel) is the default, so pressing Enter does not confirm. On OK the button is
        /// disabled so the process cannot be started twice, and the window itself is not closed
        /// here.
        /// </summary>
        private void cmdExit_Click(object sender, EventArgs e)
        {
            // 終了確認
            if (DialogResult.Cancel != MessageBox.Show(	"RT-edgeサンプルシステムを終了します。よろしいですか？",
                                                        "RT-edgeサンプルシステム",
                                                        MessageBoxButtons.OKCancel,
                                                        MessageBoxIcon.Asterisk,
                                                        MessageBoxDefaultButton.Button2))
            {
                // IN/OUT制御を停止
                cmdExit.Enabled = false;

                // 終了処理を別プロセスで非同期実行
                System.Diagnostics.Process.Start("EgShDown.exe");
            }
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
			// Runs for every close, whether it comes from MainClose or from the user closing the
			// window, so KillService always follows a close.
			Stop();
		}

		/// <summary>
		/// The new value reaches the server on the next tick, not here; this handler only updates
		/// the caption and colour.
		/// </summary>
		private void chkDispBtn_CheckedChanged(object sender, EventArgs e)
        {
            chkDispBtn.Text = (chkDispBtn.Checked) ? "ON" : "OFF";
            chkDispBtn.BackColor = (chkDispBtn.Checked) ? colBtnOn : colBtnOff;
        }

        private void rdoLight_1_CheckedChanged(object sender, EventArgs e)
        {

        }
    }
}
