namespace RalveTra
{
    /// <summary>
    /// This value indicates the automatic update mode.
    /// 0: Auto Update Daily
    /// 1: Auto Update Every Hour
    /// 2: Never
    /// </summary>
    public enum AutoUpdateState
    {
        /// <summary>
        /// Stored as numbers, so these values must not be renumbered.
        /// </summary>
        Daily = 0,
        EveryHour = 1,
        Never = 2
    }
}
