/*
 * Each test misses a block to open the result panel, taps one of its buttons and checks the cash
 * text, the panel, the run state and the tower.
 */
using VALRINIA.BlockTower.Example;
using Xunit;

namespace VALRINIA.BlockTower.Tests
{
    /// <summary>The result panel's answers: continue for cash, an ad for cash, play again.</summary>
    public class ResultScreenTests
    {
        [Fact]
        public void ContinueSpendsTheRetryCashAndGoesOnOnlyWhenTheCashIsThere()
        {
            using Game game = new Game();
            game.DropAt(0);
            game.Miss();
            Assert.True(game.UI.ResultPanel.activeSelf);

            game.Tap(BlockTowerScene.ContinueButton);
            // Cash reads 2 after the continue, and the block placed before the miss still counts,
            // so the height is 1.
            Assert.Equal("2", game.UI.CashText.text);
            Assert.False(game.UI.ResultPanel.activeSelf);
            Assert.True(game.Manager.gameActive);
            Assert.Equal(1, game.Crane.totalHeight);

            // With only 2 cash left, the second continue leaves the cash unchanged and the panel
            // up, so the retry costs more than 2.
            game.Miss();
            game.Tap(BlockTowerScene.ContinueButton);
            Assert.Equal("2", game.UI.CashText.text);
            Assert.True(game.UI.ResultPanel.activeSelf);
            Assert.False(game.Manager.gameActive);
        }

        [Fact]
        public void AnAdWatchedToTheEndPaysTheReward()
        {
            using Game game = new Game();
            game.DropAt(0);
            game.Miss();

            game.Tap(BlockTowerScene.AdButton);

            Assert.Equal("1102", game.UI.CashText.text);
        }

        [Fact]
        public void PlayAgainSavesTheCashAndStartsANewRunKeepingTheBest()
        {
            using Game game = new Game();
            game.DropAt(0);
            game.DropAt(0);
            game.Miss();
            GameManager finished = game.Manager;

            game.Tap(BlockTowerScene.PlayAgainButton);
            // The frame lets the new run take over, so game.Manager becomes a different instance.
            game.Frame();

            Assert.NotSame(finished, game.Manager);
            Assert.Equal("1004", game.UI.CashText.text);
            Assert.Equal("", game.UI.ScoreText.text);
            game.DropAt(0);
            game.Miss();
            // The new run scores 1, yet the best of 2 from the finished run is kept.
            Assert.Contains("Best 2", game.UI.ResultText.text);
        }
    }
}
