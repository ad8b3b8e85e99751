using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    [Serializable]
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [DesignerCategory("code")]
    public class HighlightAnnotation : Annotation
    {
        protected Rectangle boundingRectField = new Rectangle();
        protected Color fillColorField = new Color();
        public HighlightAnnotation() { }
        public HighlightAnnotation(Rectangle boundingRect, Color fillColor, ModificationInfo modificationInfo) : base(modificationInfo) {   boundingRectField = boundingRect;   fillColorField = fillColor; }
        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Rectangle BoundingRect
        {
            get { return boundingRectField; }
            set { Rectangle oldValue = boundingRectField; boundingRectField = value; RaisePropertyChanged("BoundingRect", oldValue, boundingRectField); }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Color FillColor
        {
            get { return fillColorField; }
            set { Color oldValue = fillColorField; fillColorField = value; RaisePropertyChanged("FillColor", oldValue, fillColorField); }
        }
    }
}
