using UnityEngine;

namespace VALRINIA.BlockTower
{
    /// <summary>
    /// Hands its object back to the pool once the lifetime has run out.
    /// </summary>
    public class Despawn : MonoBehaviour
    {
        float lifetime = 0;

        /// <summary>
        /// Starts the lifetime over, also on a copy the pool reuses.
        /// </summary>
        public void Initialize(float lifetime)
        {
            this.lifetime = lifetime;
            enabled = true;
        }

        void Update()
        {
            lifetime -= Time.deltaTime;

            if (lifetime <= 0)
            {
                // Disabled so that a copy spawned again without a lifetime stays out.
                enabled = false;
                PoolManager.instance.Despawn(transform);
            }
        }
    }
}
