/*
 * Reuses game objects from per-prefab pools of inactive copies built in Awake. When disablePool is
 * set, which is the default, it falls back to plain Instantiate and Destroy. InstantiateObject
 * hands out an inactive pooled copy of the prefab, or creates a new unpooled object when none is
 * free. DestroyObject deactivates pooled copies and parents them back under the manager, and
 * destroys anything else. Timed destruction is stored as deadlines in destroyableObjects, which
 * Update hands to DestroyObject once they pass.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Metro2
{
    [System.Serializable]
    public class ObjectPool
    {
        public GameObject prefab;
        /// <summary>
        /// The number of copies made in InitPool. The pool never grows, so requests beyond it
        /// produce unpooled objects.
        /// </summary>
        public int count;
        [HideInInspector]
        public List<GameObject> pool;
    }

    public class DestroyableObject
    {
        public GameObject gameObject;
        /// <summary>
        /// An absolute Time.time deadline, not a duration.
        /// </summary>
        public float time;

        public DestroyableObject(GameObject gameObject, float time)
        {
            this.gameObject = gameObject;
            this.time = time;
        }
    }

    public class PoolManager : MonoBehaviour
    {
        public List<ObjectPool> pool;
        /// <summary>
        /// Has to be decided before Awake: pools and the deadline list are only built when it is
        /// false at that point.
        /// </summary>
        public bool disablePool = true;

        List<DestroyableObject> destroyableObjects;

        private static PoolManager _instance;
        public static PoolManager instance
        {
            get
            {
                if (_instance == null)
                    _instance = FindObjectOfType<PoolManager>();

                return _instance;
            }
        }

        private void Awake()
        {
            if (disablePool)
                return;

            InitPool();

            if (destroyableObjects == null)
                destroyableObjects = new List<DestroyableObject>();
        }

        private void Update()
        {
            if (disablePool)
                return;

            // Expired entries are destroyed first, then removed with the same test. Time.time
            // doesn't change within a frame, so both passes pick the same entries.
            foreach (DestroyableObject destroyableObj in destroyableObjects)
            {
                if (destroyableObj.time < Time.time)
                {
                    DestroyObject(destroyableObj.gameObject);
                }
            }

            destroyableObjects.RemoveAll(i => i.time < Time.time);
        }

        void InitPool()
        {
            // A null or empty pool list builds nothing.
            if (pool == null || pool.Count == 0)
                return;

            foreach (ObjectPool objPool in pool)
            {
                objPool.pool = new List<GameObject>();
                for (int i = 0; i < objPool.count; i++)
                {
                    var obj = Instantiate(objPool.prefab, transform);
                    obj.SetActive(false);
                    objPool.pool.Add(obj);
                }
            }
        }

        public GameObject InstantiateObject(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent = null)
        {
            if(disablePool)
            {
                var newObject = Instantiate(prefab, position, rotation);
                newObject.transform.parent = parent;
                return newObject;
            }

            // Pools are matched by prefab reference; a prefab missing from the list gets an
            // unpooled instance.
            var objPool = pool.Find(i => i.prefab == prefab);
            if (objPool != null)
            {
                // Drops copies destroyed elsewhere, which Unity reports as null.
                objPool.pool.RemoveAll(i => i == null);
                // Takes the first inactive copy, if any.
                var obj = objPool.pool.Find(i => !i.activeInHierarchy);

                if (obj == null)
                {
                    // Pool exhausted: this new object is not added to the pool, so DestroyObject
                    // will really destroy it.
                    var newObject = Instantiate(prefab, position, rotation);
                    newObject.transform.parent = parent;
                    return newObject;
                }
                else
                {
                    // A reused copy drops the deadlines left from its earlier use.
                    destroyableObjects.RemoveAll(i => i.gameObject == obj);
                    obj.transform.parent = parent;
                    obj.transform.position = position;
                    obj.transform.rotation = rotation;
                    obj.SetActive(true);
                    return obj;
                }
            }

            var unpooledObject = Instantiate(prefab, position, rotation);
            unpooledObject.transform.parent = parent;
            return unpooledObject;
        }

        public void DestroyObject(GameObject gameObject)
        {
            if(disablePool)
            {
                Destroy(gameObject);
                return;
            }

            foreach (ObjectPool objPool in pool)
            {
                if (objPool.pool.Exists(i => i == gameObject))
                {
                    gameObject.SetActive(false);
                    // Moving it back under the manager keeps it from being destroyed along with
                    // its former parent.
                    gameObject.transform.parent = transform;
                    return;
                }
            }

            Destroy(gameObject);
        }

        /// <summary>
        /// Schedules instead of destroying. With pooling on, the deadline is resolved in Update:
        /// time 2 at Time.time 10 gives deadline 12, acted on in the first frame where Time.time is
        /// past 12.
        /// </summary>
        public void DestroyObject(GameObject gameObject, float time)
        {
            if (disablePool)
            {
                Destroy(gameObject, time);
                return;
            }

            if (destroyableObjects == null)
                destroyableObjects = new List<DestroyableObject>();

            destroyableObjects.Add(new DestroyableObject(gameObject, Time.time + time));
        }
    }
}
