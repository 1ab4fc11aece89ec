namespace RalveTra
{
    /// <summary>
    /// The language types.
    /// </summary>
    public enum LanguageType
    {
        /// <summary>
        /// English
        /// </summary>
        EN_US = 0,
        /// <summary>
        /// 繁體中文
        /// </summary>
        ZH_TW = 1,
        /// <summary>
        /// 簡體中文
        /// </summary>
        ZH_CN = 2
    }
}
