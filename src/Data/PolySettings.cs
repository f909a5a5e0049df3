/*
 * Plain data edited as a Unity asset: the class holds no logic and checks nothing, so each Min and
 * Max pair, cap and factor is used just as entered.
 */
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

        /// <summary>
        /// Edge reads this through Polymaster: in CriticalEdge mode, a miss that darkens an edge
        /// also marks it critical and fires CriticalEdgeSet.
        /// </summary>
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
        /// <summary>
        /// Each MultiPolySetting carries its own StartLevel and LevelInterval, so one mode can
        /// schedule several kinds of multi poly level.
        /// </summary>
        public List<MultiPolySetting> MultiPolySettings;
    }
}
