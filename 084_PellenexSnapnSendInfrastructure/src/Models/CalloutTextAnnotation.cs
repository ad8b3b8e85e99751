using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    /// <summary>
    /// A standard text annotation with associated callout information.
    /// </summary>
    [Serializable]
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [DesignerCategory("code")]
    public class CalloutTextAnnotation : TextAnnotation
    {
        protected Point calloutPositionField;
        public CalloutTextAnnotation() { }
        public CalloutTextAnnotation(string text, 
                                         Font font, 
                                         Color fontBackgroundColor,
                                         LineStyle borderStyle, 
                                         Color borderColor,
                                         Point position, 
                                         Point calloutPosition,
                                         ModificationInfo modificationInfo) : base(text, font, fontBackgroundColor, borderStyle, borderColor, position, modificationInfo) 
        {
            calloutPositionField = calloutPosition;
        }
        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Point CalloutPosition
        {
            get 
            { 
                // Need to clone the Position
                if (calloutPositionField == null) 
                {  
                    calloutPositionField = Position.Clone(); 
                } 
                return calloutPositionField; 
            }
            set { Point oldValue = calloutPositionField; calloutPositionField = value; RaisePropertyChanged("CalloutPosition", oldValue, calloutPositionField); }
        }
    }
}
