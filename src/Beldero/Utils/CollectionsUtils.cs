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
    }
}
