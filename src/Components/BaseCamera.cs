using UnityEngine;

namespace Galbetro.Components
{
    /// <summary>
    /// A component that drives the Camera on its own object.
    /// </summary>
    public class BaseCamera : BaseComponent
    {
        public Camera Camera { get; private set; }

        protected override void Awake()
        {
            Camera = GetComponent<Camera>();
            base.Awake();
        }
    }
}
