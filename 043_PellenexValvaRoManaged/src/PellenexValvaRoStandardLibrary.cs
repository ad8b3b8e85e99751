/*
 * Supplies image and text assets to the add-in. A helper turns Windows Forms images and icons into
 * the COM picture interface, and a static resource class reads named icons and strings from the
 * assembly's embedded resources. Every resource property goes through one lazily built
 * ResourceManager and passes the shared culture field, so setting Culture once changes what all
 * later lookups return. Icons come back through GetObject and a cast, and strings come back
 * through GetString. Nothing is cached in this class beyond the manager itself, so each property
 * read performs a fresh lookup.
 */
using System;
using System.Text;
using System.Drawing;
using System.IO.Packaging;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;
using System.Windows.Forms;
using System.Reflection;
using System.ComponentModel;
using System.Diagnostics;
using System.Resources;
using System.Globalization;

namespace Pellenex.ValvaRo.Managed
{
    /// <summary>
    /// Inherits AxHost only to reach its protected static picture conversion. No instance is ever
    /// made, and all use goes through the static methods.
    /// </summary>
    class PictureConverter : AxHost
    {
        /// <summary>
        /// Private so the class cannot be instantiated from outside. The base call is there because
        /// AxHost offers no parameterless constructor, and a derived constructor has to satisfy one
        /// of its constructors.
        /// </summary>
        private PictureConverter()
            : base(String.Empty)
        {
        }

        /// <summary>
        /// GetIPictureDispFromPicture is protected on AxHost, which is why this wrapper lives in a
        /// derived class. It returns a plain object, so the result is cast to the stdole picture
        /// interface that COM callers expect.
        /// </summary>
        public static stdole.IPictureDisp ImageToPictureDisp(Image image)
        {
            return (stdole.IPictureDisp)GetIPictureDispFromPicture(image);
        }

        /// <summary>
        /// Icon does not derive from Image, so the icon is first drawn into a new Bitmap by
        /// ToBitmap and then converted. A null icon throws here before any conversion happens.
        /// </summary>
        public static stdole.IPictureDisp IconToPictureDisp(Icon icon)
        {
            return ImageToPictureDisp(icon.ToBitmap());
        }
    }

