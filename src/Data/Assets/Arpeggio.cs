/*
 * Maps a step index to a note index for an arpeggio that climbs through ChordNotes across Octaves
 * octaves and then descends; Notes counts the steps of one full up-and-down pass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Galbetro.Helpers;
using Galbetro.Components.Managers;

namespace Galbetro.Data.Assets
{
    [Serializable]
    public class Arpeggio : ScriptableObject
    {
        public List<int> ChordNotes;
        public int Octaves;
        public int OctaveOffset;

        public int GetNoteIndex(int index)
        {
            // Indices past the top mirror back: with 3 chord notes and 2 octaves, index 7 becomes
            // 12 - 7 = 5 and index 12 becomes 0.
            if(index >= Octaves * ChordNotes.Count)
                index = 2 * Octaves * ChordNotes.Count - index;

            // The octave comes from integer division and is scaled by the scale length L: with
            // ChordNotes [0,2,4] and OctaveOffset 0, index 5 gives 4 + 1·L.
            return ChordNotes[index % ChordNotes.Count] + (OctaveOffset + Mathf.FloorToInt(index / ChordNotes.Count)) * Constants.Sound.MajorScaleTones.Length;
        }

        public int Notes
        {
            get
            {
                // Counts the rise, the fall and one shared endpoint: 3 notes and 2 octaves give 13
                // steps, indices 0 to 12.
                return 2 * ChordNotes.Count * Octaves + 1;
            }
        }
    }
}
