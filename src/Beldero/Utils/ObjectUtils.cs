using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Beldero.Utils
{
    public static class ObjectUtils
    {
        /// <summary>
        /// Destroys the object and returns null, for the caller to clear its reference with.
        /// </summary>
        public static T Dispose<T>(this T obj) where T : Object
        {
            if (obj is Transform)
            {
                Object.Destroy((obj as Transform).gameObject);
            }
            else if (obj != null)
            {
                Object.Destroy(obj);
            }
            return null;
        }

        public static void TryDestroy(Object obj)
        {
            if (obj != null)
            {
                Object.Destroy(obj);
            }
        }

        /// <summary>
        /// Puts the transform under parent with a local position, rotation and scale of identity.
        /// </summary>
        public static void ResetToParent(this Transform t, Transform parent)
        {
            t.SetParent(parent, false);
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
        }

        /// <summary>
        /// Gives dst the shader, keywords, queue and properties of src.
        /// </summary>
        public static void CopyMaterial(Material src, Material dst)
        {
            dst.CopyPropertiesFromMaterial(src);
        }

        public static Material CopyMaterial(this Material src)
        {
            return new Material(src);
        }

        public static T EnsureComponent<T>(this GameObject go) where T : Component
        {
            var c = go.GetComponent<T>();
            return c != null ? c : go.AddComponent<T>();
        }

        public static T EnsureComponent<T>(this Component c) where T : Component
        {
            return c.gameObject.EnsureComponent<T>();
        }

        /// <summary>
        /// The mesh of the object's MeshFilter, or null.
        /// </summary>
        public static Mesh GetMesh(this GameObject go)
        {
            var filter = go.GetComponent<MeshFilter>();
            return filter != null ? filter.sharedMesh : null;
        }

        /// <summary>
        /// Gives dst the mesh and the materials of this object.
        /// </summary>
        public static void CloneMeshAndRenderer(this GameObject src, GameObject dst)
        {
            dst.EnsureComponent<MeshFilter>().sharedMesh = src.GetMesh();
            dst.EnsureComponent<MeshRenderer>().sharedMaterials = src.GetComponent<Renderer>().sharedMaterials;
        }

        /// <summary>
        /// Calls visit for the transform and everything below it, depth first.
        /// </summary>
        public static void WalkHierarchy(this Transform t, Action<Transform> visit)
        {
            visit(t);
            foreach (Transform child in t)
            {
                child.WalkHierarchy(visit);
            }
        }

        /// <summary>
        /// Calls visit for each T on the transform and below it.
        /// </summary>
        public static void WalkHierarchy<T>(this Transform t, Action<T> visit) where T : Component
        {
            t.WalkHierarchy(child =>
            {
                foreach (var c in child.GetComponents<T>())
                {
                    visit(c);
                }
            });
        }
    }
}
