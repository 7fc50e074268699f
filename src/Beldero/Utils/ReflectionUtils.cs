using System;
using System.Collections.Generic;
using System.Reflection;

namespace Beldero.Utils
{
    public static class ReflectionUtils
    {
        /// <summary>
        /// The first type in the loaded assemblies whose name or full name is name and that passes
        /// filter; null when there is none.
        /// </summary>
        public static Type FindType(string name, Func<Type, bool> filter, bool ignoreCase)
        {
            var cmp = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (var t in types)
                {
                    if (t != null && (string.Equals(t.Name, name, cmp) || string.Equals(t.FullName, name, cmp)) && (filter == null || filter(t)))
                    {
                        return t;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Each member of an enum with its value as an int, in declaration order.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, int>> IterEnumFields(Type enumType)
        {
            foreach (var f in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                yield return new KeyValuePair<string, int>(f.Name, Convert.ToInt32(f.GetValue(null)));
            }
        }
    }
}
