using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

using Sellano.vAnalytics.VAS;
using NLog;

namespace Sellano.vAnalytics.Collector
{
    /* The CollectorInfo class collects runtime information about the Collector
     * implementation such as its name, to give it a cleaner name, and a method
     * to create instantiate it, by calling its constructor                  */

    public class CollectorInfo
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly string _systemType;
        public string SystemType { get { return _systemType; } }

        private readonly string _name;
        public string Name { get { return _name; } }

        private readonly Type _implClass;
        public Type ImplClass { get { return _implClass; } }

        private readonly ConstructorInfo _constructor;
        public ConstructorInfo Constructor { get { return _constructor; } }

        public CollectorInfo(ConstructorInfo ctor)
        {
            _constructor = ctor;
            _implClass = ctor.ReflectedType;
            _name = _implClass.Name;
            // A class named exactly "Collector" leaves an empty name and system type.
            if (_name.EndsWith("Collector"))
                _name = _name.Remove(_name.Length - "Collector".Length);

            // Derive system type from the leading part of the collector name, upper-cased
            StringBuilder buf = new StringBuilder();
            int n = 0;
            foreach (char c in _name)
            {
                // The first two characters are always kept, so the cut falls at the first capital
                // after them. For example, "CiscoTms" gives "CISCO", while an all-capitals name
                // such as "ABCD" gives "AB".
                if (Char.IsUpper(c) && n > 1) break;
                n++;
                buf.Append(Char.ToUpperInvariant(c));
            }
            _systemType = buf.ToString();
         }

        /* Creation method - uses reflection to invoke the constructor with
         * the given system as its argument             */

        public DataCollector Create(ViSystem sys)
        {
            try
            {
                Object obj = _constructor.Invoke(new Object[] {sys});
                return (DataCollector) obj;
            }
            catch (Exception ex)
            {
                // Exceptions thrown inside the constructor arrive wrapped in a
                // TargetInvocationException, so the inner exception is logged to show the real
                // cause.
                Logger.Error(ex.InnerException ?? ex, "Unable to instantiate collector {0} for system {1} #{2}",
                    Name, sys.name, sys.id);
            }

            // Null means the collector could not be created, and callers must check for it.
            return null;
        }

    }
}
