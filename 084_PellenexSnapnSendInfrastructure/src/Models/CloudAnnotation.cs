using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    /// <summary>
    /// A cloud consists of multi-arced polylines that encircle
    /// irregularly shaped areas. This is the type for cloud annotations.
    /// </summary>
    [Serializable]
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [DesignerCategory("code")]
    public class CloudAnnotation : IrregularShapeAnnotation
    {
        protected double arcRadiusField;
        public CloudAnnotation() { }
        public CloudAnnotation(double arcRadius, PolyLine polyLine, Color lineColor, LineStyle lineStyle, Color fillColor, ModificationInfo modificationInfo)
        {
            arcRadiusField = arcRadius; polyLineField = polyLine; lineColorField = lineColor; lineStyleField = lineStyle; fillColorField = fillColor; modificationInfoField.Add(modificationInfo);
        }
        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double ArcRadius
        {
            get { return arcRadiusField; }
            set { double oldValue = arcRadiusField; arcRadiusField = value; RaisePropertyChanged("ArcRadius", oldValue, arcRadiusField); }
        }
    }
}
