namespace Sellano.vAnalytics.Config.Attributes {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Device Config View Attribute -- which infrastructures types map to the role which defines the device configs
    /// associated with the infrastructure types within. 
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DeviceConfigViewAttribute : Attribute {
        public List<string> InfrastructureName {
            get;
            set;
        }

        public int Order {
            get;
            set;
        }

        /// <summary>
        /// Order defaults to -1 when not given.
        /// </summary>
        public DeviceConfigViewAttribute(string infrastructureTypeName, int order = -1) {
            InfrastructureName = new List<string>();

            // Accepts a comma-separated list, e.g. "A, B" gives ["A", "B"]; null or empty leaves
            // the list empty.
            if (!string.IsNullOrEmpty(infrastructureTypeName)) {
                // Entries are trimmed but not removed, so "A,,B" keeps an empty name.
                InfrastructureName.AddRange(infrastructureTypeName.Split(',').Select(infrastructureName => infrastructureName.Trim()).ToArray());
            }

            Order = order;
        }
    }
}
