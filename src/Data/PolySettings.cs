using System;
using System.Collections.Generic;
using UnityEngine;
using static global::Galbetro.Helpers.Enums;

namespace Scripts.Galbetro.Data
{
    /// <summary>
    /// Tuning of one game mode: the sides the sequence starts from, rotation speeds, radius,
    /// scale growth and shrink, the death mode and the special polys it enables.
    /// </summary>
    public class PolySettings : ScriptableObject
    {
        public int StartSides;
        public int MaxPolygramSides;
        public int MaxPolygonSides;

        public float RotationSpeedMin;
        public float RotationSpeedMax;
        public float RotationSpeedMaxCap;
        public float RotationFactorMin;
        public float RotationFactorMax;
        public float PolygramRotationCurve;
        public float DurationPerSideMin;
        public float SpeedBoostPerHit;
        public float SpeedBoostPerStreak;
        public int SpeedResetHits;

        public float RadiusMin;
        public float RadiusMax;
        public float PolygramRadiusCurve;

        public Deathmode Deathmode;
        public float DefaultScale;
        public float MinScale;
        public float MaxScale;
        public int RegenerateStreak;
        public int MaxStreakRegen;
        public float StreakRegenerateFactor;
        public float MaxStreakRegenerateFactor;
        public float DegenerateFactor;
        public float MaxDegenerateFactor;
        public float CompleteRegenerateFactor;
        public float StreakCompleteRegenerateFactor;
        public float PerfectStreakCompleteRegenerateFactor;

        public bool EnableCustomPolys;
        public bool EnableMultiPolys;
        public List<MultiPolySetting> MultiPolySettings;
    }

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

    /// <summary>
    /// A multi poly level: from StartLevel on, every LevelInterval levels, several polys spin
    /// side by side; each occurrence gives the parts more sides.
    /// </summary>
    [Serializable]
    public class MultiPolySetting
    {
        public int StartLevel;
        public int LevelInterval;
        public float Radius;
        public float RotationSpeedMod;
        /// <summary>
        /// How far the parts after the first stand from the centre.
        /// </summary>
        public float Spread;
        public List<MultiPoly> MultiPolys;

        /// <summary>
        /// 0 at StartLevel, 1 at the next multi poly level, and so on.
        /// </summary>
        public int GetOccurance(int level)
        {
            return (level - StartLevel) / LevelInterval;
        }

        /// <summary>
        /// The first part sits at the centre; the others stand evenly around it.
        /// </summary>
        public Vector3 GetPolyPosition(int index)
        {
            if (index == 0) return Vector3.zero;
            return Quaternion.Euler(0, 360f * (index - 1) / (MultiPolys.Count - 1), 0) * (Spread * Vector3.forward);
        }
    }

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
            return Sides + occurance * SidesPerOccurance;
        }
    }
}
