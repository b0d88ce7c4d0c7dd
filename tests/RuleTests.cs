/*
 * Checks CalculateAvgBlockOffset by calling it directly, then checks toppling by stacking real
 * blocks at chosen offsets and reading the score, the ground, the sounds and the next block.
 */
using UnityEngine;
using VALRINIA.BlockTower.Example;
using Xunit;

namespace VALRINIA.BlockTower.Tests
{
    /// <summary>The misalignment rules that stacking rests on.</summary>
    public class RuleTests
    {
        [Fact]
        public void TheRunningOffsetAddsSubtractsAndTurnsSides()
        {
            using Game game = new Game();
            BlockCrane crane = game.Crane;
            Assert.True(crane.CalculateAvgBlockOffset(Vector3.right, 30, null, false, true));
            // 50 left against 30 right gives 20 left: opposite sides subtract and the larger side
            // wins.
            Assert.True(crane.CalculateAvgBlockOffset(Vector3.left, 50, null));
            Assert.Equal((20f, Vector3.left), (crane.currentBlockOffset, crane.currentBlockOffsetDirection));
            // 20 plus 45 left makes 65, which is rejected, yet the next step shows the 65 left was
            // still stored.
            Assert.False(crane.CalculateAvgBlockOffset(Vector3.left, 45, null));

            // With the fourth argument true, the 95 counts to the right: 95 right less 65 left
            // leaves 30 right.
            Assert.True(crane.CalculateAvgBlockOffset(Vector3.left, 95, null, true));
            Assert.Equal((30f, Vector3.right), (crane.currentBlockOffset, crane.currentBlockOffsetDirection));
            Assert.True(crane.CalculateAvgBlockOffset(Vector3.left, 10, null, true));
            Assert.Equal((40f, Vector3.right), (crane.currentBlockOffset, crane.currentBlockOffsetDirection));
        }

        /// <summary>
        /// The tower stands five Wood blocks high; the first two offsets place the fourth and fifth,
        /// the last places a Stone block on top.
        /// </summary>
        [Theory]
        [InlineData(0f, 0f, 1.1f, 1)]
        [InlineData(0.7f, -0.7f, 1.1f, 2)]
        [InlineData(0f, 0.8f, 0.6f, 1)]
        public void AToppleDropsTheTopBlocksAndTheirPointsAndEndsTheRun(float fourth, float fifth, float placed, int fallen)
        {
            using Game game = new Game();
            // Three aligned Wood blocks come before the case's fourth and fifth offsets and the
            // offset of the block placed on top.
            foreach (float offset in new[] { 0, 0, 0, fourth, fifth, placed })
                game.DropAt(offset);
            game.Run(1.5f);

            Assert.Equal(5 - fallen, game.Crane.totalHeight);
            Assert.Equal((5 - fallen).ToString(), game.UI.ScoreText.text);
            // The ground sits at 0.5 minus the height, for example -3.5 when four blocks remain;
            // it is compared to three decimals.
            Assert.Equal(0.5f - game.Crane.totalHeight, game.Manager.Ground.position.y, 3);
            Assert.False(game.Manager.gameActive);
            Assert.Equal(1, game.Sounds("BadBlockPlacement"));

            // After continuing, the next hanging block is Wood again, not Stone.
            game.Tap(BlockTowerScene.ContinueButton);
            game.Run(1);
            game.WaitForBlock();
            Assert.StartsWith("Wood", game.Hanging.name);
        }
    }
}
