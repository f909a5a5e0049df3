using UnityEngine;

namespace Galbetro.Helpers
{
    public static class Constants
    {
        /// <summary>
        /// Event codes under the names the UI overlays use; every value comes from Events.
        /// </summary>
        public static class EventTypes
        {
            public const int LocalizationChanged = Events.Game.Localize;
            public const int PolygonReady = Events.Game.IntroReset;
            public const int PolygonChaos = Events.Polyhedron.Chaos;
            public const int MenuOpened = Events.UI.MenuOpened;
            public const int OrientationChanged = Events.UI.AspectRatio;
            public const int IAPPendingPurchase = Events.Purchase.PurchaseStart;
            public const int IAPSuccessPurchase = Events.Purchase.PurchaseFinish;
            public const int IAPFailPurchase = Events.Purchase.PurchaseFailed;
            public const int IAPPendingRestore = Events.Purchase.RestoreStart;
            public const int IAPSuccessRestore = Events.Purchase.RestoreFinish;
            public const int IAPFailRestore = Events.Purchase.RestoreFailed;
        }

        public static class Polygon
        {
            /// <summary>
            /// Share of the sides that must be lit before a defeat can offer the retry ad.
            /// </summary>
            public const float CompletitionForRetry = 0.5f;
            public const int AttemptsBeforeRetry = 3;
            public const int LevelForGuaranteedRetry = 20;
            public const int RemainingForGuaranteedRetry = 2;
            public const int LosingStreakBeforeUltraMode = 5;
            /// <summary>
            /// Endless mode can be picked once TopLevel reaches this level.
            /// </summary>
            public const int EndlessUnlockLevel = 10;
        }

        /// <summary>
        /// Shared waits; WaitForSeconds holds no state, so one instance serves every coroutine.
        /// </summary>
        public static class Wait
        {
            public static readonly WaitForSeconds Twentieth = new WaitForSeconds(0.05f);
            public static readonly WaitForSeconds Tenth = new WaitForSeconds(0.1f);
            public static readonly WaitForSeconds Quarter = new WaitForSeconds(0.25f);
            public static readonly WaitForSeconds Half = new WaitForSeconds(0.5f);
            public static readonly WaitForSeconds ThreeQuarter = new WaitForSeconds(0.75f);
            public static readonly WaitForSeconds FourFifth = new WaitForSeconds(0.8f);
            public static readonly WaitForSeconds One = new WaitForSeconds(1f);
            public static readonly WaitForEndOfFrame EndOfFrame = new WaitForEndOfFrame();
        }

        public static class Colors
        {
            public static readonly Color ClearWhite = new Color(1f, 1f, 1f, 0f);
        }

        /// <summary>
        /// Anchor points in the parent's normalized space; OffLeft lies outside it.
        /// </summary>
        public static class Anchor
        {
            public static readonly Vector2 TopLeft = new Vector2(0f, 1f);
            public static readonly Vector2 TopRight = new Vector2(1f, 1f);
            public static readonly Vector2 OffLeft = new Vector2(-1f, 1f);
        }

        public static class Sound
        {
            /// <summary>
            /// Semitone steps of a major scale from its root.
            /// </summary>
            public static readonly int[] MajorScaleTones = { 0, 2, 4, 5, 7, 9, 11 };
        }

        public static class UI
        {
            /// <summary>
            /// Progress at which an async scene load waits for its activation.
            /// </summary>
            public const float MaxProgress = 0.9f;
        }
    }
}
