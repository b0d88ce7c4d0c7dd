using System;
using System.Linq;
using UnityEngine;
using VALRINIA.BlockTower.Example;
using Xunit;

namespace VALRINIA.BlockTower.Tests
{
    /// <summary>What the game does, one test each, through the example's scene.</summary>
    public class GameplayTests
    {
        [Fact]
        public void StartShowsTheSavedCashAndHangsABlock()
        {
            using Game game = new Game(savedCash: 250);
            // Game saves 250 under the Cash key before the scene loads, so this reads the saved
            // value back; with no save the next test expects 1000.
            Assert.Equal("250", game.UI.CashText.text);
            Assert.NotNull(game.Hanging);
        }

        [Fact]
        public void FirstTapDropsTheBlockOntoTheGroundAndScores()
        {
            using Game game = new Game();
            Assert.Equal("1000", game.UI.CashText.text);
            Block block = game.Hanging;

            game.Tap();
            // No frame limit: this polls until the landed block records what it rests on, then
            // runs one more frame before the checks.
            while (block.previousBlock == null)
                game.Frame();
            game.Frame();

            Assert.Equal(game.Manager.Ground, block.previousBlock);
            Assert.Equal(1, game.Sounds("GroundBlockPlacement"));
            Assert.NotNull(game.Manager.Ground.GetComponentInChildren<ParticleSystem>());
            Assert.NotEqual(new Vector3(0, 3, -15), CameraShake.instance.transform.position);
            // {0:0} prints the sum with no decimals, rounding any fraction, e.g. a reward of 12.4
            // would expect "1012".
            Assert.Equal(string.Format("{0:0}", 1000 + block.CashReward), game.UI.CashText.text);
            Assert.Equal(string.Format("{0:0}", block.Points), game.UI.ScoreText.text);
        }

        [Fact]
        public void SwingCraneSwaysBobsAndHangsTheNextBlockAfterTheDelay()
        {
            using Game game = new Game(CraneMode.Swing);
            Transform crane = game.Crane.transform;
            // 270 frames are 4.5 seconds; a spread of crane.up.x above 0.2 is, for a tilt about z
            // alone, a sway of at least about 11.5 degrees.
            float[] lean = new float[270], height = new float[270];
            for (int i = 0; i < lean.Length; i++)
            {
                game.Frame();
                lean[i] = crane.up.x;
                height[i] = crane.position.y;
            }
            Assert.True(lean.Max() - lean.Min() > 0.2f);
            Assert.True(height.Max() - height.Min() > 0.1f);

            game.Tap();
            // Run rounds to whole frames: with a delay of 1 s this runs 54 frames and expects no
            // block, then 12 more and expects one, bracketing the delay within 0.1 s.
            game.Run(game.Crane.BlockCreationDelay - 0.1f);
            Assert.Null(game.Hanging);
            game.Run(0.2f);
            Assert.NotNull(game.Hanging);
        }

        [Fact]
        public void SlideCraneWaitsAtTheCentreThenSlidesFasterAndRisesOnceTheTowerIsTall()
        {
            using Game game = new Game();
            Transform crane = game.Crane.transform;
            game.Run(1);
            Assert.Equal(0, crane.position.x);

            game.DropAt(0);
            // Advances one frame and returns that frame's sideways move times 60, in units per
            // second: 0.05 in a frame gives 3.
            float Speed()
            {
                float x = crane.position.x;
                game.Frame();
                return Math.Abs(crane.position.x - x) * 60;
            }
            float afterBlock = Speed();
            game.WaitForBlock();
            // Precision 3 rounds both values to three decimals, so the crane must sit on the edge
            // border, on either side, once the next block hangs.
            Assert.Equal(game.Crane.EdgeBorder, Math.Abs(crane.position.x), 3);
            float afterBorder = Speed();
            Assert.True(afterBlock > game.Crane.StartSlideSpeed && afterBorder > afterBlock);
            Assert.Equal(9, crane.position.y, 3);

            while (game.Crane.totalHeight < game.Crane.HeightStart)
                game.DropAt(0);
            game.Run(8);
            Assert.NotEqual(9, crane.position.y, 3);
            Assert.InRange(crane.position.y, game.Crane.MinBottomBorder, game.Crane.MaxTopBorder);
        }

        [Fact]
        public void PlacementsAreGradedPerfectGoodOrPlainByTheirMisalignment()
        {
            using Game game = new Game();
            // The first drop lands on the ground; the 0.04 offset must be graded perfect, with
            // misalignment 0 and a rotation equal, within the Quaternion dot-product tolerance, to
            // the block beneath.
            game.DropAt(0);
            game.DropAt(0.04f);
            Block perfect = game.Crane.highestBlock.GetComponent<Block>();
            Assert.Equal(0, perfect.misallignmentPercent);
            Assert.Equal(perfect.previousBlock.rotation, perfect.transform.rotation);
            Assert.Equal(1, game.Sounds("PerfectBlockPlacement"));

            game.DropAt(0.15f);
            Assert.Equal(1, game.Sounds("GoodBlockPlacement"));
            game.DropAt(0.4f);
            Assert.InRange(game.Crane.highestBlock.GetComponent<Block>().misallignmentPercent, 15, 25);
            Assert.Equal(1, game.Sounds("PerfectBlockPlacement"));
            Assert.Equal(1, game.Sounds("GoodBlockPlacement"));
            // Four landings in all: ground, perfect, good and plain, which together must have
            // printed three NormalBlockPlacement sounds.
            Assert.Equal(3, game.Sounds("NormalBlockPlacement"));
            Assert.Equal(4, game.Crane.totalHeight);
        }

