namespace Sellano.vAnalytics.Collector.Definition {
    using System.Xml.Serialization;
    
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.sellano.com/DatabaseCollector")]
    [System.Xml.Serialization.XmlRootAttribute("Definition", Namespace="http://www.sellano.com/DatabaseCollector", IsNullable=false)]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class XstDefinition {
        private XstAssert[] assertField;
        
        private XstFetchSet[] itemsField;
        
        private string nameField;
        #region Helpers


        [System.Xml.Serialization.XmlElementAttribute("Assert")]
        public XstAssert[] Assert {
            get {
                return this.assertField;
            }
            set {
                this.assertField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("DeltaFetchSet", typeof(XstDeltaFetchSet))]
        [System.Xml.Serialization.XmlElementAttribute("FullFetchSet", typeof(XstFullFetchSet))]
        public XstFetchSet[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        } 

        public static XstDefinition FromXml(string xml)
        {
            var stringReader = new System.IO.StringReader(xml);
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(XstDefinition));
            return (XstDefinition)serializer.Deserialize(stringReader);
        }
        #endregion
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(XstDeltaFetchTable))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.sellano.com/DatabaseCollector")]
    public class XstTable {
        
        private string nameField;
        
        private string utcColumnsField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string utcColumns {
            get {
                return this.utcColumnsField;
            }
            set {
                this.utcColumnsField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.sellano.com/DatabaseCollector")]
    public class XstDeltaFetchTable : XstTable {
        
        private XstDeltaFetchTableType typeField;
        
        private string keyField;

        private string aliasField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public XstDeltaFetchTableType type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string alias {
            get {
                return this.aliasField;
            }
            set {
                this.aliasField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.sellano.com/DatabaseCollector")]
    public class XstFullFetchSet : XstFetchSet {
        
        private XstTable[] tableField;
        
        [System.Xml.Serialization.XmlElementAttribute("Table")]
        public XstTable[] Table {
            get {
                return this.tableField;
            }
            set {
                this.tableField = value;
            }
        }
    }        
}
