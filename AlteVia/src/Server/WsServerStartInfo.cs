namespace AlteVia.Server
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;

    using Infralution.Localization;

    using AlteVia.Common;

    using FenroBex;

    /// <summary>
    /// The ws server start info.
    /// </summary>
    public class WsServerStartInfo
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WsServerStartInfo"/> class.
        /// </summary>
        public WsServerStartInfo()
        {
            // Setting Language here rewrites the shared Helper.ServerLanguage and the application
            // UI culture, so constructing any instance resets them to the invariant culture.
            this.Language = 0;
            this.PermissionList = new List<string>();
            this.IpFilter = false;
            this.IpWhiteList = string.Empty;
            this.AutoUpdateXML = string.Empty;
            this.Product = new ProductInfo();
            this.ExecuteMode=ServerMode.None;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the language.
        /// </summary>
        public int Language
        {
            get
            {
                // Reads the culture from Helper rather than a field, so the value reflects
                // whatever last set Helper.ServerLanguage. An invariant or unlisted culture maps
                // to 0.
                switch (Helper.ServerLanguage.Name.ToLower()) 
                {
                    case "": return 0;
                    case "zh-tw": return 1;
                    case "zh-cn": return 2;
                    default: return 0;
                }
            }
            set
            {
                var cultureName = string.Empty;
                // Values other than 0, 1 and 2 keep the empty name and select the invariant
                // culture, the same as 0.
                switch (value)
                {
                    case 0: cultureName = ""; break;
                    case 1: cultureName = "zh-TW"; break;
                    case 2: cultureName = "zh-CN"; break;
                }
                Helper.ServerLanguage = new CultureInfo(cultureName);
                // Infralution's CultureManager is updated together with Helper so localized UI
                // text follows the same culture.
                CultureManager.ApplicationUICulture = Helper.ServerLanguage;
            }
        }

        /// <summary>
        /// Gets or sets the permission list.
        /// </summary>
        public List<string> PermissionList { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether ip filter.
        /// </summary>
        public bool IpFilter { get; set; }

        /// <summary>
        /// Gets or sets the ip white list.
        /// </summary>
        public string IpWhiteList { get; set; }

        /// <summary>
        /// Gets or sets the auto update xml.
        /// </summary>
        public string AutoUpdateXML { get; set; }

        /// <summary>
        /// Gets or sets the product.
        /// </summary>
        public ProductInfo Product { get; set; }

        /// <summary>
        /// The product info.
        /// </summary>
        public class ProductInfo
        {
            /// <summary>
            /// Copies each property's DefaultValue attribute into the property through
            /// TypeDescriptor, so the attributes below are the real initial values, not just
            /// designer hints.
            /// </summary>
            public  ProductInfo()
	        {
                foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(this))
                {
	                // Properties without a DefaultValue attribute are left null.
	                DefaultValueAttribute defaultValue = (DefaultValueAttribute)descriptor.Attributes[typeof(DefaultValueAttribute)];
                    if (defaultValue != null)
                    {
	                    descriptor.SetValue(this, defaultValue.Value);
                    }
                }
	        }

            /// <summary>
            /// Gets or sets the product company name.
            /// </summary>
            [DefaultValue("Jalterio")]
            public string ProductCompanyName { get; set; }

            /// <summary>
            /// Gets or sets the product title.
            /// </summary>
            [DefaultValue("AlteVia")]
            public string ProductTitle { get; set; }

            /// <summary>
            /// Gets or sets the product version.
            /// </summary>
            [DefaultValue("1.0.0.0")]
            public string ProductVersion { get; set; }

            /// <summary>
            /// Gets or sets the product authirized name.
            /// </summary>
            [DefaultValue("Jalterio")]
            public string ProductAuthirizedName { get; set; }

            /// <summary>
            /// Gets or sets the product authirized description.
            /// </summary>
            [DefaultValue("Jalterio")]
            public string ProductAuthirizedDescription { get; set; }
        }

        /// <summary>
        /// The server mode.
        /// </summary>
        public enum ServerMode
        {
            /// <summary>
            /// None is the constructor default; Program.cs selects BridgeMaster for console runs.
            /// </summary>
            None,
            BridgeMaster,
            BridgeSlave
        }

        public ServerMode ExecuteMode { get; set; }

        #endregion
    }
}
