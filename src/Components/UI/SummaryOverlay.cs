/*
 * Shows the end-of-round summary. On each poly destruction it counts a play, records and reports a
 * new top score, persists local data, and fades the summary in unless the destruction was a
 * restart. RequestRestart fades the summary out and stops it catching input. Purchase or restore
 * completion hides the no-ads object once premium is owned, and the rate prompt's answers either
 * open a platform URL or just close the prompt.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Galbetro.Components.Managers;
using Galbetro.Components.Poly;
using Galbetro.Components.Manager;
using Galbetro.Helpers;

namespace Galbetro.Components.UI
{
    public class SummaryOverlay : BaseComponent
    {
        public Text TopScoreText;
        public Text ChallengeText;
        public Text RestartText;
        public GameObject NoAdsObject;

        protected OverlayGroup Overlay;

        protected bool HasPremium;

        private static int[] EventTypes = {
            EventTypeId.LocalizationChanged,
            EventTypeId.PolyDestroyed,
            EventTypeId.RequestRestart,
            EventTypeId.PurchaseComplete,
            EventTypeId.RestoreComplete,
            EventTypeId.RateYes,
            EventTypeId.RateNo,
        };

        public override void SubscribeEvents()
        {
            EventManager.Global.Subscribe(this, EventTypes);
        }

        public override void OnEvent(int eventName,
                                     object data)
        {
            switch(eventName)
            {
                case EventTypeId.PolyDestroyed:
                    // data must be a boxed bool; true marks a restart, which skips the top-score
                    // check and the fade-in.
                    StartCoroutine(OnDefeat((bool) data));

                    break;
                case EventTypeId.RequestRestart:
                    StartCoroutine(OnRestart());

                    break;
                case EventTypeId.PurchaseComplete:
                // Both events re-check the stored premium flag.
                case EventTypeId.RestoreComplete:
                    CheckPremium();

                    break;
                case EventTypeId.RateYes:
                    // OnRate clears OfferReview before the prompt is hidden.
                    OnRate();
                    PromptOverlay.Instance.Hide();

                    break;
                case EventTypeId.RateNo:
                    PromptOverlay.Instance.Hide();

                    break;
                case EventTypeId.LocalizationChanged:
                    TopScoreText.text = LocalizationManager.Instance.CurrentLocalization.NewTopScore;
                    ChallengeText.text = LocalizationManager.Instance.CurrentLocalization.ChallengeFriends;
                    RestartText.text = LocalizationManager.Instance.CurrentLocalization.PlayAgain;

                    break;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            Overlay = GetComponent<OverlayGroup>();
            // Hidden at start; OnDefeat reveals it.
            Overlay.Hide();

            // If premium was bought earlier, NoAdsObject is hidden straight away.
            CheckPremium();
        }

        protected IEnumerator OnDefeat(bool restart)
        {
            // Counts every destruction, restarts included.
            LocalDataHelper.PlayCount++;

            if(!restart)
            {
                // The comparison is strict, so tying the top score does not count as a new record
                // and the banner is parked off screen.
                if(Polymaster.Instance.Score > LocalDataHelper.TopScore)
                {
                    LocalDataHelper.TopScore = Polymaster.Instance.Score;
                    // Anchors the new-top-score label across the top; the else branch parks it off
                    // to the left.
                    UIHelper.Anchor(TopScoreText.gameObject, Constants.Anchor.TopLeft, Constants.Anchor.TopRight);

                    SocialManager.Instance.ReportScore();
                }
                else
                {
                    UIHelper.Anchor(TopScoreText.gameObject, Constants.Anchor.OffLeft, Constants.Anchor.OffLeft);
                }

                yield return Constants.Wait.Half;
            }

            // Persists PlayCount and any new TopScore before the remaining waits.
            CachedPlayerPrefs.Flush();

            // Levels mode reports the score even after a restart or without a new record, then
            // waits for the poly destruction to finish.
            if(LocalDataHelper.GameMode == Enums.GameMode.Levels)
            {
                SocialManager.Instance.ReportScore();

                yield return Polymaster.Instance.WaitDestroy;
            }

            if(!restart)
            {
                // Raycasts are enabled before the fade-in so the summary captures taps; OnRestart
                // turns them off again.
                Overlay.CanvasGroup.blocksRaycasts = true;

                yield return Overlay.Fade(0f, 1f, 0.5f);
            }
        }

        protected IEnumerator OnRestart()
        {
            // Turned off before the fade so input passes through while the summary disappears.
            Overlay.CanvasGroup.blocksRaycasts = false;

            yield return Overlay.Fade(1f, 0f, 0.5f);
        }

        /// <summary>
        /// HasPremium latches once true, so later calls do nothing and NoAdsObject is deactivated
        /// at most once.
        /// </summary>
        protected void CheckPremium()
        {
            if(!HasPremium && LocalDataHelper.Premium)
            {
                HasPremium = true;
                NoAdsObject.SetActive(false);
            }
        }

        public void OnRate()
        {
            // OfferReview is cleared on every platform, but a URL opens only on Android and
            // iPhone.
            LocalDataHelper.OfferReview = false;

            switch(Application.platform)
            {
                case RuntimePlatform.Android:
                    Application.OpenURL("market://details?id=YOUR_ANDROID_PACKAGE_ID");

                    break;
                case RuntimePlatform.IPhonePlayer:
                    Application.OpenURL("itms-apps://itunes.apple.com/app/idYOUR_APP_STORE_ID");

                    break;
            }
        }

        /// <summary>
        /// Opens a platform-specific profile URL on iPhone and Android; on other platforms nothing
        /// happens.
        /// </summary>
        public void OnLike()
        {
            switch(Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    Application.OpenURL("fb://profile/YOUR_FACEBOOK_PAGE_ID");

                    break;
                case RuntimePlatform.Android:
                    Application.OpenURL("fb://facewebmodal/f?href=https%3A%2F%2Fwww.facebook.com%2FYOUR_FACEBOOK_PAGE%2F");

                    break;
            }
        }

        public void OnBuyPremium()
        {
            PurchaseOverlay.Instance.PurchaseManager.PurchasePremium();
        }
    }
}
