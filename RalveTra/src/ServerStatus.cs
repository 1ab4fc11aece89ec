namespace RalveTra
{
    /// <summary>
    /// Use for the server status in main screen.
    /// </summary>
    public enum ServerStatus
    {
        /// <summary>
        /// 運作中
        /// </summary>
        Online = 0,
        /// <summary>
        /// 已停止服務
        /// </summary>
        Offline = 1,
        /// <summary>
        /// 發生異常
        /// </summary>
        Error = 2,
        /// <summary>
        /// 使用許可已到期
        /// </summary>
        Expired = 3,
        /// <summary>
        /// SSL 憑證異常
        /// </summary>
        CertError = 4
    }
}
