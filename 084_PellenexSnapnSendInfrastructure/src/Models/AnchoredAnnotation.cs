using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    /// <summary>
    /// An anchoring mixin for all annotations that have a top left position.
    /// </summary>
    [Serializable]
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [DesignerCategory("code")]
    public abstract class AnchoredAnnotation : Annotation
    {
        private Point positionField = new Point();
        protected AnchoredAnnotation() { }
        protected AnchoredAnnotation(Point position, ModificationInfo modificationInfo) : base(modificationInfo) { positionField = position; }
        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Point Position
        {
            get { return positionField; }
            set { Point oldValue = positionField; positionField = value; RaisePropertyChanged("Position", oldValue, positionField); }
        }
        private double suggestedHeight;
        [XmlIgnore]
        public double SuggestedHeight
        {
            get { return suggestedHeight; }
            set 
            {
                suggestedHeight = value;
                RaisePropertyChanged("SuggestedHeight");
            }
        }
        private double suggestedWidth;
        [XmlIgnore]
        public double SuggestedWidth
        {
            get { return suggestedWidth; }
            set
            {
                suggestedWidth = value;
                RaisePropertyChanged("SuggestedWidth");
            }
        }
    }
}
