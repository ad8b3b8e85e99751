using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    /// <summary>
    /// A bounding rectangle defines a rectangle bounded by 4 points.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(RectangleAnnotation))]
    [XmlInclude(typeof(EllipseAnnotation))]
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [DesignerCategory("code")]
    public abstract class BoundedShapeAnnotation : ShapeAnnotation
    {
        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Rectangle BoundingRect
        {
            get { return boundingRectField; }
            set { Rectangle oldValue = boundingRectField; boundingRectField = value; RaisePropertyChanged("BoundingRect", oldValue, boundingRectField); }
        }

        protected Rectangle boundingRectField = new Rectangle();
        protected BoundedShapeAnnotation() { }
    }
}
