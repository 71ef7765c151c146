/*
 * Finds every type in an assembly that carries a given attribute, counting attributes declared on
 * base classes.
 */
namespace Sellano.vAnalytics.Utils.Extensions {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public static class AssemblyExtensions {
        public static IEnumerable<Type> GetTypesWithAttribute(this Assembly assembly, Type attributeType) {
            return assembly.GetTypes().Where(type => (type.GetCustomAttributes(attributeType, true).Length > 0));
        }
    }
}
