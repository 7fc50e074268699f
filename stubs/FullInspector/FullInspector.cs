// Stand-in for Full Inspector (FullInspector): inert inspector attributes and BaseBehavior as a plain MonoBehaviour.
using System;
using UnityEngine;

namespace FullInspector
{
    /// <summary>
    /// A plain MonoBehaviour in this stub, unlike Full Inspector's BaseBehavior, which serializes
    /// fields through its own serializers.
    /// </summary>
    public class BaseBehavior : MonoBehaviour
    {
        protected virtual void Awake() { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class InspectorCategoryAttribute : Attribute
    {
        public InspectorCategoryAttribute(string category) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class InspectorOrderAttribute : Attribute
    {
        public InspectorOrderAttribute(double order) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class InspectorMarginAttribute : Attribute
    {
        public InspectorMarginAttribute(int margin) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class InspectorHeaderAttribute : Attribute
    {
        public InspectorHeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class InspectorCommentAttribute : Attribute
    {
        public InspectorCommentAttribute(string comment) { }
    }
}
