namespace Pellenex.ValvaRo.Collections.Workflow.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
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
                    resourceMan = new global::System.Resources.ResourceManager("Pellenex.ValvaRo.Collections.Workflow.Properties.Resources", typeof(Resources).Assembly);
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
        
        internal static string UnauthorizedAccessExceptionOnCreateCollection {
            get {
                return ResourceManager.GetString("UnauthorizedAccessExceptionOnCreateCollection", resourceCulture);
            }
        }
        
        internal static string UnknownExceptionOnCreateCollection {
            get {
                return ResourceManager.GetString("UnknownExceptionOnCreateCollection", resourceCulture);
            }
        }
        
        internal static string WarningPermissionToSave {
            get {
                return ResourceManager.GetString("WarningPermissionToSave", resourceCulture);
            }
        }
        
        internal static string WarningUnknownErrorToSave {
            get {
                return ResourceManager.GetString("WarningUnknownErrorToSave", resourceCulture);
            }
        }
    }
}
