/*
 * Reuses inactive copies of prefabs instead of creating new ones, keyed by the prefab's Transform.
 * Awake fills a list per listed prefab with inactive copies under the pool. Spawn hands out an
 * inactive copy or instantiates a new one, then places and activates it. Despawn deactivates a
 * copy so a later Spawn can hand it out again.
 */
using UnityEngine;
using System.Collections.Generic;

namespace VALRINIA.BlockTower
{
    public class PoolManager : MonoBehaviour
    {
        public static PoolManager instance;

        [Header("Cache")]
        public int PreSpawnAmount = 0;
        public Transform[] PrespawnObject;

        /// <summary>
        /// Each list holds every copy made from its prefab, active or not. A despawned object that
        /// came from elsewhere is never found here.
        /// </summary>
        private Dictionary<Transform, List<Transform>> objectPool = new Dictionary<Transform, List<Transform>>();

        void Awake()
        {
            instance = this;

            // Dictionary.Add throws if a prefab is listed twice in PrespawnObject.
            for (int i = 0; i < PrespawnObject.Length; i++)
            {
                objectPool.Add(PrespawnObject[i], new List<Transform>());

                for (int z = 0; z < PreSpawnAmount; z++)
                {
                    Transform tempSpawn = Instantiate(PrespawnObject[i]);
                    tempSpawn.gameObject.SetActive(false);
                    tempSpawn.parent = transform;

                    objectPool[PrespawnObject[i]].Add(tempSpawn);
                }
            }
        }

        /// <summary>
        /// Passing obj as the parent tells Spawn to leave the copy's parent unchanged.
        /// </summary>
        public Transform Spawn(Transform obj, Vector3 pos, Quaternion rot)
        {
            return Spawn(obj, pos, rot, obj, 0);
        }

        public Transform Spawn(Transform obj, Vector3 pos, Quaternion rot, Transform parent)
        {
            return Spawn(obj, pos, rot, parent, 0);
        }

        public Transform Spawn(Transform obj, Vector3 pos, Quaternion rot, Transform parent, float lifetime)
        {
            if (obj == null)
            {
                return null;
            }

            Transform newObj = null;
            if (!objectPool.ContainsKey(obj))
            {
                objectPool.Add(obj, new List<Transform>());
            }

            // A copy destroyed along with a parent outside the pool leaves the list.
            objectPool[obj].RemoveAll(copy => copy == null);

            // The scan keeps the last inactive copy it finds.
            for (int i = 0; i < objectPool[obj].Count; i++)
            {
                if (!objectPool[obj][i].gameObject.activeSelf)
                {
                    newObj = objectPool[obj][i];
                }
            }

            if (newObj == null)
            {
                newObj = Instantiate(obj);
                objectPool[obj].Add(newObj);
            }

            // Position and rotation are set before parenting, and the parent setter keeps world
            // placement, so both are world values.
            newObj.position = pos;
            newObj.rotation = rot;

            if (parent != obj)
            {
                newObj.parent = parent;
            }

            newObj.gameObject.SetActive(true);

            // A positive lifetime attaches or reuses a Despawn component and starts its timer.
            if (lifetime > 0)
            {
                Despawn despawn = newObj.gameObject.GetComponent<Despawn>();
                if (despawn == null)
                {
                    despawn = newObj.gameObject.AddComponent<Despawn>();
                }

                despawn.Initialize(lifetime);
            }

            return newObj;
        }

        public void Despawn(Transform spawnObj)
        {
            Despawn(spawnObj, true);
        }

        public void Despawn(Transform spawnObj, bool reParent)
        {
            // Reparenting under the pool, the default, keeps idle copies together.
            if (reParent)
            {
                spawnObj.parent = transform;
            }

            spawnObj.gameObject.SetActive(false);
        }
    }
}
