using System;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Pellenex.SnapnSendLib;
using Pellenex.SnapnSend.Infrastructure.Properties;
using Pellenex.SnapnSend.Infrastructure.UndoRedo;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    [SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class Markup : BindingBase
    {
        #region Static Constructors
        static Markup()
        {
            ZipContentPath = string.Format("{0}{1}", "Content", Path.DirectorySeparatorChar);
            ZipDocumentFilename = GlobalConstants.Instance.SnapnSendFileExtension;
            ZipImagesPath = string.Format("{0}{1}", "Images", Path.DirectorySeparatorChar);
            ZipDocumentFilePath = ZipContentPath + ZipDocumentFilename;
            _newFileCount = 1;
        }
        #endregion

        #region Fields
        private static readonly string ZipContentPath;
        private static readonly string ZipDocumentFilename;
        private static readonly string ZipImagesPath;
        private static readonly string ZipDocumentFilePath;
        private static int _newFileCount;
        private string _directoryName;
        #endregion

        #region Public Properties
        [XmlIgnore]
        public string DirectoryName
        {
            get
            {
                return _directoryName;
            }
            set
            {
                _directoryName = value;
                RaisePropertyChanged("DirectoryName");
                RaisePropertyChanged("FilePath");
            }
        }

        private string _fileName;
        [XmlIgnore]
        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
                RaisePropertyChanged("FileName");
                RaisePropertyChanged("FilePath");
                RaisePropertyChanged("FileNameWithoutExtension");
            }
        }

        [XmlIgnore]
        public string FileNameWithoutExtension 
        {
            get
            {
                return Path.GetFileNameWithoutExtension(FilePath);
            }
        }

        [XmlIgnore]
        public string FilePath
        {
            get
            {
                return DirectoryName + Path.DirectorySeparatorChar + FileName;
            }
        }
        #endregion

        #region Public Static Methods
        public static void ConvertSSFToSSFX(string ssfFilePath, string ssfxFilePath)
        {
            UndoRedoManager.LockUndoRedo();
            try
            {
                using (TextReader reader = new StreamReader(ssfFilePath))
                {
                    XmlAttributeOverrides xmlOverrides = new XmlAttributeOverrides();
                    XmlAttributes attrs = new XmlAttributes();
                    attrs.XmlIgnore = false;
                    xmlOverrides.Add(typeof(Image), "FilePath", attrs);
                    XmlSerializer deserializer = new XmlSerializer(typeof(Markup), xmlOverrides);
                    Markup markup = (Markup)deserializer.Deserialize(reader);

                    foreach (LineAnnotation oldAnnot in markup.SSFObjects.Where(obj => obj is LineAnnotation).Select(obj => obj as LineAnnotation).ToList())
                    {
                        oldAnnot.FillColor = oldAnnot.LineColor.Clone();
                        int index = markup.SSFObjects.IndexOf(oldAnnot);
                        markup.SSFObjects.RemoveAt(index);
                        markup.SSFObjects.Insert(index, new PolyLineAnnotation(
                            new PolyLine(new Point[] { oldAnnot.Line.StartPoint, oldAnnot.Line.EndPoint }),
                            oldAnnot.LineEndingAtStart,
                            oldAnnot.LineEndingAtEnd,
                            oldAnnot.LineColor,
                            oldAnnot.LineStyle,
                            oldAnnot.FillColor,
                            oldAnnot.ModificationInfo[0]));
                    }
                    foreach (TextAnnotation oldAnnot in markup.SSFObjects.Where(obj => obj is TextAnnotation).Select(obj => obj as TextAnnotation).ToList())
                    {
                        int index = markup.SSFObjects.IndexOf(oldAnnot);
                        markup.SSFObjects.RemoveAt(index);
                        markup.SSFObjects.Insert(index, new RectangularTextAnnotation(
                            oldAnnot.Text,
                            oldAnnot.Font,
                            oldAnnot.FontBackgroundColor,
                            new LineStyle(0d, LinePattern.LINE_PATTERN_SOLID),
                            new Color(0, 0, 0, 0),
                            oldAnnot.Position,
                            oldAnnot.ModificationInfo[0]));
                    }
                    SaveAs(ssfxFilePath, markup);
                }
            }
            finally
            {
                UndoRedoManager.UnLockUndoRedo();
            }
        }

        public static Markup New()
        {
            string fileName = GetNextNewFileName();
            return new Markup(string.Empty, 
                Path.GetFileNameWithoutExtension(fileName), 
                Settings.Default.Author, 
                Status.Created, 
                DateTime.Now, 
                new Size(816, 1056),
                Settings.Default.MarkupBackgroundColor.Clone())
            {
                FileName = fileName,
            };
        }

        public static Markup Open(string filePath)
        {
            UndoRedoManager.LockUndoRedo();
            try
            {
                using (Package package = Package.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    Uri partUri = PackUriHelper.CreatePartUri(new Uri(ZipDocumentFilePath, UriKind.Relative));
                    PackagePart documentPart = package.GetPart(partUri);
                    XmlSerializer deserializer = new XmlSerializer(typeof(Markup));
                    Markup markup = (Markup)deserializer.Deserialize(documentPart.GetStream());
                    // Iterate through each image and set the BitmapImage
                    foreach (SSFObject obj in markup.SSFObjects)
                    {
                        if (obj is Image)
                        {
                            Image image = obj as Image;
                            Uri imagePartUri = PackUriHelper.CreatePartUri(new Uri(ZipImagesPath + image.FileName, UriKind.Relative));
                            PackagePart imagePart = package.GetPart(imagePartUri);
                            BitmapImage bitmapImage = new BitmapImage();
                            bitmapImage.BeginInit();
                            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                            bitmapImage.StreamSource = imagePart.GetStream();
                            bitmapImage.EndInit();
                            image.BitmapImage = bitmapImage;
                        }
                    }
                    markup.DirectoryName = Path.GetDirectoryName(filePath);
                    markup.FileName = Path.GetFileName(filePath);

                    if (string.IsNullOrEmpty(markup.Title))
                    {
                        markup.Title = Path.GetFileNameWithoutExtension(GetNextNewFileName());
                    }

                    return markup;
                }
            }
            finally
            {
                UndoRedoManager.UnLockUndoRedo();
            }
        }

        public static void Save(Markup obj)
        {
            SaveAs(obj.FilePath, obj);
        }

        public static void SaveAs(string filePath, Markup markup)
        {
            Uri partUri = PackUriHelper.CreatePartUri(new Uri(ZipDocumentFilePath, UriKind.Relative));
            using (Package package = Package.Open(filePath, FileMode.Create))
            {
                PackagePart documentPart = package.CreatePart(partUri, "text/xml");
                foreach (SSFObject obj in markup.SSFObjects)
                {
                    if (obj is Image)
                    {
                        int i = 1;
                        Image image = obj as Image;
                        string imageFileName = image.FileName;
                        Uri imagePartUri = PackUriHelper.CreatePartUri(new Uri(ZipImagesPath + imageFileName, UriKind.Relative));
                        while (package.PartExists(imagePartUri))
                        {
                            imageFileName = Path.GetFileNameWithoutExtension(image.FileName) + "_" + i.ToString() + Path.GetExtension(image.FileName);
                            imagePartUri = PackUriHelper.CreatePartUri(new Uri(ZipImagesPath + imageFileName, UriKind.Relative));
                            i++;
                        }
                        image.FileName = imageFileName;
                        PackagePart imagePart = package.CreatePart(imagePartUri, Utils.GetMimeContentTypeForFileExtension(Path.GetExtension(image.FileName)));
                        Utils.SaveBitmapSourceToStream((BitmapSource)image.BitmapImage, image.FileName, imagePart.GetStream());
                    }
                }

                XmlSerializer serializer = new XmlSerializer(typeof(Markup));
                serializer.Serialize(documentPart.GetStream(), markup);
            }
            markup.DirectoryName = Path.GetDirectoryName(filePath);
            markup.FileName = Path.GetFileName(filePath);
        }
        #endregion

        #region Private Static Methods
        private static string GetNextNewFileName()
        {
            return Resources.DefaultFileName + _newFileCount++.ToString() + GlobalConstants.Instance.SnapnSendFileExtension;
        }
        #endregion

        #region Private Fields
        private Author authorField;
        private DateTime dateTimeField = DateTime.Now;
        private string projectNameField;
        private Size sizeField = new Size();
        private ObservableCollectionBindingBase<SSFObject> ssfObjectsField = new ObservableCollectionBindingBase<SSFObject>();
        private string titleField;
        private Status statusField = Status.Created;
        private Color backgroundColorField = new Color(255, 255, 255, 255);
        #endregion

        #region Constructors
        public Markup() { }

        public Markup(
            string projectName,
            string title,
            Author author,
            Status status,
            DateTime dateTime,
            Size size,
            Color backgroundColor)
        {
            this.projectNameField = projectName;
            this.titleField = title;
            this.authorField = author;
            this.statusField = status;
            this.dateTimeField = dateTime;
            this.sizeField = size;
            this.backgroundColorField = backgroundColor;
        }
        #endregion

        #region Public Properties
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Author Author
        {
            get
            {
                return this.authorField;
            }
            set
            {
                Author oldAuthor = this.authorField;
                this.authorField = value;
                RaisePropertyChanged("Author", oldAuthor, authorField);
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public DateTime DateTime
        {
            get
            {
                return this.dateTimeField;
            }
            set
            {
                DateTime oldValue = this.dateTimeField;
                this.dateTimeField = value;
                RaisePropertyChanged("DateTime", oldValue, dateTimeField);
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ProjectName
        {
            get
            {
                return this.projectNameField;
            }
            set
            {
                string oldValue = this.projectNameField;
                this.projectNameField = value;
                RaisePropertyChanged("ProjectName", oldValue, projectNameField);
            }
        }

        [XmlElement("Annotations", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ObservableCollectionBindingBase<SSFObject> SSFObjects
        {
            get
            {
                return this.ssfObjectsField;
            }
            set
            {
                ObservableCollectionBindingBase<SSFObject> oldValue = this.ssfObjectsField;
                this.ssfObjectsField = value;
                RaisePropertyChanged("SSFObjects", oldValue, ssfObjectsField);
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Size Size
        {
            get
            {
                return this.sizeField;
            }
            set
            {
                Size oldValue = this.sizeField;
                this.sizeField = value;
                RaisePropertyChanged("Size", oldValue, sizeField);
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Status Status
        {
            get
            {
                return this.statusField;
            }
            set
            {
                Status oldValue = this.statusField;
                this.statusField = value;
                RaisePropertyChanged("Status", oldValue, statusField);
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Title
        {
            get
            {
                return this.titleField;
            }
            set
            {
                string oldValue = this.titleField;
                this.titleField = value;
                RaisePropertyChanged("Title", oldValue, titleField);
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Color BackgroundColor
        {
            get
            {
                return backgroundColorField;

            }
            set
            {
                Color old = backgroundColorField;
                backgroundColorField = value;
                RaisePropertyChanged("BackgroundColor", old, backgroundColorField);
            }
        }
        #endregion
    }
}
