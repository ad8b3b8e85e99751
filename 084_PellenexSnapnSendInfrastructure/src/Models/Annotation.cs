using System;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;
using Pellenex.SnapnSend.Infrastructure.UndoRedo;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    [SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TextAnnotation))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RectangularTextAnnotation))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(EllepticalTextAnnotation))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RectangularCalloutTextAnnotation))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(HighlightAnnotation))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ShapeAnnotation))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LineAnnotation))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BoundedShapeAnnotation))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(IrregularShapeAnnotation))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RectangleAnnotation))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(EllipseAnnotation))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CloudAnnotation))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PolyLineAnnotation))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BlockPolyLineAnnotation))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public abstract class Annotation : SSFObject
    {
        #region Protected Fields
        protected bool isExpandedField;
        protected string labelField;
        protected ObservableCollectionBindingBase<ModificationInfo> modificationInfoField = new ObservableCollectionBindingBase<ModificationInfo>();
        #endregion

        #region Constructors
        protected Annotation()
        {
            modificationInfoField.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(ModificationInfo_CollectionChanged);
        }

        protected Annotation(ModificationInfo modificationInfo)
        {
            modificationInfoField.Add(modificationInfo);
        }
        #endregion

        #region Public Properties
        public ModificationInfo FirstModificationInfo
        {
            get
            {
                return modificationInfoField.First();
            }
        }
        [XmlIgnore]
        public bool IsExpanded
        {
            get
            {
                return isExpandedField;
            }
            set
            {
                isExpandedField = value;
                RaisePropertyChanged("IsExpanded");
            }
        }
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Label
        {
            get
            {
                return this.labelField;
            }
            set
            {
                string old = this.labelField;
                this.labelField = value;
                RaisePropertyChanged("Label", old, labelField);
            }
        }
        public ModificationInfo LastModificationInfo
        {
            get
            {
                return modificationInfoField.Last();
            }
        }

        [XmlElement("ModificationInfo", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ObservableCollectionBindingBase<ModificationInfo> ModificationInfo
        {
            get
            {
                return this.modificationInfoField;
            }
            set
            {
                ObservableCollectionBindingBase<ModificationInfo> old = this.modificationInfoField;

                if (old != null)
                {
                    old.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(ModificationInfo_CollectionChanged);
                }

                if (value != null)
                {
                    value.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(ModificationInfo_CollectionChanged);
                }

                this.modificationInfoField = value;
                RaisePropertyChanged("ModificationInfo", old, modificationInfoField);
            }
        }
        #endregion

        #region Private Methods
        private void ModificationInfo_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("LastModificationInfo");
        }
        #endregion
    }
}
