namespace DataGridModule.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("DataGridModule.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Registers loaded from a file cannot be refreshed.
        /// </summary>
        internal static string CannotRefreshFile {
            get {
                return ResourceManager.GetString("CannotRefreshFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Registers loaded from a file cannot be written.
        /// </summary>
        internal static string CannotWriteFile {
            get {
                return ResourceManager.GetString("CannotWriteFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Communication error, try again.
        /// </summary>
        internal static string CommErrorAgain {
            get {
                return ResourceManager.GetString("CommErrorAgain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Communication error on register {0}.
        /// </summary>
        internal static string CommErrorRegister {
            get {
                return ResourceManager.GetString("CommErrorRegister", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The device's port is not ready.
        /// </summary>
        internal static string DevicePortReady {
            get {
                return ResourceManager.GetString("DevicePortReady", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No device selected.
        /// </summary>
        internal static string DeviceSelected {
            get {
                return ResourceManager.GetString("DeviceSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Too many elements, select fewer.
        /// </summary>
        internal static string ManyElementsSelectLess {
            get {
                return ResourceManager.GetString("ManyElementsSelectLess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nothing to refresh.
        /// </summary>
        internal static string NothingRefresh {
            get {
                return ResourceManager.GetString("NothingRefresh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nothing to write.
        /// </summary>
        internal static string NothingWrite {
            get {
                return ResourceManager.GetString("NothingWrite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The port queue is full, try again later.
        /// </summary>
        internal static string QueueFullAgainLater {
            get {
                return ResourceManager.GetString("QueueFullAgainLater", resourceCulture);
            }
        }
    }
}
