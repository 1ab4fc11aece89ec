using System.Windows.Forms;
using LanneTro;
using RalveTra.UseCase;

namespace RalveTra.UserControls
{
    /// <summary>
    /// The card readers with their GCA card, and the eToken's information, in the tabs the
    /// licence shows; read again each time the page is shown.
    /// </summary>
    public class UcCardReader : UcBase
    {
        /// <summary>
        /// The eToken's PKCS#11 driver.
        /// </summary>
        private const string ETokenDriver = "eTPKCS11.dll";

        private readonly TextBox _gca = Info();
        private readonly TextBox _eToken = Info();

        public UcCardReader() : this(SettingsManager.Resolve().License)
        {
        }

        internal UcCardReader(LicenseInfo license)
        {
            Name = Page.UcCardReader.ToString();
            var column = PageLayout.Column(dbpanel_Base, "Card reader");
            var tabs = new TabControl { Width = 540, Height = 280, ForeColor = System.Drawing.Color.Black };
            if (license.ShowGCATabInCardReaderPage)
                tabs.TabPages.Add(Tab("GCA", _gca));
            if (license.ShowETokenTabInCardReaderPage)
                tabs.TabPages.Add(Tab("eToken", _eToken));
            column.Controls.Add(tabs);
            // Reads only when the page becomes visible, not when it is hidden and not at
            // construction.
            VisibleChanged += (sender, e) => { if (Visible) Read(); };
        }

        private static TextBox Info() => new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical };

        private static TabPage Tab(string title, Control content)
        {
            var page = new TabPage(title);
            page.Controls.Add(content);
            return page;
        }

        internal void Read()
        {
            // Fresh card and token objects are made for every read.
            var smartCard = new JalterioSmartCardClass();
            _gca.Text = smartCard.ListSmartCardReaderWithStatus()
                + (smartCard.IsGCACardPresent() ? "\r\nCard: " + smartCard.GetMoicaSmartCardID() : "");

            var token = new JalterioPKCS11Class();
            // Zero means the driver loaded. Any other code is shown in hex, so 5 gives "No token
            // (0x5)".
            var rv = token.Initialize(ETokenDriver);
            // Name; serial; free and total memory; maker; model; firmware; hardware; slot.
            var fields = rv == 0 ? token.GetTokenInfo().Split(';') : null;
            // Needs at least eight fields, or indexing throws. The ninth field, the slot, is not
            // shown.
            _eToken.Text = fields == null ? $"No token (0x{rv:X})"
                : $"Token: {fields[0]}\r\nSerial number: {fields[1]}\r\nMemory: {fields[2]} / {fields[3]}\r\nMaker: {fields[4]}\r\nModel: {fields[5]}\r\nFirmware: {fields[6]}\r\nHardware: {fields[7]}";
            // Runs whatever Initialize returned.
            token.FinalizeSmartCard();
        }
    }
}
