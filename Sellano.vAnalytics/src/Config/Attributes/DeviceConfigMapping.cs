/*
 * Pairs a control type with the infrastructure type names it serves and a sort order, through
 * constructors that chain so each adds one piece. After any constructor runs,
 * InfrastructureTypeNames is a list, possibly empty, and ControlOrder is -1 unless an order is
 * given.
 */
using Sellano.vAnalytics.Utils.Extensions;

namespace Sellano.vAnalytics.Config.Attributes {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Identify the different views for device configs based on device config view attribute. 
    /// </summary>
    public class DeviceConfigMapping {
        public Type ControlType {
            get;
            set;
        }

        public int ControlOrder {
            get;
            set;
        }
        public List<string> InfrastructureTypeNames {
            get;
            set;
        }


        public DeviceConfigMapping() {
            InfrastructureTypeNames = new List<string>();
        }

        public DeviceConfigMapping(Type type)
            : this() {

            if (type != null) {
                ControlType = type;

            }
        }

        public DeviceConfigMapping(Type type, string infNames)
            : this(type) {

            // A comma-separated string is split and each part trimmed, so "Rack, Server" yields
            // "Rack" and "Server"; "a,,b" keeps an empty entry between them.
            if (!string.IsNullOrEmpty(infNames)) {
                string[] names = infNames.Split(',');
                var trimmedNames = names.Select(infrastructureName => infrastructureName.Trim()).ToArray();
                InfrastructureTypeNames.AddRange(trimmedNames);
            }
        }

        public DeviceConfigMapping(Type type, List<string> infNames)
            : this(type) {
            if (infNames != null && infNames.Any()) {
                InfrastructureTypeNames.AddRange(infNames);
            }
        }

        public DeviceConfigMapping(Type type, string infName, int order = -1)
            : this(type, infName) {

            ControlOrder = order;
        }

        public DeviceConfigMapping(Type type, List<string> infNames, int order = -1)
            : this(type, infNames) {
            ControlOrder = order;
        }
    }
}
