/*
 * Connects this service to the RTedge edge server and holds an edge_API connection, a MYSTATE
 * record of status flags, and console logging. InitService connects with MsgHandler as the
 * callback for server messages, reads the Cycle property, and marks the service up. MsgHandler
 * then switches on message numbers under WMLOCK to start (102), pause (103) or end (101) IN/OUT
 * control. StartService, PauseService and KillService change STATE and push it to the server
 * through UpdateIndicator, which writes the four SERVICE.HmiApp indicator tags and bumps the Live
 * counter. For message 101, a registered mInstMainClose callback lets the window close first, and
 * the window later calls KillService, which finalizes the connection last.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net.Sockets;
using RTedge;

using System.Reflection;
using System.Runtime.CompilerServices;

namespace EdgeCode
{
    /// <summary>
    /// オブジェクトの情報を格納する親クラス
    /// </summary>
    public class EgHgObject
    {
        // オブジェクトの名称
        public string Name;
    }
    /// <summary>
    /// タグ情報の格納クラス
    /// </summary>
    public class EgHgTagRef : EgHgObject
    {
        // タグが保有するデータサイズ[Byte]　：　ビットの場合は0
        public ushort Size;

        /// <summary>
        /// RTedgeにて定義されたタグタイプ
        /// </summary>
        public ushort Type;

        /// <summary>
        /// タグの参照先アドレス
        /// </summary>
        public string Address;
    }

    /// <summary>
    /// サービスプログラムのコードが記載されたクラスです
    /// </summary>
    public class edgeCode
    {
        /// <summary>
        /// エッジサーバに入力したIOタグ管理リスト
        /// </summary>
        public List<EgHgTagRef> TAGREF_OUTS;

        /// <summary>
        /// v3.5より、エッジサーバAPI機能を利用するには、インスタンス化が必要
        /// </summary>
        public RTedge.edge_API EGAPI = null;

        /// <summary>
        /// サービスが管理する状態情報
        /// </summary>
        public MYSTATE STATE = null;

        /// <summary>
        /// メモリ内容をロックするためのオブジェクト
        /// </summary>
        object WMLOCK = new object();

        /// <summary>
        /// サービスプログラムのコンストラクタ
        /// </summary>
        public edgeCode()
        {
            // The API object must exist before InitService, because EgInit and every tag read and
            // write in this class go through it.
            EGAPI = new RTedge.edge_API();
            // A fresh MYSTATE has every flag false, so any indicator write before InitService and
            // a start message reports a stopped, idle service.
            STATE = new MYSTATE();
            TAGREF_OUTS = new List<EgHgTagRef>();
        }

        /// <summary>
        /// サービスメッセージの受信ハンドラ
        /// </summary>
        /// <param name="senderName"></param>
        /// <param name="messNo"></param>
        /// <param name="paramArray"></param>
        /// <returns></returns>
        public int MsgHandler(string senderName, int messNo, byte[] paramArray)
        {
            // Any exception thrown inside a handler, including one from the close callback, is
            // logged under this method's name, and -1 goes back to the server instead of the
            // exception.
            try
            {
                int result = 0;
                // Holding WMLOCK makes one message finish its state change before the next one
                // starts. UpdateIndicator calls from elsewhere, such as the window's timer, do not
                // take this lock.
                lock (WMLOCK)
                {
                    // Message numbers that are not listed fall to default and return 0 without
                    // touching STATE.
                    switch (messNo)
                    {
                        case 102:
                            {
                                // サービス開始
                                result = StartService();
                            }
                            break;
                        // When a window has registered mInstMainClose, result stays 0 and
                        // KillService runs later from the window's close path. Shutdown happens
                        // here, inside the lock, only when no callback is registered.
                        case 101:
                            {
                                // サービスの状態で終了をしないため、まずはウィンドウを終了。
                                // ウィンドウのイベントで、Stop() 関数を実行させる。
                                if (mInstMainClose != null)
                                    mInstMainClose();
                                else
                                    result = KillService();
                            }
                            break;
                        case 103:
                            {
                                // IN/OUT制御の停止
                                result = PauseService();
                            }
                            break;
                        // Tag-change notifications return 0 and do nothing, so new values reach
                        // the screen only through its own polling.
                        case 104:
                            {
                                // タグ値の変更通知。処理は行わない。
                            }
                            break;
                        default:
                            break;
                    }
                }
                // result is 0 for 101 with a callback, for 104 and for unknown numbers. For 102,
                // 103 and a 101 without a callback, it is the called method's 0 or -1.
                return result;
            }
            catch (Exception ex)
            {
                // 一般的かつ致命的でない例外エラーをギャザーするために、ログファイルに格納する
                LOG(MethodBase.GetCurrentMethod().Name + " : " + ex.Message);
                return -1;
            }
        }

        #region サービス制御

        /// <summary>
        /// サービスプログラムが管理する環境変数
        /// </summary>
        public class MYSTATE
        {
            /// <summary>
            /// サービスプログラムが起動しているかを判定するフラグ(true:起動,false:終了)
            /// </summary>
            public bool State;

            /// <summary>
            /// サービスプログラムがIN/OUT動作を行うかを判定するフラグ(true:許可,false:禁止)
            /// </summary>
            public bool Run;

            /// <summary>
            /// サービスプログラム内でエラーが無いかを判定するフラグ(true:エラー有,false:エラー無)
            /// </summary>
            public bool Error;

            /// <summary>
            /// サービスプログラムが動作していることを示す進捗カウンタ(サービスプログラムの常駐確認用)
            /// </summary>
            public uint Live;

            /// <summary>
            /// サービスを起動した時刻
            /// </summary>
            public ulong StartTime;

            /// <summary>
            /// サービスがIO制御を行うタイミング
            /// </summary>
            public uint Cycle;

            /// <summary>
            /// 環境変数の初期化
            /// </summary>
            public MYSTATE()
            {
                State = false;
                Run = false;
                Error = false;
                Live = 0;
                StartTime = 0;
                // Cycle starts at DEFAULT_CYCLE (100) and drops back to it whenever the property
                // read in GetProperty returns an error.
                Cycle = EDGECONST.DEFAULT_CYCLE;
            }
        }

        /// <summary>
        /// 状態をエッジサーバに反映する
        /// </summary>
        /// <returns></returns>
        public int UpdateIndicator()
        {
            try
            {
                int result = 0;

                // カウンタインクリメント
                // Increment counter
                STATE.Live++;

                // Each write's status is combined with bitwise OR, so the result is 0 only when
                // all four writes return 0. Codes 0x1 and 0x4 would yield 0x5, and a single code
                // cannot be recovered.
                result |= EGAPI.EgTagWrite(EDGECONST.IND_MYSERV_STATUS, STATE.State);
                result |= EGAPI.EgTagWrite(EDGECONST.IND_MYSERV_RUN, STATE.Run);
                // Live is incremented once per call before this write. As a uint it wraps to 0
                // after 4294967295 in the default unchecked context, so a change in value, not its
                // size, shows the service is alive.
                result |= EGAPI.EgTagWrite(EDGECONST.IND_MYSERV_LIVE, STATE.Live);
                result |= EGAPI.EgTagWrite(EDGECONST.IND_MYSERV_ERROR, STATE.Error);

                return result;
            }
            catch (Exception ex)
            {
                // 一般的かつ致命的でない例外エラーをギャザーするために、ログファイルに格納する
                LOG(MethodBase.GetCurrentMethod().Name + " : " + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// プロパティを最新化する
        /// </summary>
        /// <returns></returns>
        public int GetProperty()
        {
            try
            {
                int result = 0;
                // The cast below needs a boxed uint here after EgTagRead. A boxed value of any
                // other type throws InvalidCastException, which the catch turns into -1 while
                // Cycle keeps its previous value.
                object objTemp = new object();

                // サービスタイマの取得
                result = EGAPI.EgTagRead(EDGECONST.PROP_MYSERV_CYCLE, ref objTemp);
                // 0 from EgTagRead means success. Any other code resets the cycle to DEFAULT_CYCLE
                // instead of keeping the last value read.
                if (0 == result)
                    STATE.Cycle = (UInt32)objTemp;
                else
                    STATE.Cycle = EDGECONST.DEFAULT_CYCLE;

                // Returns 0 whether the read succeeded or fell back, so callers see -1 only for an
                // exception.
                return 0;
            }
            catch (Exception ex)
            {
                // 一般的かつ致命的でない例外エラーをギャザーするために、ログファイルに格納する
                LOG(MethodBase.GetCurrentMethod().Name + " : " + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// Egマネージャーからのサービス開始メッセージで起動
        /// </summary>
        /// <returns></returns>
        public int StartService()
        {
            try
            {
                STATE.Run = true;			// Runフラグを操作するのはEgマネージャーの役目
                // 状態の更新
                UpdateIndicator();
                // UpdateIndicator's return code is discarded, so this returns 0 even when an
                // indicator write failed; -1 comes only from an exception.
                return 0;
            }
            catch (Exception ex)
            {
                // 一般的かつ致命的でない例外エラーをギャザーするために、ログファイルに格納する
                LOG(MethodBase.GetCurrentMethod().Name + " : " + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// Egマネージャーからの停止メッセージでIN/OUTの制御を停止
        /// </summary>
        /// <returns></returns>
        public int PauseService()
        {
            try
            {
                STATE.Run = false;
                // 状態の更新
                UpdateIndicator();
                // As in StartService, only Run changes and the indicator write result is ignored.
                return 0;

            }
            catch (Exception ex)
            {
                // 一般的かつ致命的でない例外エラーをギャザーするために、ログファイルに格納する
                LOG(MethodBase.GetCurrentMethod().Name + " : " + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// サービスの初期化処理
        /// </summary>
        /// <returns></returns>
        public int InitService()
        {
            try
            {
                int result = 0;

                LOG("[LOG] Start HmiApp Service");

                // エッジサーバとの接続設定
                edge_API.EDGECONFIG edgeConfig = EGAPI.EDGE_CONFIG_DEFAULT;

                // 受信メッセージ格納関数を指定
                edgeConfig.mInstMessFunc = MsgHandler;

                // エッジサーバへ接続
                result = EGAPI.EgInit(edgeConfig);
                // A failed connection only prints a warning. The method goes on to read Cycle and
                // sets State to SERVICE_UP anyway.
                if (result != 0)
                {
                    // Egタグの取得設定に失敗
                    WARN(result);
                }

                // Cycleタイムの取得
                result = GetProperty();
                // result now holds GetProperty's code, which replaced EgInit's, so the value
                // returned to the caller does not carry a connection failure.
                if (0 != result)
                {
                    // Egタグの取得設定に失敗
                    WARN(result);
                }

                // サービスの状態を更新
                STATE.State = EDGECONST.SERVICE_UP;

                // 終了を返す
                return result;
            }
            catch (Exception ex)
            {
                // 一般的かつ致命的でない例外エラーをギャザーするために、ログファイルに格納する
                LOG(MethodBase.GetCurrentMethod().Name + " : " + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// サービスの終了処理
        /// </summary>
        /// <returns></returns>
        public int KillService()
        {
            // PauseService writes the indicators with Run false, then State goes down and the
            // indicators are written again. EgFinalize comes after both, because the writes use
            // the open connection.
            try
            {
                // IN/OUT制御の停止　に至らなくとも、IN/OUT制御だけを停止したい場合には,PauseService() だけを呼んだらよい
                // この順序を変えて、Egマネージャーに状態を見せて終了したい場合もあり得る。
                PauseService();

                // サービスの状態を更新
                STATE.State = EDGECONST.SERVICE_DOWN;

                // 状態の更新
                UpdateIndicator();

                LOG("[LOG] End HmiApp Service");

                // edge終了処理
                EGAPI.EgFinalize();

                // Returns 0 even when indicator writes failed; only an exception yields -1.
                return 0;
            }
            catch (Exception ex)
            {
                // 一般的かつ致命的でない例外エラーをギャザーするために、ログファイルに格納する
                LOG(MethodBase.GetCurrentMethod().Name + " : " + ex.Message);
                return -1;
            }
        }
        #endregion

        /// <summary>
        /// サービスプログラムでの警告エラー出力関数
        /// </summary>
        public void WARN(int reason, [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
            // match this framework with Console
            try
            {
                // reason prints as eight lowercase hex digits, e.g. -1 becomes ffffffff. The file
                // path and line are filled in by the caller attributes, so callers pass only the
                // code.
                Console.WriteLine("HmiApp service warning at file(" + filePath + ") ,line(" + lineNumber + ")  ,reason 0x" + reason.ToString("x8"));
            }
            catch { }
        }

        /// <summary>
        /// サービスプログラムでのログ出力関数
        /// </summary>
        /// <param name="message">出力メッセージ</param>
        public void LOG(string message)
        {
            // match this framework with Console
            try
            {
                // Console errors are swallowed so that LOG, which is called from catch blocks,
                // cannot throw while an exception is being handled.
                Console.WriteLine("HmiApp : " + message);
            }
            catch { }
        }

        /// <summary>
        /// Callback that main window invokes MainClose() when the close message has been received
        /// </summary>
        public delegate void CallbackMainClose();
        /// <summary>
        /// Observes the delegate instance about the callback that main window invokes MainClose()
        /// </summary>
        public CallbackMainClose mInstMainClose = null;
    }
}
