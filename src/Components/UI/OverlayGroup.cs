namespace Galbetro.Components.UI
{
    using System.Collections;
    using UnityEngine;

    /// <summary>
    /// Wrapper class around CanvasGroup to make overlays easier to deal with.
    /// </summary>
    public class OverlayGroup : MonoBehaviour
    {
        /// <summary>
        /// The canvas group.
        /// </summary>
        public CanvasGroup CanvasGroup { get; protected set; }

        /// <summary>
        /// Get the canvas group.
        /// </summary>
        protected void Awake()
        {
            // A CanvasGroup is required on the same GameObject, because every other member
            // dereferences it.
            CanvasGroup = GetComponent<CanvasGroup>();
        }

        /// <summary>
        /// Show immediately.
        /// </summary>
        public void Show()
        {
            CanvasGroup.alpha = 1;
            CanvasGroup.blocksRaycasts = true;
        }

        /// <summary>
        /// Hide immediately.
        /// </summary>
        public void Hide()
        {
            CanvasGroup.alpha = 0;
            CanvasGroup.blocksRaycasts = false;
        }

        /// <summary>
        /// Wrap fading in/out in a coroutine, with support for toggling raycasts.
        /// </summary>
        /// <param name="from">Alpha value begin transitioning from.</param>
        /// <param name="to">Alpha value begin transitioning to.</param>
        /// <param name="duration">The duration of the transition.</param>
        /// <param name="disableBeforeFade">Whether to disable raycast blocking before transitioning.</param>
        /// <param name="enableAfterFade">Whether to enable raycast blocking after transitioning.</param>
        /// <returns>Iterator to run in coroutine.</returns>
        public IEnumerator Fade(float from, float to, float duration = 0.5f, bool disableBeforeFade = false, bool enableAfterFade = false)
        {
            // Raycasts can be disabled before the fade and enabled after it, so input is never
            // accepted during a fade-out or before a fade-in finishes.
            if (disableBeforeFade)
            {
                CanvasGroup.blocksRaycasts = false;
            }

            var time = 0f;
            // The alpha is driven by frame time, and Mathf.Lerp clamps t, so the final frame lands
            // exactly on `to`. With a duration of 0 or less, the loop never runs and the alpha is
            // left untouched.
            while (time < duration)
            {
                time += Time.deltaTime;
                CanvasGroup.alpha = Mathf.Lerp(from, to, time / duration);
                yield return null;
            }

            if (enableAfterFade)
            {
                CanvasGroup.blocksRaycasts = true;
            }
        }
    }
}
