using UnityEngine;

namespace Galbetro.Components.Poly
{
    /// <summary>
    /// A shot; ShooterIndex numbers the shooter that fired it from 1.
    /// </summary>
    public class Bullet : MonoBehaviour
    {
        public int ShooterIndex = 1;
    }
}
