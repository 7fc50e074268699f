using System.Text;
using UnityEngine;

namespace Beldero.Utils
{
    public static class GameObjectExtensions
    {
        /// <summary>
        /// Switches the object's components on or off: Behaviours when behaviours is set, the
        /// others (renderers, colliders) when non_behaviours is set; with all, the children's too.
        /// </summary>
        public static void EnableAllComponents(this GameObject go, bool on = true, bool all = false, bool non_behaviours = true, bool behaviours = true)
        {
            foreach (var c in all ? go.GetComponentsInChildren<Component>(true) : go.GetComponents<Component>())
            {
                bool is_behaviour = c is Behaviour;
                if (is_behaviour ? behaviours : non_behaviours)
                {
                    c.SetComponentEnabled(on);
                }
            }
        }

        /// <summary>
        /// Enables or disables a Behaviour, Renderer or Collider; other components have no switch.
        /// </summary>
        public static void SetComponentEnabled(this Component c, bool on)
        {
            if (c is Behaviour) ((Behaviour)c).enabled = on;
            else if (c is Renderer) ((Renderer)c).enabled = on;
            else if (c is Collider) ((Collider)c).enabled = on;
        }

        /// <summary>
        /// The names from the root down, e.g. "Canvas/Panel/Btn".
        /// </summary>
        public static string HierarchyPath(this Transform t)
        {
            var sb = new StringBuilder(t.name);
            for (var p = t.parent; p != null; p = p.parent)
            {
                sb.Insert(0, p.name + "/");
            }
            return sb.ToString();
        }

        /// <summary>
        /// The first object below t, depth first, whose path below t wrapped in slashes
        /// ("/Body/Cat/") contains the partial path; with include_self t's own name counts too.
        /// </summary>
        public static Transform FindPartial(this Transform t, string partial, bool include_self)
        {
            if (include_self && ("/" + t.name + "/").Contains(partial)) return t;
            return FindPartial(t, partial, "");
        }

        private static Transform FindPartial(Transform t, string partial, string path)
        {
            foreach (Transform child in t)
            {
                var child_path = path + "/" + child.name;
                if ((child_path + "/").Contains(partial)) return child;
                var found = FindPartial(child, partial, child_path);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Whether the pointer ray through the main camera meets the object's sprite where its
        /// texture is at least alpha opaque.
        /// </summary>
        public static bool DetectSpriteCollision(this Transform t, float alpha)
        {
            var cam = Camera.main;
            return cam != null && t.DetectSpriteCollision(alpha, cam.ScreenPointToRay(InputMT.mousePosition), Mathf.Infinity, new Bounds());
        }

        /// <summary>
        /// Whether the ray meets the object's renderer box, or the given world box when it has
        /// no renderer, within distance, where the main texture is at least alpha opaque.
        /// </summary>
        public static bool DetectSpriteCollision(this Transform t, float alpha, Ray ray, float distance, Bounds bounds)
        {
            if (!t.gameObject.activeInHierarchy) return false;
            var renderer = t.GetComponent<Renderer>();
            if (renderer != null && !renderer.enabled) return false;
            var box = renderer != null ? renderer.bounds : bounds;
            float d;
            if (box.size == Vector3.zero || !box.IntersectRay(ray, out d) || d > distance) return false;
            var texture = renderer != null && renderer.sharedMaterial != null ? renderer.sharedMaterial.mainTexture as Texture2D : null;
            if (texture == null || alpha <= 0f) return true;
            var hit = ray.GetPoint(d);
            var uv = new Vector2((hit.x - box.min.x) / box.size.x, (hit.y - box.min.y) / box.size.y);
            return texture.GetPixelBilinear(uv.x, uv.y).a >= alpha;
        }
    }
}
