using System.Collections.Generic;
using UnityEngine;

namespace Match3
{
    /// <summary>
    /// Keeps reusable copies of one prefab as inactive children. GetObject hands out an inactive
    /// copy (making a new one when all are in use), ReturnObject takes it back under the pool, and
    /// Reset takes back every copy.
    /// </summary>
    public class ObjectPool : MonoBehaviour
    {
        [SerializeField] private GameObject prefab;
        [SerializeField] private int initialSize;

        private readonly List<GameObject> instances = new List<GameObject>();

        /// <summary>
        /// The pool for one kind (a colour, a collectable...) in a list indexed by that kind; a
        /// kind without a pool throws.
        /// </summary>
        public static ObjectPool At(ObjectPool[] pools, int index, object kind)
        {
            if (pools == null || index < 0 || index >= pools.Length || pools[index] == null)
            {
                throw new System.ArgumentOutOfRangeException("kind", kind, "No pool for this kind.");
            }

            return pools[index];
        }

        /// <summary>
        /// Makes copies up to the initial size; calling it again only makes up what is missing.
        /// </summary>
        public void Initialize()
        {
            instances.RemoveAll(obj => obj == null);
            while (instances.Count < initialSize)
            {
                CreateInstance();
            }
        }

        public GameObject GetObject()
        {
            GameObject obj = instances.Find(o => o != null && !o.activeSelf);
            if (obj == null)
            {
                obj = CreateInstance();
            }
            obj.SetActive(true);
            return obj;
        }

        /// <summary>
        /// Deactivates the object and puts it back under the pool, wherever the user had moved it.
        /// </summary>
        public void ReturnObject(GameObject obj)
        {
            obj.SetActive(false);
            if (obj.transform.parent != transform)
            {
                obj.transform.SetParent(transform, false);
            }
        }

        public void Reset()
        {
            instances.RemoveAll(obj => obj == null);
            foreach (GameObject obj in instances)
            {
                ReturnObject(obj);
            }
        }

        private GameObject CreateInstance()
        {
            GameObject obj = Instantiate(prefab, transform, false);
            obj.SetActive(false);
            PooledObject pooled = obj.GetComponent<PooledObject>();
            if (pooled == null)
            {
                pooled = obj.AddComponent<PooledObject>();
            }
            pooled.pool = this;
            instances.Add(obj);
            return obj;
        }
    }
}
