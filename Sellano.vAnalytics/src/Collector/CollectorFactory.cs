/*
 * Builds DataCollector instances for monitored systems and runs connection tests through them. The
 * static constructor scans this assembly by reflection for collector classes, and that list is the
 * registry used when a system type has no hard-coded case. CheckAdditionalCollectors rebuilds the
 * registry from the builtin list and then loads extra assemblies from the same directory.
 * Collectors found there replace existing ones for the same system type. CreateCollectorsForSystem
 * and TestConnectionToSystem each choose fixed collector classes for some type strings and fall
 * back to the registry otherwise. Two collector types are also served as lazily created shared
 * instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NLog;
using Sellano.Common;
using Sellano.vAnalytics.Utils;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.Collector
{
    static class CollectorFactory
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        // factory creates collectors via reflection - when it finds a non-abstract child
        // of the DataCollector class with a constructor taking a ViSystem, it registers it
        // so that an instance can be created for the matching system type

        // because the factory keeps creating new instances when needed, several collectors
        // operate as a singleton - with a special method for retrieving the singleton

        private static CustomDataCollector _customDataCollector;
        /// <summary>
        /// Null until GetSingletonCollector first asks for AppsDataCollector; the same instance is
        /// returned after that, as with _customDataCollector.
        /// </summary>
        private static AppsDataCollector _appsDataCollector;

        /// <summary>
        /// Filled once during type initialization and only copied afterwards, so ResetCollectors
        /// can always return to the builtin set.
        /// </summary>
        private static readonly List<CollectorInfo> BuiltinCollectors;
        /// <summary>
        /// Active registry read by the default branch of CreateCollectorsForSystem; ResetCollectors
        /// replaces it wholesale and LoadCollectorAssembly edits it in place.
        /// </summary>
        private static List<CollectorInfo> _collectors;

        static CollectorFactory()
        {
            var asm = Assembly.GetExecutingAssembly();
            BuiltinCollectors = FindCollectors(asm);
            // Copying keeps later additions and removals from touching BuiltinCollectors.
            _collectors = new List<CollectorInfo>(BuiltinCollectors);
        }

        public static void CheckAdditionalCollectors(string assemblyNames)
        {
            // Resetting first means each call yields the builtin set plus only the assemblies
            // named now; a null or empty argument leaves just the builtin collectors.
            ResetCollectors();
            if (!String.IsNullOrEmpty(assemblyNames))
            {
                // Comma and space are separate split characters and empty pieces are dropped, so
                // "Foo, Bar" gives ["Foo", "Bar"].
                var names = assemblyNames.Split(", ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                AddCustomCollectors(names);
            }
        }

        private static void ResetCollectors()
        {
            // Any previously loaded custom collectors are dropped, builtin are retained
            _collectors = new List<CollectorInfo>(BuiltinCollectors);
        }

        private static void AddCustomCollectors(string[] assemblyNames)
        {
            if (assemblyNames == null || assemblyNames.Length <= 0)
            {
                return;
            }

            foreach (string assemblyName in assemblyNames)
            {
                // Assemblies are processed in the given order, so a later assembly replaces an
                // earlier one's collectors for a shared system type.
                LoadCollectorAssembly(assemblyName);
            }
        }

        /// <summary>
        /// The name is resolved as "&lt;name&gt;.dll" in the directory of the executing assembly. A
        /// missing file or a load or reflection error is logged and swallowed, so the remaining
        /// assemblies are still tried.
        /// </summary>
        private static void LoadCollectorAssembly(string assemblyName)
        {
            try
            {
                // load custom system info modules
                string assemblyLocation = Assembly.GetExecutingAssembly().Location;
                string assemblyDirectory = Path.GetDirectoryName(assemblyLocation);
                string assemblyPath = Path.Combine(assemblyDirectory, assemblyName + ".dll");
                Logger.Trace("Looking for assembly file: {0}", assemblyPath);
                Assembly assembly = Assembly.LoadFrom(assemblyPath);
                Logger.Debug("Assembly found: {0}", assemblyPath);

                var foundCollectors = FindCollectors(assembly);
                Logger.Debug("{0} collectors found in {1}", foundCollectors.Count, assemblyPath);

                // collectors found for a system type replace any existing collectors of that system type
                foreach (string systemType in foundCollectors.Select(r => r.SystemType).Distinct())
                {
                    // Replacement is per system type: if the registry holds two collectors for "X"
                    // and the assembly supplies one, both old ones go and the new one is added.
                    // Types the assembly does not mention keep their current collectors.
                    IEnumerable<CollectorInfo> discovered = foundCollectors.Where(r => r.SystemType == systemType);
                    if (_collectors.Any(r => r.SystemType == systemType))
                    {
                        _collectors.RemoveAll(r => r.SystemType == systemType);
                    }
                    _collectors.AddRange(discovered);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Collector loading error for {0}", assemblyName);
            }
        }

        /// <summary>
        /// A type qualifies only if it derives from DataCollector, is not abstract, and has an
        /// instance constructor taking exactly one ViSystem, public or not. Other types are skipped
        /// without logging. An error while checking one type is logged and the scan continues.
        /// </summary>
        private static List<CollectorInfo> FindCollectors(Assembly assembly)
        {
            var collectorInfos = new List<CollectorInfo>();
            // An exception from GetTypes itself is outside the per-type try and reaches the
            // caller; LoadCollectorAssembly catches it there.
            foreach (Type type in assembly.GetTypes())
            {
                try
                {
                    if (!type.IsSubclassOf(typeof(DataCollector)) || type.IsAbstract)
                    {
                        continue;
                    }

                    Type[] types = { typeof(ViSystem) };
                    var ctor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, types, null);
                    if (ctor != null)
                    {
                        var info = new CollectorInfo(ctor);
                        collectorInfos.Add(info);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Collector implementation error: {0}", type);
                }
            }

            return collectorInfos;
        }

        /// <summary>
        /// Only CustomDataCollector and AppsDataCollector are supported, each created once with its
        /// parameterless constructor on first request. Any other type, including null, throws
        /// ArgumentException.
        /// </summary>
        public static DataCollector GetSingletonCollector(Type collectorType)
        {
            if (collectorType == typeof(CustomDataCollector))
            {
                return _customDataCollector ?? (_customDataCollector = new CustomDataCollector());
            }

            if (collectorType == typeof(AppsDataCollector))
            {
                return _appsDataCollector ?? (_appsDataCollector = new AppsDataCollector());
            }

            throw new ArgumentException(string.Format("Attempted to retrieve singleton collector of type {0}",
                collectorType == null ? "null" : collectorType.ToString()));

        }

        /// <summary>
        /// Throws on a null system. Otherwise the logging context is set to system.id for the
        /// duration of the call and restored in the finally block, even when a constructor throws.
        /// </summary>
        public static List<DataCollector> CreateCollectorsForSystem(ViSystem system)
        {
            // prepend the system context to all logging while creating collectors
            if (system == null)
            {
                throw new ArgumentNullException("system");
            }
            var existingContext = ServerLoggingTarget.CurrentContext;
            try
            {
                ServerLoggingTarget.CurrentContext = system.id;

                Logger.Debug("Creating collector instances for {0} #{1}", system.name, system.id);
                var collectors = new List<DataCollector>();
                // Some systems don't fit the usual pattern and need specific collectors,
                // e.g. a System with two physical components that need a pair of DataCollectors
                switch (system.type)
                {
                    // VCS and VCSX share one pair of collectors, status and history, both built on
                    // the same system object.
                    case "VCS":
                    case "VCSX":
                        // Should have both history and status
                        collectors.Add(new VcsStatusCollector(system));
                        collectors.Add(new VcsHistoryCollector(system));
                        break;
                    case "TMS":
                        collectors.Add(new TmsDataCollector(system));
                        break;
                    case "TPE":
                        collectors.Add(new TmsProvisioningCollector(system));
                        break;
                    // The data collector gets the copy with the secondary database credentials,
                    // and the configuration collector gets a plain copy.
                    case "TCS":
                        // data and configuration come from two different system components
                        collectors.Add(new TcsDataCollector(DbSystemFromCombinedSystem(system)));
                        collectors.Add(new TcsCfgDataCollector(ApiSystemFromCombinedSystem(system)));
                        break;
                    case "VIDYO":
                        // API and CDR come from two different system components
                        collectors.Add(new VidyoDataCollector(ApiSystemFromCombinedSystem(system)));
                        collectors.Add(new VidyoCdrDataCollector(DbSystemFromCombinedSystem(system)));
                        break;
                    // Filters the registry by exact type string and calls Create on each match,
                    // dropping null results. A type with no registered collector yields an empty
                    // list rather than an error.
                    default:
                        // Usually a single collector is found per type
                        collectors.AddRange(from c in _collectors
                                            where c.SystemType == system.type
                                            select c.Create(system)
                                                into collector
                                                where collector != null
                                                select collector
                                );
                        break;
                }

                return collectors;
            }
            finally
            {
                // Restore the previous context 
                ServerLoggingTarget.CurrentContext = existingContext;
            }
        }

        /// <summary>
        /// Decomposes connInfo into key/value pairs and lets Username2, Password2 and Host2
        /// override the copy's fields; absent keys keep the original values. The username override
        /// must run first because the cipher is keyed with copy.username. If Username2 is absent,
        /// the primary username is the key.
        /// </summary>
        private static ViSystem DbSystemFromCombinedSystem(ViSystem system)
        {
            // Work on a copy so the original system is not modified
            ViSystem copy = new ViSystem(system);
            var dict = StringDataUtil.DecomposeData(copy.connInfo);
            if (dict.ContainsKey("Username2"))
            {
                copy.username = dict["Username2"];
            }
            if (dict.ContainsKey("Password2"))
            {
                copy.password = dict["Password2"];
                PwdCipher cipher = CipherFactory.Create("SimpleCipher", copy.username);
                copy.password = cipher.Decrypt(copy.password);
            }

            if (dict.ContainsKey("Host2"))
            {
                copy.host = dict["Host2"];
            }
            return copy;
        }

        /// <summary>
        /// Returns an unchanged copy so the API-side collector never shares an object with the
        /// database-side copy.
        /// </summary>
        private static ViSystem ApiSystemFromCombinedSystem(ViSystem system)
        {
            return new ViSystem(system);
        }

        /// <summary>
        /// A null system yields a failed status instead of an exception. testType is only consulted
        /// for TCS and VIDYO; every other type ignores it.
        /// </summary>
        public static TestConnectionStatus TestConnectionToSystem(ViSystem system, TestTypes testType = TestTypes.All)
        {

            if (system == null)
            {
                return new TestConnectionStatus(false, "Cannot test connection to null system");
            }

            // Since each system type is responsible for its own status messages, try those first
            switch (system.type)
            {
                // MCU has no case in CreateCollectorsForSystem, so collection goes through the
                // registry while testing always uses this fixed pair.
                case "MCU":
                    // Two collectors for one system type, since two APIs are involved
                    return TestConnectionStatus.OverallStatus(new McuStatusCollector(system).DoTestConnection(),
                                                new McuCdrLogCollector(system).DoTestConnection());

                case "VCS":
                case "VCSX":
                    return new VcsStatusCollector(system).DoTestConnection();

                case "TMS":
                    return new TmsDataCollector(system).DoTestConnection();

                case "TPE":
                    return new TmsProvisioningCollector(system).DoTestConnection();

                case "ISDN":
                    return new IsdnCdrLogCollector(system).DoTestConnection();

                case "CTPS":
                    return new CtpsStatusCollector(system).DoTestConnection();

                case "CUCM":
                    return TestConnectionStatus.OverallStatus(new CucmDataCollector(system).DoTestConnection(),
                                             new CucmCdrLogCollector(system).DoTestConnection());

                // Both copies are built before testType is checked, so Password2 is decrypted even
                // when only the API side is tested.
                case "TCS":
                    ViSystem apiSystem = ApiSystemFromCombinedSystem(system);
                    ViSystem dbSystem = DbSystemFromCombinedSystem(system);
                    if (testType == TestTypes.ApiOnly)
                    {
                        return new TcsCfgDataCollector(apiSystem).DoTestConnection();
                    }
                    if (testType == TestTypes.DataOnly)
                    {
                        return new TcsDataCollector(dbSystem).DoTestConnection();
                    }
                    return TestConnectionStatus.OverallStatus(new TcsCfgDataCollector(apiSystem).DoTestConnection(),
                                              new TcsDataCollector(dbSystem).DoTestConnection());

                case "DMA":
                    return new DmaDataCollector(system).DoTestConnection();

                case "RPRM":
                    return new RprmDataCollector(system).DoTestConnection();

                case "VIDYO":
                    apiSystem = ApiSystemFromCombinedSystem(system);
                    dbSystem = DbSystemFromCombinedSystem(system);
                    if (testType == TestTypes.ApiOnly)
                    {
                        return new VidyoDataCollector(apiSystem).DoTestConnection();
                    }
                    if (testType == TestTypes.DataOnly)
                    {
                        return new VidyoCdrDataCollector(dbSystem).DoTestConnection();
                    }
                    return TestConnectionStatus.OverallStatus(new VidyoCdrDataCollector(dbSystem).DoTestConnection(),
                                              new VidyoDataCollector(apiSystem).DoTestConnection());

                case "LYNC":
                    return TestConnectionStatus.OverallStatus(new LyncDataCollector(system).DoTestConnection(),
                                              new LyncQoeDataCollector(system).DoTestConnection());

                case "PEXIP":
                    return new PexipStatusCollector(system).DoTestConnection();

                case "WEBEX":
                    return new WebexDataCollector(system).DoTestConnection();

                case "EXCHG":
                    return TestConnectionStatus.OverallStatus(new ExchgRoomsSyncCollector(system).DoTestConnection(),
                                                             new ExchgCalendarLogCollector(system).DoTestConnection());

                case "BJN":
                    return new BjnStatusDataCollector(system).DoTestConnection();

                // Types without a case here, including MCU-like pairs not listed, are tested
                // through the registry-based collectors.
                default:
                    // generic fallback: test using the DataCollectors created for the system
                    return TestSystemConnection(system); // default
            }
        }

        /// <summary>
        /// A generic implementation of system testing that iterates the datacollectors assigned to a system.
        /// Testing passes if all collectors pass their TestConnection.
        /// </summary>
        /// <param name="system"></param>
        /// <returns></returns>
        private static TestConnectionStatus TestSystemConnection(ViSystem system)
        {
            // Uses the same creation path as data collection, so the logging context and null
            // filtering apply here too.
            var collectors = CreateCollectorsForSystem(system);
            // An empty list, for example an unknown system type, is reported as an initialization
            // failure naming the type.
            if (collectors != null && collectors.Count > 0)
            {
                foreach (var collector in collectors)
                {
                    var status = collector.DoTestConnection();
                    // Collectors are tested in list order, and those after the first failure are
                    // never tested.
                    if (!status.Status)
                    {
                        // The first one that fails causes the whole test to fail
                        return status;
                    }
                }

                // If no collectors failed - report success
                return new TestConnectionStatus(true);
            }

            return new TestConnectionStatus(false, string.Format("Collector initialization failed for type {0}", system.type));
        }

        /// <summary>
        /// Only consulted by the TCS and VIDYO cases of TestConnectionToSystem; All combines both
        /// results through TestConnectionStatus.OverallStatus.
        /// </summary>
        public enum TestTypes
        {
            All = 0, // API and data
            DataOnly, // excludes API
            ApiOnly // excludes data
        }
    }
}
