/*
 * Translates game events from the global event bus into named analytics custom events, each
 * carrying a small payload about the current run. OnEvent picks the event name, then
 * PrepareAndFireEvent refills the shared Data dictionary for the current game mode and sends it,
 * optionally echoing it to the log. Subscription happens only if EnableAnalytics is set at the
 * moment SubscribeEvents runs.
 */
using Galbetro.Components;
using Galbetro.Components.Managers;
using Galbetro.Components.Poly;
using Galbetro.Helpers;
using static Galbetro.Helpers.Enums;
using System.Collections.Generic;
using System.Linq;
using Galbetro.Helpers.Pools;
using UnityEngine;
using UnityEngine.Analytics;

namespace Assets.Scripts.Galbetro.Components.Manager
{
	public class AnalyticsManager : BaseComponent
	{
		public bool DebugEvents;
		public bool EnableAnalytics;
		
		/// <summary>
		/// Each id listed here needs a matching case in OnEvent; an id without one is received but
		/// sends nothing.
		/// </summary>
		private static int[] EventTypes = new[] {
			EventType.UseContinue,
			EventType.LevelCompleted,
			EventType.LevelUp,
			EventType.ResetComplete,
			EventType.PolyCollapse,
			EventType.OfferContinue,
			EventType.RequestIncentivisedAd,
			EventType.RetryReject,
			EventType.OfferShare,
			EventTypeId.ShareYesConfirm,
			EventTypeId.ShareNoConfirm};

		protected Dictionary<string, object> Data = new Dictionary<string, object>();

		public override void SubscribeEvents()
		{
			if (EnableAnalytics)
			{
				EventManager.Global.Subscribe(this, EventTypes);
			}
		}
		
		public override void OnEvent(int eventName, object data)
		{
			switch (eventName)
			{
				case EventType.UseContinue:
					PrepareAndFireEvent("LevelContinue");
					break;
				case EventType.LevelCompleted:
					// Level completion and level-up are reported only in Levels mode; in Endless
					// mode these events send nothing.
					if (LocalDataHelper.GameMode == GameMode.Levels)
					{
						PrepareAndFireEvent("LevelComplete");
					}
					break;
				case EventType.LevelUp:
					if (LocalDataHelper.GameMode == GameMode.Levels)
					{
						PrepareAndFireEvent("LevelStart");
					}
					break;
				case EventType.ResetComplete:
					// A reset starts a new run, so its name depends on the mode: "LevelStart" in
					// Levels mode and "EndlessStart" otherwise.
					PrepareAndFireEvent(LocalDataHelper.GameMode == GameMode.Levels ? "LevelStart" : "EndlessStart");
					break;
				case EventType.PolyCollapse:
					PrepareAndFireEvent(LocalDataHelper.GameMode == GameMode.Levels ? "LevelDefeat" : "EndlessFinish");
					break;
				case EventType.OfferContinue:
					PrepareAndFireEvent("ContinueOffer");
					break;
				case EventType.RequestIncentivisedAd:
					PrepareAndFireEvent("ContinueAccept");
					break;
				case EventType.RetryReject:
					PrepareAndFireEvent("ContinueReject");
					break;
				case EventType.OfferShare:
					PrepareAndFireEvent("ShareOffer");
					break;
				case EventTypeId.ShareYesConfirm:
					PrepareAndFireEvent("ShareAccept");
					break;
				case EventTypeId.ShareNoConfirm:
					PrepareAndFireEvent("ShareReject");
					break;
			}
		}

		/// <summary>
		/// Data is one dictionary reused for every event, so it must be refilled right before each
		/// send.
		/// </summary>
		private void PrepareAndFireEvent(string eventName)
		{
			PrepareData();
			FireEvent(eventName);
		}

		private void FireEvent(string eventName)
		{
			Analytics.CustomEvent(eventName, Data);
			if (DebugEvents)
			{
				Debug.Log(eventName + System.Environment.NewLine + string.Join(System.Environment.NewLine, Data.Select(d => string.Format("{0}: {1}", d.Key, d.Value)).ToArray()));
			}
		}
		
		private void PrepareData()
		{
			// Cleared first so keys from the other mode never carry into this payload; a mode
			// other than Levels or Endless sends an empty payload.
			Data.Clear();
			switch (LocalDataHelper.GameMode)
			{
				case GameMode.Levels:
					Data["Level"] = Polymaster.Instance.StartLevel;
					Data["TopLevel"] = LocalDataHelper.TopLevel;
					Data["LosingStreak"] = LocalDataHelper.LosingStreak;
					break;
				case GameMode.Endless:
					Data["Score"] = Polymaster.Instance.Score;
					Data["TopScore"] = LocalDataHelper.TopScore;
					break;
			}
		}
	}
}
