/*
 * An asset storing a melody as an ordered list of Chord entries.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Galbetro.Data.Assets
{
    [System.Serializable]
    public class Melody : ScriptableObject
    {
        public List<Chord> Notes;
    }
}
