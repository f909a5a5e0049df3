using System;
using static global::Galbetro.Helpers.Enums;

namespace Scripts.Galbetro.Data
{
    /// <summary>
    /// The shape of one level: its type, sides and, for fans, the profiles of its segments.
    /// </summary>
    [Serializable]
    public class PolyTypeConfig
    {
        public int Sides;
        public PolyType PolyType;
        public int EdgeCount;
        public PolyProfile PolyProfile;
        public PolyProfile SecondPolyProfile;
        public PolyProfile ThirdPolyProfile;
        public float ProfileRatio;
        public float SecondProfileRatio;
        public float Depth;

        /// <summary>
        /// A custom poly level; its outline comes from the CustomPoly of that level.
        /// </summary>
        public static PolyTypeConfig CustomPoly
        {
            get { return new PolyTypeConfig() { PolyType = PolyType.CustomPoly }; }
        }

        public static PolyTypeConfig MultiPoly(int sides)
        {
            return new PolyTypeConfig() { Sides = sides, PolyType = PolyType.MultiPoly };
        }

        public static PolyTypeConfig Polygram(int sides)
        {
            return new PolyTypeConfig() { Sides = sides, PolyType = PolyType.Polygram };
        }

        public static PolyTypeConfig Polygon(int sides)
        {
            return new PolyTypeConfig() { Sides = sides, PolyType = PolyType.Polygon };
        }
    }
}
