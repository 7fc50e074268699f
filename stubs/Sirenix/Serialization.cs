// Stand-in for the Odin serializer namespace (Sirenix.Serialization): inert. Callers only import the
// namespace, so it holds a single marker attribute to make `using Sirenix.Serialization;` resolve.
using System;

namespace Sirenix.Serialization
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class OdinSerializeAttribute : Attribute { }
}
