namespace RalveTra
{
    /// <summary>
    /// The pages of App.
    /// Indicate the index of the control in ucContainer from 0 to n.
    /// </summary>
    public enum Page
    {
        /// <summary>
        /// Values double as control indexes in ucContainer, so order must follow the container.
        /// </summary>
        UcMain = 0,
        UcCardReader = 1,
        UcSettings = 2,
        UcAbout = 3,
        UcIPWhiteList = 4,
        UcSysLog = 5
    }
}
