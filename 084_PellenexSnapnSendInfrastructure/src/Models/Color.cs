using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    /// <summary>
    /// A color with an associated opacity.
    /// </summary>
    [Serializable]
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [DesignerCategory("code")]
    public class Color : BindingBase
    {
        private byte aField = 255;
        private byte bField = 255;
        private byte gField = 255;
        private byte rField = 255;
        public Color() { }
        public Color(byte A, byte R, byte G, byte B) { aField = A; rField = R; gField = G; bField = B; }
        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public byte A
        { get { return aField; } set { byte oldValue = aField; aField = value;  RaisePropertyChanged("A", oldValue, aField); } }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public byte B
        { get { return bField; } set { byte oldValue = bField; bField = value; RaisePropertyChanged("B", oldValue, bField);} }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public byte G
        { get { return gField; } set { byte oldValue = gField; gField = value; RaisePropertyChanged("G", oldValue, gField); } }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public byte R
        { get { return rField; } set { byte oldValue = rField; rField = value; RaisePropertyChanged("R", oldValue, rField); } }


        
        #region Equality Overrides
        public static bool operator ==(Color a, Color b)
        {
            // If both are null, or both are same instance, return true.
            if (System.Object.ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            // Now we know neither is null.  Compare values.
            return (a.aField == b.aField) && (a.rField == b.rField) && (a.gField == b.gField) && (a.bField == b.bField);
        }
        public static bool operator !=(Color a, Color b)
        {
            return !(a == b);
        }
        public Color Clone() 
        {
            return new Color(aField,rField,gField,bField);
        }
        public override bool Equals(object obj) 
        {  
            // If parameter is null return false.
            if (obj == null)
            {
                return false;
            }

            // If parameter cannot be cast to Color return false.
            Color p = obj as Color;
            if ((object)p == null)
            {
                return false;
            }
            // Return true if the fields match:
            return (aField == p.aField) && (rField == p.rField) && (gField == p.gField) && (bField == p.bField);
        }
        public bool Equals(Color c)
        {
            // If parameter is null return false:
            if ((object)c == null)
            {
                return false;
            }

            // Return true if the fields match:
            return (aField == c.aField) && (rField == c.rField) && (gField == c.gField) && (bField == c.bField);
                    }
        public override int GetHashCode() 
        { 
            return aField ^ rField ^ gField ^ bField;  
        }
        #endregion

    }

}
