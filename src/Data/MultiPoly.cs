/*
 * One part of a multi poly level; its side count grows with each occurrence.
 */
using System;
using static global::Galbetro.Helpers.Enums;

namespace Scripts.Galbetro.Data
{
    [Serializable]
    public class MultiPoly
    {
        public PolyType PolyType;
        public float Radius;
        public float RotationRatio;
        public int Sides;
        public int SidesPerOccurance;

        public int GetSides(int occurance)
        {
            // With Sides 3 and SidesPerOccurance 2, occurrences 0, 1 and 2 give 3, 5 and 7.
            return Sides + occurance * SidesPerOccurance;
        }
    }
}
