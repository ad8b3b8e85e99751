using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    /// <summary>
    /// A polyline is a collection points and adjacent points are joined by a line.
    /// A line is the simplest form of a polyline. 
    /// </summary>
    [Serializable]
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [DesignerCategory("code")]
    public class LineAnnotation : ShapeAnnotation
    {
        protected LineEnding lineEndingAtStartField;
        protected LineEnding lineEndingAtEndField = LineEnding.LINE_ENDING_FILLEDARROW;
        protected Line lineField = new Line();
        public LineAnnotation() { }
        public LineAnnotation(Line line, LineEnding lineEndingAtStart, LineEnding lineEndingAtEnd, Color lineColor, LineStyle lineStyle, Color fillColor, ModificationInfo modificationInfo)
        {
            lineField = line;
            lineEndingAtStartField = lineEndingAtStart;
            lineEndingAtEndField = lineEndingAtEnd;
            lineColorField = lineColor;
            lineStyleField = lineStyle;
            fillColorField = fillColor;
            modificationInfoField.Add(modificationInfo);
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Line Line
        {
            get { return lineField; }
            set { Line oldValue = lineField; lineField = value; RaisePropertyChanged("Line", oldValue, lineField); }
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
