/*
 * A serializable asset holding one colour scheme's named colours; the score overlays read Font for
 * text and its faded variants.
 */
using System;
using UnityEngine;
using Galbetro.Helpers;

namespace Galbetro.Data.Assets
{
    [Serializable]
    public class ColorScheme : ScriptableObject
    {
        public Color MaterialSky;
        public Color MaterialBounce;
        public Color MaterialHighlight;
        public Color Global;
        public Color GradientTop;
        public Color GradientBottom;
        public Color Highlight;
        public Color Degen;
        public Color Font;
        public Color Glow;
    }
}
