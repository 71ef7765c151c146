/*
 * Types that XmlSerializer maps to and from the database collector definition's XML namespace.
 * Each class keeps its data in a private field behind a public property, and the attributes on
 * each property decide whether its value is an XML attribute or an element. XstFetchSet carries
 * the attributes shared by every fetch set, XstDeltaFetchSet adds its list of tables, and
 * XstDeltaFetchTableType names the kinds a delta table may have.
 */
namespace Sellano.vAnalytics.Collector.Definition {
    using System.Xml.Serialization;

    // The remaining element and attribute types of XstDefinition, in the same form: Assert, the
    // attributes every fetch set has, DeltaFetchSet with its tables, and the delta table types.

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.sellano.com/DatabaseCollector")]
    public class XstAssert {

        private string keyField;

        private string queryField;

        /// <summary>
        /// XmlAttribute makes key an attribute of the Assert element, not a child element; when the
        /// attribute is absent, the property stays null.
        /// </summary>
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
        public string query {
            get {
                return this.queryField;
            }
            set {
                this.queryField = value;
            }
        }
    }

    /// <summary>
    /// The XmlInclude attributes let the serializer read and write XstDeltaFetchSet and
    /// XstFullFetchSet wherever an XstFetchSet is declared, telling them apart by an xsi:type
    /// marker.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(XstDeltaFetchSet))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(XstFullFetchSet))]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.sellano.com/DatabaseCollector")]
    public class XstFetchSet {

        private string nameField;

        private string conditionField;

        private string dbSpecField;

        private int dbSpecIndexField;

        private bool dbSpecIndexFieldSpecified;

        private string uploadDocNameField;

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
        public string condition {
            get {
                return this.conditionField;
            }
            set {
                this.conditionField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string dbSpec {
            get {
                return this.dbSpecField;
            }
            set {
                this.dbSpecField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int dbSpecIndex {
            get {
                return this.dbSpecIndexField;
            }
            set {
                this.dbSpecIndexField = value;
            }
        }

        /// <summary>
        /// XmlSerializer pairs this property with dbSpecIndex by its name. While it is false,
        /// dbSpecIndex is left out on writing. Reading sets it to true only when the attribute is
        /// present, so an absent index can be told apart from an explicit 0.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool dbSpecIndexSpecified {
            get {
                return this.dbSpecIndexFieldSpecified;
            }
            set {
                this.dbSpecIndexFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string uploadDocName {
            get {
                return this.uploadDocNameField;
            }
            set {
                this.uploadDocNameField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.sellano.com/DatabaseCollector")]
    public class XstDeltaFetchSet : XstFetchSet {

        private XstDeltaFetchTable[] tableField;

        /// <summary>
        /// There is no wrapper element, so each table is written as its own Table element directly
        /// inside the fetch set.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Table")]
        public XstDeltaFetchTable[] Table {
            get {
                return this.tableField;
            }
            set {
                this.tableField = value;
            }
        }
    }

    /// <summary>
    /// Values are serialized under their names as written, so the XML must spell a table's type
    /// exactly as ById, ByDate, ByDateAndId or ByExpr.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.sellano.com/DatabaseCollector")]
    public enum XstDeltaFetchTableType {

        ById,

        ByDate,

        ByDateAndId,

        ByExpr,
    }
}
