namespace Galbetro.Components.UI
{
    using System.Collections;
    using Helpers;
    using Managers;
    using UnityEngine;

    /// <summary>
    /// Class that handles transitioning to and from the main menu.
    /// </summary>
    public class MenuOverlay : BaseComponent
    {
        /// <summary>
        /// The event types this component is listening for.
        /// </summary>
        private static readonly int[] EventTypes =
        {
            Constants.EventTypes.MenuOpened,
            Constants.EventTypes.PolygonReady,
            Constants.EventTypes.PolygonChaos
        };

        /// <summary>
        /// The overlay group this component uses.
        /// </summary>
        protected OverlayGroup Overlay;

        /// <summary>
        /// The current transition coroutine.
        /// </summary>
        protected Coroutine TransitionCoroutine;

        /// <summary>
        /// Get the overlay group.
        /// </summary>
        protected override void Awake()
        {
            // The OverlayGroup is fetched before base.Awake, in case base setup triggers events
            // that use Overlay.
            Overlay = GetComponent<OverlayGroup>();
            base.Awake();
        }

        /// <summary>
        /// Listen for open overlay and polygon events.
        /// </summary>
        public override void SubscribeEvents()
        {
            // Subscribing here ties the listener to the menu, ready and chaos events listed in
            // EventTypes.
            EventManager.Global.Subscribe(this, EventTypes);
            base.SubscribeEvents();
        }

        /// <summary>
        /// Show on ready/chaos events, but hide on menu open event.
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="data">Optional data.</param>
        public override void OnEvent(int eventName, object data)
        {
            switch (eventName)
            {
                // Show the menu, if we're not already showing
                case Constants.EventTypes.PolygonReady:
                case Constants.EventTypes.PolygonChaos:
                    // A fade-in is skipped when the menu is already fully visible, so repeated
                    // ready or chaos events do not restart it from 0.
                    if (Overlay.CanvasGroup.alpha != 1)
                    {
                        // Any running fade is stopped first, so two coroutines never write the
                        // alpha at the same time.
                        StopTransition();
                        TransitionCoroutine = StartCoroutine(Show());
                    }

                    break;

                // Hide the menu on the menu opened event
                case Constants.EventTypes.MenuOpened:
                    // The data for MenuOpened must be a bool. Any other payload throws an invalid
                    // cast exception.
                    var open = (bool)data;
                    // Only a closing menu triggers the fade-out. An opening menu leaves this
                    // overlay untouched.
                    if (!open)
                    {
                        StopTransition();
                        TransitionCoroutine = StartCoroutine(Hide());
                    }

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Stop our current transition, if any.
        /// </summary>
        private void StopTransition()
        {
            if (TransitionCoroutine != null)
            {
                StopCoroutine(TransitionCoroutine);
                TransitionCoroutine = null;
            }
        }

        /// <summary>
        /// Show the menu.
        /// </summary>
        /// <returns>Iterator result for coroutine.</returns>
        protected IEnumerator Show()
        {
            // Raycasts stay in their previous state until the fade-in has finished.
            yield return Overlay.Fade(0f, 1f);
            Overlay.CanvasGroup.blocksRaycasts = true;
        }

        /// <summary>
        /// Hide the menu.
        /// </summary>
        /// <returns>Iterator result for coroutine.</returns>
        protected IEnumerator Hide()
        {
            Overlay.CanvasGroup.blocksRaycasts = false;
            yield return Overlay.Fade(1f, 0f);
        }
    }
}
