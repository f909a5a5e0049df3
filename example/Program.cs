using System;
using UnityEngine;

namespace Galbetro.Example
{
    /// <summary>
    /// The start: sets the device from the arguments, starts the build at scene 0 and reads one
    /// input command a line from standard input (see README).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var width = Screen.DefaultWidth;
            var height = Screen.DefaultHeight;
            var player = new Player();
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--platform":
                        Host.Platform = Enum.Parse<RuntimePlatform>(args[i + 1], true);
                        break;
                    case "--data":
                        Host.DataPath = args[i + 1];
                        break;
                    case "--seed":
                        UnityEngine.Random.InitState(int.Parse(args[i + 1]));
                        break;
                    case "--width":
                        width = int.Parse(args[i + 1]);
                        break;
                    case "--height":
                        height = int.Parse(args[i + 1]);
                        break;
                    case "--language":
                        Host.Language = Enum.Parse<SystemLanguage>(args[i + 1], true);
                        break;
                    default:
                        Console.Error.WriteLine("unknown argument " + args[i]);
                        return 2;
                }
            }
            Screen.DefaultWidth = width;
            Screen.DefaultHeight = height;
            Host.Reset();
            Defaults();
            player.Start();

            string line;
            while ((line = Console.ReadLine()) != null)
                player.Run(line.Trim());
            return 0;
        }

        /// <summary>The services' settings on this device: the store's catalogue and the platform's achievements.</summary>
        public static void Defaults()
        {
            Billing.Store.Catalogue["premium"] = "$1.99";
            Social.AchievementIds.Clear();
            foreach (var level in new[] { 20, 40, 60, 80, 100 })
                Social.AchievementIds.Add("ACHIEVEMENT_ID_LEVEL_" + level);
        }
    }
}
