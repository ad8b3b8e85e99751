using System;
using System.Windows;
using System.Xml.Serialization;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    [SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class Line : BindingBase
    {
        #region Constructors
        public Line() { }

        public Line(Point startPoint, Point endPoint)
        {
            startPointField = startPoint;
            endPointField = endPoint;
        }
        #endregion

        #region Public Properties
        public Rectangle BoundingRect
        {
            get
            {
                Rect rect = new Rect(new System.Windows.Point(StartPoint.X, StartPoint.Y), new System.Windows.Point(EndPoint.X, EndPoint.Y));
                return new Rectangle(new Point(rect.TopLeft.X, rect.TopLeft.Y), rect.Width, rect.Height);
            }
        }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Point EndPoint
        {
            get
            {
                return this.endPointField;
            }
            set
            {
                Point old = this.endPointField;
                this.endPointField = value;
                RaisePropertyChanged("EndPoint", old, endPointField);
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Point StartPoint
        {
            get
            {
                return this.startPointField;
            }
            set
            {
                Point old = this.startPointField;
                this.startPointField = value;
                RaisePropertyChanged("StartPoint", old, startPointField);
            }
        }
        #endregion

        #region Private Fields
        private Point endPointField = new Point();
        private Point startPointField = new Point();
        #endregion
    }
}
