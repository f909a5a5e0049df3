/*
 * Drives ads through the IronSource SDK, which serves both interstitial and incentivised requests
 * as rewarded video. Event handlers decide whether an ad may play, based on availability, a 300
 * second gap since the last ad and premium status. They may show a one-time premium purchase
 * prompt before calling the SDK. The SDK's closed and show-failed callbacks return through
 * FinishAd, which fires AdUnavailable or AdCompleted depending on CurrentAdType. Initialisation
 * starts in Start and retries after InitRetryInterval seconds whenever rewarded-video init fails.
 */
using System.Collections;
using Galbetro.Components.Managers;
using Galbetro.Components.Poly;
using Galbetro.Components.UI;
using Galbetro.Helpers;
using static Galbetro.Helpers.Enums;
using Galbetro.Helpers.Pools;
using UnityEngine;

namespace Galbetro.Components.Manager
{
	public class AdsManager : BaseComponent
	{
		public static AdsManager Instance { get; private set; }

		/// <summary>
		/// Set just before showing, so FinishAd knows which follow-up event to fire.
		/// </summary>
		public AdType CurrentAdType;
		public float InitRetryInterval;
		
		private static int[] EventTypes = new[] {
			EventType.AdRequested,
			EventType.PurchasePremium,
			EventType.OfferInterstitial,
			EventType.RequestIncentivisedAd,
			EventType.RequestCollapsedAd};

		public string AdvertiserId { get; private set; }
		public string SuperSonicApplicationKey
		{
			get
			{
				switch (Application.platform)
				{
					case RuntimePlatform.IPhonePlayer:
						return "IOS_APP_KEY";
					
					case RuntimePlatform.Android:
						return "ANDROID_APP_KEY";

					default:
						return "demoUserUnity";
				}
			}
		}
		/// <summary>
		/// Whether the SDK has a rewarded video ready; interstitials play as rewarded video too.
		/// </summary>
		public bool AdAvailable {
			get {
				return IronSource.Agent.isRewardedVideoAvailable();
			}
		}
		
		private WaitForSeconds WaitForInit;
		protected float LastAdTime;

		private string PromptText;
		
		protected override void Awake()
		{
			Instance = this;
			// Built once here, so InitRetryInterval must already hold its value when Awake runs.
			WaitForInit = new WaitForSeconds(InitRetryInterval);
			base.Awake();
		}

		protected override void Start()
		{
			InitAdMediation();
			base.Start();
		}
		
		public override void SubscribeEvents()
		{
			EventManager.Global.Subscribe(this, EventTypes);
		}

		public override void OnEvent(int eventName, object data)
		{
			switch (eventName)
			{
				case EventType.PurchasePremium:
					PurchaseOverlay.Instance.PurchaseManager.PurchasePremium();
					break;
				case EventType.OfferInterstitial:
					StartCoroutine(FadeAndShowAd(AdType.Interstitial));
					break;
				case EventType.RequestIncentivisedAd:
					StartCoroutine(FadeAndShowAd(AdType.Incentivised));
					break;
				case EventType.AdRequested:
					CheckAd();
					break;
				case EventType.RequestCollapsedAd:
					// A premium player at the collapse screen skips the ad: the prompt hides and
					// the flow continues as if no ad were available.
					if (LocalDataHelper.Premium && Polymaster.Instance.GameState == GameState.Collapsed)
					{
						StartCoroutine(SkipAd());
					}
					break;
			}
		}
		
		protected void InitAdMediation()
		{
			// The handlers attach before init, so an init failure reaches the retry path.
			IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
			IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent;
			IronSourceEvents.onRewardedVideoInitFailedEvent += RewardedVideoInitFailEvent;
			
			IronSource.Agent.shouldTrackNetworkState(true);		
			IronSource.Agent.validateIntegration();
			
			InitRewardedVideo();
		}
		
		protected void RewardedVideoInitFailEvent(IronSourceError error)
		{
			StartCoroutine(QueueInitAds());
		}
		
		protected void RewardedVideoAdShowFailedEvent(IronSourceError error)
		{
			FinishAd(error);
		}
		
		protected void RewardedVideoAdClosedEvent()
		{
			FinishAd();
		}

