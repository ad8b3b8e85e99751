using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    /// <summary>
    /// A shape is any drawn object that has at least one filled region. 
    /// An unfilled shape will have a completely transparent fill (alpha = 0).
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(LineAnnotation))]
    [XmlInclude(typeof(BoundedShapeAnnotation))]
    [XmlInclude(typeof(RectangleAnnotation))]
    [XmlInclude(typeof(EllipseAnnotation))]
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [DesignerCategory("code")]

    public abstract class ShapeAnnotation : Annotation
    {
        protected Color fillColorField = new Color(0,0,0,0);
        protected Color lineColorField = new Color(255,0,0,0);
        protected LineStyle lineStyleField = new LineStyle();
        protected ShapeAnnotation() { }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Color FillColor
        {
            get { return fillColorField; }
            set { Color oldValue = fillColorField; fillColorField = value; RaisePropertyChanged("FillColor", oldValue, fillColorField); }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Color LineColor
        {
            get { return lineColorField; }
            set { Color oldValue = lineColorField; lineColorField = value; RaisePropertyChanged("LineColor", oldValue, lineColorField); }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public LineStyle LineStyle
        {
            get { return lineStyleField; }
            set { LineStyle oldValue = lineStyleField; lineStyleField = value; RaisePropertyChanged("LineStyle", oldValue, lineStyleField); }
        }
    }

}
