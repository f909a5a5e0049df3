/*
 * Returns a copy of a Vector3 with only its x replaced.
 */
using UnityEngine;

namespace Galbetro.Helpers
{
    public static class VectorExtensions
    {
        public static Vector3 X(this Vector3 vector, float x)
        {
            return new Vector3(x, vector.y, vector.z);
        }
    }
}
