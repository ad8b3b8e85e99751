using System;
using System.Xml.Serialization;
using Pellenex.SnapnSend.Infrastructure.UndoRedo;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    [SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Annotation))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Image))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public abstract class SSFObject : BindingBase
    {
        #region Constructors
        protected SSFObject() { }
        #endregion

        #region Public Properties
        [XmlIgnore]
        public bool IsSelected
        {
            get
            {
                return this.isSelectedField;
            }
            set
            {
                this.isSelectedField = value;
                RaisePropertyChanged("IsSelected");
            }
        }
        #endregion

        #region Protected Fields
        protected bool isSelectedField;
        #endregion
    }
}
