/*
 * Collects the integer event codes that the game's components fire and listen with, under the
 * names those components use. Each one is taken from a constant in Events, grouped by area:
 * polyhedron, game flow, ads, prompts, social, UI and keys, and gestures. Because these are const
 * fields, their values are fixed at compile time in every place that uses them, and code built
 * against older Events values has to be rebuilt when those values change.
 */
namespace Galbetro.Helpers.Pools
{
    /// <summary>
    /// Event codes under the names the game components fire and listen with; every value comes
    /// from Events, so names for one event share its code.
    /// </summary>
    public static class EventType
    {
        public const int EdgeHit = Events.Polyhedron.HitEdge;
        public const int EdgeDegenerate = Events.Polyhedron.Degenerate;
        public const int EdgeDegenerateBegin = Events.Polyhedron.DegenerateBegin;
        public const int EdgeHitCritical = Events.Polyhedron.CriticalHit;
        public const int CriticalEdgeSet = Events.Polyhedron.BlendHighlight;
        public const int ScoreChange = Events.Polyhedron.UpdateScore;
        public const int EdgeHitNormal = Events.Polyhedron.NonStreakHit;
        public const int EdgeHitStreak = Events.Polyhedron.StreakHit;
        public const int EdgeShotOut = Events.Polyhedron.CompleteHit;
        public const int PolyCollapse = Events.Polyhedron.Collapse;
        public const int LevelTransition = Events.Polyhedron.Changed;
        public const int BeforeDestroy = Events.Polyhedron.Destroy;

        public const int ResetComplete = Events.Game.Reset;
        public const int LevelUp = Events.Game.LevelUp;
        public const int LevelFailed = Events.Game.Defeat;
        public const int Restart = Events.Game.Restart;
        public const int PerfectStreak = Events.Game.Perfect;
        public const int UltraReady = Events.Game.StartRegenerate;
        public const int UltraComplete = Events.Game.EndRegenerate;
        /// <summary>
        /// AfterRetryAccept and UseContinue are the same code, so nothing that receives the value
        /// can tell them apart, and a switch cannot use both as case labels.
        /// </summary>
        public const int AfterRetryAccept = Events.Game.Continue;
        public const int UseContinue = Events.Game.Continue;
        /// <summary>
        /// Share and OfferShare are one code as well.
        /// </summary>
        public const int Share = Events.Game.PromptShare;
        public const int OfferShare = Events.Game.PromptShare;
        public const int OfferContinue = Events.Game.PromptSecondChance;
        public const int LevelCompleted = Events.Game.LevelComplete;
        public const int RestartComplete = Events.Game.IntroReset;
        public const int PromptRestartComplete = Events.Game.RestartReset;
        public const int LevelStarted = Events.Game.LevelStarted;
        public const int BeforeRestart = Events.Game.BeforeRestart;
        public const int ResettingGameBoard = Events.Game.ResettingBoard;
        public const int Haptic_Heavy = Events.Game.HapticHeavy;

        /// <summary>
        /// Three pairs below each share a code: RequestRestart with AdRequested, AdUnavailable with
        /// UnlockedRetry, and AdCompleted with RetryAccept.
        /// </summary>
        public const int RequestRestart = Events.Ads.Show;
        public const int AdRequested = Events.Ads.Show;
        public const int AdUnavailable = Events.Ads.Finished;
        public const int UnlockedRetry = Events.Ads.Finished;
        public const int AdCompleted = Events.Ads.IncentivisedFinished;
        public const int RetryAccept = Events.Ads.IncentivisedFinished;
        public const int RequestCollapsedAd = Events.Ads.RequestCollapsed;

        /// <summary>
        /// These names describe what follows an answer, while the Events members name the answer
        /// itself: OfferInterstitial is PremiumReject, and RequestIncentivisedAd is ContinueAccept.
        /// </summary>
        public const int PurchasePremium = Events.Prompts.PremiumAccept;
        public const int OfferInterstitial = Events.Prompts.PremiumReject;
        public const int RequestIncentivisedAd = Events.Prompts.ContinueAccept;
        public const int RetryReject = Events.Prompts.ContinueReject;
        public const int ReviewAccepted = Events.Prompts.RateAccept;
        public const int ReviewDeclined = Events.Prompts.RateReject;
        public const int EndlessAccepted = Events.Prompts.EndlessAccept;
        public const int EndlessDeclined = Events.Prompts.EndlessReject;

        /// <summary>
        /// LocalDataLoaded carries the social Authenticated code and ZoomCamera the UI AspectRatio
        /// code, so search Events by those member names rather than by the names here.
        /// </summary>
        public const int LocalDataLoaded = Events.Social.Authenticated;
        public const int ZoomCamera = Events.UI.AspectRatio;
        public const int CaptureScreenshot = Events.Keys.SaveScreenshot;
        public const int NextResolution = Events.Keys.Resolution;

        public const int TouchMove = Events.Gestures.TouchMove;
        public const int TouchEnd = Events.Gestures.TouchEnd;
        public const int Tap = Events.Gestures.Tap;
    }
}
