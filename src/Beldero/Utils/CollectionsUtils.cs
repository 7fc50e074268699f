using System.Collections.Generic;

namespace Beldero.Utils
{
    public static class CollectionsUtils
    {
        /// <summary>
        /// The value for key, or def when the key is missing; the dictionary is left as it is.
        /// </summary>
        public static V Get<K, V>(Dictionary<K, V> dict, K key, V def)
        {
            V value;
            return dict.TryGetValue(key, out value) ? value : def;
        }

        /// <summary>
        /// The item at index, or def when the index is outside the list.
        /// </summary>
        public static T SafeGet<T>(this IList<T> list, int index, T def = default(T))
        {
            return list != null && index >= 0 && index < list.Count ? list[index] : def;
        }
    }
}
