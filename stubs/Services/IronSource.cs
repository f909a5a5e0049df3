// Stand-in for the ironSource ad SDK: init makes it ready (or fails, by the host setting
// InitFailures); a rewarded video is available once ready; showing one plays it at once and raises
// the closed event, or the show-failed event when none is ready.
using System;
using UnityEngine;

public static class IronSourceAdUnits
{
    public const string REWARDED_VIDEO = "rewardedvideo";
}

public class IronSourceError
{
    public IronSourceError(int code, string description) { }
}

public static class IronSourceEvents
{
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;
    public static event Action<IronSourceError> onRewardedVideoInitFailedEvent;

    internal static void Closed() => onRewardedVideoAdClosedEvent?.Invoke();
    internal static void ShowFailed(IronSourceError e) => onRewardedVideoAdShowFailedEvent?.Invoke(e);
    internal static void InitFailed(IronSourceError e) => onRewardedVideoInitFailedEvent?.Invoke(e);

    /// <summary>Host: the app starts again with no listeners.</summary>
    public static void Reset()
    {
        onRewardedVideoAdClosedEvent = null;
        onRewardedVideoAdShowFailedEvent = null;
        onRewardedVideoInitFailedEvent = null;
    }
}

public class IronSource
{
    /// <summary>Host setting: how many of the next init calls fail.</summary>
    public static int InitFailures;

    public static IronSource Agent { get; private set; } = new IronSource();

    public bool Ready { get; private set; }
    public int AdsShown { get; private set; }

    /// <summary>Host: the app starts again with a new agent.</summary>
    public static void Reset()
    {
        Agent = new IronSource();
        InitFailures = 0;
        IronSourceEvents.Reset();
    }

    public void shouldTrackNetworkState(bool track) { }

    public void validateIntegration() { }

    public void onApplicationPause(bool paused) { }

    public void init(string appKey, params string[] adUnits)
    {
        if (InitFailures > 0)
        {
            InitFailures--;
            Host.Print("ads: init failed");
            IronSourceEvents.InitFailed(new IronSourceError(508, "init failed"));
            return;
        }
        Ready = true;
        Host.Print("ads: ready (" + appKey + ")");
    }

    public bool isRewardedVideoAvailable() => Ready;

    public void showRewardedVideo()
    {
        if (!Ready)
        {
            Host.Print("ads: no video to show");
            IronSourceEvents.ShowFailed(new IronSourceError(509, "no ads to show"));
            return;
        }
        AdsShown++;
        Host.Print("ads: rewarded video shown");
        IronSourceEvents.Closed();
    }
}
