using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    /// <summary>
    /// A text annotation that conforms to rectangular rendering 
    ///and has a callout connector to pinpoint its origin.
    /// </summary>
    [Serializable]
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [DesignerCategory("code")]
    public class RectangularCalloutTextAnnotation : CalloutTextAnnotation
    {
        public RectangularCalloutTextAnnotation() { }
        public RectangularCalloutTextAnnotation(string text, 
                                         Font font, 
                                         Color fontBackgroundColor,
                                         LineStyle borderStyle, 
                                         Color borderColor,
                                         Point position,
                                         Point calloutPosition,
                                         ModificationInfo modificationInfo) : base(text, font, fontBackgroundColor, borderStyle, borderColor, position, calloutPosition, modificationInfo) { }
    }
}
