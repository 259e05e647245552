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
}
