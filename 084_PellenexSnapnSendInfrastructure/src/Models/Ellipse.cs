using System;
using System.Xml.Serialization;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    [SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class Ellipse : BindingBase
    {
        #region Constructors
        public Ellipse() { }

        public Ellipse(Point center, double radiusX, double radiusY)
        {
            this.centerField = center;
            this.radiusXField = radiusX;
            this.radiusYField = radiusY;
        }
        #endregion

        #region Public Properties
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Point Center
        {
            get
            {
                return this.centerField;
            }
            set
            {
                Point old = this.centerField;
                this.centerField = value;
                RaisePropertyChanged("Center", old, centerField);
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double RadiusX
        {
            get
            {
                return this.radiusXField;
            }
            set
            {
                double old = this.radiusXField;
                this.radiusXField = value;
                RaisePropertyChanged("RadiusX", old, radiusXField);
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double RadiusY
        {
            get
            {
                return this.radiusYField;
            }
            set
            {
                double old = this.radiusYField;
                this.radiusYField = value;
                RaisePropertyChanged("RadiusY", old, radiusYField);
            }
        }
        #endregion

        #region Private Fields
        private double radiusXField;
        private double radiusYField;
        private Point centerField = new Point();
        #endregion
    }
}
