using System;
using System.Xml.Serialization;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    [SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class Font : BindingBase
    {
        #region Constructors
        public Font() { }

        public Font(string fontFamily, double fontSize, Color fontColor)
        {
            this.fontFamilyField = fontFamily;
            this.fontSizeField = fontSize;
            this.fontColorField = fontColor;
        }
        #endregion

        #region Public Properties
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Color FontColor
        {
            get
            {
                return this.fontColorField;
            }
            set
            {
                Color old = this.fontColorField;
                this.fontColorField = value;
                RaisePropertyChanged("FontColor", old, fontColorField);
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string FontFamily
        {
            get
            {
                return this.fontFamilyField;
            }
            set
            {
                string old = this.fontFamilyField;
                this.fontFamilyField = value;
                RaisePropertyChanged("FontFamily", old, fontFamilyField);
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double FontSize
        {
            get
            {
                return this.fontSizeField;
            }
            set
            {
                double old = this.fontSizeField;
                this.fontSizeField = value;
                RaisePropertyChanged("FontSize", old, fontSizeField);
            }
        }
        #endregion

        #region Private Fields
        private string fontFamilyField;
        private double fontSizeField;
        private Color fontColorField = new Color();
        #endregion
    }
}
