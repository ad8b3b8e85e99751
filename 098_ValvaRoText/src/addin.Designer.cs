namespace Pellenex.ValvaRo.Text {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class addin {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal addin() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Pellenex.ValvaRo.Text.addin", typeof(addin).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All messages of this conversation are already filed.
        /// </summary>
        public static string WARNING_ALL_CONVERSATION_MESSAGES_ALREADY_FILED {
            get {
                return ResourceManager.GetString("WARNING_ALL_CONVERSATION_MESSAGES_ALREADY_FILED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Only messages stored in an Outlook folder can be filed. Open the message from its folder and try again.
        /// </summary>
        public static string WARNING_FILING_NOTFROM_OUTLOOKFOLDER {
            get {
                return ResourceManager.GetString("WARNING_FILING_NOTFROM_OUTLOOKFOLDER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No messages that can be filed are selected.
        /// </summary>
        public static string WARNING_FILING_NO_SELECTEDMAILS {
            get {
                return ResourceManager.GetString("WARNING_FILING_NO_SELECTEDMAILS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The message has been moved or deleted and cannot be filed.
        /// </summary>
        public static string WARNING_FILING_OBJECT_DELETED {
            get {
                return ResourceManager.GetString("WARNING_FILING_OBJECT_DELETED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This message was downloaded from the vault and cannot be filed from here.
        /// </summary>
        public static string WARNING_FILING_VAULTITEM {
            get {
                return ResourceManager.GetString("WARNING_FILING_VAULTITEM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to get the Exchange user of the address.
        /// </summary>
        public static string WARNING_UNABLE_TO_GET_EXUSER {
            get {
                return ResourceManager.GetString("WARNING_UNABLE_TO_GET_EXUSER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to read a property of the message.
        /// </summary>
        public static string WARNING_UNABLE_TO_GET_PROPERTY {
            get {
                return ResourceManager.GetString("WARNING_UNABLE_TO_GET_PROPERTY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to set a property of the message.
        /// </summary>
        public static string WARNING_UNABLE_TO_SET_PROPERTY {
            get {
                return ResourceManager.GetString("WARNING_UNABLE_TO_SET_PROPERTY", resourceCulture);
            }
        }
    }
}
