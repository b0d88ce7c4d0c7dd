using UnityEngine;

namespace VALRINIA.BlockTower
{
    /// <summary>
    /// Leans the tower toward the side of the running misalignment. Each block's mainPivot turns
    /// more the higher the block stands above blockIndicatorStart, where the lean starts.
    /// </summary>
    public class SplineAnimator : MonoBehaviour
    {
        public static SplineAnimator instance;

        [Header("Tilt")]
        [Tooltip("Degrees of lean per unit of height for each percent of running offset")]
        public float TiltPerOffsetPercent = 0.001f;
        public float TiltSpeed = 2;

        float blockIndicatorStart = 0;
        float currentTilt = 0;
        float targetTilt = 0;
        Block topBlock = null;
        BlockCrane blockCrane = null;

        void Awake()
        {
            instance = this;
        }

        public void Initialize(float blockIndicatorStart)
        {
            this.blockIndicatorStart = blockIndicatorStart;
            blockCrane = BlockCrane.instance;
        }

        /// <summary>
        /// The block the lean is laid from downward; null takes the crane's highest block.
        /// </summary>
        public void SetBlock(Block block)
        {
            topBlock = block;
        }

        public void RecalculateTiltAmount(float offset, Vector3 direction)
        {
            // A positive z angle leans left, so an offset to the right turns the other way.
            targetTilt = offset * TiltPerOffsetPercent * (direction == Vector3.right ? -1 : 1);
        }

        void Update()
        {
            if (blockCrane == null)
            {
                return;
            }

            currentTilt = Mathf.Lerp(currentTilt, targetTilt, Time.deltaTime * TiltSpeed);

            Block block = topBlock != null ? topBlock : blockCrane.highestBlock.GetComponent<Block>();
            float height = blockCrane.totalHeight;

            while (block != null && block.mainPivot != null)
            {
                block.mainPivot.localRotation = Quaternion.Euler(0, 0, currentTilt * Mathf.Max(0, height - blockIndicatorStart));
                height -= block.meshHeight;

                block = block.previousBlock == null ? null : block.previousBlock.GetComponent<Block>();
            }
        }
    }
}
