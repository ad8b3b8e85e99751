using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    /// <summary>
    /// An irregular shaped polyline.
    /// </summary>
    [Serializable]
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [DesignerCategory("code")]
    public class PolyLineAnnotation : IrregularShapeAnnotation
    {
        protected LineEnding lineEndingAtStartField;
        protected LineEnding lineEndingAtEndField = LineEnding.LINE_ENDING_FILLEDARROW;
        public PolyLineAnnotation() { }
        public PolyLineAnnotation(PolyLine polyLine, LineEnding lineEndingAtStart, LineEnding lineEndingAtEnd, 
                                  Color lineColor, LineStyle lineStyle, Color fillColor, ModificationInfo modificationInfo)
        {
            lineEndingAtStartField = lineEndingAtStart;
            lineEndingAtEndField = lineEndingAtEnd;
            polyLineField = polyLine;
            lineColorField = lineColor; 
            lineStyleField = lineStyle; 
            fillColorField = fillColor; 
            modificationInfoField.Add(modificationInfo);
        }
        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public LineEnding LineEndingAtEnd
        {
            get { return lineEndingAtEndField; }
            set { LineEnding oldValue = lineEndingAtEndField; lineEndingAtEndField = value; RaisePropertyChanged("LineEndingAtEnd", oldValue, lineEndingAtEndField); }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public LineEnding LineEndingAtStart
        {
            get { return lineEndingAtStartField; }
            set { LineEnding oldValue = lineEndingAtStartField; lineEndingAtStartField = value; RaisePropertyChanged("LineEndingAtStart", oldValue, lineEndingAtStartField); }
        }
    }
}