		protected IEnumerator QueueInitAds()
		{
			yield return WaitForInit;
			InitRewardedVideo();
		}
		
		protected void InitRewardedVideo()
		{
			IronSource.Agent.init (SuperSonicApplicationKey, IronSourceAdUnits.REWARDED_VIDEO);
		}
		
		protected void CheckAd()
		{
			// LastAdTime starts at 0 and Time.time counts seconds since startup, so no
			// interstitial plays in the first 300 seconds.
			if (AdAvailable && Time.time - LastAdTime > 300f && !LocalDataHelper.Premium)
			{
				if (!LocalDataHelper.PremiumPrompted && PurchaseOverlay.Instance.PurchaseManager.Premium != null)
				{
					if (string.IsNullOrEmpty(PromptText))
					{
						// Formatted once with the premium price and reused for later prompts.
						PromptText = string.Format(LocalizationManager.Instance.CurrentLocalization.PremiumPrompt, PurchaseOverlay.Instance.PurchaseManager.PremiumPrice);
					}
					// Marked and flushed before the prompt shows, so it appears at most once even
					// if the app quits meanwhile. Accepting fires PurchasePremium; declining fires
					// OfferInterstitial, which plays the ad after the prompt hides.
					LocalDataHelper.PremiumPrompted = true;
					CachedPlayerPrefs.Flush();
					PromptOverlay.Instance.Show(PromptText, false, EventType.PurchasePremium, EventType.OfferInterstitial, null, null);
				}
				else
				{
					ShowAd(AdType.Interstitial);
				}
			}
			else
			{
				// Each refused case still fires AdUnavailable, so the caller's flow moves on.
				EventManager.Global.Fire(EventType.AdUnavailable);
			}
		}

		private IEnumerator SkipAd()
		{
			yield return PromptOverlay.Instance.DoHide();
			EventManager.Global.Fire(EventType.AdUnavailable);
		}
		
		public IEnumerator FadeAndShowAd(AdType adType)
		{
			yield return PromptOverlay.Instance.DoHide();
			ShowAd(adType);
		}
		
		/// <summary>
		/// Returns whether the second-chance prompt was shown; its buttons fire
		/// RequestIncentivisedAd or RetryReject.
		/// </summary>
		public bool ShowIncentivisedAd()
		{
			// Premium players get the retry without an ad, so they are offered it either way.
			if (AdAvailable || LocalDataHelper.Premium)
			{
				EventManager.Global.Fire(EventType.OfferContinue);
				PromptOverlay.Instance.Show(LocalDataHelper.Premium ? LocalizationManager.Instance.CurrentLocalization.PremiumSecondChance : LocalizationManager.Instance.CurrentLocalization.SecondChance,
					false, EventType.RequestIncentivisedAd, EventType.RetryReject);
				return true;
			}
			return false;
		}
		
		private void ShowAd(AdType adType)
		{
			switch (adType)
			{
				case AdType.Interstitial:
					CurrentAdType = adType;
					break;
				case AdType.Incentivised:
					// Premium players get the reward at once, without calling the SDK.
					if (LocalDataHelper.Premium)
					{
						EventManager.Global.Fire(EventType.AdCompleted);
						return;
					}
					CurrentAdType = adType;
					break;
			}
			IronSource.Agent.showRewardedVideo();
		}
		
		private void FinishAd(IronSourceError error = null)
		{
			System.GC.Collect();
			// Only a successful show (no error) resets the 300 second timer and stores the time. A
			// failed show still fires the follow-up event below, so an incentivised failure still
			// completes.
			UpdateLastAd(error);
			switch (CurrentAdType)
			{
				case AdType.Interstitial:
					EventManager.Global.Fire(EventType.AdUnavailable);
					break;
				case AdType.Incentivised:
					EventManager.Global.Fire(EventType.AdCompleted);
					break;
			}
		}

		private void UpdateLastAd(IronSourceError error)
		{
			if (error == null)
			{
				LastAdTime = Time.time;
				LocalDataHelper.LastAd = System.DateTime.Now;
				CachedPlayerPrefs.Flush();
			}
		}
		
		private void OnApplicationPause(bool isPaused)
		{
			IronSource.Agent.onApplicationPause(isPaused);
		}
	}
}
