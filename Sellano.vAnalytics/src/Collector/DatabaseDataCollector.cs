/*
 * Loads a system's table definitions from config XML, runs its Assert queries to decide which
 * fetch sets are active, and pulls rows from each active set's tables. Each Poll first reads the
 * progress metadata carried by the last uploaded document and prunes it to the configured delta
 * tables. It then dumps every full-fetch table into one zip document per set. For each delta-fetch
 * set it fetches rows past each table's stored ID or date in passes capped at 10000 rows per
 * upload, repeating while a pass fills the cap. Each upload carries the metadata as it stands at
 * that moment, so progress advances batch by batch. Subclasses supply the connection string,
 * queries, database time zone and date format, and GenerateConnectionString is called with a set's
 * settings before any of that set's queries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using NLog;
using Sellano.Common;
using Sellano.vAnalytics.Utils;
using Sellano.vAnalytics.VAS;
using Sellano.vAnalytics.VRS;

namespace Sellano.vAnalytics.Collector
{
    ///<summary>
    /// Collects from a database
    ///</summary>
    public abstract class DatabaseDataCollector : DataCollector
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Keys read from the decomposed connection info; the time zone key is only the fallback
        /// used when the database itself cannot report its zone.
        /// </summary>
        public const string ConnInfoKeyPortNumber = "PortNumber";
        public const string ConnInfoKeyDbName = "DatabaseName";
        public const string ConnInfoTimeZone = "TimeZone";
        public const string ConnInfoKeyAuth = "Authentication";

        /// <summary>
        /// Metadata key for the backward-completion flag. CleanMetadata keeps it even though it is
        /// not a table name, and once it reads true a Backward Poll returns before querying
        /// anything.
        /// </summary>
        private const string MetaData_IsBackwardComplete = "isBackwardCollectionComplete";

        /// <summary>
        /// Row budget for one uploaded delta document, shared by all delta tables of a set within
        /// one pass; when a pass spends all of it, HandleDeltaSet runs another pass.
        /// </summary>
        private const int MaxDeltaRowsPerUpload = 10000;
        /// <summary>
        /// DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds; stored date progress
        /// is milliseconds since DateTime.MinValue in UTC, e.g. 2020-01-01 00:00 UTC is
        /// 637134336000000000 ticks, stored as 63713433600000.
        /// </summary>
        private const long TicksPerMillisecond = 10000;
        /// <summary>
        /// A failing table rethrows only while no table has succeeded in this poll and failures
        /// reach 20% of NumTables. With 10 tables the threshold is 2.0, so two failures before any
        /// success end the poll; with 3 tables it is 0.6, so the first such failure does.
        /// </summary>
        private const double FailureTolerance = 0.2;

        /// <summary>
        /// Set after the first Poll loads the definitions, so the definition XML is read once per
        /// collector instance.
        /// </summary>
        private bool _isTablesDefinitionLoaded;
        /// <summary>
        /// Assert results keyed by the Assert's key attribute; fetch sets whose condition names a
        /// false entry are skipped.
        /// </summary>
        private readonly Dictionary<string, bool> _conditions;
        /// <summary>
        /// Tables listed here have only the named columns treated as UTC; tables in _utcTables
        /// below have every DateTime column treated as UTC.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _utcColumns; // Key is table name, value is hashset of column names
        private readonly HashSet<string> _utcTables;
        private readonly Dictionary<string, FullFetchTableSet> _fullFetchTableSets; //Key is name of table set
        private readonly Dictionary<string, DeltaFetchTableSet> _deltaFetchTableSets; //key is name of table set
        /// <summary>
        /// Index 1 holds the primary default database name; other indexes come from the
        /// constructor's secondary names and are the fallback when connection info has no name for
        /// that index.
        /// </summary>
        private readonly IDictionary<int, string> _defaultDbNames;

        //connInfo is readOnly
        protected readonly IDictionary<string, string> ConnInfo;
        /// <summary>
        /// Per-table progress strings keyed by table name, plus the backward flag. Replaced on each
        /// Poll from the last document, updated by the extractors, and serialized into every
        /// upload. Because keys are table names, the same table in two delta sets shares one entry.
        /// </summary>
        private IDictionary<string, string> _metadata;
        /// <summary>
        /// Used only as a factory for the XML nodes that AppendTableDataToXmlDoc builds; those
        /// nodes are passed to the writer, not added to this document.
        /// </summary>
        private readonly XmlDocument _xdoc = new XmlDocument();
        /// <summary>
        /// Rows still allowed in the current delta pass; each extractor passes it as the query's
        /// row limit, then subtracts what it received, floored at zero.
        /// </summary>
        private int _remainingDeltaRows;
        private TimeZoneInfo _dbTimeZone;
        /// <summary>
        /// Reset at the start of each Poll's extraction; together they decide whether a table
        /// failure is only logged or ends the poll.
        /// </summary>
        private bool _pollTableSuccess;
        private int _numTablePollFailures;
        /// <summary>
        /// Start ID for a table with no stored progress: the forced config ID, else long.MaxValue
        /// for Backward or 0 for Forward. Default direction leaves it at 0.
        /// </summary>
        private readonly long _deltaPollId;
        /// <summary>
        /// Start date for a table with no stored progress; DateTime.MinValue for Default direction,
        /// so such tables start from the earliest possible date.
        /// </summary>
        private readonly DateTime _pollStartDate;
        /// <summary>
        /// Only assigned for Forward and Backward; for Default direction it keeps the default
        /// DateTime.MinValue.
        /// </summary>
        protected readonly DateTime BackwardPollLimitDate;
        protected readonly CollectorDirection CollectorDirection;

        protected DatabaseDataCollector(ViSystem system, string defaultDbName, IDictionary<int, string> defaultSecondaryDbNames = null, CollectorDirection collectorDirection = CollectorDirection.Default)
            : base(system)
        {
            // Connection info is parsed once here into a key/value dictionary that GetDbSettings
            // reads for every fetch set.
            ConnInfo = system.connInfo.DecomposeData();

            // The collection initializer calls Add with key 1, so a secondary-names dictionary
            // that already contains key 1 makes the constructor throw ArgumentException.
            _defaultDbNames = defaultSecondaryDbNames != null
                                  ? new Dictionary<int, string>(defaultSecondaryDbNames) { {1, defaultDbName} }
                                  : new Dictionary<int, string>() { {1, defaultDbName} };

            _isTablesDefinitionLoaded = false;
            _conditions = new Dictionary<string, bool>();
            _utcColumns = new Dictionary<string, HashSet<string>>();
            _utcTables = new HashSet<string>();
            _fullFetchTableSets = new Dictionary<string, FullFetchTableSet>();
            _deltaFetchTableSets = new Dictionary<string, DeltaFetchTableSet>();

            CollectorDirection = collectorDirection;
            // Only Forward and Backward read the forced start date, forced ID and backward limit
            // from config; Default direction starts every table with no progress from
            // DateTime.MinValue.
            switch (collectorDirection)
            {
                case CollectorDirection.Forward:
                case CollectorDirection.Backward:
                    _pollStartDate = GetTwoWayCollectionStartDate();
                    // Without a parsable forced ID, Backward starts at long.MaxValue so its first
                    // ID query matches every row at or below the maximum, and Forward starts at 0.
                    _deltaPollId = GetForcePollStartIdFromConfig() ?? (collectorDirection == CollectorDirection.Backward ? long.MaxValue : 0);
                    var backwardPollLimitInDays = GetBackwardPollLimitInDays();
                    // With no forced date the start is one day before now, so with the default
                    // limit of 90 days the backward limit lands 91 days before now.
                    BackwardPollLimitDate = _pollStartDate.AddDays(-backwardPollLimitInDays);
                    break;
                default:
                    _pollStartDate = DateTime.MinValue;
                    break;
            }
        }

        /// <summary>
        /// A parsable forced date from config wins; otherwise the start is UtcNow minus one day. An
        /// unparsable forced date falls through to the default because the parser returns null.
        /// </summary>
        private DateTime GetTwoWayCollectionStartDate()
        {
            // Forced start date takes precedence.
            DateTime? forcedStartDate = GetForcePollStartDateFromConfig();
            if (forcedStartDate.HasValue)
            {
                Logger.Info("Found forced start date for delta polling in config parameters: {0}. Document Type: {1}. System Id: {2} ({3}).",
                    forcedStartDate.Value, DocumentType, System.id, System.name); 
                return forcedStartDate.Value;
            }
            
            // Set Default
            DateTime defaultDateTime = DateTime.UtcNow.AddDays(-1);
            Logger.Info("No config parameters found for forced delta polling start date. Using default value: {0}. Document Type: {1}. System Id: {2} ({3}).",
                defaultDateTime, DocumentType, System.id, System.name);
            return defaultDateTime;
        }

        private int GetBackwardPollLimitInDays()
        {
            // Config value with a default of 90 days when the key is absent.
            var backwardPollLimitInDays = System.GetConfig("van.poll.delta.backwardLimitInDays", 90);
            Logger.Info("Retrospective polling limit is set to {0} days. Document Type: {1}. System Id: {2} ({3}).",
                backwardPollLimitInDays, DocumentType, System.id, System.name);
            return backwardPollLimitInDays;
        }

        private DateTime? GetForcePollStartDateFromConfig()
        {
            // An absent or empty value means no forced date, and the method returns null.
            string forcedDateTimeString = System.GetConfig("van.poll.delta.forceStartDateUtc", null);

            if (!string.IsNullOrEmpty(forcedDateTimeString))
            {
                Logger.Debug("Found forced start date for delta polling in config parameters: {0}. Document Type: {1}. System Id: {2} ({3}).",
                    forcedDateTimeString, DocumentType, System.id, System.name);

                DateTime v;
                // Parsed with the invariant culture and no styles, then passed through
                // DateTimeAsUtc; a parse failure is logged and yields null.
                if (DateTime.TryParse(forcedDateTimeString, CultureInfo.InvariantCulture,
                     DateTimeStyles.None, out v))
                {
                    return v.DateTimeAsUtc();
                }
                Logger.Warn("Can't parse 'SystemDeltaPollForceStartDateUtc' config parameter from value: {0}. Document Type: {1}. System Id: {2} ({3}).",
                    forcedDateTimeString, DocumentType, System.id, System.name); 
            }
            return null;
        }

        private long? GetForcePollStartIdFromConfig()
        {
            // An absent or empty value means no forced ID; long.TryParse uses the current culture,
            // and a failure is logged and yields null.
            string forcedIdString = System.GetConfig("van.poll.delta.forceId", null);

            if (!string.IsNullOrEmpty(forcedIdString))
            {
                Logger.Info("Found forced ID for delta polling: {0}. Document Type: {1}. System Id: {2} ({3}).",
                    forcedIdString,DocumentType, System.id, System.name);

                long id;
                if (long.TryParse(forcedIdString, out id))
                {
                    return id;
                }
                Logger.Warn("Can't parse 'SystemDeltaPollForceId' config parameter from value: {0}. Document Type: {1}. System Id: {2} ({3}).", 
                    forcedIdString, DocumentType, System.id, System.name);
            }
            return null;
        }

        private void InitTables()
        {
            // Definition key is the document type followed by ".definition". Only the first config
            // value with exactly that key is used, because the loop returns after it.
            string tableDefKey = String.Format("{0}.definition", DocumentType);
            if (System != null && System.configValues != null)
            {
                foreach (var cv in System.configValues.Where(cv => cv.key.Equals(tableDefKey)))
                {
                    InitTables(cv.value);
                    return;
                }
            }
            // Reached when the key is missing or the system has no config values; no sets are
            // created, so Poll later finds zero tables and stops.
            Logger.Warn("Unable to find config key {0} for system {1}", tableDefKey,
                        System != null ? string.Format("{0} #{1}", System.name, System.id) : "null system");
        }

        private void InitTables(string xmlDef)
        {
            // Clears the UTC and Assert state but not the fetch-set dictionaries, so sets
            // registered before this call stay and a later duplicate name is skipped. Asserts are
            // evaluated first because the set conditions read them.
            var xn = XPathUtil.Load(xmlDef);
            _utcColumns.Clear();
            _utcTables.Clear();
            _conditions.Clear();
            //Initialize conditions
            XPathNodeIterator iter = xn.Select("/Definition/Assert");
            // Every Assert node is run as a scalar query when the definition is loaded, so these
            // queries hit the connection that is set up at that moment.
            while (iter.MoveNext())
            {
                string assertKey = XPathUtil.GetString(iter.Current, "@key");
                string assertQuery = XPathUtil.GetString(iter.Current, "@query");
                // For a duplicate key the first Assert is kept and later ones are not executed.
                if (_conditions.ContainsKey(assertKey))
                {
                   Logger.Warn("Duplicate found for key \"{0}\"", assertKey);
                }
                else
                {
                    string assertResult;
                    try
                    {
                        // A query that throws, or a null scalar whose ToString throws, is caught
                        // and recorded as "0", which makes the condition false.
                        assertResult = ExecuteScalar(assertQuery).ToString();
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn(ex, "Unable to execute query: {0}", assertQuery);
                        assertResult = "0";
                    }
                    // The check is case-sensitive: "0", "false" or empty give false, while "1",
                    // "yes" or even "False" give true.
                    _conditions[assertKey] =
                                !string.IsNullOrEmpty(assertResult) && !"0".Equals(assertResult) &&
                                !"false".Equals(assertResult);
                }
            }

            XPathNodeIterator setIter = xn.Select("/Definition/FullFetchSet");
            while (setIter.MoveNext())
            {
                string conditionStr = XPathUtil.GetString(setIter.Current, "@condition");
                // A set is included when it has no condition, when its condition names no known
                // Assert key, or when that Assert was true. For example, condition "hasX" with no
                // Assert key "hasX" is still included.
                if (string.IsNullOrEmpty(conditionStr) || !_conditions.ContainsKey(conditionStr) || _conditions[conditionStr])
                {
                    //Setup table paths
                    string name = XPathUtil.GetString(setIter.Current, "@name");
                    if (string.IsNullOrEmpty(name))
                    {
                        Logger.Warn("Full fetch set with null or empty name. Please check DB schema.");
                        continue;
                    }

                    // A duplicate set name skips the whole later set, tables included.
                    if (_fullFetchTableSets.ContainsKey(name))
                    {
                        Logger.Warn("Fetch set with name '{0}' already exists. Please check DB schema.", name);
                        continue;
                    }

                    // DbSpecIndex later picks an indexed group of connection settings in
                    // GetDbSettings; a missing or zero index falls back to the defaults.
                    var fullFetchTableSet = new FullFetchTableSet
                                            {
                                                DbSpec = XPathUtil.GetString(setIter.Current, "@dbSpec"),
                                                UploadDocName = XPathUtil.GetString(setIter.Current, "@uploadDocName"),
                                                DbSpecIndex = XPathUtil.GetInt(setIter.Current, "@dbSpecIndex")
                                            };

                    _fullFetchTableSets[name] = fullFetchTableSet;

                    // Tables with no name attribute are skipped; each other table may also
                    // register UTC columns or a whole-table UTC flag before being added.
                    XPathNodeIterator tablesIter = setIter.Current.Select("Table");
                    while (tablesIter.MoveNext())
                    {
                        string tableName = XPathUtil.GetString(tablesIter.Current, "@name");
                        if (string.IsNullOrEmpty(tableName))
                        {
                            continue;
                        }

                        string utcColumns = XPathUtil.GetString(tablesIter.Current, "@utcColumns");
                        // LoadUtcColumns replaces the table's column set, so a table listed in
                        // several sets keeps the columns from the last listing that has a
                        // utcColumns attribute.
                        LoadUtcColumns(tableName, utcColumns);

                        string utcTable = XPathUtil.GetString(tablesIter.Current, "@utcTable");
                        // Compared after ToLower, so "True" and "TRUE" also mark every DateTime
                        // column of the table as UTC.
                        if (!string.IsNullOrEmpty(utcTable) && "true".Equals(utcTable.ToLower()))
                        {
                            _utcTables.Add(tableName);
                        }

                        AddFullExtractTable(name, tableName);
                    }
                }
            }

            XPathNodeIterator setIterDelta = xn.Select("/Definition/DeltaFetchSet");
            while (setIterDelta.MoveNext())
            {
                string conditionStr = XPathUtil.GetString(setIterDelta.Current, "@condition");
                // Same inclusion rule as the full-fetch sets: no condition, an unknown condition
                // key, or a true Assert.
                if (string.IsNullOrEmpty(conditionStr) || !_conditions.ContainsKey(conditionStr) || _conditions[conditionStr])
                {
                    //Setup table paths
                    string name = XPathUtil.GetString(setIterDelta.Current, "@name");
                    if (string.IsNullOrEmpty(name))
                    {
                        Logger.Warn("Delta fetch set with null or empty name. Please check DB schema.");
                        continue;
                    }

                    if (_deltaFetchTableSets.ContainsKey(name))
                    {
                        Logger.Warn("Delta set with name '{0}' already exists. Please check DB schema.", name);
                        continue;
                    }

                    var deltaFetchSet = new DeltaFetchTableSet
                    {
                        DbSpec = XPathUtil.GetString(setIterDelta.Current, "@dbSpec"),
                        UploadDocName = XPathUtil.GetString(setIterDelta.Current, "@uploadDocName"),
                        DbSpecIndex = XPathUtil.GetInt(setIterDelta.Current, "@dbSpecIndex")
                    };

                    _deltaFetchTableSets[name] = deltaFetchSet;

                    XPathNodeIterator tablesIterDelta = setIterDelta.Current.Select("Table");
                    while (tablesIterDelta.MoveNext())
                    {
                        string tableName = XPathUtil.GetString(tablesIterDelta.Current, "@name");
                        if (string.IsNullOrEmpty(tableName))
                        {
                            continue;
                        }

                        string utcColumns = XPathUtil.GetString(tablesIterDelta.Current, "@utcColumns");
                        LoadUtcColumns(tableName, utcColumns);

                        string utcTable = XPathUtil.GetString(tablesIterDelta.Current, "@utcTable");
                        if (!string.IsNullOrEmpty(utcTable) && "true".Equals(utcTable.ToLower()))
                        {
                            _utcTables.Add(tableName);
                        }

                        // The type match is case-sensitive; a table whose type is none of the four
                        // values is added to no list and never polled.
                        string type = XPathUtil.GetString(tablesIterDelta.Current, "@type");
                        if (string.Equals(type, "ById"))
                        {
                            string id = XPathUtil.GetString(tablesIterDelta.Current, "@key");
                            AddDeltaTableById(name, tableName, id);
                        }
                        else if (string.Equals(type, "ByDate"))
                        {
                            string dateColumn = XPathUtil.GetString(tablesIterDelta.Current, "@key");
                            AddDeltaTableByDate(name, tableName, dateColumn);
                        }
                        else if (string.Equals(type, "ByDateAndId"))
                        {
                            // For ByDateAndId the key attribute holds both column names as
                            // "dateColumn;idColumn", which DeltaExtractOnDateAndId splits.
                            string dateColumn = XPathUtil.GetString(tablesIterDelta.Current, "@key");
                            AddDeltaTableByDateAndId(name, tableName, dateColumn);
                        }
                        else if (string.Equals(type, "ByExpr"))
                        {
                            // For ByExpr the key attribute is the SQL expression and alias is the
                            // column name the query returns it under; that alias column is dropped
                            // before upload.
                            string exprCoulmn = XPathUtil.GetString(tablesIterDelta.Current, "@key");
                            string aliasColumn = XPathUtil.GetString(tablesIterDelta.Current, "@alias");
                            string exprUtc = XPathUtil.GetString(tablesIterDelta.Current, "@utcExpr");
                            // Case-insensitive like the other flags; it marks the expression's
                            // result as UTC even when the table is not a UTC table.
                            bool isExprUtc = !string.IsNullOrEmpty(exprUtc) && "true".Equals(exprUtc.ToLower());

                            AddDeltaTableByDateExpression(name, tableName, aliasColumn, exprCoulmn, isExprUtc);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits a comma list, drops empty entries and trims each name, e.g. "Created, Modified,,"
        /// becomes {Created, Modified}; a missing table name or list leaves existing entries alone.
        /// </summary>
        private void LoadUtcColumns(string tableName, string utcColumns)
        {
            if (string.IsNullOrEmpty(tableName) || string.IsNullOrEmpty(utcColumns))
            {
                return;
            }

            string[] splitArray =
                   utcColumns.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            var hs = new HashSet<string>();
            foreach (string strValue in splitArray)
            {
                hs.Add(strValue.Trim());
            }

            _utcColumns[tableName] = hs;
        }

        /// <summary>
        /// The whole-table flag wins; otherwise the column must be in that table's set, compared
        /// with the default case-sensitive string comparer.
        /// </summary>
        private bool IsUtcColumn(string tableName, string columnName)
        {
            if (_utcTables.Contains(tableName))
            {
                return true;
            }

            return _utcColumns.ContainsKey(tableName) && _utcColumns[tableName].Contains(columnName);
        }

        private int NumTables
        {
            get
            {
                // Total across all full and delta sets; Poll stops when it is zero, and the
                // failure tolerance is a fraction of it.
                return _fullFetchTableSets.Sum(kv => kv.Value.NumTables) + _deltaFetchTableSets.Sum(kv => kv.Value.NumTables);
            }
        }

        protected void AddFullExtractTable(string setName, string tableName)
        {
            // An unknown set name or a missing list is treated as a programming error and throws,
            // while an empty table name is only logged and ignored.
            if (!_fullFetchTableSets.ContainsKey(setName))
            {
                throw new Exception(string.Format("Could not find fetch table set with name '{0}'", setName));
            }
            if (_fullFetchTableSets[setName].FullExtractTableNames == null)
            {
                throw new Exception("List of full extract tables not initialized");
            }

            if (string.IsNullOrEmpty(tableName))
            {
                Logger.Warn("Cannot add null or empty table name to collection of full extract tables for system {0} #{1}", System.name, System.id);
                return;
            }

            // A table name already in the set's list is not added again, so it is extracted once
            // per pass.
            if (!_fullFetchTableSets[setName].FullExtractTableNames.Contains(tableName))
            {
                _fullFetchTableSets[setName].FullExtractTableNames.Add(tableName);
            }
        }

        protected void AddDeltaTableById(string setName, string tableName, string deltaColumn)
        {
            if (!_deltaFetchTableSets.ContainsKey(setName))
            {
                throw new Exception(string.Format("Could not find fetch table set with name '{0}'", setName));
            }
            if (_deltaFetchTableSets[setName].DeltaTablesById == null)
            {
                throw new Exception("List of delta tables by ID not initialized");
            }

            if (string.IsNullOrEmpty(tableName))
            {
                Logger.Warn("Cannot add null or empty table name to collection of delta extract tables by ID for system {0} #{1}",
                        System.name, System.id);
                return;
            }

            if (string.IsNullOrEmpty(deltaColumn))
            {
                Logger.Warn("Cannot add null or empty delta column name to collection of delta extract tables by ID for system {0} #{1}, table {2}",
                        System.name, System.id, tableName);
                return;
            }

            // ID, date and date-and-ID tables carry no expression and are never marked
            // expression-UTC; only ByExpr tables use those two fields.
            var deltaTable = new DeltaTable(tableName, deltaColumn, null, false);

            // The table is added only if the list's Contains reports no equal DeltaTable already
            // present.
            if (!_deltaFetchTableSets[setName].DeltaTablesById.Contains(deltaTable))
            {
                _deltaFetchTableSets[setName].DeltaTablesById.Add(deltaTable);
            }
        }

        protected void AddDeltaTableByDate(string setName, string tableName, string deltaColumn)
        {
            if (!_deltaFetchTableSets.ContainsKey(setName))
            {
                throw new Exception(string.Format("Could not find fetch table set with name '{0}'", setName));
            }
            if (_deltaFetchTableSets[setName].DeltaTablesByDate == null)
            {
                throw new Exception("List of delta tables by date not initialized");
            }

            if (string.IsNullOrEmpty(tableName))
            {
                Logger.Warn("Cannot add null or empty table name to collection of delta extract tables by date for system {0} #{1}",
                        System.name, System.id);
                return;
            }

            if (string.IsNullOrEmpty(deltaColumn))
            {
                Logger.Warn("Cannot add null or empty delta column name to collection of delta extract tables by date for system {0} #{1}, table {2}",
                        System.name, System.id, tableName);
                return;
            }

            var deltaTable = new DeltaTable(tableName, deltaColumn, null, false);

            if (!_deltaFetchTableSets[setName].DeltaTablesByDate.Contains(deltaTable))
            {
                _deltaFetchTableSets[setName].DeltaTablesByDate.Add(deltaTable);
            }
        }

        /// <summary>
        /// Here deltaColumn is still the combined "date;id" string; it is only split at extraction
        /// time.
        /// </summary>
        protected void AddDeltaTableByDateAndId(string setName, string tableName, string deltaColumn)
        {
            if (!_deltaFetchTableSets.ContainsKey(setName))
            {
                throw new Exception(string.Format("Could not find fetch table set with name '{0}'", setName));
            }
            if (_deltaFetchTableSets[setName].DeltaTablesByDateAndId == null)
            {
                throw new Exception("List of delta tables by date and id not initialized");
            }

            if (string.IsNullOrEmpty(tableName))
            {
                // Unlike the other add methods, these warnings log the system name without its ID.
                Logger.Warn("Cannot add null or empty table name to collection of delta extract tables by date and id for system {0}", System.name);
                return;
            }

            if (string.IsNullOrEmpty(deltaColumn))
            {
                Logger.Warn("Cannot add null or empty delta column name to collection of delta extract tables by date and id for system {0}, table {1}", System.name, tableName);
                return;
            }

            var deltaTable = new DeltaTable(tableName, deltaColumn, null, false);

            if (!_deltaFetchTableSets[setName].DeltaTablesByDateAndId.Contains(deltaTable))
            {
                _deltaFetchTableSets[setName].DeltaTablesByDateAndId.Add(deltaTable);
            }
        }

        /// <summary>
        /// The alias is stored as the DeltaTable's column name and the expression separately, so
        /// extraction can query by expression and read back by alias.
        /// </summary>
        protected void AddDeltaTableByDateExpression(string setName, string tableName, string deltaColumnAlias, string deltaColumnExpr, bool deltaExprIsUtc)
        {
            if (!_deltaFetchTableSets.ContainsKey(setName))
            {
                throw new Exception(string.Format("Could not find fetch table set with name '{0}'", setName));
            }
            if (_deltaFetchTableSets[setName].DeltaTablesByDateExpr == null)
            {
                throw new Exception("List of delta tables by date expression not initialized");
            }

            if (string.IsNullOrEmpty(tableName))
            {
                Logger.Warn("Cannot add null or empty table name to collection of delta extract tables by date for system {0} #{1}",
                        System.name, System.id);
                return;
            }

            if (string.IsNullOrEmpty(deltaColumnAlias))
            {
                Logger.Warn("Cannot add null or empty delta column alias to collection of delta extract tables by date expression for system {0} #{1}, table {2}",
                        System.name, System.id, tableName);
                return;
            }

            if (string.IsNullOrEmpty(deltaColumnExpr))
            {
                Logger.Warn("Cannot add null or empty delta column expression to collection of delta extract tables by date expression for system {0} #{1}, table {2}",
                        System.name, System.id, tableName);
                return;
            }

            // The UTC flag travels with the table entry; DeltaExtractOnDateExpression also treats
            // the result as UTC when the table is a UTC table.
            var deltaTable = new DeltaTable(tableName, deltaColumnAlias, deltaColumnExpr, deltaExprIsUtc);

            if (!_deltaFetchTableSets[setName].DeltaTablesByDateExpr.Contains(deltaTable))
            {
                _deltaFetchTableSets[setName].DeltaTablesByDateExpr.Add(deltaTable);
            }
        }

        /// <summary>
        /// Called at the start of each fetch set's handling with the settings GetDbSettings
        /// returned for that set.
        /// </summary>
        protected abstract void GenerateConnectionString(string dbHost, string dbPort, string dbName, string username, string password);

        protected abstract bool TestDatabaseConnection();

        protected abstract string TestConnectionErrorMsg { get; }

        ///<summary>
        /// Tests the database connection and a simple query
        ///</summary>
        public override TestConnectionStatus TestConnection()
        {
            // A false result and a thrown exception both produce a failed status carrying
            // TestConnectionErrorMsg; only the exception is logged.
            string resultMsg;
            try
            {
                bool result = TestDatabaseConnection();
                return result ? new TestConnectionStatus(true) : new TestConnectionStatus(false, TestConnectionErrorMsg);
            }
            catch (Exception exc)
            {
                Logger.Error(exc, "Test connection failed for system {0} #{1}", System.name, System.id);
                resultMsg = TestConnectionErrorMsg;
            }

            return new TestConnectionStatus(false, resultMsg);
        }

        /// <summary>
        /// Used for the Assert queries while loading definitions; its result is turned into a
        /// condition by its string form.
        /// </summary>
        protected abstract object ExecuteScalar(string query);

        /// <returns>True - continue, False - Exit</returns>
        public override bool Poll()
        {
            // Definitions load on the first Poll and the flag is set even when none were found, so
            // a missing definition is not retried by later polls.
            if(!_isTablesDefinitionLoaded)
            {
                InitTables();
                _isTablesDefinitionLoaded = true;
            }
            if (NumTables <= 0)
            {
                Logger.Error("No database tables to poll for system {0} #{1}. Exiting...", System.name, System.id);
                // Returns true as on every normal exit, so the caller keeps the collector running
                // even though nothing can be polled.
                return true;
            }

            // Resolved on each poll before any extraction, because every delta extractor and the
            // XML writer convert dates with it; if neither the database nor config gives a zone,
            // the exception ends the poll.
            _dbTimeZone = DetermineDatabaseTimeZone();
            if (!_dbTimeZone.Equals(TimeZoneInfo.Local))
            {
                Logger.Info("Database time zone \"{0}\" for system {1} #{2} does not match associated collector time zone \"{3}\"",
                            _dbTimeZone.DisplayName, System.name, System.id, TimeZoneInfo.Local.DisplayName);
            }
            // The last uploaded document carries the metadata that earlier uploads composed, which
            // is where each table's progress resumes.
            Document meta = GetLastDocument();
            try
            {
                _metadata = ExtractMetadataFromDoc(meta);
            }
            catch (Exception exc)
            {
                Logger.Error(exc, "Database collector for system {0} #{1} failed to parse metadata", System.name, System.id);
                throw;
            }
            // Pruned and padded before extraction so only currently configured delta tables keep
            // progress entries.
            CleanMetadata();

            if (CollectorDirection == CollectorDirection.Backward)
            {
                // Convert.ToBoolean reads the "True" written by HandleDeltaSet; a missing key
                // means backward collection is still running.
                var backwardCollectionComplete = _metadata.ContainsKey(MetaData_IsBackwardComplete) &&
                    Convert.ToBoolean(_metadata[MetaData_IsBackwardComplete]);
                if (backwardCollectionComplete)
                {
                    Logger.Info("According to metadata, BACKWARD polling for {0} is complete. Exiting collector... System Id: {1} ({2}).",
                        DocumentType, System.id, System.name);
                    return true;
                }
            }
            // Counters are reset here and not per set, so one success in an earlier set keeps
            // later table failures from rethrowing.
            _pollTableSuccess = false;
            _numTablePollFailures = 0;

            // All full sets run before any delta set, and each set gets its own document and
            // upload.
            foreach (FullFetchTableSet fullFetchSet in _fullFetchTableSets.Values)
            {
                HandleFullSet(fullFetchSet);
            }

            foreach (DeltaFetchTableSet deltaFetchSet in _deltaFetchTableSets.Values)
            {
                HandleDeltaSet(deltaFetchSet);
            }
            
            // Every path that completes returns true; failures surface only as thrown exceptions.
            return true;
        }

        private void HandleFullSet(FullFetchTableSet fullFetchSet)
        {
            // One document per full set, uploaded once even when every table failed or returned no
            // rows.
            ZipDocumentWriter writer = InitializeUploadDoc();

            DbConnectionSettings dbSettings = GetDbSettings(fullFetchSet);
            // Connection settings are switched per set before its tables are read.
            GenerateConnectionString(dbSettings.Host, dbSettings.Port, dbSettings.DatabaseName, dbSettings.Username, dbSettings.Password);

            foreach (string tableName in fullFetchSet.FullExtractTableNames)
            {
                FullExtract(writer, tableName);
            }

            // The upload carries the current metadata too, although full extracts change no
            // progress entries.
            UploadSetDataDocument(writer, fullFetchSet.UploadDocName);
        }

        private void HandleDeltaSet(DeltaFetchTableSet deltaFetchSet)
        {
            // The connection is set once for the set and reused for all of its passes.
            DbConnectionSettings dbSettings = GetDbSettings(deltaFetchSet);
            GenerateConnectionString(dbSettings.Host, dbSettings.Port, dbSettings.DatabaseName, dbSettings.Username, dbSettings.Password);

            bool uploaded;
            // One pass per iteration. Example: 25000 new rows in one ID table give passes of
            // 10000, 10000 and 5000, stopping when 5000 of the budget is left unspent. With
            // exactly 10000 rows the second pass fetches nothing, leaves the budget full and ends
            // with an upload that has no rows.
            do
            {
                ZipDocumentWriter writer = InitializeUploadDoc();
                // Budget is reset per pass, and tables run in the fixed order ById, ByDate,
                // ByExpr, ByDateAndId. Once it hits zero, later tables skip their query but still
                // write their unchanged progress back.
                _remainingDeltaRows = MaxDeltaRowsPerUpload;

                foreach (DeltaTable deltaIdTable in deltaFetchSet.DeltaTablesById)
                {
                    DeltaExtractOnId(writer, deltaIdTable);
                }

                foreach (DeltaTable deltaDateTable in deltaFetchSet.DeltaTablesByDate)
                {
                    DeltaExtractOnDate(writer, deltaDateTable);
                }

                foreach (DeltaTable deltaDateExprTable in deltaFetchSet.DeltaTablesByDateExpr)
                {
                    DeltaExtractOnDateExpression(writer, deltaDateExprTable);
                }

                foreach (DeltaTable deltaDateAndIdTable in deltaFetchSet.DeltaTablesByDateAndId)
                {
                    DeltaExtractOnDateAndId(writer, deltaDateAndIdTable);
                }

                // Update isBackwardCollectionComplete flag in Metadata only after last collection in BACKWARD history collection
                if (ReferenceEquals(_deltaFetchTableSets.Last().Value, deltaFetchSet) &&
                    CollectorDirection == CollectorDirection.Backward &&
                    _remainingDeltaRows != 0) // _remainingDeltaRows is decremented by number of fetched rows in each collection
                {
                    // Set before the upload below, so the document that carries this set's last
                    // batch also carries the completion flag for the next Poll to read.
                    _metadata[MetaData_IsBackwardComplete] = true.ToString();
                    Logger.Info("BACKWARD data collection has been completed. No more data available for collection. Document Type: {0}. System Id: {1} ({2}).",
                        DocumentType, System.id, System.name);
                }
                // A failed upload stops the loop even when the budget was spent, so more rows wait
                // for the next Poll.
                uploaded = UploadSetDataDocument(writer, deltaFetchSet.UploadDocName);
            } while (_remainingDeltaRows == 0 && uploaded != false);
        }

        private bool UploadSetDataDocument(ZipDocumentWriter documentToUpload, string uploadDocName)
        {
            // Metadata is composed at upload time, so each document records the progress reached
            // by the rows it contains.
            string tokText = _metadata.ComposeData();
            // With system "S1", type "Orders" and upload name "daily" the name is
            // "S1:Orders:daily"; with no upload name it is "S1:Orders".
            string docName = string.Format(string.IsNullOrEmpty(uploadDocName) ? "{0}:{1}" : "{0}:{1}:{2}",
                                           System.name, DocumentType, uploadDocName);
            // The writer is closed to get the bytes before the upload and disposed only after it.
            byte[] doc = documentToUpload.Close();
            bool uploaded = UploadDocument(docName, tokText, doc);
            documentToUpload.Dispose();
            return uploaded;
        }

        private TimeZoneInfo DetermineDatabaseTimeZone()
        {
            try
            {
                // The database's own zone is preferred; the configured zone is only the fallback.
                return GetDatabaseTimeZone();
            }
            catch (Exception exc)
            {
                // Unable to retrieve from database name, let's use the configured value
                IDictionary<string, string> connInfo = System.connInfo.DecomposeData();
                // Connection info is parsed again here and the value trimmed; a missing or blank
                // value rethrows the database exception.
                string configuredTimeZone = connInfo.ContainsKey(ConnInfoTimeZone) ? connInfo[ConnInfoTimeZone].Trim() : null;
                if (string.IsNullOrEmpty(configuredTimeZone))
                {
                    Logger.Error(exc, "Unable to get timezone from database server {0} #{1}. Timezone not configured in connection info either.",
                                 System.name, System.id);
                    throw;
                }

                try
                {
                    // The configured value must be a system time-zone ID; an unknown ID rethrows
                    // the lookup error, which ends the Poll.
                    return TimeZoneInfo.FindSystemTimeZoneById(configuredTimeZone);
                }
                catch (Exception exc2)
                {
                    Logger.Error(exc2, "Unable to use configured time zone \"{0}\" for database system {1} #{2}",
                                 configuredTimeZone, System.name, System.id);
                    throw;
                }
            }
        }

        protected abstract TimeZoneInfo GetDatabaseTimeZone();

        ///<summary>
        /// Initializes the ouput document
        ///</summary>
        private ZipDocumentWriter InitializeUploadDoc()
        {
            // The writer is named from the document type; only this one type name is replaced
            // before the writer is created.
            string uploadDocName = DocumentType;
            // Hack as Analyzer expects to see TMS-data currently
            if (string.Equals("TmsData", uploadDocName))
            {
                uploadDocName = "TMS-data";
            }
            return new ZipDocumentWriter(uploadDocName);
        }

        protected abstract DataTable SelectAll(string tableName);

        private void FullExtract(ZipDocumentWriter writer, string tableName)
        {
            try
            {
                // The whole table is read in one query with no row budget, since full extracts do
                // not count against the delta cap.
                DataTable dataTable = SelectAll(tableName);
                AppendTableDataToXmlDoc(writer, dataTable);
                _pollTableSuccess = true;
            }
            catch (Exception exc)
            {
                _numTablePollFailures++;
                // A failure only rethrows while no table has succeeded this poll. Example: with 5
                // tables the threshold is 1.0, so a first-table failure ends the poll, but after
                // any success failures are only logged.
                if (!_pollTableSuccess && _numTablePollFailures >= FailureTolerance * NumTables)
                {
                    //All tables have failed, exit collector
                    Logger.Error(exc, "Failed to process table {0} for system {1} #{2}. Failure tolerance exceeded. Rethrowing...",
                                 tableName, System.name, System.id);
                    throw;
                }
                Logger.Warn(exc, "Unable to process table {0} for system {1} #{2}", tableName, System.name, System.id);
            }
        }

        protected abstract DataTable SelectDeltaOnDateExpression(int top, string tableName, string dateColumnAlias, string dateColumnExpr, DateTime startDate);

        protected abstract DataTable SelectDeltaOnCustomExpressions(int top, string tableName, DeltaCustom exps, string orderByColumnName);

        protected abstract string DateTimeFormat { get; }

        ///<summary>
        /// Delta extract based on row increments
        ///</summary>
        private void DeltaExtractOnId(ZipDocumentWriter writer, DeltaTable delta)
        {
            // Stored progress is the next ID to read. Forward asks for IDs at or above it and
            // Backward for IDs at or below it, limited to the remaining budget and ordered by the
            // ID column, then stores the last row's ID plus or minus one.
            string tableName = delta.TableName;
            string idColumnName = delta.DeltaColumnName;

            try
            {
                if (string.IsNullOrEmpty(idColumnName))
                {
                    // Returns without touching progress or the success flag, so this table counts
                    // neither as a success nor as a failure.
                    Logger.Error("Attempted to perform delta processing on table {0} with null or empty idColumnName for system {1} #{2}. Exiting...",
                            tableName, System.name, System.id);
                    return;
                }
                long startId;

                try
                {
                    // A missing, empty or unparsable entry falls back to the forced or direction
                    // default ID.
                    if (_metadata.ContainsKey(tableName) && !string.IsNullOrEmpty(_metadata[tableName]))
                    {
                        startId = Convert.ToInt64(_metadata[tableName]);
                    }
                    else
                    {
                        Logger.Warn("Unable to derive delta ID metadata for table key {0} for system {1} #{2}",
                                tableName, System.name, System.id);
                        startId = _deltaPollId;
                    }
                }
                catch (Exception exc)
                {
                    Logger.Warn(exc, "Error in extracting start ID for table {0}", tableName);
                    startId = _deltaPollId;
                }

                // With no budget left the query is skipped but the start ID is still written back,
                // which records the default for a table with no progress.
                if (_remainingDeltaRows > 0)
                {
                    var operatorToUse = CollectorDirection == CollectorDirection.Backward
                                            ? RelationalOperator.SmallerOrEqual
                                            : RelationalOperator.GreaterOrEqual;
                    var expressions = new DeltaCustom(new[] { new DeltaCustom.Expression(new Identifier(idColumnName), operatorToUse, startId) })
                                        .ApplyFormats();
                    DataTable deltaDataTable = SelectDeltaOnCustomExpressions(_remainingDeltaRows, tableName, expressions, idColumnName);

                    int addedRows = deltaDataTable.Rows.Count;
                    if (addedRows > 0) // Dump data in file and fetch min ID for next cycle
                    {
                        try
                        {
                            int dir = CollectorDirection == CollectorDirection.Backward ? -1 : 1;
                            // Example: Forward from 100 receiving rows 100 to 149 stores 150, so
                            // the inclusive comparison does not re-read 149. If the conversion
                            // fails, the old start stays while the rows are still written.
                            startId = Convert.ToInt64(deltaDataTable.Rows[addedRows - 1][idColumnName]) + dir;
                        }
                        catch (Exception exc)
                        {
                            Logger.Warn(exc, "Could not process new startId on table {0}", tableName);
                        }
                    }
                    AppendTableDataToXmlDoc(writer, deltaDataTable);
                    // Floored at zero so a larger result set cannot make the budget negative,
                    // which would also stop the do-while loop.
                    _remainingDeltaRows = Math.Max(_remainingDeltaRows - addedRows, 0);
                }
                _metadata[tableName] = startId.ToString();
                _pollTableSuccess = true;
            }
            catch (Exception exc)
            {
                _numTablePollFailures++;
                if (!_pollTableSuccess && _numTablePollFailures >= FailureTolerance * NumTables)
                {
                    //All tables have failed, exit collector
                    Logger.Error(exc, "Failed to process table {0} for system {1} #{2}. Failure tolerance exceeded. Rethrowing...",
                                 tableName, System.name, System.id);
                    throw;
                }
                Logger.Warn(exc, "Unable to delta extract table {0} on ID column {1} for system {2} #{3}",
                        tableName, idColumnName, System.name, System.id);
            }
        }

        ///<summary>
        /// Delta extract based on date column
        ///</summary>
        private void DeltaExtractOnDate(ZipDocumentWriter writer, DeltaTable delta)
        {
            // Progress is UTC milliseconds. It is turned into the database's local time unless the
            // column is UTC, compared strictly (greater for Forward, smaller for Backward), and
            // the last fetched row's date becomes the new progress.
            string tableName = delta.TableName;
            string dateColumnName = delta.DeltaColumnName;
            try
            {
                if (string.IsNullOrEmpty(dateColumnName))
                {
                    Logger.Error("Attempted to perform delta processing on table {0} with null or empty dateColumnName for system {1} #{2}. Exiting...",
                            tableName, System.name, System.id);
                    return;
                }

                string progress;
                long startTimeMilliSec;
                var startTime = _pollStartDate;
                // A UTC column, or any column of a UTC table, skips zone conversion in both
                // directions.
                bool dbIsUtc = IsUtcColumn(tableName, dateColumnName);

                try
                {
                    if (_metadata.ContainsKey(tableName) && !string.IsNullOrEmpty(_metadata[tableName]))
                    {
                        progress = _metadata[tableName];
                        startTimeMilliSec = Convert.ToInt64(progress);
                        // new DateTime from stored milliseconds has Unspecified kind, which
                        // ConvertTimeFromUtc treats as UTC. Example: stored 10:00 UTC in a UTC+2
                        // database becomes 12:00 for the query.
                        startTime = new DateTime(startTimeMilliSec*TicksPerMillisecond);
                        if (dbIsUtc)
                        {
                            startTime = DateTime.SpecifyKind(startTime, DateTimeKind.Utc);
                        }
                        else if (startTime.Ticks > DateTime.MinValue.Ticks)
                        {
                            // Only do this conversion if it's later than the minimum date, which has no zone to convert
                            startTime = TimeZoneInfo.ConvertTimeFromUtc(startTime, _dbTimeZone);
                        }
                    }
                    else
                    {
                        Logger.Warn("Unable to derive delta timestamp metadata for table key {0} for system {1} #{2}",
                        tableName, System.name, System.id);
                        // Without stored progress the poll start date is used as-is for the query
                        // and is also what gets stored if no rows arrive.
                        progress = (startTime.Ticks/TicksPerMillisecond).ToString();
                    }
                }
                catch (Exception exc)
                {
                    Logger.Warn(exc, "Error in extracting start DateTime for table {0}", tableName);
                    startTime = _pollStartDate;
                    progress = (startTime.Ticks/TicksPerMillisecond).ToString();
                }

                if (_remainingDeltaRows > 0)
                {
                    // Strict comparison, unlike the inclusive ID case, because the stored value is
                    // the last row's own date rather than one step past it.
                    var operatorToUse = CollectorDirection == CollectorDirection.Backward
                                            ? RelationalOperator.Smaller
                                            : RelationalOperator.Greater;
                    // The date is turned into SQL text with the subclass's DateTimeFormat.
                    var expressions = new DeltaCustom(new[] { new DeltaCustom.Expression(new Identifier(dateColumnName), operatorToUse, startTime) })
                                        .SetDateTimeFormat(DateTimeFormat)
                                        .ApplyFormats();
                    DataTable deltaDataTable = SelectDeltaOnCustomExpressions(_remainingDeltaRows, tableName, expressions, dateColumnName);

                    int addedRows = deltaDataTable.Rows.Count;
                    if (addedRows > 0) // Dump data in file and fetch min DateTime for next cycle
                    {
                        try
                        {
                            // The last row's value is taken as the new start, then stored as UTC.
                            // Example: 12:00 in a UTC+2 zone is stored as 10:00 UTC milliseconds,
                            // which the next poll turns back into 12:00.
                            startTime = Convert.ToDateTime(deltaDataTable.Rows[addedRows - 1][dateColumnName]);
                            var startTimeUtc = dbIsUtc ? DateTime.SpecifyKind(startTime, DateTimeKind.Utc) : TimeZoneInfo.ConvertTimeToUtc(startTime, _dbTimeZone);
                            progress = (startTimeUtc.Ticks/TicksPerMillisecond).ToString();
                        }
                        catch (Exception exc)
                        {
                            Logger.Warn(exc, "Could not process new startDateTime on table {0}", tableName);
                        }
                    }
                    AppendTableDataToXmlDoc(writer, deltaDataTable);
                    _remainingDeltaRows = Math.Max(_remainingDeltaRows - addedRows, 0);
                }
                // Written even when the query was skipped, so the entry exists for the next
                // upload's metadata.
                _metadata[tableName] = progress;
                _pollTableSuccess = true;
            }
            catch (Exception exc)
            {
                _numTablePollFailures++;
                if (!_pollTableSuccess && _numTablePollFailures >= FailureTolerance * NumTables)
                {
                    //All tables have failed, exit collector
                    Logger.Error(exc, "Failed to process table {0} for system {1} #{2}. Failure tolerance exceeded. Rethrowing...",
                                 tableName, System.name, System.id);
                    throw;
                }
                Logger.Warn(exc, "Unable to delta extract table {0} on date column {1} for system {2} #{3}",
                        tableName, dateColumnName, System.name, System.id);
            }
        }

        ///<summary>
        /// Delta extract based on row increments and date
        ///</summary>
        private void DeltaExtractOnDateAndId(ZipDocumentWriter writer, DeltaTable deltaDateAndId)
        {
            string tableName = deltaDateAndId.TableName;
            // Only the whole string is trimmed; the parts are not, so "Modified; Id" yields the ID
            // column " Id" with a leading space.
            string[] colArray = deltaDateAndId.DeltaColumnName.Trim().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            string dateColumnName = string.Empty;
            string idColumnName = string.Empty;
            
            try
            {
                // Anything but exactly two parts returns before any progress or success is
                // recorded.
                if (colArray.Length != 2)
                {
                    Logger.Error("Attempted to perform delta processing but didn't find required parameters. Exiting...");
                    return;
                }

                dateColumnName = colArray[0];
                idColumnName = colArray[1];

                if (string.IsNullOrEmpty(dateColumnName))
                {
                    Logger.Error("Attempted to perform delta processing on table {0} with null or empty dateColumnName for system {1}. Exiting...",
                            tableName, System.name);
                    return;
                }

                // Progress for this type is "dateMilliseconds;id" in one metadata entry.
                string[] metaData = new string[2];
                try
                {
                    if (_metadata.ContainsKey(tableName) && !string.IsNullOrEmpty(_metadata[tableName]))
                    {
                        // Missing parts become null through ElementAtOrDefault, and
                        // Convert.ToInt64 of a null string is 0. So "63713433600000" with no ID
                        // part resumes from ID 0.
                        string[] metaArray = _metadata[tableName].Trim().Split(';');
                        for (byte i = 0; i < metaData.Length; i++)
                        {
                            metaData[i] = metaArray.ElementAtOrDefault(i);
                        }
                    }
                    else
                    {
                        // Without stored progress both parts come from the poll defaults, written
                        // with the invariant culture.
                        metaData = new[] { (_pollStartDate.Ticks / TicksPerMillisecond).ToString(CultureInfo.InvariantCulture), _deltaPollId.ToString(CultureInfo.InvariantCulture) };
                    }
                }
                catch (Exception exc)
                {
                    Logger.Warn(exc, "Error in extracting metadata(datetime,int) for table {0}", tableName);
                    metaData = new[] { (_pollStartDate.Ticks / TicksPerMillisecond).ToString(CultureInfo.InvariantCulture), _deltaPollId.ToString(CultureInfo.InvariantCulture) };
                }
                
                // Initialize with default values if incorrect data is return from 
                DateTime startDateTime = _pollStartDate;
                // These defaults remain only if parsing below fails before each is reassigned.
                long startId = _deltaPollId;

                bool dbIsUtc = IsUtcColumn(tableName, dateColumnName);

                // Both values are parsed in one try: if the date part fails the ID also keeps its
                // default, but if only the ID fails the parsed date is kept.
                try
                {
                    long t = Convert.ToInt64(metaData[0]);
                    startDateTime = new DateTime(t * TicksPerMillisecond);
                    if (dbIsUtc)
                    {
                        startDateTime = DateTime.SpecifyKind(startDateTime, DateTimeKind.Utc);
                    }
                    else if (startDateTime.Ticks > DateTime.MinValue.Ticks)
                    {
                        // Only do this conversion if it's later than the minimum date, which has no zone to convert
                        startDateTime = TimeZoneInfo.ConvertTimeFromUtc(startDateTime, _dbTimeZone);
                    }
                    startId = Convert.ToInt64(metaData[1]);
                }
                catch (Exception exc)
                {
                    Logger.Warn(exc, "The error appeared during metadata extraction for table {0}", tableName);
                }

                if (_remainingDeltaRows > 0)
                {
                    // Both conditions use the same strict operator, so the stored ID row itself is
                    // not fetched again.
                    var operatorToUse = CollectorDirection == CollectorDirection.Backward
                                            ? RelationalOperator.Smaller
                                            : RelationalOperator.Greater;
                    // The date and id conditions are joined with OR, so a row qualifies if either
                    // value is past its stored point. Rows are ordered by the id column; the new
                    // values are set from the fetched rows below.
                    var expressions = new DeltaCustom(new[] { new DeltaCustom.Expression(new Identifier(dateColumnName), operatorToUse, startDateTime),
                                                      new DeltaCustom.Expression(ConditionalOperator.Or),
                                                      new DeltaCustom.Expression(new Identifier(idColumnName), operatorToUse, startId) })
                                        .SetDateTimeFormat(DateTimeFormat)
                                        .ApplyFormats();
                    // Ordered by the ID column and limited to the remaining budget, so the last
                    // row carries the ID the progress resumes from.
                    DataTable deltaDataTable = SelectDeltaOnCustomExpressions(_remainingDeltaRows, tableName, expressions, idColumnName);

                    int addedRows = deltaDataTable.Rows.Count;
                    if (addedRows > 0) // Dump data in file and fetch both updated values and append to modified meta data array
                    {
                        try
                        {
                            // Forward keeps the latest date seen, so a row modified later than the
                            // highest id is not fetched again; backward keeps the last row's date.
                            startDateTime = CollectorDirection == CollectorDirection.Backward
                                ? Convert.ToDateTime(deltaDataTable.Rows[addedRows - 1][dateColumnName])
                                : deltaDataTable.Rows.Cast<DataRow>()
                                    .Where(r => !Convert.IsDBNull(r[dateColumnName]))
                                    .Select(r => Convert.ToDateTime(r[dateColumnName]))
                                    .Concat(new[] { startDateTime })
                                    .Max();
                            // The chosen date is stored as UTC milliseconds, as in the plain date
                            // extract.
                            var startDateTimeUtc = dbIsUtc ? DateTime.SpecifyKind(startDateTime, DateTimeKind.Utc) : TimeZoneInfo.ConvertTimeToUtc(startDateTime, _dbTimeZone);
                            metaData[0] = (startDateTimeUtc.Ticks/TicksPerMillisecond).ToString();

                            // If this conversion throws, the date part already set in metaData
                            // stays updated while the ID part keeps its old value.
                            var lastId = Convert.ToInt64(deltaDataTable.Rows[addedRows - 1][idColumnName]);
                            // Forward never moves the id back, as a batch of modified rows alone
                            // can end on a low id.
                            startId = CollectorDirection == CollectorDirection.Backward ? lastId : Math.Max(startId, lastId);
                            metaData[1] = startId.ToString();
                        }
                        catch (Exception exc)
                        {
                            Logger.Warn(exc, "Could not process new startDateTime on table {0}", tableName);
                        }
                    }
                    AppendTableDataToXmlDoc(writer, deltaDataTable);
                    _remainingDeltaRows = Math.Max(_remainingDeltaRows - addedRows, 0);
                }
                // Both parts are joined back into one entry, so partial updates from the catch
                // above are preserved.
                _metadata[tableName] = string.Join(";", metaData);
                _pollTableSuccess = true;
            }
            catch (Exception exc)
            {
                _numTablePollFailures++;
                if (!_pollTableSuccess && _numTablePollFailures >= FailureTolerance * NumTables)
                {
                    //All tables have failed, exit collector
                    Logger.Error(exc, "Failed to process table {0} for system {1} #{2}. Failure tolerance exceeded. Rethrowing...",
                                 tableName, System.name, System.id);
                    throw;
                }
                Logger.Warn(exc, "Unable to delta extract table {0} on date {1} and id {2} columns for system {3} #{4}",
                        tableName, dateColumnName, idColumnName, System.name, System.id);
            }
        }

        ///<summary>
        /// Delta extract based on date column expression
        ///</summary>
        private void DeltaExtractOnDateExpression(ZipDocumentWriter writer, DeltaTable delta)
        {
            // The alias names the column the query returns for the expression; the date progress
            // works like DeltaExtractOnDate, but the query comes from SelectDeltaOnDateExpression
            // and the helper column is dropped before writing.
            string tableName = delta.TableName;
            string dateColumnAlias = delta.DeltaColumnName; 
            string dateColumnExpr = delta.DeltaColumnExpr;
            bool exprDateIsUtc = delta.DeltaExprIsUtc;
            try
            {
                if (string.IsNullOrEmpty(dateColumnExpr) || string.IsNullOrEmpty(dateColumnAlias))
                {
                    Logger.Error("Attempted to perform delta processing on table {0} with null or empty column data for system {1} #{2}. Exiting...",
                            tableName, System.name, System.id);
                    return;
                }

                string progress;
                long startTimeMilliSec;
                var startDateTime = _pollStartDate;
                // Only the whole-table flag or the table's expression flag make the result UTC;
                // per-column UTC lists are not consulted for the expression.
                bool resultIsUtc = _utcTables.Contains(tableName) ? true : exprDateIsUtc;

                try
                {
                    if (_metadata.ContainsKey(tableName) && !string.IsNullOrEmpty(_metadata[tableName]))
                    {
                        progress = _metadata[tableName];
                        startTimeMilliSec = Convert.ToInt64(progress);
                        startDateTime = new DateTime(startTimeMilliSec * TicksPerMillisecond);
                        if (resultIsUtc)
                        {
                            startDateTime = DateTime.SpecifyKind(startDateTime, DateTimeKind.Utc);
                        }
                        else if (startDateTime.Ticks > DateTime.MinValue.Ticks)
                        {
                            // Only do this conversion if it's later than the minimum date, which has no zone to convert
                            startDateTime = TimeZoneInfo.ConvertTimeFromUtc(startDateTime, _dbTimeZone);
                        }
                    }
                    else
                    {
                        Logger.Warn("Unable to derive delta timestamp metadata for table key {0} for system {1} #{2}",
                        tableName, System.name, System.id);
                        startDateTime = _pollStartDate;
                        progress = (startDateTime.Ticks/TicksPerMillisecond).ToString();
                    }
                }
                catch (Exception exc)
                {
                    Logger.Warn(exc, "Error in extracting start DateTime for table {0}", tableName);
                    startDateTime = _pollStartDate;
                    progress = (startDateTime.Ticks/TicksPerMillisecond).ToString();
                }

                if (_remainingDeltaRows > 0)
                {
                    // The subclass builds this query from the expression and alias, with the
                    // remaining budget as the row limit.
                    DataTable deltaDataTable = SelectDeltaOnDateExpression(_remainingDeltaRows, tableName, dateColumnAlias, dateColumnExpr, startDateTime);

                    int addedRows = deltaDataTable.Rows.Count;
                    if (addedRows > 0) // Dump data in file and fetch min DateTime for next cycle
                    {
                        try
                        {
                            // The new progress is read from the alias column before that column is
                            // removed below.
                            startDateTime = Convert.ToDateTime(deltaDataTable.Rows[addedRows-1][dateColumnAlias]);
                            var startDateTimeUtc = resultIsUtc ? DateTime.SpecifyKind(startDateTime, DateTimeKind.Utc) : TimeZoneInfo.ConvertTimeToUtc(startDateTime, _dbTimeZone);
                            progress = (startDateTimeUtc.Ticks/TicksPerMillisecond).ToString();
                        }
                        catch (Exception exc)
                        {
                            Logger.Warn(exc, "Could not process new startDateTime on table {0}", tableName);
                        }
                    }

                    // The alias column is removed only when present and removable, so the uploaded
                    // rows carry just the table's real columns.
                    if (deltaDataTable.Columns.Contains(dateColumnAlias) &&
                        deltaDataTable.Columns.CanRemove(deltaDataTable.Columns[dateColumnAlias]))
                    {
                        deltaDataTable.Columns.Remove(dateColumnAlias);
                    }

                    AppendTableDataToXmlDoc(writer, deltaDataTable);
                    _remainingDeltaRows = Math.Max(_remainingDeltaRows - addedRows, 0);
                }
                _metadata[tableName] = progress;
                // Written even with zero rows, keeping the start for the next pass or poll.
                _pollTableSuccess = true;
            }
            catch (Exception exc)
            {
                _numTablePollFailures++;
                if (!_pollTableSuccess && _numTablePollFailures >= FailureTolerance * NumTables)
                {
                    //All tables have failed, exit collector
                    Logger.Error("Failed to process table {0} for system {1} #{2}. Failure tolerance exceeded. Rethrowing...",
                                 tableName, System.name, System.id);
                    throw;
                }
                // Only the final warning carries the exception; the rethrow path above logs
                // without it.
                Logger.Warn(exc, "Unable to delta extract table {0} on date column alias {1} for system {2} #{3}",
                        tableName, dateColumnAlias, System.name, System.id);
            }
        }

        ///<summary>
        /// Cleans stale delta metadata that we no longer need
        ///</summary>
        private void CleanMetadata()
        {
            // Collects every table name used by any delta set, across all four delta kinds.
            var deltaTablesNeeded = new HashSet<string>();
            foreach (DeltaFetchTableSet deltaFetchSet in _deltaFetchTableSets.Values)
            {
                foreach (DeltaTable delta in deltaFetchSet.DeltaTablesById)
                {
                    deltaTablesNeeded.Add(delta.TableName);
                }
                foreach (DeltaTable delta in deltaFetchSet.DeltaTablesByDate)
                {
                    deltaTablesNeeded.Add(delta.TableName);
                }
                foreach (DeltaTable delta in deltaFetchSet.DeltaTablesByDateExpr)
                {
                    deltaTablesNeeded.Add(delta.TableName);
                }
                foreach (DeltaTable delta in deltaFetchSet.DeltaTablesByDateAndId)
                {
                    deltaTablesNeeded.Add(delta.TableName);
                }
            }

            // Keys are copied to a list first because entries are removed while iterating; the
            // backward flag survives even though no table has its name.
            foreach (string key in _metadata.Keys.ToList())
            {
                if (!deltaTablesNeeded.Contains(key) &&
                    key != MetaData_IsBackwardComplete)
                {
                    _metadata.Remove(key);
                }
            }

            foreach (string tableName in deltaTablesNeeded)
            {
                if (!_metadata.ContainsKey(tableName))
                {
                    // Tables without progress get a null entry, which the extractors treat the
                    // same as a missing entry through their IsNullOrEmpty checks.
                    _metadata[tableName] = null;
                }
            }
        }

        ///<summary>
        /// Writes DataTable into current XmlDocument
        ///</summary>
        private void AppendTableDataToXmlDoc(ZipDocumentWriter writer, DataTable table)
        {
            // Builds a table element with a row element per DataRow and one child per column named
            // after the column. Column names must be valid XML names or CreateElement throws,
            // which the extractor counts as a table failure.
            var tableNode = _xdoc.CreateElement("table");
            tableNode.SetAttribute("name", table.TableName);

            foreach (DataRow row in table.Rows)
            {
                var rowNode = _xdoc.CreateElement("row");
                foreach (DataColumn column in table.Columns)
                {
                    XmlElement elem = _xdoc.CreateElement(column.ColumnName);
                    object obj = row[column];

                    string val;
                    // DateTime columns are matched by their declared type, so a DBNull in one
                    // gives an empty string rather than reaching the cast.
                    if (column.DataType != null &&
                        column.DataType.FullName != null &&
                        column.DataType.FullName.Equals("System.DateTime"))
                    {
                        if (Convert.IsDBNull(obj))
                        {
                            val = obj.ToString();
                        }
                        else
                        {
                            var parsedDate = (DateTime)obj;

                            // UTC columns get a timeZone="UTC" attribute and a round-trip string
                            // ending in Z, with no zone conversion.
                            if (IsUtcColumn(table.TableName, column.ColumnName))
                            {
                                var timeZoneAttribute = _xdoc.CreateAttribute("timeZone");
                                timeZoneAttribute.Value = "UTC";
                                elem.Attributes.Append(timeZoneAttribute);

                                var utcDate = DateTime.SpecifyKind(parsedDate, DateTimeKind.Utc);
                                val = utcDate.ToString("o");
                            }
                            else
                            {
                                // ConvertTimeToUtc throws for a time that falls in a skipped
                                // daylight-saving gap, so such values are flagged invalidDateTime
                                // and written unconverted, without an offset.
                                if (_dbTimeZone.IsInvalidTime(parsedDate))
                                {
                                    Logger.Error("System:{0}, Table:{1}, Column:{2} observed time {3}, which is invalid for DB time zone {4}", System.name, table.TableName, column.ColumnName, parsedDate.ToString("o"), _dbTimeZone.DisplayName);
                                    XmlAttribute invalidDateFlagAttribute = _xdoc.CreateAttribute("invalidDateTime");
                                    invalidDateFlagAttribute.Value = "true";
                                    elem.Attributes.Append(invalidDateFlagAttribute);
                                    val = parsedDate.ToString("o");
                                }
                                else
                                {
                                    // Converts the database's wall-clock time to UTC, so the value
                                    // written is UTC.
                                    DateTime utcDate = TimeZoneInfo.ConvertTimeToUtc(parsedDate, _dbTimeZone);
                                    val = utcDate.ToString("o");
                                }
                            }
                        }
                    }
                    else if (obj is Double)
                    {
                        // Invariant culture keeps '.' as the decimal separator, e.g. 1.5 is
                        // written as "1.5" on any machine culture.
                        val = ((double)obj).ToString(CultureInfo.InvariantCulture);
                    }
                    else if (obj is float)
                    {
                        val = ((float)obj).ToString(CultureInfo.InvariantCulture);
                    }
                    else if (obj is decimal)
                    {
                        val = ((decimal)obj).ToString(CultureInfo.InvariantCulture);
                    }
                    else if (obj is byte[])
                    {
                        // Binary values become uppercase hex with the dashes removed, e.g. bytes
                        // 0x0A, 0xFF give "0AFF".
                        var bytes = (byte[])obj;
                        var x = BitConverter.ToString(bytes);
                        val = x.Replace("-", "");
                    }
                    else
                    {
                        // All other values use ToString, so DBNull in a non-date column also gives
                        // an empty string.
                        val = obj.ToString();
                    }

                    elem.InnerText = val;
                    rowNode.AppendChild(elem);
                }
                tableNode.AppendChild(rowNode);
            }
            // Each table is appended to the writer as its own element, so one document holds all
            // tables of a pass.
            writer.Append(tableNode);
        }

        // Gets DB settings by passed index
        protected DbConnectionSettings GetDbSettings(FetchTableSet dataSet)
        {
            // Port falls back to the default PortNumber key for both the indexed and the default
            // settings.
            string defaultPort = ConnInfo.ContainsKey(ConnInfoKeyPortNumber)
                                     ? ConnInfo[ConnInfoKeyPortNumber]
                                     : null;

            // First check if a specific DbSettings index is set for current fetch table set and 
            // if it's more than 0, otherwise return default settings
            if (dataSet != null)
            {
                // A set without dbSpecIndex uses index 0, which always selects the default
                // settings.
                int index = dataSet.DbSpecIndex ?? 0;

                // Then check if connection info contains custom DB settings with passed index, if exists - return them
                int count = DbConnectionSettings.GetCustomDbSettingsCount(ConnInfo, ConnInfoKeyDbName);
                // Indexed settings are used only when the index is positive and the connection
                // info reports at least one custom group; otherwise the defaults apply.
                if (index > 0 && count > 0)
                {
                    // The format check result is passed with the index to DbConnectionKeys, which
                    // gives the key names read below.
                    var oldFormat = DbConnectionSettings.IsDataInOldFormat(ConnInfo, "DatabaseName2",
                                                                           "secondaryDatabaseName");
                    var keys = new DbConnectionKeys(index, oldFormat);
                    var dbSettings = new DbConnectionSettings
                                         {
                                             Host = ConnInfo.ContainsKey(keys.Host) ? ConnInfo[keys.Host] : System.host,
                                             Port =
                                                 ConnInfo.ContainsKey(keys.Port) ? ConnInfo[keys.Port] : defaultPort
                                         };

                    string dbName = ConnInfo.ContainsKey(keys.DatabaseName) ? ConnInfo[keys.DatabaseName] : null;
                    // An empty or missing indexed name falls back to the constructor's default for
                    // that index, and stays null if none exists.
                    if (string.IsNullOrEmpty(dbName))
                        _defaultDbNames.TryGetValue(index, out dbName);
                    dbSettings.DatabaseName = dbName;

                    // Credentials are set only when the indexed username key exists; the password
                    // key is then read by indexer and throws if absent. Without a username key
                    // both credentials stay unset.
                    if (ConnInfo.ContainsKey(keys.Username))
                    {
                        dbSettings.Username = ConnInfo[keys.Username];

                        // Password is encrypted with SimpleCipher using username as a salt, so we need to decrypt it
                        PwdCipher simpleCipher = CipherFactory.Create("SimpleCipher", dbSettings.Username);
                        string pwd = ConnInfo[keys.Password];
                        dbSettings.Password = simpleCipher.Decrypt(pwd);
                    }
                    // Indexed settings are returned here; the default settings below never read
                    // indexed keys.
                    return dbSettings;
                }                
            }

            // Otherwise return default settings
            return new DbConnectionSettings
                       {
                           Host = System.host, 
                           Port = defaultPort,
                           DatabaseName = ConnInfo.ContainsKey(ConnInfoKeyDbName) && !string.IsNullOrEmpty(ConnInfo[ConnInfoKeyDbName]) 
                                    ? ConnInfo[ConnInfoKeyDbName] 
                                    : _defaultDbNames[1],
                           Username = System.username,
                           Password = System.password
                       };
        }
    }
}
