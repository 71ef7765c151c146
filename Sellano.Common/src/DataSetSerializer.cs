/*
 * Writes a DataSet to an XML file and reads it back, column types and all. Save walks each table,
 * first writing its columns' names and types and then each row's values in column order. Load
 * reads the same elements in the same order, rebuilds the columns from the recorded type names and
 * matches each row's values to columns by position. Both methods get per-type XmlSerializers
 * through GetSerializer, using a dictionary that lives only for that one call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Sellano.Common
{
    /// <summary>
    /// Saves a DataSet (tables, typed columns, rows) to an XML file and loads it back. Each value
    /// is written with the XmlSerializer of its column's type, so columns may hold types of the
    /// application (e.g. a SOAP data contract), which DataSet.ReadXml would refuse. The file:
    /// <c>&lt;DataSet name=".."&gt;&lt;Table name=".."&gt;&lt;Column name=".." type=".."/&gt;...
    /// &lt;Row&gt;&lt;Value&gt;serialized value&lt;/Value&gt;...&lt;/Row&gt;&lt;/Table&gt;&lt;/DataSet&gt;</c>,
    /// one Value a column in column order, empty for DBNull.
    /// </summary>
    public static class DataSetSerializer
    {
        public static void Save(DataSet dataSet, string path)
        {
            // One serializer for each column type, built on first use and reused for every row of
            // every table in this save.
            var serializers = new Dictionary<Type, XmlSerializer>();
            // UTF8Encoding(false) writes the file without a byte order mark.
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false) };
            using (var writer = XmlWriter.Create(path, settings))
            {
                writer.WriteStartElement("DataSet");
                writer.WriteAttributeString("name", dataSet.DataSetName);
                foreach (DataTable table in dataSet.Tables)
                {
                    writer.WriteStartElement("Table");
                    writer.WriteAttributeString("name", table.TableName);
                    foreach (DataColumn column in table.Columns)
                    {
                        writer.WriteStartElement("Column");
                        writer.WriteAttributeString("name", column.ColumnName);
                        // The assembly-qualified name lets Load's Type.GetType find application
                        // types from other assemblies, not only framework types.
                        writer.WriteAttributeString("type", column.DataType.AssemblyQualifiedName);
                        writer.WriteEndElement();
                    }
                    foreach (DataRow row in table.Rows)
                    {
                        writer.WriteStartElement("Row");
                        foreach (DataColumn column in table.Columns)
                        {
                            writer.WriteStartElement("Value");
                            // A DBNull leaves the Value element empty, and Load takes an empty
                            // Value as "leave the cell at its default".
                            if (!row.IsNull(column))
                            {
                                GetSerializer(serializers, column.DataType).Serialize(writer, row[column]);
                            }
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        public static DataSet Load(string path)
        {
            var serializers = new Dictionary<Type, XmlSerializer>();
            // With no resolver, loading does not fetch external DTDs or entities that the file
            // refers to.
            var doc = new XmlDocument { XmlResolver = null };
            doc.Load(path);
            var root = doc.DocumentElement;
            // A file whose root is not DataSet throws here, before any table is built.
            if (root == null || root.Name != "DataSet")
            {
                throw new FormatException("Not a saved DataSet: " + path);
            }
            var dataSet = new DataSet(root.GetAttribute("name"));
            foreach (XmlElement tableElement in root.SelectNodes("Table"))
            {
                var table = new DataTable(tableElement.GetAttribute("name"));
                foreach (XmlElement columnElement in tableElement.SelectNodes("Column"))
                {
                    // Passing true makes an unknown or unloadable type name throw instead of
                    // giving a null column type.
                    var type = Type.GetType(columnElement.GetAttribute("type"), true);
                    table.Columns.Add(new DataColumn(columnElement.GetAttribute("name"), type));
                }
                foreach (XmlElement rowElement in tableElement.SelectNodes("Row"))
                {
                    var row = table.NewRow();
                    int i = 0;
                    // Values are matched to columns by position only, so the i-th Value goes into
                    // the i-th Column declared above.
                    foreach (XmlElement valueElement in rowElement.SelectNodes("Value"))
                    {
                        // The first child element holds the serialized value; an empty Value gives
                        // null, and the new row keeps DBNull there.
                        var content = valueElement.SelectSingleNode("*");
                        if (content != null)
                        {
                            var serializer = GetSerializer(serializers, table.Columns[i].DataType);
                            using (var reader = new XmlNodeReader(content))
                            {
                                row[i] = serializer.Deserialize(reader);
                            }
                        }
                        i++;
                    }
                    table.Rows.Add(row);
                }
                dataSet.Tables.Add(table);
            }
            // Loaded rows would otherwise stay in the Added state, and AcceptChanges marks them
            // Unchanged, as if just read.
            dataSet.AcceptChanges();
            return dataSet;
        }

        /// <summary>
        /// Looks the type up in the caller's dictionary and creates and stores a serializer only on
        /// a miss.
        /// </summary>
        private static XmlSerializer GetSerializer(Dictionary<Type, XmlSerializer> serializers, Type type)
        {
            XmlSerializer serializer;
            if (!serializers.TryGetValue(type, out serializer))
            {
                serializer = new XmlSerializer(type);
                serializers[type] = serializer;
            }
            return serializer;
        }
    }
}
