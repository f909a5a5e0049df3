namespace Galbetro.Components.UI
{
    using Helpers;
    using Manager;
    using Managers;
    using System.Collections;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// UI overlay that shows the current purchase status.
    /// </summary>
    public class PurchaseOverlay : BaseComponent
    {
        /// <summary>
        /// The event types this component is listening for.
        /// </summary>
        private static readonly int[] EventTypes =
        {
            Constants.EventTypes.IAPPendingPurchase,
            Constants.EventTypes.IAPFailPurchase,
            Constants.EventTypes.IAPSuccessPurchase,
            Constants.EventTypes.IAPPendingRestore,
            Constants.EventTypes.IAPFailRestore,
            Constants.EventTypes.IAPSuccessRestore
        };

        /// <summary>
        /// Easy access reference.
        /// </summary>
        public static PurchaseOverlay Instance;

        /// <summary>
        /// The text to update with messages.
        /// </summary>
        public Text Message;

        /// <summary>
        /// How long to fade elements.
        /// </summary>
        public float FadeDuration;

        /// <summary>
        /// Could this overlay be dismissed?
        /// </summary>
        protected bool CanDismiss;

        /// <summary>
        /// The overlay for this UI element.
        /// </summary>
        protected OverlayGroup Overlay;

        /// <summary>
        /// Gets the purchase manager.
        /// </summary>
        public PurchaseManager PurchaseManager { get; private set; }

        /// <summary>
        /// Set Instance and get the overlay group.
        /// </summary>
        protected override void Awake()
        {
            // The instance is set before the purchase manager is created. OptionsOverlay reaches
            // the manager through this instance.
            Instance = this;
            
            base.Awake();

            // The purchase manager is owned here and initialised once per Awake of this overlay.
            PurchaseManager = new PurchaseManager();
            PurchaseManager.InitializePurchases();

            // Overlay is assigned after InitializePurchases. Any IAP event handled during
            // initialisation would run while Overlay is still unset.
            Overlay = GetComponent<OverlayGroup>();
        }

        /// <summary>
        /// Listen for IAP events.
        /// </summary>
        public override void SubscribeEvents()
        {
            EventManager.Global.Subscribe(this, EventTypes);
        }

        /// <summary>
        /// Handle IAP events.
        /// </summary>
        /// <param name="eventName">Name of event.</param>
        /// <param name="data">Associated data.</param>
        public override void OnEvent(int eventName, object data)
        {
            switch (eventName)
            {
                // Fade in purchasing status.
                case Constants.EventTypes.IAPPendingPurchase:
                    // Pending states block input behind the overlay until success or failure
                    // arrives.
                    Message.text = LocalizationManager.Instance.CurrentLocalization.Purchasing;
                    Overlay.CanvasGroup.blocksRaycasts = true;
                    StartCoroutine(Overlay.Fade(0, 1, FadeDuration));
                    break;

                // Fade in restoring status.
                case Constants.EventTypes.IAPPendingRestore:
                    Message.text = LocalizationManager.Instance.CurrentLocalization.Restoring;
                    Overlay.CanvasGroup.blocksRaycasts = true;
                    StartCoroutine(Overlay.Fade(0, 1, FadeDuration));
                    break;

                // Fade out overlay.
                case Constants.EventTypes.IAPSuccessPurchase:
                case Constants.EventTypes.IAPSuccessRestore:
                    // On success, the overlay fades out straight away without user action.
                    // CanDismiss is left unchanged.
                    Overlay.CanvasGroup.blocksRaycasts = false;
                    StartCoroutine(Overlay.Fade(1, 0, FadeDuration));
                    break;

                // Show and dismiss error.
                case Constants.EventTypes.IAPFailPurchase:
                    // Failures keep the overlay up and swap the text in. It is closed later by
                    // Dismiss.
                    StartCoroutine(FadeShowText(LocalizationManager.Instance.CurrentLocalization.PurchaseFailed));
                    break;

                // Show and dismiss error.
                case Constants.EventTypes.IAPFailRestore:
                    StartCoroutine(FadeShowText(LocalizationManager.Instance.CurrentLocalization.RestoreFailed));
                    break;
            }
        }

        /// <summary>
        /// Fade the current text out, then fade the new text in.
        /// </summary>
        /// <param name="text">Text to show.</param>
        /// <returns>Iterator to run in coroutine.</returns>
        protected IEnumerator FadeShowText(string text)
        {
            var from = Message.color;
            // The text fades to the same colour with alpha 0, then back to its original colour, so
            // only transparency changes.
            var to = Message.color.A(0);

            // Fade out current text.
            var time = 0f;
            while (time < FadeDuration)
            {
                time += Time.deltaTime;
                Message.color = Color.Lerp(from, to, time / FadeDuration);
                yield return null;
            }

            // The message is swapped while it is fully transparent, so the change of text is not
            // visible.
            Message.text = text;

            // Fade in new text.
            time = 0f;
            while (time < FadeDuration)
            {
                time += Time.deltaTime;
                Message.color = Color.Lerp(to, from, time / FadeDuration);
                yield return null;
            }

            // Dismiss works only after the failure message has fully appeared.
            CanDismiss = true;
        }

        /// <summary>
        /// Handle dismiss.
        /// </summary>
        public void Dismiss()
        {
            if (CanDismiss)
            {
                // The flag is cleared so that repeated taps cannot start overlapping fade-outs.
                CanDismiss = false;

                Overlay.CanvasGroup.blocksRaycasts = false;
                StartCoroutine(Overlay.Fade(1, 0, FadeDuration));
            }
        }
    }
}
