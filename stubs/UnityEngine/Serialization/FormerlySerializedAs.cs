// Stand-in for UnityEngine.Serialization (the namespace of FormerlySerializedAsAttribute, which
// names a field's old serialized name for Unity's editor), which no registry serves. The game only
// imports the namespace; the attribute carries no behaviour here.
using System;

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}
