using System;
using System.Collections.Generic;
using UnityEngine;

namespace Scripts.Galbetro.Data
{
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
}
