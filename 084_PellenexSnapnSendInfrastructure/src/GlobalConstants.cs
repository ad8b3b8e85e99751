/*
 * Holds one shared set of application constants: file extensions, default folders, default font
 * size and UI culture, the image formats and extensions allowed for import and export, and
 * file-dialog filter strings. Defaults are read from the supported lists by position, so
 * reordering a list changes its default. The filter properties join a localized resource label
 * with a "description|pattern" pair in the format file dialogs expect. IsSupportedImageImportFile
 * checks a file name against the import extension list.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Pellenex.SnapnSend.Infrastructure
{
    public class GlobalConstants
    {
        #region Fields

        /// <summary>
        /// The single shared instance, created when the type is first used; every other member is
        /// an instance member reached through it.
        /// </summary>
        public static GlobalConstants Instance
        {
            get { return _instance; }
        }

        private static readonly GlobalConstants _instance = new GlobalConstants();
        /// <summary>
        /// Both folder paths end with a separator, so callers can append a file name directly.
        /// </summary>
        private readonly string _defaultImagesFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Pellenex\SnapnSend\Images\";
        private readonly string _defaultMarkupsFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Pellenex\SnapnSend\Markups\";
        /// <summary>
        /// This list has seven extensions and the export format list has six, because ".jpeg" and
        /// ".jpg" both correspond to ImageFormat.Jpeg; positions in the two lists do not pair up
        /// after that entry.
        /// </summary>
        private readonly List<string> _supportedImageExportFileExtensions = new List<string> { ".png", ".bmp", ".gif", ".jpeg", ".jpg", ".tiff", ".wmf" };
        private readonly List<ImageFormat> _supportedImageExportFormats = new List<ImageFormat> { ImageFormat.Png, ImageFormat.Bmp, ImageFormat.Gif, ImageFormat.Jpeg, ImageFormat.Tiff, ImageFormat.Wmf };
        /// <summary>
        /// Nine import extensions against eight import formats, for the same ".jpeg"/".jpg" reason
        /// as the export lists.
        /// </summary>
        private readonly List<string> _supportedImageImportFileExtensions = new List<string> { ".bmp", ".emf", ".exif", ".gif", ".jpeg", ".jpg", ".png", ".tiff", ".wmf" };
        private readonly List<ImageFormat> _supportedImageImportFormats = new List<ImageFormat> { ImageFormat.Bmp, ImageFormat.Emf, ImageFormat.Exif, ImageFormat.Gif, ImageFormat.Jpeg, ImageFormat.Png, ImageFormat.Tiff, ImageFormat.Wmf };
        private readonly List<CultureInfo> _supportedUICultures = new List<CultureInfo>() { new CultureInfo("en") };
        private readonly List<double> _supportedfontSizes = new List<double> { 3, 4, 5, 6, 6.5, 7, 7.5, 8, 8.5, 9, 9.5, 10, 10.5, 11, 11.5, 12, 12.5, 13, 13.5, 14, 15, 16, 17, 18, 19, 20, 22, 24, 26, 28, 30, 32, 34, 36, 38, 40, 44, 48, 52, 56, 60, 64, 68, 72, 76, 80, 88, 96, 104, 112, 120, 128, 136, 144 };

        #endregion

        #region Properties

        public string OldSnapnSendFileExtension
        {
            get { return ".ssf"; }
        }

        public string PDFFileExtension
        {
            get { return ".pdf"; }
        }

        public string SnapnSendFileDescription
        {
            get { return "SnapnSend File"; }
        }

        public string SnapnSendFileExtension
        {
            get { return ".ssfx"; }
        }

        public double DefaultFontSize
        {
            // Index 26 of the font size list is 22, counting 3 at index 0 through 20 at index 25;
            // adding or removing a size before that position changes the default.
            get { return SupportedFontSizes[26]; }
        }

        public ImageFormat DefaultImageFormat
        {
            get { return ImageFormat.Png; }
        }

        public string DefaultImagesFolderPath
        {
            get { return _defaultImagesFolderPath; }
        }

        public string DefaultMarkupsFolderPath
        {
            get { return _defaultMarkupsFolderPath; }
        }

        public CultureInfo DefaultUICulture
        {
            // The first supported culture, which is "en" while the list holds only that entry.
            get { return SupportedUICultures[0]; }
        }

        public string FileDialogFilterString_AnyFile
        {
            get { return Pellenex.SnapnSend.Infrastructure.Properties.Resources.AnyFile + " (.*)|*.*"; }
        }

        public string FileDialogFilterString_ImageFile
        {
            get
            {
                // The text before "|" is what the dialog shows; the part after it is the
                // semicolon-separated pattern list used for matching.
                return Pellenex.SnapnSend.Infrastructure.Properties.Resources.Image +
                    " (.bmp;.emf;.exif;.gif;.jpeg;.jpg; .png;.tiff;.wmf)|" +
                    "*.bmp;*.emf;*.exif;*.gif;*.jpeg;*.jpg;*.png;*.tiff;*.wmf";
            }
        }

        public string FileDialogFilterString_OutlookMessageFile
        {
            get { return Pellenex.SnapnSend.Infrastructure.Properties.Resources.OutlookMessage + " (.msg)|*.msg"; }
        }

        public string FileDialogFilterString_ScreenSnapFile
        {
            // SnapnSendFileExtension already starts with a dot, so this produces
            // "(.ssfx)|*.ssfx".
            get { return Pellenex.SnapnSend.Infrastructure.Properties.Resources.SnapnSendFile + " (" + SnapnSendFileExtension + ")|*" + SnapnSendFileExtension; }
        }

        public List<double> SupportedFontSizes
        {
            // Returns the list itself rather than a copy, so a caller that changes it changes it
            // for every user of Instance.
            get { return _supportedfontSizes; }
        }

        public List<string> SupportedImageExportFileExtensions
        {
            get { return _supportedImageExportFileExtensions; }
        }

        public List<ImageFormat> SupportedImageExportFormats
        {
            get { return _supportedImageExportFormats; }
        }

        public List<string> SupportedImageImportFileExtensions
        {
            get { return _supportedImageImportFileExtensions; }
        }

        public List<ImageFormat> SupportedImageImportFormats
        {
            get { return _supportedImageImportFormats; }
        }

        public List<CultureInfo> SupportedUICultures
        {
            get { return _supportedUICultures; }
        }

        #endregion

        #region Functions

        public bool IsSupportedImageImportFile(string filename)
        {
            bool isSupportedImageImportFile = false;

            // Path.GetExtension returns the extension with its leading dot, an empty string for a
            // name with no extension, and null for a null name.
            string extension = Path.GetExtension(filename);
            if (extension != null)
                isSupportedImageImportFile = SupportedImageImportFileExtensions.Contains(extension.ToLowerInvariant());

            return isSupportedImageImportFile;
        }

        #endregion
    }

    /// <summary>
    /// Const strings are copied into each compiled caller, so a changed value reaches other
    /// assemblies only when they are rebuilt.
    /// </summary>
    public class ViewNames
    {
        #region Fields

        public const string ApplicationViewName = "ApplicationView";
        public const string GadgetViewName = "GadgetView";
        public const string ScreenCaptureViewName = "ScreenCaptureView";

        #endregion
    }
}
