namespace RalveTra
{
    /// <summary>
    /// These values indicaates the execution mode.
    /// 0: Normal mode
    /// 1: Bridge master mode
    /// 2: Bridge slave mode
    /// </summary>
    public enum ServerModeType
    {
        /// <summary>
        /// Numeric values are persisted.
        /// </summary>
        Normal = 0,
        BridgeMaster = 1,
        BridgeSlave = 2
    }
}
