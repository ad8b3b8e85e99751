using System;
using System.Xml.Serialization;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    [SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class Point : BindingBase
    {
        #region Constructors
        public Point() { }

        public Point(double x, double y)
        {
            xField = x;
            yField = y;
        }
        #endregion

        #region Public Properties
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double X
        {
            get
            {
                return this.xField;
            }
            set
            {
                double old = this.xField;
                this.xField = value;
                RaisePropertyChanged("X", old, xField);
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double Y
        {
            get
            {
                return this.yField;
            }
            set
            {
                double old = this.yField;
                this.yField = value;
                RaisePropertyChanged("Y", old, yField);
            }
        }
        #endregion

        #region Public Methods
        public Point Clone()
        {
            return new Point(xField, yField);
        }
        #endregion

        #region Private Fields
        private double xField;
        private double yField;
        #endregion
    }
}
