using System.Collections.Generic;
using System.Linq;

namespace Sellano.vAnalytics.Collector
{
    /// <summary>
    /// One FullFetchSet or DeltaFetchSet of a database collector's definition XML: the tables read
    /// together, the database they are read from and the name their document is uploaded under.
    /// </summary>
    public abstract class FetchTableSet
    {
        /// <summary>
        /// The set's dbSpec attribute.
        /// </summary>
        public string DbSpec { get; set; }

        /// <summary>
        /// Appended to the document name ("system:type:uploadDocName") when set.
        /// </summary>
        public string UploadDocName { get; set; }

        /// <summary>
        /// Index of the database settings in the connection info; missing or 0 selects the
        /// system's own database.
        /// </summary>
        public int? DbSpecIndex { get; set; }

        /// <summary>
        /// The number of tables in the set.
        /// </summary>
        public abstract int NumTables { get; }
    }

    /// <summary>
    /// Tables read whole on every poll.
    /// </summary>
    public class FullFetchTableSet : FetchTableSet
    {
        public FullFetchTableSet()
        {
            FullExtractTableNames = new List<string>();
        }

        public List<string> FullExtractTableNames { get; private set; }

        public override int NumTables
        {
            get { return FullExtractTableNames.Count; }
        }
    }

    /// <summary>
    /// Tables read from the progress stored for each, one list per kind of delta column.
    /// </summary>
    public class DeltaFetchTableSet : FetchTableSet
    {
        public DeltaFetchTableSet()
        {
            DeltaTablesById = new List<DeltaTable>();
            DeltaTablesByDate = new List<DeltaTable>();
            DeltaTablesByDateAndId = new List<DeltaTable>();
            DeltaTablesByDateExpr = new List<DeltaTable>();
        }

        public List<DeltaTable> DeltaTablesById { get; private set; }
        public List<DeltaTable> DeltaTablesByDate { get; private set; }
        public List<DeltaTable> DeltaTablesByDateAndId { get; private set; }
        public List<DeltaTable> DeltaTablesByDateExpr { get; private set; }

        public override int NumTables
        {
            get { return new[] { DeltaTablesById, DeltaTablesByDate, DeltaTablesByDateAndId, DeltaTablesByDateExpr }.Sum(l => l.Count); }
        }
    }

    /// <summary>
    /// A table read by delta, with the column its progress is kept on. For a date expression
    /// (type ByExpr) the column is the alias the expression is selected under, and
    /// DeltaExprIsUtc tells whether the expression yields UTC. Two entries with equal values are
    /// equal, so a table is listed once per set.
    /// </summary>
    public class DeltaTable
    {
        public DeltaTable(string tableName, string deltaColumnName, string deltaColumnExpr, bool deltaExprIsUtc)
        {
            TableName = tableName;
            DeltaColumnName = deltaColumnName;
            DeltaColumnExpr = deltaColumnExpr;
            DeltaExprIsUtc = deltaExprIsUtc;
        }

        public string TableName { get; private set; }
        public string DeltaColumnName { get; private set; }
        public string DeltaColumnExpr { get; private set; }
        public bool DeltaExprIsUtc { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as DeltaTable;
            return other != null && TableName == other.TableName && DeltaColumnName == other.DeltaColumnName &&
                   DeltaColumnExpr == other.DeltaColumnExpr && DeltaExprIsUtc == other.DeltaExprIsUtc;
        }

        public override int GetHashCode()
        {
            return (TableName ?? "").GetHashCode() ^ (DeltaColumnName ?? "").GetHashCode();
        }
    }
}
