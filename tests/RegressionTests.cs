/*
 * Checks three behaviours, each on a fresh Game disposed by using. The first is that a miss,
 * whether by misplacement or by the block's lifetime expiring, plays one bad-placement sound,
 * shows the result panel, stops the run and saves score and cash. The second is that background
 * props seen while stacking to height 25 appear at the right heights and on the right sides. The
 * third is that the crane's bobbing speed stays in range while swinging.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace VALRINIA.BlockTower.Tests
{
    /// <summary>
    /// Faults once mended: a miss ending the run more than once, props kept past their height, the
    /// bobbing speed drifting off.
    /// </summary>
    public class RegressionTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AMissEndsTheRunOnceAndSavesTheScoreAndCash(bool lifetimeRunsOut)
        {
            using Game game = new Game();
            // A 0.3 lifetime lets the single drop at 0 expire within the two-second run; otherwise
            // two aligned drops stack first and the drop at 5 misses.
            if (lifetimeRunsOut)
                game.Crane.BlockLifetime = 0.3f;
            else
            {
                game.DropAt(0);
                game.DropAt(0);
            }

            game.DropAt(lifetimeRunsOut ? 0 : 5);
            game.Run(2);

            Assert.Equal(1, game.Sounds("BadBlockPlacement"));
            Assert.True(game.UI.ResultPanel.activeSelf);
            Assert.False(game.Manager.gameActive);
            // The expiry case expects GetFloat's default of -1, with no score saved; the
            // misplacement case expects 2 for the two stacked blocks.
            Assert.Equal(lifetimeRunsOut ? -1 : 2, PlayerPrefs.GetFloat("ScoreBlockTower", -1));
            Assert.Equal(game.Manager.currentCash, PlayerPrefs.GetFloat("Cash", -1));
        }

        [Fact]
        public void PropsUnlockExpireAndKeepToTheirSides()
        {
            using Game game = new Game();
            Transform background = game.Manager.Background;
            // Each record holds the name without "(Clone)", the tower height and x when first
            // seen, and the transform for checking its later position.
            List<(string name, float height, float x, Transform prop)> spawns = new List<(string, float, float, Transform)>();
            HashSet<Transform> shown = new HashSet<Transform>();
            while (game.Crane.totalHeight < 25)
            {
                game.DropAt(0);
                Transform[] active = Enumerable.Range(0, background.childCount).Select(background.GetChild).Where(p => p.gameObject.activeSelf).ToArray();
                foreach (Transform prop in active.Where(p => !shown.Contains(p)))
                    spawns.Add((prop.name.Replace("(Clone)", ""), game.Crane.totalHeight, prop.position.x, prop));
                // Replacing the set rather than adding to it makes a prop that is deactivated and
                // then shown again count as a new spawn.
                shown = new HashSet<Transform>(active);
            }

            // Clouds stop spawning above height 8, while birds must spawn above it.
            Assert.DoesNotContain(spawns, s => s.name == "Cloud" && s.height > 8);
            Assert.Contains(spawns, s => s.name == "Bird" && s.height > 8);
            Assert.All(spawns.Where(s => s.name == "Bird"), s => Assert.True(s.x < 0));
            // At least one bird must have moved since it first appeared.
            Assert.Contains(spawns, s => s.name == "Bird" && s.prop.position.x != s.x);
            var balloon = Assert.Single(spawns, s => s.name == "Balloon");
            Assert.True(balloon.height >= 15 && balloon.x > 0);
        }

        [Fact]
        public void TheBobbingSpeedStaysAroundTheSetSpeed()
        {
            using Game game = new Game(CraneMode.Swing);
            // 200 steps of 2.5 seconds cover 500 simulated seconds; the 1e-4 margin absorbs float
            // rounding at the range ends.
            for (int i = 0; i < 200; i++)
            {
                game.Run(2.5f);
                // The scene keeps the inspector's BobbleSpeed 0.4 and BobbleSpeedOffset 0.1.
                Assert.InRange(game.Crane.BobbleSpeed, 0.3f - 1e-4f, 0.5f + 1e-4f);
            }
        }
    }
}
