namespace DallaTix.Properties {
    /// <summary>
    ///   用於查詢當地語系化字串等的題強型別資源類別。
    /// </summary>
    // 這個類別是自動產生的，其建立方式為使用諸如 ResGen 
    // 或 Visual Studio 的工具，而非手動建立。
    // 若要新增或移除成員，請編輯 .ResX 檔，然後再重新執行 ResGen
    // (以 /str 選項) 或重建您的 VS 專案。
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
        ///   傳回這個類別使用的快取 ResourceManager 執行個體。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DallaTix.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   覆寫目前執行緒的 CurrentUICulture 屬性，對象是使用
        ///   這個題強型別資源類別的所有資源查閱。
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
        ///   查詢類似 System.Drawing.Icon 的 System.Drawing.Icon 類型 (System.Drawing.Icon) 的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Icon HNMCLogo {
            get {
                object obj = ResourceManager.GetObject("HNMCLogo", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 類型 (System.Drawing.Bitmap) 的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap labelExit_Image {
            get {
                object obj = ResourceManager.GetObject("labelExit_Image", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 類型 (System.Drawing.Bitmap) 的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap labelExit2_Image {
            get {
                object obj = ResourceManager.GetObject("labelExit2_Image", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 類型 (System.Drawing.Bitmap) 的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap labelForget_Image {
            get {
                object obj = ResourceManager.GetObject("labelForget_Image", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 類型 (System.Drawing.Bitmap) 的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap labelForget2_Image {
            get {
                object obj = ResourceManager.GetObject("labelForget2_Image", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 類型 (System.Drawing.Bitmap) 的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap labelLogin_Image {
            get {
                object obj = ResourceManager.GetObject("labelLogin_Image", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 類型 (System.Drawing.Bitmap) 的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap labelLogin2_Image {
            get {
                object obj = ResourceManager.GetObject("labelLogin2_Image", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 類型 (System.Drawing.Bitmap) 的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap labelSetup_Image {
            get {
                object obj = ResourceManager.GetObject("labelSetup_Image", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 類型 (System.Drawing.Bitmap) 的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap labelSetup2_Image {
            get {
                object obj = ResourceManager.GetObject("labelSetup2_Image", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 類型 (System.Drawing.Bitmap) 的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap pnlTest_BackgroundImage {
            get {
                object obj = ResourceManager.GetObject("pnlTest_BackgroundImage", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
