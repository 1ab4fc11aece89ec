namespace RalveTra
{
    /// <summary>
    /// Indicates the server connection mode.
    /// 0. ws
    /// 1. wss
    /// 2. ws and wss
    /// </summary>
    public enum ConnectionModeType
    {
        /// <summary>
        /// Numeric values are persisted; Both means one WS and one WSS server run together.
        /// </summary>
        WS = 0,
        WSS = 1,
        Both = 2
    }
}
