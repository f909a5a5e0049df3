/*
 * Groups the game's enumerations under one static class, so each is referenced as Enums.Name. Most
 * enums take implicit values counting up from zero. Languages, PolyType and PoolableType set
 * explicit values that split their members into numbered ranges. Any integer stored or compared
 * elsewhere therefore depends on these numbers, and reordering or inserting members shifts the
 * implicit ones.
 */
namespace Galbetro.Helpers
{
    public static class Enums
    {
        public enum AdType
        {
            Interstitial,
            Incentivised
        }

        public enum BlockState
        {
            Unchecked,
            Blocking,
            NonBlocking
        }

        public enum Deathmode
        {
            Size,
            Instant,
            CriticalEdge
        }

        public enum GameMode
        {
            Endless,
            Levels
        }

        public enum GameState
        {
            Stopped,
            Started,
            Defeated,
            Transition,
            Collapsed
        }

        public enum Languages
        {
            English,
            German,
            Spanish,
            French,
            Italian,
            Portugese,
            TraditionalChinese = 61,
            SimplifiedChinese = 62,
            /// <summary>
            /// Korean restarts the count at 7, so Japanese is 8 and Russian is 9. English through
            /// Portugese are 0 to 5, and the two Chinese values sit apart at 61 and 62.
            /// </summary>
            Korean = 7,
            Japanese,
            Russian
        }

        public enum PolyProfile
        {
            Random,
            Petal,
            LeftFan,
            RightFan,
            Hammer,
            Castle,
            TriangleSquare,
            Bulb,
            Taj,
            Ripcurl,
            Fishtail,
            Katar,
            Cactus,
            Heart,
            Trapezoid,
            Triangle
        }

        public enum PolyType
        {
            /// <summary>
            /// Numbering starts at 1, so default(PolyType), which is 0, matches no named member.
            /// </summary>
            Polygon = 1,
            Polygram,
            RazorBlade = 100,
            SteppedPolygram,
            Fan,
            StellarFan,
            DuoFan,
            TrioFan,
            Cog,
            CustomPoly = 1000,
            MultiPoly
        }

        public enum PoolableType
        {
            None,

            /// <summary>
            /// Values are banded by thousands: objects from 1001, particles from 2001 and Sound at
            /// 3000. None is 0 and is also the default value.
            /// </summary>
            Edge = 1001,
            Bullet,
            Critical,
            Shooter,
            Ring,
            Polyhedron,

            EdgeParticle = 2001,
            DegenEdgeParticle,
            RegenEdgeParticle,
            StreakEdgeParticle,
            CriticalEdgeParticle,
            DissipateParticle,

            Sound = 3000
        }
    }
}