    /// <summary>
    /// Gives typed access to the embedded resource set named after this class. Each property maps
    /// one resource key to its typed value, and all of them share the manager and culture fields
    /// below.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    class Resource1
    {
        /// <summary>
        /// Created on the first read of ResourceManager and then reused. It stays null until that
        /// first read.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Null unless Culture is set. A null culture makes ResourceManager resolve against the
        /// current thread's UI culture on every lookup.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        /// <summary>
        /// Internal and never called inside the class, which is why the analysis warning about
        /// uncalled private code is suppressed. All members are static, so no instance is needed.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource1()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Lazy creation means the manager is only built when a resource is first
                // requested. The base name must equal the namespace-qualified name of the embedded
                // resource file in this assembly, or lookups throw
                // MissingManifestResourceException.
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Pellenex.ValvaRo.Managed.Resource1", typeof(Resource1).Assembly);
                    // Built in a local first and then stored, so the field only ever holds a fully
                    // constructed manager.
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            // Affects every property read after it, since each property passes this same field.
            // Setting null returns lookups to the UI culture.
            set
            {
                resourceCulture = value;
            }
        }
        /// <summary>
        /// Icon properties all follow this shape. GetObject returns null for a missing key, and the
        /// cast passes that through as a null Icon. A stored value of another type makes the cast
        /// throw InvalidCastException.
        /// </summary>
        internal static System.Drawing.Icon AddLocation24
        {
            get
            {
                // The key string passed to GetObject is what ties the property to the resource.
                // Renaming the property alone keeps the lookup working, but changing this string
                // breaks it.
                object obj = ResourceManager.GetObject("AddLocation24", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        /// <summary>
        /// String properties return whatever GetString finds for the key. They return null when the
        /// key is missing from both the requested culture and the neutral resources.
        /// </summary>
        internal static string AppointmentRibbon
        {
            get
            {
                return ResourceManager.GetString("AppointmentRibbon", resourceCulture);
            }
        }
        internal static System.Drawing.Icon BackupAndRestore24
        {
            get
            {
                object obj = ResourceManager.GetObject("BackupAndRestore24", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Icon Collections24
        {
            get
            {
                object obj = ResourceManager.GetObject("Collections24", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Icon Comment24
        {
            get
            {
                object obj = ResourceManager.GetObject("Comment24", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        /// <summary>
        /// Comment24 and Comment48 are separate keys. Each size is therefore a separate entry, and
        /// a missing one yields null independently of the other.
        /// </summary>
        internal static System.Drawing.Icon Comment48
        {
            get
            {
                object obj = ResourceManager.GetObject("Comment48", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static string ComposeRibbon
        {
            get
            {
                return ResourceManager.GetString("ComposeRibbon", resourceCulture);
            }
        }
        internal static string ContactContextMenu
        {
            get
            {
                return ResourceManager.GetString("ContactContextMenu", resourceCulture);
            }
        }
        internal static System.Drawing.Icon Envelope24
        {
            get
            {
                object obj = ResourceManager.GetObject("Envelope24", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        /// <summary>
        /// Texts like this one are read on each access, so a Culture change made while the add-in
        /// runs shows up in the next message built from them.
        /// </summary>
        internal static string ErrorConversationFolderNotFound
        {
            get
            {
                return ResourceManager.GetString("ErrorConversationFolderNotFound", resourceCulture);
            }
        }
        internal static string ErrorDeleteToolbar
        {
            get
            {
                return ResourceManager.GetString("ErrorDeleteToolbar", resourceCulture);
            }
        }
        internal static string ErrorInitialiseAddin
        {
            get
            {
                return ResourceManager.GetString("ErrorInitialiseAddin", resourceCulture);
            }
        }
        internal static string ErrorInsertToolbar
        {
            get
            {
                return ResourceManager.GetString("ErrorInsertToolbar", resourceCulture);
            }
        }
        internal static string ErrorInsertToolbarButton
        {
            get
            {
                return ResourceManager.GetString("ErrorInsertToolbarButton", resourceCulture);
            }
        }
        internal static string ErrorUnableToGetInboxFolder
        {
            get
            {
                return ResourceManager.GetString("ErrorUnableToGetInboxFolder", resourceCulture);
            }
        }
        internal static string ExceptionInActionEvent
        {
            get
            {
                return ResourceManager.GetString("ExceptionInActionEvent", resourceCulture);
            }
        }
        internal static string ExceptionInConversationItemAdd
        {
            get
            {
                return ResourceManager.GetString("ExceptionInConversationItemAdd", resourceCulture);
            }
        }
        internal static string ExceptionInItemSend
        {
            get
            {
                return ResourceManager.GetString("ExceptionInItemSend", resourceCulture);
            }
        }
        internal static string ExplorerRibbon
        {
            get
            {
                return ResourceManager.GetString("ExplorerRibbon", resourceCulture);
            }
        }
        internal static System.Drawing.Icon FileAllInFolder24
        {
            get
            {
                object obj = ResourceManager.GetObject("FileAllInFolder24", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Icon FileEmail48
        {
            get
            {
                object obj = ResourceManager.GetObject("FileEmail48", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Icon FileEmailAlt24
        {
            get
            {
                object obj = ResourceManager.GetObject("FileEmailAlt24", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Icon Help24
        {
            get
            {
                object obj = ResourceManager.GetObject("Help24", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static string InspectorRibbon
        {
            get
            {
                return ResourceManager.GetString("InspectorRibbon", resourceCulture);
            }
        }
        internal static System.Drawing.Icon Label24
        {
            get
            {
                object obj = ResourceManager.GetObject("Label24", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Icon ValvaRoLogo24
        {
            get
            {
                object obj = ResourceManager.GetObject("ValvaRoLogo24", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Icon Options24
        {
            get
            {
                object obj = ResourceManager.GetObject("Options24", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Icon Pin24
        {
            get
            {
                object obj = ResourceManager.GetObject("Pin24", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Icon Preferences24
        {
            get
            {
                object obj = ResourceManager.GetObject("Preferences24", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        /// <summary>
        /// The five Rating keys differ only in their digit. No indexed accessor exists, so picking
        /// one by a number from 1 through 5 needs an explicit mapping to these properties.
        /// </summary>
        internal static System.Drawing.Icon Rating1_32
        {
            get
            {
                object obj = ResourceManager.GetObject("Rating1_32", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Icon Rating2_32
        {
            get
            {
                object obj = ResourceManager.GetObject("Rating2_32", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Icon Rating3_32
        {
            get
            {
                object obj = ResourceManager.GetObject("Rating3_32", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Icon Rating4_32
        {
            get
            {
                object obj = ResourceManager.GetObject("Rating4_32", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Icon Rating5_32
        {
            get
            {
                object obj = ResourceManager.GetObject("Rating5_32", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Icon RecentlyUsed24
        {
            get
            {
                object obj = ResourceManager.GetObject("RecentlyUsed24", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Icon Review24
        {
            get
            {
                object obj = ResourceManager.GetObject("Review24", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Icon Review48
        {
            get
            {
                object obj = ResourceManager.GetObject("Review48", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Icon Search24
        {
            get
            {
                object obj = ResourceManager.GetObject("Search24", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Icon Search48
        {
            get
            {
                object obj = ResourceManager.GetObject("Search48", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Icon SearchPause48
        {
            get
            {
                object obj = ResourceManager.GetObject("SearchPause48", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Icon SenderChosen24
        {
            get
            {
                object obj = ResourceManager.GetObject("SenderChosen24", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        /// <summary>
        /// The key must match the resource entry exactly, including case, because ResourceManager
        /// does not ignore case by default.
        /// </summary>
        internal static string SkippedEVItemsOnReviewed
        {
            get
            {
                return ResourceManager.GetString("SkippedEVItemsOnReviewed", resourceCulture);
            }
        }
        internal static System.Drawing.Icon SnapnSend24
        {
            get
            {
                object obj = ResourceManager.GetObject("SnapnSend24", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Icon StatusError48
        {
            get
            {
                object obj = ResourceManager.GetObject("StatusError48", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Icon StatusFiled48
        {
            get
            {
                object obj = ResourceManager.GetObject("StatusFiled48", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Icon StatusInProgress48
        {
            get
            {
                object obj = ResourceManager.GetObject("StatusInProgress48", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Icon StatusPending48
        {
            get
            {
                object obj = ResourceManager.GetObject("StatusPending48", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Icon Subject24
        {
            get
            {
                object obj = ResourceManager.GetObject("Subject24", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Icon Suggested24
        {
            get
            {
                object obj = ResourceManager.GetObject("Suggested24", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        /// <summary>
        /// Each access performs a lookup, so a caller reading this in a repeating path does one
        /// lookup per read. The manager's own caching of resource sets makes the later lookups
        /// cheaper than the first.
        /// </summary>
        internal static string TimerEventInProgress
        {
            get
            {
                return ResourceManager.GetString("TimerEventInProgress", resourceCulture);
            }
        }
        internal static System.Drawing.Icon Tools24
        {
            get
            {
                object obj = ResourceManager.GetObject("Tools24", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Icon Unpin24
        {
            get
            {
                object obj = ResourceManager.GetObject("Unpin24", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        /// <summary>
        /// Like every string property, this returns null rather than throwing when the key is
        /// absent but the resource file exists. Callers that format or display the text need to
        /// allow for null.
        /// </summary>
        internal static string WarningFailedToLaunchExe
        {
            get
            {
                return ResourceManager.GetString("WarningFailedToLaunchExe", resourceCulture);
            }
        }
        internal static string WarningOnReviewedUnsupportedItems
        {
            get
            {
                return ResourceManager.GetString("WarningOnReviewedUnsupportedItems", resourceCulture);
            }
        }

        /// <summary>
        /// A new resource key becomes reachable by name only through a property like this one, or
        /// through a direct call on ResourceManager with the key string.
        /// </summary>
        internal static string WarningWaitingforMutex
        {
            get
            {
                return ResourceManager.GetString("WarningWaitingforMutex", resourceCulture);
            }
        }
    }
}
