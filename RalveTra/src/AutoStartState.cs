namespace RalveTra
{
    /// <summary>
    /// This value is about the start up state.
    /// 1. Never
    /// 2. Always
    /// </summary>
    public enum AutoStartState
    {
        /// <summary>
        /// Undefined marks a value not yet chosen.
        /// </summary>
        Undefined = 0,
        Never = 1,
        Always = 2
    }
}
