/*
 * Defines event codes as integer constants, grouped by area in nested static classes and sized for
 * the int codes that IEventSubscriber.OnEvent takes. Each group owns its own numeric block, for
 * example Game from 10001, Polyhedron from 20001 and Ads from 60001. Because of this, no two codes
 * in these groups share a value, and a code's group can be read from its range. Being const, the
 * values are inlined at compile time into the code that uses them, so changing a number requires
 * rebuilding every assembly that references it.
 */
namespace Galbetro.Helpers
{
    public static class Events
    {
        /// <summary>
        /// Ad codes run from 60001 to 60004 and share the 6xxxx band with Purchase (61xxx) and
        /// Social (62xxx).
        /// </summary>
        public static class Ads
        {
            public const int Show = 60001;
            public const int Finished = 60002;
            public const int IncentivisedFinished = 60003;
            public const int RequestCollapsed = 60004;
        }

        /// <summary>
        /// Game codes hold the whole 1xxxx band. The blank lines inside the group do not break the
        /// numbering.
        /// </summary>
        public static class Game
        {
            public const int Reset = 10001;
            public const int LevelUp = 10002;
            public const int Defeat = 10003;
            public const int ResetLights = 10004;
            public const int IntroStart = 10005;
            public const int IntroFinish = 10006;
            public const int Restart = 10007;
            public const int ChangeColorScheme = 10008;
            public const int DefeatedGhost = 10009;
            public const int Perfect = 10010;

            public const int StartRegenerate = 10011;
            public const int EndRegenerate = 10012;

            public const int Continue = 10013;
            public const int Localize = 10014;
            public const int PromptShare = 10015;
            public const int PromptSecondChance = 10016;
            public const int LevelComplete = 10017;
            public const int IntroReset = 10018;
            public const int RestartReset = 10019;
            public const int LevelStarted = 10020;
            public const int BeforeRestart = 10021;
            public const int ResettingBoard = 10022;
            public const int TimeReached = 10023;
            /// <summary>
            /// Game codes run consecutively from 10001; the next free one is 10025.
            /// </summary>
            public const int HapticHeavy = 10024;
        }

        /// <summary>
        /// Gesture codes run from 50001 to 50007, and Keys follows at 51xxx, so input events share
        /// the 5xxxx band.
        /// </summary>
        public static class Gestures
        {
            public const int TouchStart = 50001;
            public const int TouchEnd = 50002;
            public const int TouchMove = 50003;
            public const int Swipe = 50004;
            public const int Tap = 50005;
            public const int SecondaryTap = 50006;
            public const int Hold = 50007;
        }

        public static class Keys
        {
            public const int Up = 51001;
            public const int Down = 51002;
            public const int Left = 51003;
            public const int Right = 51004;
            public const int Menu = 51005;
            public const int Pause = 51006;
            public const int Submit = 51007;
            public const int SaveScreenshot = 51008;
            public const int Resolution = 51009;
            public const int Level = 51010;
            public const int Theme = 51011;
            public const int Back = 51012;
        }

        /// <summary>
        /// Music codes are 21001 and 21002, placed between Polyhedron (20xxx) and Weapon (22xxx) in
        /// the 2xxxx band.
        /// </summary>
        public static class Music
        {
            public const int Ascend = 21001;
            public const int Descend = 21002;
        }

        /// <summary>
        /// Polyhedron codes run from 20001 to 20014. Polyhedron.Changed is 20010 while
        /// Weapon.Changed is 22002, so the enclosing class must always be named to pick the right
        /// one.
        /// </summary>
        public static class Polyhedron
        {
            public const int HitEdge = 20001;
            public const int Degenerate = 20002;
            public const int BlendHighlight = 20003;
            public const int UpdateScore = 20004;
            public const int NonStreakHit = 20005;
            public const int StreakHit = 20006;
            public const int RegenHit = 20007;
            public const int CompleteHit = 20008;
            public const int Collapse = 20009;
            public const int Changed = 20010;
            public const int Destroy = 20011;
            public const int DegenerateBegin = 20012;
            public const int CriticalHit = 20013;
            public const int Chaos = 20014;
        }

        /// <summary>
        /// Each prompt has an accept and a reject code one apart, from 70001 to 70010. The accept
        /// code is always odd and the reject code always even.
        /// </summary>
        public static class Prompts
        {
            public const int PremiumAccept = 70001;
            public const int PremiumReject = 70002;

            public const int ContinueAccept = 70003;
            public const int ContinueReject = 70004;

            public const int RateAccept = 70005;
            public const int RateReject = 70006;

            public const int EndlessAccept = 70007;
            public const int EndlessReject = 70008;

            public const int ShareAccept = 70009;
            public const int ShareReject = 70010;
        }

        /// <summary>
        /// Purchase codes run start, finish, failed for buying (61001 to 61003), then the same
        /// three for restoring (61004 to 61006).
        /// </summary>
        public static class Purchase
        {
            public const int PurchaseStart = 61001;
            public const int PurchaseFinish = 61002;
            public const int PurchaseFailed = 61003;
            public const int RestoreStart = 61004;
            public const int RestoreFinish = 61005;
            public const int RestoreFailed = 61006;
        }

        /// <summary>
        /// Holds a single code, 62001.
        /// </summary>
        public static class Social
        {
            public const int Authenticated = 62001;
        }

        /// <summary>
        /// UI codes run from 30001 to 30003, the only group in the 3xxxx band.
        /// </summary>
        public static class UI
        {
            public const int AspectRatio = 30001;
            public const int Interact = 30002;
            public const int MenuOpened = 30003;
        }

        /// <summary>
        /// Weapon codes run from 22001 to 22003. Changed here is 22002, a different value from
        /// Polyhedron.Changed.
        /// </summary>
        public static class Weapon
        {
            public const int Toggle = 22001;
            public const int Changed = 22002;
            public const int ShotSpawned = 22003;
        }
    }
}
