using Galbetro.Components.Managers;
using Galbetro.Helpers;
using Galbetro.Helpers.Pools;
using UnityEngine;

namespace Galbetro.Components.Manager
{
    /// <summary>
    /// Reports the best result to the platform's leaderboards, and tells the game when its saved
    /// data is loaded and the player is signed in.
    /// </summary>
    public class SocialManager : BaseComponent
    {
        public static SocialManager Instance { get; private set; }

        public string LevelsLeaderboardId = "LEADERBOARD_ID_LEVELS";
        public string EndlessLeaderboardId = "LEADERBOARD_ID_ENDLESS";

        public bool Authenticated
        {
            get { return Social.localUser.authenticated; }
        }

        protected override void Awake()
        {
            Instance = this;
            base.Awake();
        }

        /// <summary>
        /// The saved data is there once the scene starts; sign-in may still be pending.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            if (Authenticated)
                EventManager.Global.Fire(EventType.LocalDataLoaded);
            else
                Social.localUser.Authenticate(OnAuthenticated);
        }

        private void OnAuthenticated(bool success)
        {
            if (success)
                EventManager.Global.Fire(EventType.LocalDataLoaded);
        }

        /// <summary>
        /// Top score in endless, top level in levels, to the matching leaderboard.
        /// </summary>
        public void ReportScore()
        {
            if (!Authenticated) return;

            if (LocalDataHelper.GameMode == Enums.GameMode.Endless)
                Social.ReportScore(LocalDataHelper.TopScore, EndlessLeaderboardId, null);
            else
                Social.ReportScore(LocalDataHelper.TopLevel, LevelsLeaderboardId, null);
        }
    }
}
