using UnityEngine;
using Xunit;

namespace VALRINIA.BlockTower.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstTapDropsTheBlockOntoTheGroundAndScores()
        {
            using Game game = new Game();
            Assert.Equal("1000", game.UI.CashText.text);
            Block block = game.Hanging;

            game.Tap();
            game.Run(1);

            Assert.Equal(game.Manager.Ground, block.previousBlock);
            Assert.Equal(1, game.Sounds("GroundBlockPlacement"));
            Assert.Equal(string.Format("{0:0}", 1000 + block.CashReward), game.UI.CashText.text);
            Assert.Equal(string.Format("{0:0}", block.Points), game.UI.ScoreText.text);
        }
    }
}
