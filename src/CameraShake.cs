using System.Collections;
using UnityEngine;

namespace VALRINIA.BlockTower
{
    public class CameraShake : MonoBehaviour
    {
        public static CameraShake instance;

        [Header("Settings")]
        public float ShakeDuration = 0.25f;
        public float ShakeAmount = 0.1f;

        Vector3 restPosition;

        void Awake()
        {
            instance = this;
            restPosition = transform.localPosition;
        }

        /// <summary>
        /// Jitters the camera for ShakeDuration seconds, then puts it back where it rests, so
        /// overlapping shakes end at rest too.
        /// </summary>
        public IEnumerator ShakeCamera()
        {
            float time = 0;

            while (time < ShakeDuration)
            {
                time += Time.deltaTime;
                transform.localPosition = restPosition + new Vector3(Random.Range(-ShakeAmount, ShakeAmount), Random.Range(-ShakeAmount, ShakeAmount), 0);
                yield return null;
            }

            transform.localPosition = restPosition;
        }
    }
}
