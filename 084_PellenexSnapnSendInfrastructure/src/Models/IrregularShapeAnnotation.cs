using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    [Serializable]
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [DesignerCategory("code")]
    public abstract class IrregularShapeAnnotation : ShapeAnnotation
    {
        protected PolyLine polyLineField = new PolyLine();
        protected IrregularShapeAnnotation() { }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PolyLine PolyLine
        {
            get { return polyLineField; }
            set { PolyLine oldValue = polyLineField; polyLineField = value; RaisePropertyChanged("PolyLine", oldValue, polyLineField); }
        }
    }
}
