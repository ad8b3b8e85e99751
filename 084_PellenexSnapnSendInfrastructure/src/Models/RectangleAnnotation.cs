using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    [Serializable]
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [DesignerCategory("code")]
    public class RectangleAnnotation : BoundedShapeAnnotation
    {
        public RectangleAnnotation() { }
        public RectangleAnnotation(Rectangle boundingRect, Color lineColor, LineStyle lineStyle, Color fillColor, ModificationInfo modificationInfo)
        {
            boundingRectField = boundingRect;
            lineColorField = lineColor;
            lineStyleField = lineStyle;
            fillColorField = fillColor;
            modificationInfoField.Add(modificationInfo);
        }
    }
}
