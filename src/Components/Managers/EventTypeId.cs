using Galbetro.Helpers;

namespace Galbetro.Components.Managers
{
    /// <summary>
    /// Event codes under the names the overlays use; every value comes from Events, so names for
    /// one event share its code.
    /// </summary>
    public static class EventTypeId
    {
        public const int TriggerDown = Events.Polyhedron.UpdateScore;
        public const int PolyDestroyed = Events.Polyhedron.Destroy;
        public const int AnimationStart = Events.Game.IntroStart;
        public const int MenuShow = Events.Game.Restart;
        public const int HittableHit = Events.Game.Perfect;
        public const int LocalizationChanged = Events.Game.Localize;
        public const int ShareYes = Events.Game.PromptShare;
        public const int LevelComplete = Events.Game.LevelStarted;
        public const int ReturnPressed = Events.Game.BeforeRestart;
        public const int TimeReached = Events.Game.TimeReached;
        public const int RestartPressed = Events.Ads.Show;
        public const int RateYes = Events.Prompts.RateAccept;
        public const int RateNo = Events.Prompts.RateReject;
        public const int ShareYesConfirm = Events.Prompts.ShareAccept;
        public const int ShareNoConfirm = Events.Prompts.ShareReject;
        public const int PurchaseComplete = Events.Purchase.PurchaseFinish;
        public const int RestoreComplete = Events.Purchase.RestoreFinish;
        public const int ButtonPressed = Events.UI.Interact;
        public const int PickupHit = Events.Weapon.Changed;
        public const int ShooterShotSpawned = Events.Weapon.ShotSpawned;
    }
}
