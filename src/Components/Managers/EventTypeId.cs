/*
 * Gives overlay code its own names for existing event codes, adding no new values. Several match
 * Constants.EventTypes: LocalizationChanged is the same code in both, and PurchaseComplete and
 * RestoreComplete equal IAPSuccessPurchase and IAPSuccessRestore, which PurchaseManager fires.
 */
using Galbetro.Helpers;

namespace Galbetro.Components.Managers
{
    /// <summary>
    /// Event codes under the names the overlays use; every value comes from Events, so names for
    /// one event share its code.
    /// </summary>
    public static class EventTypeId
    {
        public const int ScoreChange = Events.Polyhedron.UpdateScore;
        public const int PolyDestroyed = Events.Polyhedron.Destroy;
        public const int AnimationStart = Events.Game.IntroStart;
        /// <summary>
        /// MenuShow is the game restart code under another name.
        /// </summary>
        public const int MenuShow = Events.Game.Restart;
        public const int PerfectStreak = Events.Game.Perfect;
        public const int LocalizationChanged = Events.Game.Localize;
        public const int OfferShare = Events.Game.PromptShare;
        public const int LevelStarted = Events.Game.LevelStarted;
        public const int BeforeRestart = Events.Game.BeforeRestart;
        public const int TimeReached = Events.Game.TimeReached;
        /// <summary>
        /// RequestRestart carries the ads show code, so firing either name reaches the same
        /// subscribers.
        /// </summary>
        public const int RequestRestart = Events.Ads.Show;
        public const int RateYes = Events.Prompts.RateAccept;
        public const int RateNo = Events.Prompts.RateReject;
        public const int ShareYesConfirm = Events.Prompts.ShareAccept;
        public const int ShareNoConfirm = Events.Prompts.ShareReject;
        /// <summary>
        /// Subscribers here get the success event PurchaseManager fires after it saves premium.
        /// </summary>
        public const int PurchaseComplete = Events.Purchase.PurchaseFinish;
        public const int RestoreComplete = Events.Purchase.RestoreFinish;
        public const int ButtonPressed = Events.UI.Interact;
        public const int PickupHit = Events.Weapon.Changed;
        public const int ShooterShotSpawned = Events.Weapon.ShotSpawned;
    }
}
