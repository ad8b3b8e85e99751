using System;
using System.Xml.Serialization;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    [SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class Author : BindingBase
    {
        #region Constructors
        public Author() { }

        public Author(string name, string email)
        {
            nameField = name;
            emailField = email;
        }
        #endregion

        #region Public Properties
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Email
        {
            get
            {
                return this.emailField;
            }
            set
            {
                string old = this.emailField;
                this.emailField = value;
                RaisePropertyChanged("Email", old, emailField);
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                string old = this.nameField;
                this.nameField = value;
                RaisePropertyChanged("Name", old, nameField);
            }
        }
        #endregion

        #region Common Operator Implementations
        public static bool operator ==(Author a, Author b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            return a.nameField == b.nameField && a.emailField == b.emailField;
        }

        public static bool operator !=(Author a, Author b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            Author p = obj as Author;
            if ((object)p == null)
            {
                return false;
            }

            return (this.nameField == p.nameField && this.emailField == p.emailField);
        }

        public bool Equals(Author p)
        {
            // If parameter is null return false:
            if ((object)p == null)
            {
                return false;
            }

            return (this.nameField == p.nameField && this.emailField == p.emailField);
        }

        public override int GetHashCode()
        {
            return nameField.GetHashCode() ^ emailField.GetHashCode();
        }
        #endregion
        #region Private Fields
        private string emailField = string.Empty;
        private string nameField = string.Empty;
        #endregion
    }
}
