using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    /// <summary>
    /// A positioned text annotation.
    /// FontBackgroundColor is the typical 'highlight' style background.
    /// </summary>
    [Serializable]
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [DesignerCategory("code")]
    public class TextAnnotation : AnchoredAnnotation
    {
        private Color borderColorField = new Color();
        private LineStyle borderStyleField = new LineStyle(0,LinePattern.LINE_PATTERN_SOLID);
        private Color fontBackgroundColorField = new Color();
        private Font fontField = new Font();
        private string textField = string.Empty; 
        public TextAnnotation() { }
        public TextAnnotation(string text, Font font, Color fontBackgroundColor, LineStyle borderStyle, Color borderColor, Point position, ModificationInfo modificationInfo) : base(position, modificationInfo)
        {
            textField = text;
            fontField = font;
            fontBackgroundColorField = fontBackgroundColor;
            borderStyleField = borderStyle;
            borderColorField = borderColor;
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Color BorderColor
        {
            get { return borderColorField; }
            set { Color oldValue = borderColorField; borderColorField = value; RaisePropertyChanged("BorderColor", oldValue, borderColorField); }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public LineStyle BorderStyle
        {
            get { return borderStyleField; }
            set { LineStyle oldValue = borderStyleField; borderStyleField = value; RaisePropertyChanged("BorderStyle", oldValue, borderStyleField); }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Font Font
        {
            get { return fontField; }
            set { Font oldValue = fontField; fontField = value; RaisePropertyChanged("Font", oldValue, fontField); }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Color FontBackgroundColor
        {
            get { return fontBackgroundColorField; }
            set { Color oldValue = fontBackgroundColorField; fontBackgroundColorField = value; RaisePropertyChanged("FontBackgroundColor", oldValue, fontBackgroundColorField); }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Text
        {
            get { return textField; }
            set { string oldValue = textField; textField = value; RaisePropertyChanged("Text", oldValue, textField); }
        }
    }
}
