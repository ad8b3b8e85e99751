using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using System.IO;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    /// <summary>
    /// An image is a representation of an imported image. The
    /// FilePath is for updating the BitmapImage and should not 
    /// be persisted. It is maintains the same syntax as other
    /// models because it is used in the binding process.
    /// </summary>
    [Serializable]
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [DesignerCategory("code")]
    public class Image  : SSFObject 
    {
        private BitmapImage bitmapImageField;
        private Rectangle cropRectField;
        private string fileNameField;
        private string filePathField;
        private Rectangle originalRectField;
        private Rectangle boundingRectField = new Rectangle();
        public Image() { }
        public Image(BitmapImage bitmapImage, string fileName, Rectangle boundingRect, Rectangle cropRect, Rectangle originalRect) 
        {
            bitmapImageField = bitmapImage; fileNameField = fileName; boundingRectField = boundingRect; cropRectField = cropRect; originalRectField = originalRect; }

        /// <remarks/>
        [XmlIgnore()]
        public BitmapImage BitmapImage
        {
            get { return bitmapImageField; }
            set { BitmapImage oldValue = bitmapImageField; bitmapImageField = value; RaisePropertyChanged("BitmapImage", oldValue, bitmapImageField); }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Rectangle BoundingRect
        {
            get { return boundingRectField; }
            set { Rectangle oldValue = boundingRectField; boundingRectField = value; RaisePropertyChanged("BoundingRect", oldValue, boundingRectField); }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Rectangle CropRect
        {
            get 
            {
                // if the crop rect has not been set, then set it
                if (cropRectField == null)
                {
                    // assume the whole image, positioned at 0,0
                    cropRectField = new Rectangle(new Point(0, 0), BitmapImage.Width, BitmapImage.Height);
                }
                return cropRectField;
            }
            set { Rectangle oldValue = cropRectField; cropRectField = value; RaisePropertyChanged("CropRect", oldValue, cropRectField); }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string FileName
        {
            get { return fileNameField; }
            set 
            {
                string oldValue = fileNameField; 
                fileNameField = value; 
                RaisePropertyChanged("FileName", oldValue, fileNameField); 
            }
        }

        /// <remarks/>
        [XmlIgnore()]
        public string FilePath
        {
            get { return filePathField; }
            set
            {
                string oldValue = filePathField;
                if (File.Exists(value))
                {
                    FileName = Path.GetFileName(value);
                    BitmapImage oldBitmap = bitmapImageField;
                    bitmapImageField = new BitmapImage();
                    bitmapImageField.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImageField.BeginInit();
                    bitmapImageField.UriSource = new Uri(value);
                    bitmapImageField.EndInit();
                    RaisePropertyChanged("BitmapImage", oldBitmap, bitmapImageField);
                }
                filePathField = value;
                RaisePropertyChanged("FilePath", oldValue, filePathField);
            }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Rectangle OriginalRect
        {
            get 
            {
                // if the original rect has not been set, then set it
                if (originalRectField == null)
                {
                    // assume the whole image, positioned at 0,0
                    originalRectField = new Rectangle(new Point(0, 0), BitmapImage.Width, BitmapImage.Height);
                }
                return originalRectField;
            }
            set { Rectangle oldValue = originalRectField; originalRectField = value; RaisePropertyChanged("OriginalRect", oldValue, originalRectField); }
        }
    }
}
