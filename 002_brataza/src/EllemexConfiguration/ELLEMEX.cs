namespace brataza.EllemexConfiguration
{
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class ELLEMEX {
        
        private NEROGENERATION[] itemsField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("GENERATION", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NEROGENERATION[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
    }

    /// <remarks/>

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class NEROGENERATION
    {
        private NEROGENERATIONPRODUCTLINE[] pRODUCTLINEField;

        private string idField;

        private string nameField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PRODUCT-LINE", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NEROGENERATIONPRODUCTLINE[] PRODUCTLINE
        {
            get
            {
                return this.pRODUCTLINEField;
            }
            set
            {
                this.pRODUCTLINEField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class NEROGENERATIONPRODUCTLINE
    {
        private NEROGENERATIONPRODUCTLINEAPPLICATION[] aPPLICATIONField;

        private NEROGENERATIONPRODUCTLINEREGISTRY[] rEGISTRYSHAREDFORALLField;

        private NEROGENERATIONPRODUCTLINEREGISTRY[] rEGISTRYSHAREDFORLINESField;

        private NEROGENERATIONPRODUCTLINEREGISTRY[] rEGISTRYSHAREDFORAPPLICATIONSField;

        private NEROGENERATIONPRODUCTLINEREGISTRY[] rEGISTRYINSTALLATIONField;

        private NEROGENERATIONPRODUCTLINEREGISTRY[] rEGISTRYAPPLICATIONSField;

        private string idField;

        private string nameField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("APPLICATION", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NEROGENERATIONPRODUCTLINEAPPLICATION[] APPLICATION
        {
            get
            {
                return this.aPPLICATIONField;
            }
            set
            {
                this.aPPLICATIONField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("REGISTRYSHAREDFORALL", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NEROGENERATIONPRODUCTLINEREGISTRY[] REGISTRYSHAREDFORALL
        {
            get
            {
                return this.rEGISTRYSHAREDFORALLField;
            }
            set
            {
                this.rEGISTRYSHAREDFORALLField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("REGISTRYSHAREDFORLINES", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NEROGENERATIONPRODUCTLINEREGISTRY[] REGISTRYSHAREDFORLINES
        {
            get
            {
                return this.rEGISTRYSHAREDFORLINESField;
            }
            set
            {
                this.rEGISTRYSHAREDFORLINESField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("REGISTRYSHAREDFORAPPLICATIONS", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NEROGENERATIONPRODUCTLINEREGISTRY[] REGISTRYSHAREDFORAPPLICATIONS
        {
            get
            {
                return this.rEGISTRYSHAREDFORAPPLICATIONSField;
            }
            set
            {
                this.rEGISTRYSHAREDFORAPPLICATIONSField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("REGISTRYINSTALLATION", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NEROGENERATIONPRODUCTLINEREGISTRY[] REGISTRYINSTALLATION
        {
            get
            {
                return this.rEGISTRYINSTALLATIONField;
            }
            set
            {
                this.rEGISTRYINSTALLATIONField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("REGISTRYAPPLICATIONS", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NEROGENERATIONPRODUCTLINEREGISTRY[] REGISTRYAPPLICATIONS
        {
            get
            {
                return this.rEGISTRYAPPLICATIONSField;
            }
            set
            {
                this.rEGISTRYAPPLICATIONSField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class NEROGENERATIONPRODUCTLINEAPPLICATION
    {
        private string idField;

        private string nameField;

        private string subkeyField;

        private string folderField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string subkey
        {
            get
            {
                return this.subkeyField;
            }
            set
            {
                this.subkeyField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string folder
        {
            get
            {
                return this.folderField;
            }
            set
            {
                this.folderField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class NEROGENERATIONPRODUCTLINEREGISTRY
    {
        private string hKCUField;

        private string hKLMField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string HKCU
        {
            get
            {
                return this.hKCUField;
            }
            set
            {
                this.hKCUField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string HKLM
        {
            get
            {
                return this.hKLMField;
            }
            set
            {
                this.hKLMField = value;
            }
        }
    }
}
