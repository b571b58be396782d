namespace EdgeCode
{
    /// <summary>
    /// Tag names embed the service name; changing SERVICENAME without them breaks the link to the
    /// server.
    /// </summary>
    public static class EDGECONST
    {
        ///////////////////////////////////////////////
        // サービス定義
        // エッジサーバが認識できるサービス名
        public const string SERVICENAME = "HmiApp";

        /// <summary>
        /// サービスが起動して、機能の初期化を終了しているフラグ
        /// </summary>
        public const string IND_MYSERV_STATUS = "SERVICE.HmiApp.Status";
        /// <summary>
        /// サービスが起動している状態を示すフラグ
        /// </summary>
        public const bool SERVICE_UP = true;
        /// <summary>
        /// サービスが停止している状態を示すフラグ
        /// </summary>
        public const bool SERVICE_DOWN = false;
        /// <summary>
        /// サービス内でエラーが発生した場合に「真(true)」となり、その他の場合は「偽(false)」となるようにプログラムする
        /// </summary>
        public const string IND_MYSERV_ERROR = "SERVICE.HmiApp.Error";
        /// <summary>
        /// サービスの動作許可(真:true)を記述する
        /// </summary>
        public const string IND_MYSERV_RUN = "SERVICE.HmiApp.Run";
        /// <summary>
        /// サービスが動いていることをエッジサーバに示すカウンタ
        /// </summary>
        public const string IND_MYSERV_LIVE = "SERVICE.HmiApp.Live";

        public const string PROP_MYSERV_CYCLE = "SERVICE.HmiApp.Cycle";
        /// <summary>
        /// MYSTATE's starting Cycle, and the Cycle taken when the read fails, so the timer period is
        /// the same whether or not the read succeeds.
        /// </summary>
        public const int DEFAULT_CYCLE = 100;
    }
}
