// Stand-in for the platform's sign-in, leaderboards and achievements behind Unity's Social API
// (Google Play Games / Game Center on a device). It signs the local user in, keeps the scores and
// achievement progress reported to it, and loads the achievements its platform setting defines.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
        void ReportProgress(Action<bool> callback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        /// <summary>Host setting: the achievement ids the platform defines.</summary>
        public static readonly List<string> AchievementIds = new List<string>();

        /// <summary>Host setting: whether sign-in succeeds.</summary>
        public static bool SignInSucceeds = true;

        /// <summary>What was reported: leaderboard id to score, achievement id to percent.</summary>
        public static readonly Dictionary<string, long> Scores = new Dictionary<string, long>();
        public static readonly Dictionary<string, double> Progress = new Dictionary<string, double>();

        public static ILocalUser localUser { get; private set; } = new LocalUser();

        /// <summary>Host: the device starts again, signed out, with nothing reported.</summary>
        public static void Reset()
        {
            localUser = new LocalUser();
            SignInSucceeds = true;
            Scores.Clear();
            Progress.Clear();
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            var ok = localUser.authenticated;
            if (ok)
            {
                Scores[board] = score;
                Host.Print($"social: score {score} reported to {board}");
            }
            callback?.Invoke(ok);
        }

        public static void ReportProgress(string id, double progress, Action<bool> callback)
        {
            var ok = localUser.authenticated;
            if (ok)
            {
                Progress[id] = progress;
                Host.Print($"social: achievement {id} at {progress:0.#}%");
            }
            callback?.Invoke(ok);
        }

        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            var list = new List<IAchievement>();
            if (localUser.authenticated)
                foreach (var id in AchievementIds)
                    list.Add(new Achievement { id = id, percentCompleted = Progress.TryGetValue(id, out var p) ? p : 0 });
            callback(list.ToArray());
        }

        private class LocalUser : ILocalUser
        {
            public bool authenticated { get; private set; }

            public void Authenticate(Action<bool> callback)
            {
                authenticated = SignInSucceeds;
                Host.Print("social: sign-in " + (authenticated ? "succeeded" : "failed"));
                callback?.Invoke(authenticated);
            }
        }

        private class Achievement : IAchievement
        {
            public string id { get; set; }
            public double percentCompleted { get; set; }
            public void ReportProgress(Action<bool> callback) => Social.ReportProgress(id, percentCompleted, callback);
        }
    }
}
