using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    /// <summary>
    /// A block polyline is a special polyline that considered width. The BlockWidth
    /// is the full width on either side of the polyline path. It is defined in
    /// document coordinates so that it follows the same sizing rules as other
    /// document space quantities such as the LineWidth, the NibbleRadius,
    /// the ArcRadius, etc.
    /// </summary>
    [Serializable]
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [DesignerCategory("code")]
    public class BlockPolyLineAnnotation : PolyLineAnnotation
    {
        private double blockWidthField;
        public BlockPolyLineAnnotation() { }
        public BlockPolyLineAnnotation(PolyLine polyLine, 
                                       LineEnding lineEndingAtStart, 
                                       LineEnding lineEndingAtEnd, 
                                       Color lineColor, 
                                       LineStyle lineStyle, 
                                       Color fillColor, 
                                       double blockWidth, 
                                       ModificationInfo modificationInfo) 
        {   
            polyLineField = polyLine; 
            lineEndingAtStartField = lineEndingAtStart; 
            lineEndingAtEndField = lineEndingAtEnd; 
            lineColorField = lineColor; 
            lineStyleField = lineStyle; 
            fillColorField = fillColor; 
            modificationInfoField.Add(modificationInfo); 

            blockWidthField = blockWidth; 
        }
        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double BlockWidth
        {
            get { return blockWidthField; }
            set { double oldValue = blockWidthField; blockWidthField = value; RaisePropertyChanged("BlockWidth", oldValue, blockWidthField); }
        }
    }
}
