namespace DorriTo.Options
{
    /// <summary>
    /// Store locations as the --store-location numbers (1 CurrentUser, 2 LocalMachine).
    /// </summary>
    public static class StoreType
    {
        public const int LocalMachine = 2;
    }
}
