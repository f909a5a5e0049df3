/*
 * Sets up a fresh game for each test. The constructor fixes the host's platform, language, data
 * folder, screen size and random seed, resets the host, applies the program defaults, lets the
 * caller adjust things and then starts the Player. The fluent methods advance frames or run player
 * commands and return the same Game, and Listener records what the global event manager delivers.
 * All of this runs through static host state, which is why parallel test runs are turned off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galbetro.Components;
using Galbetro.Components.Managers;
using Galbetro.Components.Poly;
using Galbetro.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Galbetro.Tests
{
    /// <summary>
    /// Starts the build as the start does, in a fresh data folder, with the host quiet.
    /// </summary>
    public class Game
    {
        public readonly Player Player = new Player();

        public Game(RuntimePlatform platform = RuntimePlatform.Android, bool showTitle = false, string data = null, Action<Game> before = null)
        {
            Host.Echo = false;
            Host.Platform = platform;
            Host.Language = SystemLanguage.English;
            // A new GUID in N format gives each game its own folder unless data names one.
            Host.DataPath = data ?? Path.Combine(Path.GetTempPath(), "galbetro-" + Guid.NewGuid().ToString("N"));
            Screen.DefaultWidth = 1080;
            Screen.DefaultHeight = 1920;
            Host.Reset();
            // The fixed seed makes the random parts of each run repeat.
            UnityEngine.Random.InitState(7);
            Program.Defaults();
            Player.Scenes.ShowTitle = showTitle;
            // before runs after the defaults and ahead of Start, so what it sets is already in
            // place when the game starts.
            before?.Invoke(this);
            Player.Start();
        }

        public Game Run(params string[] lines)
        {
            foreach (var line in lines) Player.Run(line);
            return this;
        }

        public Game Frames(int count)
        {
            Host.RunFrames(count);
            return this;
        }

        /// <summary>Runs frames until the condition holds; fails after limit frames.</summary>
        public Game Until(Func<bool> condition, int limit = 2000)
        {
            // The condition is checked before each frame, so no frame runs when it already holds;
            // the assertion checks it once more and shows the last 20 output lines.
            for (var i = 0; i < limit && !condition(); i++) Host.RunFrame();
            Assert.True(condition(), "condition not reached; output:\n" + string.Join("\n", Host.Output.TakeLast(20)));
            return this;
        }

        /// <summary>Loads the game scene and waits for the round to be playable.</summary>
        public Game Ready()
        {
            return Until(() => Polymaster.Instance != null && Host.SceneIndex == 1 && Polymaster.Instance.GameState == Helpers.Enums.GameState.Started && Edges.Count > 0);
        }

        public static List<Edge> Edges => Player.Edges();

        public static Polymaster Master => Polymaster.Instance;

        public Game HitAll()
        {
            var count = Edges.Count;
            // The count is read once, so the hits go to indices 0 to count-1 of the round that was
            // ready when this was called.
            for (var i = 0; i < count; i++) Player.Run("hit " + i);
            return this;
        }

        public static CanvasGroup Group<T>() where T : Component => Host.FindAll<T>()[0].GetComponent<Galbetro.Components.UI.OverlayGroup>().CanvasGroup;

        public static bool Printed(string text) => Host.Output.Any(l => l.Contains(text));
    }

    /// <summary>Hears the given codes on the global event manager; Then runs after each.</summary>
    public class Listener : IEventSubscriber
    {
        public readonly List<(int code, object data)> Heard = new List<(int, object)>();
        public Action<int> Then;
        public IList<int> SubscribedEvents { get; } = new List<int>();
        public IList<int> GlobalSubscribedEvents { get; } = new List<int>();

        public Listener(params int[] codes) => EventManager.Global.Subscribe(this, codes);

        public void OnEvent(int eventName, object data)
        {
            Heard.Add((eventName, data));
            Then?.Invoke(eventName);
        }
    }
}
