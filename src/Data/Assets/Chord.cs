/*
 * Serializable value of a root int and two optional ints, each gated by its Has flag.
 */
using System;

using UnityEngine;

namespace Galbetro.Data.Assets
{
    [Serializable]
    public struct Chord
    {
        public int Root;
        public int Primary;
        public int Secondary;
        public bool HasPrimary;
        public bool HasSecondary;
        public bool Regenerative;
    }
}
