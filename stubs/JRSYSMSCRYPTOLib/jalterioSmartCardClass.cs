// Stand-in for the smart card (GCA card reader) class of the maker's COM library JRSYSMSCRYPTOLib
// (see README, stubs/): the one reader holds the software token of SoftToken.cs as its card.
namespace JRSYSMSCRYPTOLib
{
    public class jalterioSmartCardClass
    {
        public bool IsGCACardPresent() => SoftToken.Current != null;

        public string GetMoicaSmartCardID() => SoftToken.Current?.SerialNumber ?? "";

        public string ListSmartCardReaderWithStatus() => SoftToken.Current == null
            ? "No smart card readers currently detected!"
            : "LanneTro software token reader, card present: " + SoftToken.Current.Label;
    }
}
