/*
 * Returns a copy of a colour with only its alpha replaced.
 */
using UnityEngine;

namespace Galbetro.Helpers
{
    public static class ColorExtensions
    {
        public static Color A(this Color color, float a)
        {
            return new Color(color.r, color.g, color.b, a);
        }
    }
}
