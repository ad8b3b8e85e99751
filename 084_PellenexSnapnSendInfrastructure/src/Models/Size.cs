using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    [Serializable]
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [DesignerCategory("code")]
    public class Size : BindingBase
    {
        private double heightField;
        private double widthField;
        public Size() { }
        public Size(double width, double height) { widthField = width; heightField = height; }
        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double Height
        {
            get { return heightField; }
            set { double oldValue = heightField; heightField = value;  RaisePropertyChanged("Height",oldValue, heightField); }
        }
        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double Width
        {
            get { return widthField; }
            set { double oldValue = widthField; widthField = value; RaisePropertyChanged("Width", oldValue, widthField); }
        }
    }
}
