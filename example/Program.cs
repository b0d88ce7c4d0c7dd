/*
 * Runs the game from a terminal. Main reads --mode and --seed, seeds UnityEngine.Random, loads the
 * scene and steps one frame. It then turns each input line into frames to run or clicks to make.
 * Every command ends with PrintChanges, which prints only the UI texts that differ from what was
 * last printed, so the output shows what each command changed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace VALRINIA.BlockTower.Example
{
    /// <summary>
    /// Plays the engine's part in a terminal: builds the scene, runs it at 60 frames a game second
    /// and reads one command a line. Sounds are printed as they play, changed texts after each command.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// 60 frames per game second, whatever real time passes.
        /// </summary>
        const float FrameTime = 1f / 60;
        const string Usage = "commands: tap | wait SECONDS | look | continue | ad | restart | quit";

        /// <summary>
        /// The last printed text per label. It starts empty, so the first PrintChanges prints all
        /// three.
        /// </summary>
        static readonly Dictionary<string, string> shown = new Dictionary<string, string>();

        static int Main(string[] args)
        {
            CraneMode mode = CraneMode.Swing;
            int seed = System.Environment.TickCount;
            // Arguments are read in pairs. A trailing flag gets an empty value and fails its
            // check, so "--seed" alone prints the usage and exits with 2.
            for (int i = 0; i < args.Length; i += 2)
            {
                string value = i + 1 < args.Length ? args[i + 1] : "";
                if (args[i] == "--mode" && (value == "swing" || value == "slide"))
                    mode = value == "swing" ? CraneMode.Swing : CraneMode.Slide;
                else if (!(args[i] == "--seed" && int.TryParse(value, out seed)))
                {
                    Console.Error.WriteLine("usage: [--mode swing|slide] [--seed N]");
                    return 2;
                }
            }

            UnityEngine.Random.InitState(seed);
            Console.WriteLine($"Block Tower: {mode} crane, seed {seed}. {Usage}");
            BlockTowerScene.Load(mode);
            // One frame lets the woken behaviours run Start and their first Update before the
            // first texts are printed.
            Run(1);
            PrintChanges();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                string command = words.Length > 0 ? words[0] : "";
                if (command == "quit")
                    break;
                else if (command == "tap")
                    Press(null);
                else if (command == "wait" && words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds) && seconds >= 0)
                    Run((int)Math.Round(seconds / FrameTime));
                else if (command == "look")
                    Look();
                else if (command == "continue")
                    Press(BlockTowerScene.ContinueButton);
                else if (command == "ad")
                    Press(BlockTowerScene.AdButton);
                else if (command == "restart")
                    Press(BlockTowerScene.PlayAgainButton);
                else
                    Console.WriteLine(Usage);
                // This also runs after an unknown command, so only the usage line appears then.
                PrintChanges();
            }
            return 0;
        }

        static void Run(int frames)
        {
            for (int i = 0; i < frames; i++)
                Engine.Step(FrameTime);
        }

        // The frame of the click, and one more for what it starts (a reloaded scene starts there).
        static void Press(GameObject target)
        {
            Engine.Click(target);
            Run(2);
        }

        static void Look()
        {
            BlockCrane crane = BlockCrane.instance;
            Block hanging = crane.BlockSlot.GetComponentInChildren<Block>();
            Console.WriteLine(hanging == null ? "no block hanging" : $"hanging block at x {hanging.transform.position.x:0.00}, y {hanging.transform.position.y:0.00}");
            // A highest block with no Block component is read as the ground.
            Block top = crane.highestBlock.GetComponent<Block>();
            // Adding half the mesh height to the block's centre gives the tower's top face.
            Console.WriteLine(top == null ? "tower top: the ground" : $"tower top at x {top.transform.position.x:0.00}, y {top.transform.position.y + top.meshHeight / 2:0.00}, tower height {crane.totalHeight:0.##}");
        }

        static void PrintChanges()
        {
            UIManager ui = UIManager.instance;
            Show("cash", ui.CashText.text);
            Show("score", ui.ScoreText.text);
            Show("result panel", ui.ResultPanel.activeSelf ? "shown\n" + ui.ResultText.text : "hidden");
        }

        static void Show(string name, string text)
        {
            if (shown.TryGetValue(name, out string last) && last == text)
                return;
            shown[name] = text;
            // Continuation lines are indented two spaces so that multi-line result text stays
            // under its label.
            Console.WriteLine($"{name}: {text.Replace("\n", "\n  ")}");
        }
    }
}
