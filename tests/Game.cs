using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using VALRINIA.BlockTower.Example;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace VALRINIA.BlockTower.Tests
{
    /// <summary>
    /// Loads the example's scene and plays it as the example does: frames at 60 a second, taps,
    /// and the sounds that the stand-in's speaker printed.
    /// </summary>
    sealed class Game : IDisposable
    {
        const float FrameTime = 1f / 60;

        readonly TextWriter console = Console.Out;
        readonly StringWriter speaker = new StringWriter();

        public Game(CraneMode mode = CraneMode.Slide, float? savedCash = null, int seed = 1)
        {
            Console.SetOut(speaker);
            PlayerPrefs.DeleteAll();
            if (savedCash != null)
                PlayerPrefs.SetFloat("Cash", savedCash.Value);
            UnityEngine.Random.InitState(seed);
            BlockTowerScene.Load(mode);
            Frame();
        }

        public BlockCrane Crane => BlockCrane.instance;
        public GameManager Manager => GameManager.instance;
        public UIManager UI => UIManager.instance;
        public Block Hanging => Crane.BlockSlot.GetComponentInChildren<Block>();

        public void Frame() => Engine.Step(FrameTime);

        public void Run(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds / FrameTime); i++)
                Frame();
        }

        public void Tap(GameObject ui = null)
        {
            Engine.Click(ui);
            Frame();
        }

        public int Sounds(string clip) => Regex.Matches(speaker.ToString(), "sound: " + clip + "\\r?\\n").Count;

        /// <summary>
        /// Waits for the hanging block to come over the top of the tower, moved by offset along x,
        /// taps in that frame, and lets the drop land.
        /// </summary>
        public void DropAt(float offset)
        {
            WaitForBlock();
            float last = Hanging.transform.position.x;
            for (int i = 0; i < 1200; i++)
            {
                Frame();
                float x = Hanging.transform.position.x, step = x - last, target = Crane.highestBlock.position.x + offset;
                last = x;
                if (Math.Abs(x + step - target) <= Math.Abs(step) / 2 + 1e-4f)
                    break;
            }
            Tap();
            Run(1);
        }

        /// <summary>Runs until the next block hangs under the crane, ten seconds at most.</summary>
        public void WaitForBlock()
        {
            for (int i = 0; Hanging == null && i < 600; i++)
                Frame();
        }

        /// <summary>Drops the next block far beside the tower and waits for the result screen.</summary>
        public void Miss()
        {
            DropAt(5);
            Run(1.5f);
        }

        public void Dispose() => Console.SetOut(console);
    }
}
