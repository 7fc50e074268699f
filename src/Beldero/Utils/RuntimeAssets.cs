using System.Collections.Generic;
using UnityEngine;

namespace Beldero.Utils
{
    /// <summary>
    /// Assets made at run time (materials, textures, meshes) marked to be destroyed together at
    /// the next GCCollect, e.g. when the scene changes.
    /// </summary>
    public static class RuntimeAssets
    {
        private static readonly List<Object> marked = new List<Object>();

        /// <summary>
        /// Marks the asset when gc is set, and returns it.
        /// </summary>
        public static T MarkGC<T>(this T asset, bool gc = true) where T : Object
        {
            if (gc && asset != null && !marked.Contains(asset))
            {
                marked.Add(asset);
            }
            return asset;
        }

        /// <summary>
        /// Destroys every marked asset still alive.
        /// </summary>
        public static void GCCollect()
        {
            foreach (var asset in marked)
            {
                if (asset != null)
                {
                    Object.Destroy(asset);
                }
            }
            marked.Clear();
        }
    }
}
