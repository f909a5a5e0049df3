namespace Galbetro.Components.UI
{
    using System.Collections;
    using Helpers;
    using Managers;
    using UnityEngine;

    /// <summary>
    /// Component to inform the game of any changes in screen orientation.
    /// </summary>
    public class OrientationTracker : BaseComponent
    {
        /// <summary>
        /// The last measured aspect ratio.
        /// </summary>
        private float _lastAspect;
        
        /// <summary>
        /// Initialize the base component.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Start tracking coroutine.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            StartCoroutine(TrackOrientation());
        }

        /// <summary>
        /// Ensure we keep checking for aspect ratio change.
        /// </summary>
        /// <returns>Iterator to run in coroutine.</returns>
        private IEnumerator TrackOrientation()
        {
            while (true)
            {
                // Polling the aspect ratio is used to detect rotation. The first pass always
                // fires, because _lastAspect starts at 0.
                var aspect = (float)Screen.width / Screen.height;
                if (_lastAspect != aspect)
                {
                    _lastAspect = aspect;
                    // The new aspect ratio is sent as the event data, for example 1080/1920 =
                    // 0.5625 in portrait.
                    EventManager.Global.Fire(Constants.EventTypes.OrientationChanged, _lastAspect);
                }

                // Checking every Tenth wait keeps the polling cheap, while listeners still hear
                // about a rotation shortly after it happens.
                yield return Constants.Wait.Tenth;
            }
        }
    }
}
