namespace Galbetro.Components.UI
{
    using System.Collections;
    using Manager;
    using Managers;
    using UnityEngine;
    using UnityEngine.UI;
    using Helpers;
    
    /// <summary>
    /// Class handling showing a confirmation prompt.
    /// </summary>
    public class PromptOverlay : BaseComponent
    {
        /// <summary>
        /// The event types this component is listening for.
        /// </summary>
        private static readonly int[] EventTypes =
        {
            Constants.EventTypes.LocalizationChanged
        };

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static PromptOverlay Instance { get; private set; }
        
        /// <summary>
        /// The OverlayGroup.
        /// </summary>
        protected OverlayGroup Overlay;

        /// <summary>
        /// The text showing what kind of prompt we have.
        /// </summary>
        public Text PromptText;

        /// <summary>
        /// The text in the accept button.
        /// </summary>
        public Text AcceptText;

        /// <summary>
        /// The text in the reject button.
        /// </summary>
        public Text RejectText;

        /// <summary>
        /// The image behind the accept button.
        /// </summary>
        public Image AcceptImage;

        /// <summary>
        /// The image behind the reject button.
        /// </summary>
        public Image RejectImage;

        /// <summary>
        /// The overlay background image.
        /// </summary>
        public Image OverlayImage;

        /// <summary>
        /// The color of the text and images when we are in overlay mode.
        /// </summary>
        public Color DefaultColor;

        /// <summary>
        /// Reference to event that's fired when accept is called.
        /// </summary>
        private int AcceptEvent;

        /// <summary>
        /// Reference to event that's fired when reject is called.
        /// </summary>
        private int RejectEvent;

        /// <summary>
        /// Gets whether this prompt is being shown.
        /// </summary>
        public bool IsShowing { get; private set; }

        /// <summary>
        /// Listen for localization change events.
        /// </summary>
        public override void SubscribeEvents()
        {
            // Only the localization event is subscribed to. Base subscriptions are not called.
            EventManager.Global.Subscribe(this, EventTypes);
        }

        /// <summary>
        /// Respond to events.
        /// </summary>
        /// <param name="eventName">Name of event.</param>
        /// <param name="data">Associated data.</param>
        public override void OnEvent(int eventName, object data)
        {
            switch (eventName)
            {
                case Constants.EventTypes.LocalizationChanged:
                    // The default button texts follow the language. Custom texts passed to Show
                    // are replaced when the language changes.
                    AcceptText.text = LocalizationManager.Instance.CurrentLocalization.Sure;
                    RejectText.text = LocalizationManager.Instance.CurrentLocalization.NoThanks;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Set singleton and get overlay group.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            // The singleton is set on every Awake, so the last PromptOverlay to wake becomes the
            // one that is used.
            Instance = this;
            
            Overlay = GetComponent<OverlayGroup>();
        }

        /// <summary>
        /// Shows a prompt.
        /// </summary>
        /// <param name="promptText">The prompt text to show.</param>
        /// <param name="overlay">Whether to show the overlay.</param>
        /// <param name="acceptEvent">The accept event to fire upon choosing accept.</param>
        /// <param name="rejectEvent">The reject event to fire upon choosing reject.</param>
        /// <param name="acceptText">Optional accept text, otherwise uses default.</param>
        /// <param name="rejectText">Optional reject text, otherwise uses default.</param>
        public void Show(string promptText, bool overlay, int acceptEvent, int rejectEvent, string acceptText = null, string rejectText = null)
        {
            // The prompt runs as a coroutine on this component, so the component must be active
            // for Show to work.
            StartCoroutine(DoShow(promptText, overlay, acceptEvent, rejectEvent, acceptText, rejectText));
        }

        /// <summary>
        /// Coroutine to show prompt.
        /// </summary>
        /// <param name="promptText">The prompt text to show.</param>
        /// <param name="overlay">Whether to show the overlay.</param>
        /// <param name="acceptEvent">The accept event to fire upon choosing accept.</param>
        /// <param name="rejectEvent">The reject event to fire upon choosing reject.</param>
        /// <param name="acceptText">Optional accept text, otherwise uses default.</param>
        /// <param name="rejectText">Optional reject text, otherwise uses default.</param>
        /// <returns>Iterator to run in coroutine.</returns>
        public IEnumerator DoShow(string promptText, bool overlay, int acceptEvent, int rejectEvent, string acceptText = null, string rejectText = null)
        {
            // IsShowing is set before the fade, so callers see the prompt as shown while it is
            // still fading in.
            IsShowing = true;

            // With overlay mode on, a white backdrop and DefaultColor are used. Without it, the
            // backdrop is clear and the text takes the current scheme font colour.
            OverlayImage.color = overlay ? Color.white : Color.clear;
            PromptText.color = AcceptText.color = RejectText.color = overlay ? DefaultColor : ColorSchemeManager.Instance.CurrentColorScheme.Font;
            // The buttons keep their existing alpha and change only their RGB values.
            AcceptImage.color = RejectImage.color = overlay ? DefaultColor.A(AcceptImage.color.a) : ColorSchemeManager.Instance.CurrentColorScheme.Font.A(AcceptImage.color.a);
            PromptText.text = promptText;
            AcceptEvent = acceptEvent;
            RejectEvent = rejectEvent;
            // A null text falls back to the localized default. An empty string is shown as given.
            AcceptText.text = acceptText ?? LocalizationManager.Instance.CurrentLocalization.Sure;
            RejectText.text = rejectText ?? LocalizationManager.Instance.CurrentLocalization.NoThanks;
            yield return Overlay.Fade(0, 1);
            // Raycasts are enabled only once the prompt is fully visible, which stops early taps
            // on the buttons, and stay off when the prompt was hidden during the fade.
            Overlay.CanvasGroup.blocksRaycasts = IsShowing;
        }

        /// <summary>
        /// Manages hiding with a coroutine.
        /// </summary>
        public void Hide()
        {
            StartCoroutine(DoHide());
        }

        /// <summary>
        /// Manages hiding with a coroutine.
        /// </summary>
        public IEnumerator DoHide()
        {
            // Input is cut off before fading out, so the buttons cannot fire while the prompt
            // disappears.
            IsShowing = false;
            Overlay.CanvasGroup.blocksRaycasts = false;
            yield return Overlay.Fade(1, 0);
        }

        /// <summary>
        /// Handle accept button by firing event.
        /// </summary>
        public void OnAccept()
        {
            // Accepting only fires the stored event. Hiding is left to whoever handles that event.
            EventManager.Global.Fire(AcceptEvent);
        }

        /// <summary>
        /// Handle reject button by firing event.
        /// </summary>
        public void OnReject()
        {
            EventManager.Global.Fire(RejectEvent);
        }
    }
}
