/*
 * Holds spawn settings for scenery props and moves a prop forward along its own axis while it is
 * below a given height.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VALRINIA.BlockTower
{
    public class Prop : MonoBehaviour
    {
        [Header("Horizontal Option")]
        public float FromHeight = 0;
        public float ToHeight = 20;
        public float PropMinDistance = 5;
        public float PropMaxDistance = 10;

        [Header("Vertical Option")]
        public PropSpawnSide propSpawnSide = PropSpawnSide.Random;
        public float MinOffsetRange = 0;
        public float MaxOffsetRange = 5;

        [Header("Direction")]
        public bool RandomDirection;
        public float FowardMoveSpeed = 0;

        [Header("Settings")]
        public int MaxOccurrence = 10;


        /// <summary>
        /// Runs until the prop is deactivated, moving it only while its y is below spawnOffset.
        /// </summary>
        public IEnumerator MoveProp(float spawnOffset)
        {
            while (gameObject.activeSelf && gameObject != null)
            {
                if (transform.position.y < spawnOffset)
                {
                    transform.Translate(Vector3.forward * FowardMoveSpeed * Time.deltaTime);
                }

                yield return null;
            }
        }
    }

}
