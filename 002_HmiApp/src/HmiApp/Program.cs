/*
 * Runs MainForm in a single-threaded apartment message loop; the form's constructor connects to
 * the edge server before the window appears.
 */
using System;
using System.Windows.Forms;

namespace HmiApp
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
