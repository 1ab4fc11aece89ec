/*
 * Fills the product, server, license and option records that Program registers with
 * SettingsManager at startup. All four are set once in the constructor and exposed only through
 * get-only properties.
 */
using RalveTra.UseCase;
using System;
using System.Windows.Forms;

namespace GalneLio
{
    class BelderelSettings : Settings
    {
        public BelderelSettings(Boolean isDebugMode) : base()
        {
            Product = new ProductInfo(AssemblyInfo.Product, AssemblyInfo.Version,
                "BELDEREL", "範例公司", AssemblyInfo.Title,
                AssemblyInfo.Company, AssemblyInfo.Copyright);
            Server = new ServerInfo(17222, 17240);
            // The last argument is the name list built by AccessPermission.
            License = new LicenseInfo("", "127.0.0.1",
                true, true, true, true,
                true, true, true,
                false, false, false,
                false, false, false,
                AccessPermission.GetPermissionList());
            // isDebugMode is passed straight through from Program, so it is true only when the
            // program was started with -debug.
            Option = new OptionInfo(0, "https://updates.example/SecutityToolVersion.xml", true, isDebugMode);
        }
        public ProductInfo Product { get; }
        public ServerInfo Server { get; }
        public LicenseInfo License { get; }
        public OptionInfo Option { get; }
    }
}
