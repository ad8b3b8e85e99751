using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    [SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class PolyLine : BindingBase
    {
        #region Constructors
        public PolyLine() { }

        public PolyLine(params Point[] points)
        {
            foreach (Point point in points)
            {
                pointsField.Add(point);
            }
        }
        #endregion

        #region Public Properties
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public List<Point> Points
        {
            get
            {
                return this.pointsField;
            }
            set
            {
                List<Point> old = this.pointsField;
                this.pointsField = value;
                RaisePropertyChanged("Points", old, pointsField);
            }
        }
        #endregion

        #region Private Fields
        private List<Point> pointsField = new List<Point>();
        #endregion

    }
}
