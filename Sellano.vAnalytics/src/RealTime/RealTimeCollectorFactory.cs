/*
 * Scans the executing assembly once, when the factory type is first used, for concrete
 * RealTimeCollector subclasses that have an instance constructor taking a ViSystem. Each match is
 * recorded with an uppercase system-type prefix derived from its class name.
 * CreateCollectorsForSystem picks the entries whose prefix starts the system's type string,
 * invokes their constructors and drops those that failed. While it does this, the logging context
 * points at the system's id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using NLog;
using Sellano.Common;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.RealTime
{
    internal static class RealTimeCollectorFactory
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Filled once by the static constructor and only read afterwards, so every call sees the
        /// same discovered set.
        /// </summary>
        private static readonly List<RealTimeCollectorInfo> RealTimeCollectorInfos;

        static RealTimeCollectorFactory()
        {
            RealTimeCollectorInfos = FindCollectors();
        }

        private static List<RealTimeCollectorInfo> FindCollectors()
        {
            List<RealTimeCollectorInfo> infos = new List<RealTimeCollectorInfo>();

            Assembly asmReflection = Assembly.GetExecutingAssembly();
            foreach (Type type in asmReflection.GetTypes())
            {
                try
                {
                    if(type.IsSubclassOf(typeof(RealTimeCollector)) && !type.IsAbstract)
                    {
                        Type[] parms = new Type[] { typeof(ViSystem) };
                        // Matches a public or non-public constructor with exactly one ViSystem
                        // parameter; subclasses without one are skipped without logging.
                        ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, parms, null);
                        if(ctor != null)
                        {
                            infos.Add(new RealTimeCollectorInfo(ctor));
                        }
                    }
                }
                catch (Exception err)
                {
                    // A type whose inspection throws is logged and skipped, so one bad type does
                    // not stop discovery of the rest.
                    Logger.Error(err, "Real time collector implementation error: {0}", type);
                }
            }

            return infos;
        }

        public static List<RealTimeCollector> CreateCollectorsForSystem(ViSystem system)
        {
            if(system == null)
            {
                throw new ArgumentNullException("system");
            }

            object backupState = ServerLoggingTarget.CurrentContext;
            try
            {
                // Log entries written by collector constructors are tagged with this system's id;
                // the finally block puts the previous context back even if creation throws.
                ServerLoggingTarget.CurrentContext = system.id;
                // Prefix match, case-sensitive: FooBarRealTimeCollector has SystemType "FOO" and
                // is built for system types "FOO" or "FOOX", but not "foo". Nulls from failed
                // constructions are removed.
                return RealTimeCollectorInfos.Where(c => system.type.StartsWith(c.SystemType)).Select(c => c.Create(system)).Where(collector => collector != null).ToList();
            }
            finally
            {
                // restore what we found to ensure we don't break a caller
                ServerLoggingTarget.CurrentContext = backupState;
            }
        }
    }

    /// <summary>
    /// Holds one discovered collector class: its constructor, its name with any RealTimeCollector
    /// suffix removed, and the system-type prefix taken from that name.
    /// </summary>
    public class RealTimeCollectorInfo
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public string SystemType
        {
            get; private set;
        }

        public string Name
        {
            get; private set;
        }

        public Type ImplClass
        {
            get; private set;
        }

        public ConstructorInfo Constructor
        {
            get; private set;
        }

        public RealTimeCollectorInfo(ConstructorInfo ctor)
        {
            this.Constructor = ctor;
            this.ImplClass = ctor.ReflectedType;

            if (ImplClass != null)
            {
                this.Name = ImplClass.Name;
            }

            if(this.Name.EndsWith("RealTimeCollector"))
            {
                this.Name = this.Name.Remove(Name.Length - "RealTimeCollector".Length);
            }

            StringBuilder sysTypeBuilder = new StringBuilder();
            // Copies characters up to, but not including, the second uppercase letter; the first
            // character is always taken. "FooBar" gives "FOO", while an all-caps start like
            // "ABCSomething" gives only "A".
            int charType = 0;
            foreach (char c in this.Name)
            {
                if (char.IsUpper(c) && charType == 1)
                {
                    break;
                }

                charType = 1;
                sysTypeBuilder.Append(c);
            }

            this.SystemType = sysTypeBuilder.ToString().ToUpper();
        }

        public RealTimeCollector Create(ViSystem sys)
        {
            try
            {
                // Any failure, including an exception thrown inside the collector's constructor,
                // is logged and returned as null rather than propagated.
                object instance = Constructor.Invoke(new object[] { sys});
                return (RealTimeCollector)instance;
            }
            catch (Exception err)
            {
                Logger.Error(err, "Unable to create collector with constructor: {0}", Constructor);
                return null;
            }
        }
    }
}
