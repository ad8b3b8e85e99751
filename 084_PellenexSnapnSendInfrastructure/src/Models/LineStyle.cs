using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    /// <summary>
    /// The width is in document coordinate space, because the view
    /// can zoom on the line as it draws it.
    /// </summary>
    [Serializable]
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [DesignerCategory("code")]
    public class LineStyle : BindingBase
    {
        private LinePattern patternField;
        private double widthField = 5.0; // default
        public LineStyle() { }
        public LineStyle(double width, LinePattern pattern) { widthField = width; patternField = pattern; }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public LinePattern Pattern
        {
            get { return patternField; }
            set { LinePattern oldValue = patternField; patternField = value; RaisePropertyChanged("Pattern", oldValue, patternField); }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double Width
        {
            get { return widthField; }
            set { double  oldValue = widthField; widthField = value; RaisePropertyChanged("Width", oldValue, widthField); }
        }
    }
}
