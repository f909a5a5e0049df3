/*
 * Reads command-line switches into local settings, applies them to the simulated device and
 * services, and starts the build through Player. It then feeds each trimmed line of standard input
 * to Player.Run until the input ends. Every switch is parsed before anything is applied, so a bad
 * switch exits with code 2 and starts nothing; the end of input returns 0.
 */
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
            var adInitFailures = 0;
            var signInFails = false;
            var player = new Player();
            try
            {
                for (var i = 0; i < args.Length; i++)
                {
                    // Value consumes the next argument by advancing the loop's own index i, so
                    // "--seed 7" is read as one switch plus its value. A value-taking switch in
                    // last place throws ArgumentException, and the program exits with 2.
                    string Value() => i + 1 < args.Length ? args[++i] : throw new ArgumentException(args[i] + " needs a value");
                    switch (args[i])
                    {
                        case "--platform":
                            // Enum names match without regard to case, so "android" and "Android"
                            // both work; an unknown name throws ArgumentException.
                            Host.Platform = Enum.Parse<RuntimePlatform>(Value(), true);
                            break;
                        case "--data":
                            Host.DataPath = Value();
                            break;
                        case "--seed":
                            UnityEngine.Random.InitState(int.Parse(Value()));
                            break;
                        case "--width":
                            width = int.Parse(Value());
                            break;
                        case "--height":
                            height = int.Parse(Value());
                            break;
                        case "--language":
                            Host.Language = Enum.Parse<SystemLanguage>(Value(), true);
                            break;
                        case "--ad-init-failures":
                            adInitFailures = int.Parse(Value());
                            break;
                        case "--sign-in-fails":
                            // Takes no value; the switch being present is enough.
                            signInFails = true;
                            break;
                        default:
                            Console.Error.WriteLine("unknown argument " + args[i]);
                            return 2;
                    }
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException)
            {
                Console.Error.WriteLine(e.Message);
                return 2;
            }
            // The parsed values are applied only here, after the whole command line was accepted.
            Screen.DefaultWidth = width;
            Screen.DefaultHeight = height;
            Host.Reset();
            Defaults();
            IronSource.InitFailures = adInitFailures;
            Social.SignInSucceeds = !signInFails;
            player.Start();

            string line;
            // Console.ReadLine returns null at end of input, which ends the loop; each line is
            // trimmed before Run sees it.
            while ((line = Console.ReadLine()) != null)
                player.Run(line.Trim());
            return 0;
        }

        /// <summary>The services' settings on this device: the store's catalogue and the platform's achievements.</summary>
        public static void Defaults()
        {
            // The achievement list is cleared first, so calling Defaults again still leaves
            // exactly five ids, ACHIEVEMENT_ID_LEVEL_20 to ACHIEVEMENT_ID_LEVEL_100 in steps of
            // 20.
            Billing.Store.Catalogue["premium"] = "$1.99";
            Social.AchievementIds.Clear();
            foreach (var level in new[] { 20, 40, 60, 80, 100 })
                Social.AchievementIds.Add("ACHIEVEMENT_ID_LEVEL_" + level);
        }
    }
}
