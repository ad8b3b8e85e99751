using System;
using System.Xml.Serialization;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    [SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class Rectangle : BindingBase
    {
        #region Constructors
        public Rectangle() { }

        public Rectangle(Point position, double width, double height)
        {
            this.positionField = position;
            this.widthField = width;
            this.heightField = height;
        }
        #endregion

        #region Public Properties
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double Height
        {
            get
            {
                return this.heightField;
            }
            set
            {
                double old = this.heightField;
                this.heightField = value;
                RaisePropertyChanged("Height", old, heightField);
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Point Position
        {
            get
            {
                return this.positionField;
            }
            set
            {
                Point old = this.positionField;
                this.positionField = value;
                RaisePropertyChanged("Position", old, positionField);
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double Width
        {
            get
            {
                return this.widthField;
            }
            set
            {
                double old = this.widthField;
                this.widthField = value;
                RaisePropertyChanged("Width", old, widthField);
            }
        }
        #endregion

        #region Private Fields
        private double heightField;
        private Point positionField = new Point();
        private double widthField;
        #endregion
    }
}