        [Fact]
        public void TheWorldScrollsABlockPerBlockAndRemovesWhatFallsBelowTheHorizon()
        {
            using Game game = new Game();
            Transform ground = game.Manager.Ground, hills = game.Manager.Background.GetChild(0);
            float hillsHeight = hills.position.y;
            // Set to -3 so removal comes within a few drops: after three landings the ground at
            // -2.5 is still above it and active, and two more landings leave it and the first
            // block inactive.
            game.Manager.RemoveHorizon = -3;
            game.DropAt(0);
            Transform baseBlock = game.Crane.highestBlock;
            game.DropAt(0);
            game.DropAt(0);
            Assert.Equal(-2.5f, ground.position.y, 3);
            Assert.True(hills.position.y < hillsHeight);
            Assert.True(ground.gameObject.activeSelf && baseBlock.gameObject.activeSelf);

            game.DropAt(0);
            game.DropAt(0);
            Assert.False(ground.gameObject.activeSelf);
            Assert.False(baseBlock.gameObject.activeSelf);
        }

        [Fact]
        public void HigherBlockTypesComeWithHeightAndADroppedCrystalTurns()
        {
            using Game game = new Game();
            while (game.Crane.totalHeight < 5)
                game.DropAt(0);
            game.Run(5);
            Assert.StartsWith("Stone", game.Hanging.name);

            while (game.Crane.totalHeight < 10)
                game.DropAt(0);
            game.Run(5);
            Rotate3D rotate = game.Hanging.GetComponent<Rotate3D>();
            Assert.False(rotate.enabled);
            game.DropAt(0);
            Quaternion turn = rotate.transform.rotation;
            game.Run(0.5f);
            Assert.True(rotate.enabled);
            Assert.NotEqual(turn, rotate.transform.rotation);
        }

        [Fact]
        public void TheSkyFadesIntoTheNextBandAndBackAsTheTowerGrowsAndShrinks()
        {
            using Game game = new Game();
            GameManager.SkyboxTransition first = game.Manager.SkyboxTrasition[0], second = game.Manager.SkyboxTrasition[1];
            while (game.Crane.totalHeight < 11)
                game.DropAt(0);
            game.Run(2);
            // Two seconds after reaching height 11, the red channel must lie 10% of the way from
            // the first band's colour to the second's, e.g. 0.2 and 0.7 give 0.25, to three
            // decimals.
            Assert.Equal(first.SkyColor.r + (second.SkyColor.r - first.SkyColor.r) * 0.1f, RenderSettings.skybox.GetColor("_SkyColor").r, 3);

            game.DropAt(1.1f);
            game.Run(2);
            Assert.Equal(10, game.Crane.totalHeight);
            Assert.Equal(first.SkyColor, RenderSettings.skybox.GetColor("_SkyColor"));
        }

        [Fact]
        public void TheTowerLeansTowardItsRunningOffsetMoreHigherUp()
        {
            using Game game = new Game();
            game.DropAt(0);
            game.DropAt(0.4f);
            game.DropAt(0.4f);
            game.Run(3);
            Block top = game.Crane.highestBlock.GetComponent<Block>(), below = top.previousBlock.GetComponent<Block>();
            // up.x > 0 means the pivot leans toward +x, the side of the 0.4 offsets; the top block
            // must lean further that way than the one below.
            Assert.True(top.mainPivot.up.x > below.mainPivot.up.x);
            Assert.True(below.mainPivot.up.x > 0);
        }

        [Fact]
        public void ThePoolPrespawnsReusesAndTakesBackCopiesOnTime()
        {
            using Game game = new Game();
            Transform pool = PoolManager.instance.transform;
            Transform[] prespawned = Enumerable.Range(0, pool.childCount).Select(pool.GetChild).ToArray();
            Assert.Equal(5, prespawned.Length);
            ParticleSystem effect = game.Crane.BlockSlot.GetComponentInChildren<ParticleSystem>();
            game.Run(effect.duration + 0.1f);
            Assert.False(effect.gameObject.activeSelf);
            Assert.Equal(pool, effect.transform.parent);

            game.DropAt(0);
            game.WaitForBlock();
            Assert.Contains(game.Hanging.transform, prespawned);
            Assert.Same(effect, game.Crane.BlockSlot.GetComponentInChildren<ParticleSystem>());

            // A copy kept under a parent that is then destroyed is not handed out again.
            Transform prefab = game.Manager.BlockSpawned.transform, parent = new GameObject().transform;
            PoolManager.instance.Despawn(PoolManager.instance.Spawn(prefab, Vector3.zero, Quaternion.identity, parent), false);
            UnityEngine.Object.Destroy(parent.gameObject);
            // Assert.True uses Object's bool conversion, so it passes only if Spawn returns an
            // object that exists and is not destroyed.
            Assert.True(PoolManager.instance.Spawn(prefab, Vector3.zero, Quaternion.identity));
        }

        [Fact]
        public void TapsOnTheUIAndWhileABlockFallsAreIgnored()
        {
            using Game game = new Game();
            Block block = game.Hanging;
            // A tap aimed at a UI object makes EventSystem.IsPointerOverGameObject true in that
            // frame, and the hanging block must stay.
            game.Tap(game.UI.ScoreText.gameObject);
            game.Run(1);
            Assert.Same(block, game.Hanging);

            // Two taps in consecutive frames must give a single drop: one ground sound and a
            // height of 1.
            game.Tap();
            game.Tap();
            game.Run(1.5f);
            Assert.Equal(1, game.Sounds("GroundBlockPlacement"));
            Assert.Equal(1, game.Crane.totalHeight);
        }
    }
}
