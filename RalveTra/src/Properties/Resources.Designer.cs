namespace RalveTra.Properties {
    /// <summary>
    ///   一個強型別資源類別，用於查閱當地語系化字串等等。
    /// </summary>
    // 這個類別是自動利用 StronglyTypedResourceBuilder
    // 類別透過像是 ResGen 或 Visual Studio 這類工具來建立。
    // 若要加入或移除成員，請編輯您的 .ResX 檔，然後重新執行 ResGen
    // (利用 /str 選項)，或重建您的 VS 專案。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   傳回這個類別所使用的快取 ResourceManager 執行個體。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("RalveTra.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   覆寫當前執行緒的 CurrentUICulture 屬性，對象是所有
        ///   使用這個強型別資源類別的資源查閱。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   查詢類似 (圖示) 的 System.Drawing.Icon 型別的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Icon icon_connect {
            get {
                object obj = ResourceManager.GetObject("icon_connect", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 (圖示) 的 System.Drawing.Icon 型別的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Icon icon_disconnect {
            get {
                object obj = ResourceManager.GetObject("icon_disconnect", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 (點陣圖) 的 System.Drawing.Bitmap 型別的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap icon_error_pwd {
            get {
                object obj = ResourceManager.GetObject("icon_error_pwd", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 (點陣圖) 的 System.Drawing.Bitmap 型別的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap icon_Index {
            get {
                object obj = ResourceManager.GetObject("icon_Index", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 (點陣圖) 的 System.Drawing.Bitmap 型別的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap icon_list {
            get {
                object obj = ResourceManager.GetObject("icon_list", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 (點陣圖) 的 System.Drawing.Bitmap 型別的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap icon_List_chk {
            get {
                object obj = ResourceManager.GetObject("icon_List_chk", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 (點陣圖) 的 System.Drawing.Bitmap 型別的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap icon_menu_About {
            get {
                object obj = ResourceManager.GetObject("icon_menu_About", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 (點陣圖) 的 System.Drawing.Bitmap 型別的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap icon_menu_CardReader {
            get {
                object obj = ResourceManager.GetObject("icon_menu_CardReader", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 (點陣圖) 的 System.Drawing.Bitmap 型別的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap icon_menu_IPWhiteList {
            get {
                object obj = ResourceManager.GetObject("icon_menu_IPWhiteList", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 (點陣圖) 的 System.Drawing.Bitmap 型別的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap icon_menu_Setting {
            get {
                object obj = ResourceManager.GetObject("icon_menu_Setting", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 (點陣圖) 的 System.Drawing.Bitmap 型別的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap icon_menu_SysLog {
            get {
                object obj = ResourceManager.GetObject("icon_menu_SysLog", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 (點陣圖) 的 System.Drawing.Bitmap 型別的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap icon_pwd {
            get {
                object obj = ResourceManager.GetObject("icon_pwd", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 (圖示) 的 System.Drawing.Icon 型別的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Icon icon_received {
            get {
                object obj = ResourceManager.GetObject("icon_received", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 (點陣圖) 的 System.Drawing.Bitmap 型別的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap icon_right_arrow {
            get {
                object obj = ResourceManager.GetObject("icon_right_arrow", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 (點陣圖) 的 System.Drawing.Bitmap 型別的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap icon_white_About {
            get {
                object obj = ResourceManager.GetObject("icon_white_About", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 (點陣圖) 的 System.Drawing.Bitmap 型別的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap icon_white_CardReader {
            get {
                object obj = ResourceManager.GetObject("icon_white_CardReader", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 (點陣圖) 的 System.Drawing.Bitmap 型別的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap icon_white_IPWhiteList {
            get {
                object obj = ResourceManager.GetObject("icon_white_IPWhiteList", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 (點陣圖) 的 System.Drawing.Bitmap 型別的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap icon_white_Setting {
            get {
                object obj = ResourceManager.GetObject("icon_white_Setting", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 (點陣圖) 的 System.Drawing.Bitmap 型別的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap pic_About {
            get {
                object obj = ResourceManager.GetObject("pic_About", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 (點陣圖) 的 System.Drawing.Bitmap 型別的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap pic_serverSwitch {
            get {
                object obj = ResourceManager.GetObject("pic_serverSwitch", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 (點陣圖) 的 System.Drawing.Bitmap 型別的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap pic_serverSwitch2 {
            get {
                object obj = ResourceManager.GetObject("pic_serverSwitch2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 (點陣圖) 的 System.Drawing.Bitmap 型別的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap refresh {
            get {
                object obj = ResourceManager.GetObject("refresh", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
