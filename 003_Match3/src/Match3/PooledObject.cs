using UnityEngine;

namespace Match3
{
    /// <summary>
    /// Marks an object made by an ObjectPool and names that pool, so whoever is done with the
    /// object can hand it back.
    /// </summary>
    public class PooledObject : MonoBehaviour
    {
        public ObjectPool pool;
    }
}
