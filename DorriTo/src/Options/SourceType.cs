namespace DorriTo.Options
{
    /// <summary>
    /// Store names as the --store-name numbers (System.Security.Cryptography.X509Certificates.StoreName).
    /// </summary>
    public static class SourceType
    {
        public const int Root = 6;
    }
}
