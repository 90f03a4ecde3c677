// Stand-in for the runtime types of the ReorderableList package (Malee: [Reorderable] and
// ReorderableArray<T>), which no registry serves. The attribute only tells Unity's editor how to
// draw a list. ReorderableArray<T> is a list (List<T>, so IList<T> and IList: the serializer reads
// and copies it as a JSON array of items), plus the Length that the game reads. Called members only.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Malee
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ReorderableAttribute : PropertyAttribute
    {
        public string elementNameProperty;
        public string elementNameOverride;
        public bool singleLine;
        public bool sortable = true;
    }

    [Serializable]
    public class ReorderableArray<T> : List<T>
    {
        public int Length
        {
            get { return Count; }
        }
    }
}
