namespace Sellano.vAnalytics.Config.Attributes {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Sellano.vAnalytics.Utils.Extensions;

    /// <summary>
    /// Uses reflection to obtain views for device configs
    /// </summary>
    public static class DeviceConfigManager {
        private static List<DeviceConfigMapping> DeviceConfigControl;

        /// <summary>
        /// Fills the cache once per AppDomain before any member is used, which Contains relies on.
        /// </summary>
        static DeviceConfigManager() {
            DeviceConfigControl = new List<DeviceConfigMapping>();
            GetDeviceConfigControls();
        }

        /// <summary>
        /// Method to get a list of  DeviceConfigControl in the current assembly. 
        /// Assumption:- Device config controls are singletons. Meaning each of these
        /// controls are only needed one instance of each in the entire application
        /// </summary>
        /// <returns></returns>
        public static List<DeviceConfigMapping> GetDeviceConfigControls() {
            // Get associations between infrastructure types and the device config control
            // associated with them once and cache the result.
            if (DeviceConfigControl == null || !DeviceConfigControl.Any()) {
                // Only types in this assembly are scanned, including those that inherit the
                // attribute.
                List<Type> typesWithDeviceMappingAttribute = Assembly.GetExecutingAssembly().GetTypesWithAttribute(typeof(DeviceConfigViewAttribute)).ToList();
                // The List overload of the mapping constructor is chosen, copying the names and
                // order from the attribute.
                typesWithDeviceMappingAttribute.ForEach(item => DeviceConfigControl.Add(item.GetAttributeValue<DeviceConfigViewAttribute, DeviceConfigMapping>(dcv
                    => new DeviceConfigMapping(item, dcv.InfrastructureName, dcv.Order))));
            }

            return DeviceConfigControl;
        }

        public static List<DeviceConfigMapping> GetDeviceConfigControl(string infrastructureName) {
            // Exact, case-sensitive match; one name may map to several controls, returned in scan
            // order, not by ControlOrder.
            return GetDeviceConfigControls().Where(control => control.InfrastructureTypeNames.Contains(infrastructureName)).ToList();
        }

        public static bool Contains(string infrastructureName) {
            // Reads the field directly, relying on the static constructor having filled it.
            foreach (DeviceConfigMapping control in DeviceConfigControl) {
                if (control.InfrastructureTypeNames.Any(infrastructure => infrastructure == infrastructureName)) {
                    return true;
                }
            }

            return false;
        }
    }
}
