using UnityEngine;

namespace VALRINIA.BlockTower
{
    /// <summary>
    /// Turns its transform at RotationSpeed degrees per second while enabled.
    /// </summary>
    public class Rotate3D : MonoBehaviour
    {
        [Header("Settings")]
        public Vector3 RotationSpeed = new Vector3(0, 90, 0);

        void Update()
        {
            transform.Rotate(RotationSpeed * Time.deltaTime);
        }
    }
}
