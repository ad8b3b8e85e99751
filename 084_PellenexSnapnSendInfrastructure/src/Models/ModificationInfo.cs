using System;
using System.Xml.Serialization;
using Pellenex.SnapnSend.Infrastructure.UndoRedo;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    [SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ModificationInfo : BindingBase
    {
        #region Constructors
        public ModificationInfo() { }

        public ModificationInfo(
            string title,
            Author author,
            Status status,
            DateTime dateTime,
            string note)
        {
            this.titleField = title;
            this.authorField = author;
            this.statusField = status;
            this.dateTimeField = dateTime;
            this.noteField = note;
        }
        #endregion

        #region Public Properties
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Author Author
        {
            get
            {
                return this.authorField;
            }
            set
            {
                Author old = this.authorField;
                this.authorField = value;
                RaisePropertyChanged("Author", old, authorField);
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public DateTime DateTime
        {
            get
            {
                return this.dateTimeField;
            }
            set
            {
                DateTime old = this.dateTimeField;
                this.dateTimeField = value;
                RaisePropertyChanged("DateTime", old, dateTimeField);
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Note
        {
            get
            {
                return this.noteField;
            }
            set
            {
                string old = this.noteField;
                this.noteField = value;
                RaisePropertyChanged("Note", old, noteField);
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Status Status
        {
            get
            {
                return this.statusField;
            }
            set
            {
                Status old = this.statusField;
                this.statusField = value;
                RaisePropertyChanged("Status", old, statusField);
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Title
        {
            get
            {
                return this.titleField;
            }
            set
            {
                string old = this.titleField;
                this.titleField = value;
                RaisePropertyChanged("Title", old, titleField);
            }
        }
        #endregion

        #region Private Fields
        private Status statusField;
        private Author authorField = new Author();
        private DateTime dateTimeField = DateTime.Now;
        private string noteField = string.Empty;
        private string titleField = string.Empty;
        #endregion
    }
}
