/*
 * Checks the game's outside services from the player's side: screenshot files, the share prompt
 * and share text, when ads play, premium purchase and restore, achievements, analytics events and
 * the endless leaderboard. Each test starts a Game and, where a setting must hold at start, sets
 * it in before. It then plays through commands and frames and reads what the services recorded,
 * such as ShareSheet.Shared, Agent.AdsShown, Social.Progress or Analytics.Sent.
 */
using System;
using System.IO;
using System.Linq;
using Galbetro.Components.Managers;
using Galbetro.Components.Poly;
using Galbetro.Components.UI;
using UnityEngine;
using UnityEngine.Analytics;
using Xunit;
using static Galbetro.Tests.Game;
using static Galbetro.Helpers.Enums;

namespace Galbetro.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void ScreenshotKeyWritesAPngOfTheScreen()
        {
            new Game().Ready().Run("fire CaptureScreenshot").Frames(3);
            var file = Directory.GetFiles(Host.DataPath, "*.png").Single();
            var png = File.ReadAllBytes(file);
            // The first four bytes of the PNG signature.
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, png.Take(4));
            // Width and height are stored big-endian after the 8-byte signature and the 8-byte
            // IHDR length and type, at bytes 16 and 20; 1080 is stored as 0, 0, 4, 56, and 4 << 8
            // | 56 = 1080.
            Assert.Equal(1080, (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19]);
            Assert.Equal(1920, (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23]);
        }

        /// <summary>
        /// TopLevel 20 and one completed level bring up the share offer within 40 frames.
        /// </summary>
        private static Game SharePrompt(GameMode mode = GameMode.Levels) => new Game(before: g =>
        {
            LocalDataHelper.TopLevel = 20;
            LocalDataHelper.GameMode = mode;
        }).Ready().HitAll().Frames(40);

        [Fact]
        public void AcceptedShareHandsTheCaptureAndLevelToTheShareSheet()
        {
            var game = SharePrompt();
            Assert.Equal("You reached Level 20! Share it?", PromptOverlay.Instance.PromptText.text);
            Assert.Equal("Share", PromptOverlay.Instance.AcceptText.text);
            Assert.Equal(20, LocalDataHelper.LastLevelShared);
            // The culling mask is noted so the test can check that the capture leaves it as it
            // was.
            var mask = Camera.main.cullingMask;
            game.Run("click PromptOverlay OnAccept").Frames(40);
            var (path, text) = Sharing.ShareSheet.Shared.Single();
            // Separators are made native before the compare, as the path may come back with
            // forward slashes.
            Assert.Equal(Path.Combine(Host.DataPath, "share.png"), path.Replace("/", Path.DirectorySeparatorChar.ToString()));
            Assert.StartsWith("I got to Level 21 in #Galbetro!", text);
            Assert.Equal(mask, Camera.main.cullingMask);
            Assert.Equal(0f, Game.Group<PromptOverlay>().alpha);
        }

        [Fact]
        public void RejectedShareOnlyHidesThePrompt()
        {
            SharePrompt().Run("click PromptOverlay OnReject").Frames(40);
            Assert.Empty(Sharing.ShareSheet.Shared);
            Assert.False(File.Exists(Path.Combine(Host.DataPath, "share.png")));
            Assert.Equal(0f, Game.Group<PromptOverlay>().alpha);
        }

        [Fact]
        public void EndlessShareTellsThePoints()
        {
            var game = new Game(before: g => LocalDataHelper.GameMode = GameMode.Endless).Ready().Run("hit 0", "hit 1");
            Host.FindAll<Galbetro.Components.Cameras.CaptureCamera>()[0].ShareScreenshot();
            game.Frames(2);
            Assert.StartsWith("I got 2 points in #Galbetro!", Sharing.ShareSheet.Shared.Single().text);
        }

        /// <summary>Plays on for the given seconds, in long frames.</summary>
        private static void Wait(Game game, float seconds)
        {
            // One-second frames make each frame count a full second, so 301 frames pass 301 s;
            // finally puts the 60 fps delta back even if a frame throws.
            Host.FrameDelta = 1f;
            try { game.Frames((int)seconds); }
            finally { Host.FrameDelta = 1f / 60f; }
        }

        [Fact]
        public void FirstAdOffersPremiumThenPlaysTheAdAndRestarts()
        {
            var game = new Game().Ready();
            Wait(game, 301);
            // After more than 300 s of play, the first loss brings the premium offer before any
            // ad.
            game.Ready().Run("hit 0", "hit 0").Frames(60);
            Assert.True(PromptOverlay.Instance.IsShowing);
            Assert.Equal("Remove ads for $1.99?", PromptOverlay.Instance.PromptText.text);
            Assert.True(LocalDataHelper.PremiumPrompted);
            game.Run("click PromptOverlay OnReject").Ready();
            Assert.True(Game.Printed("ads: rewarded video shown"));

            // Within 300 s of that ad the next defeat restarts at once; later it plays the interstitial.
            game.Run("hit 0", "hit 0").Frames(60).Ready();
            // The loss right after, still within 300 s of that ad, plays none, so one ad has been
            // shown in all.
            Assert.Equal(1, IronSource.Agent.AdsShown);
            Wait(game, 301);
            game.Ready().Run("hit 0", "hit 0").Frames(60).Ready();
            // After another 301 s the next loss plays one ad, and no prompt comes with it.
            Assert.Equal(2, IronSource.Agent.AdsShown);
            Assert.False(PromptOverlay.Instance.IsShowing);
        }

        [Fact]
        public void PremiumPlayersSkipAdsAndGetTheRetryWithoutOne()
        {
            var game = new Game(before: g =>
            {
                // The store owns premium before start, and Restore Purchases turns that into the
                // saved Premium flag.
                Billing.Store.MarkOwned("premium");
            }).Ready().Run("click OptionsOverlay RestorePurchases");
            Assert.True(LocalDataHelper.Premium);
            Wait(game, 301);
            game.Ready().Run("hit 0", "hit 0").Frames(60).Ready();
            Assert.Equal(0, IronSource.Agent.AdsShown);

            // The shared helper loses on this premium game until the retry shows; its text offers
            // no ad, and accepting it resumes the round with no ad shown.
            PolyTests.DefeatUntilRetryOffered(game);
            Assert.Equal("Take a second chance?", PromptOverlay.Instance.PromptText.text);
            game.Run("click PromptOverlay OnAccept").Frames(60);
            Assert.Equal(GameState.Started, Master.GameState);
            Assert.Equal(0, IronSource.Agent.AdsShown);
        }

        [Fact]
        public void FailedAdInitIsRetried()
        {
            var game = new Game(before: g => IronSource.InitFailures = 1).Until(() => Game.Printed("ads: init failed"));
            Assert.False(IronSource.Agent.isRewardedVideoAvailable());
            // 310 frames at 1/60 s are about 5.2 s; by then the setup has been tried again and a
            // rewarded video is ready.
            game.Frames(5 * 60 + 10);
            Assert.True(IronSource.Agent.isRewardedVideoAvailable());
        }

        [Fact]
        public void UnpaidPurchaseShowsPendingThenADismissableFailure()
        {
            var game = new Game().Ready().Run("click SummaryOverlay OnBuyPremium");
            // The same Text is read before and after, so the message changes in place: it shows
            // pending at first, then failed 40 frames later, as no product is owned.
            var message = PurchaseOverlay.Instance.Message;
            Assert.Equal("Purchasing...", message.text);
            game.Frames(40);
            Assert.Equal("Purchase failed", message.text);
            Assert.False(LocalDataHelper.Premium);
            game.Run("click PurchaseOverlay Dismiss").Frames(20);
            Assert.Equal(0f, Game.Group<PurchaseOverlay>().alpha);

            game.Run("click OptionsOverlay RestorePurchases").Frames(40);
            Assert.Equal("Nothing to restore", message.text);
        }

        [Fact]
        public void OwnedPurchaseSavesPremiumAndHidesTheNoAdsButton()
        {
            var game = new Game().Ready();
            Billing.Store.MarkOwned("premium");
            game.Run("click SummaryOverlay OnBuyPremium").Frames(20);
            Assert.True(LocalDataHelper.Premium);
            // The purchase is saved both in LocalDataHelper and as the PlayerPrefs int Premium =
            // 1, and the summary hides its no-ads button.
            Assert.Equal(1, PlayerPrefs.GetInt("Premium"));
            Assert.False(Host.FindAll<SummaryOverlay>()[0].NoAdsObject.activeSelf);
            Assert.Equal(0f, Game.Group<PurchaseOverlay>().alpha);
        }

        [Fact]
        public void AchievementsReportLevelProgressOnAndroidOnly()
        {
            var game = new Game(before: g => LocalDataHelper.TopLevel = 11).Ready();
            // With TopLevel 11 at start, half the progress toward the level-20 achievement is
            // reported; after TopLevel 21 and LevelUp, that one is full and the level-40 one is
            // half done.
            Assert.Equal(50, Social.Progress["ACHIEVEMENT_ID_LEVEL_20"]);
            LocalDataHelper.TopLevel = 21;
            game.Run("fire LevelUp");
            Assert.Equal(100, Social.Progress["ACHIEVEMENT_ID_LEVEL_20"]);
            Assert.Equal(50, Social.Progress["ACHIEVEMENT_ID_LEVEL_40"]);

            new Game(RuntimePlatform.IPhonePlayer).Ready().Run("fire LevelUp");
            Assert.Empty(Social.Progress);

            // A failed sign-in keeps both achievements and scores from being reported, even after
            // a loss.
            new Game(before: g => Social.SignInSucceeds = false).Ready().Run("fire LevelUp", "hit 0", "hit 0");
            Assert.Empty(Social.Progress);
            Assert.Empty(Social.Scores);
        }

        [Fact]
        public void AnalyticsSendsNamedEventsWithLevelOrScoreData()
        {
            new Game().Ready().HitAll().Frames(200).Run("click Polymaster Home").Frames(120).Run("tap").Frames(200);
            // Level 1 starts and completes, Home on level 2 counts as a defeat, and a tap starts
            // level 2 again; each event carries Level and TopLevel.
            Assert.Equal(new[] { "LevelStart", "LevelComplete", "LevelDefeat", "LevelStart" }, Analytics.Sent.Select(e => e.name));
            Assert.Equal(new object[] { 1, 1, 2, 2 }, Analytics.Sent.Select(e => e.data["Level"]));
            Assert.Equal(new object[] { 1, 1, 2, 2 }, Analytics.Sent.Select(e => e.data["TopLevel"]));
            Assert.Equal(1, Analytics.Sent[2].data["LosingStreak"]);

            new Game(before: g => LocalDataHelper.GameMode = GameMode.Endless).Ready().Run("hit 0", "click Polymaster Home").Frames(60);
            Assert.Equal("EndlessStart", Analytics.Sent[0].name);
            // An endless run reports its start under another name, with Score 0.
            Assert.Equal(0, Analytics.Sent[0].data["Score"]);

            // With analytics turned off in the scene settings, no event is sent.
            new Game(before: g => g.Player.Scenes.EnableAnalytics = false).Ready().HitAll();
            Assert.Empty(Analytics.Sent);
        }

        [Fact]
        public void EndlessTopScoreIsReportedToTheLeaderboard()
        {
            new Game(before: g => LocalDataHelper.GameMode = GameMode.Endless).Ready().Run("hit 0", "hit 1", "click Polymaster Home").Frames(120);
            Assert.Equal(2, LocalDataHelper.TopScore);
            Assert.Equal(2, Social.Scores["LEADERBOARD_ID_ENDLESS"]);
            // Contains over a one-element array is an exact check that anchorMin.x is 0.
            Assert.Contains(Host.FindAll<SummaryOverlay>()[0].TopScoreText.GetComponent<RectTransform>().anchorMin.x, new[] { 0f });
        }
    }
}
