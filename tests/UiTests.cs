/*
 * Exercises the game's user interface through a scripted harness. Each test builds a fresh Game,
 * moves it forward with Ready, Frames and Until, and drives it with text commands passed to Run
 * (screen, fire, click, hit, pickup, tap). It then reads overlay objects found through
 * Host.FindAll, and canvas-group state through Game.Group. Tests that check events create a
 * Listener before acting and unsubscribe it from EventManager.Global before asserting, so the
 * heard list is settled when it is read. Some tests seed saved data through the before callback or
 * pick a platform in the Game constructor. The last two tests work on localization and arpeggio
 * objects directly, without building a Game.
 */
using System.Collections.Generic;
using System.Linq;
using Galbetro.Components;
using Galbetro.Components.Cameras;
using Galbetro.Components.Managers;
using Galbetro.Components.Poly;
using Galbetro.Components.UI;
using Galbetro.Data.Assets;
using Galbetro.Helpers;
using Scripts.Galbetro.Components.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Galbetro.Tests.Game;
using static Galbetro.Helpers.Enums;

namespace Galbetro.Tests
{
    public class UiTests
    {
        [Fact]
        public void CameraFitsTheAspectAndCyclesResolutionsOnWindows()
        {
            var game = new Game().Ready();
            var camera = Host.FindAll<MainCamera>()[0].Camera;
            // Before any screen command the camera keeps its base field of view of 60 degrees.
            Assert.Equal(60f, camera.fieldOfView, 2);
            game.Run("screen 1920 1080").Frames(10);
            // At a 1920 by 1080 landscape screen the expected value is 60 * 1080/1920 = 60 *
            // 0.5625 = 33.75 degrees. The ten frames give the camera time to react to the new
            // size.
            Assert.Equal(60f * 0.5625f, camera.fieldOfView, 2);
            game.Run("screen 1080 1920").Frames(10);
            // Turning the screen to portrait brings the field of view back to the base 60.
            Assert.Equal(60f, camera.fieldOfView, 2);

            // A second game on the Windows player starts at width 1280, and firing NextResolution
            // moves it to 1920 by 1080.
            game = new Game(RuntimePlatform.WindowsPlayer).Ready();
            Assert.Equal(1280, Screen.width);
            game.Run("fire NextResolution");
            Assert.Equal((1920, 1080), (Screen.width, Screen.height));
        }

        [Fact]
        public void OrientationTrackerFiresOncePerChange()
        {
            var game = new Game().Ready();
            // The listener is created before any frames run, so it would also catch an event fired
            // at start-up.
            var listener = new Listener(Constants.EventTypes.OrientationChanged);
            game.Frames(30).Run("screen 1920 1080").Frames(30);
            EventManager.Global.Unsubscribe(listener);
            // Sixty frames ran, yet exactly one event is heard, and its data is the new aspect
            // 1920/1080 ≈ 1.778. Frames that do not change the screen fire nothing.
            Assert.Equal(new object[] { 1920f / 1080f }, listener.Heard.Select(h => h.data));
        }

        [Fact]
        public void TitleTurnsItsLettersThenStartsTheRound()
        {
            // Waiting for scene index 1 and then 90 frames catches the title mid-animation.
            var game = new Game(showTitle: true).Until(() => Host.SceneIndex == 1).Frames(90);
            var title = Host.FindAll<TitleOverlay>()[0];
            var first = title.Letters[0].transform.localRotation.eulerAngles.y;
            // A y angle strictly between 1 and 89 degrees shows the first letter is partly turned,
            // neither at rest nor finished.
            Assert.InRange(first, 1f, 89f);
            // No poly type is set yet, so the round has not started while the title is showing.
            Assert.Null(Master.CurrentPolyType);
            game.Ready().Frames(70);
            // Once the round is ready the title is fully faded out and the score text is opaque.
            Assert.Equal(0f, Game.Group<TitleOverlay>().alpha);
            Assert.Equal(1f, Host.FindAll<ScoreOverlay>()[0].ScoreText.color.a, 2);
        }

        [Fact]
        public void MenuFadesInOnChaosAndOutWithoutTakingTouches()
        {
            var game = new Game().Ready().Frames(40);
            var menu = Game.Group<MenuOverlay>();
            // Firing MenuOpened with false hides the menu, and a hidden menu also stops blocking
            // raycasts, so touches pass through it.
            game.Run("fire MenuOpened false").Frames(40);
            Assert.Equal(0f, menu.alpha);
            Assert.False(menu.blocksRaycasts);
            // PolygonChaos brings the menu back at full alpha and makes it take touches again.
            game.Run("fire PolygonChaos").Frames(40);
            Assert.Equal(1f, menu.alpha);
            Assert.True(menu.blocksRaycasts);
        }

        [Fact]
        public void OptionsToggleSoundAndMusicAndSaveOnClose()
        {
            var game = new Game().Ready().Run("click OptionsOverlay Show").Frames(40);
            var options = Host.FindAll<OptionsOverlay>()[0];
            Assert.Equal(1f, Game.Group<OptionsOverlay>().alpha);
            Assert.Equal("Options", options.OptionsLabel.text);
            Assert.Equal("Privacy policy", options.PrivacyText.text);
            // Sound is toggled once, so it ends off. Music is toggled twice, so it ends back on.
            game.Run("click OptionsOverlay ToggleSound", "click OptionsOverlay ToggleMusic", "click OptionsOverlay ToggleMusic");
            Assert.Equal("Sound: off", options.SoundOption.text);
            Assert.Equal("Music: on", options.MusicOption.text);
            options.Mixer.audioMixer.GetFloat("SoundVolume", out var sound);
            options.Mixer.audioMixer.GetFloat("MusicVolume", out var music);
            // The mixer shows the toggles at once: -80 dB for muted sound and 0 dB for music.
            Assert.Equal((-80f, 0f), (sound, music));
            // No preference is written while the panel is open.
            Assert.False(PlayerPrefs.HasKey("Sound"));
            game.Run("click OptionsOverlay Close").Frames(40);
            // Passing 1 as the default proves the stored 0 was written by Close and is not just
            // the fallback.
            Assert.Equal(0, PlayerPrefs.GetInt("Sound", 1));
            Assert.Equal(0f, Game.Group<OptionsOverlay>().alpha);

            game.Run("click OptionsOverlay ShowPrivacy");
            Assert.Contains("http://www.gamestudio.example/privacy", Application.OpenedUrls);
        }

        [Fact]
        public void LevelSelectWrapsReachesEndlessAndRepeatsWhileHeld()
        {
            // TopLevel is seeded to 3 before the game starts. Each Down and Up pair stands for one
            // press and release of an arrow.
            var game = new Game(before: g => LocalDataHelper.TopLevel = 3).Ready().Run("click OptionsOverlay Show");
            var options = Host.FindAll<OptionsOverlay>()[0];
            game.Run("click OptionsOverlay LevelLeftDown", "click OptionsOverlay LevelLeftUp");
            // One left press from the starting level gives Level 2.
            Assert.Equal("Level 2", options.LevelText.text);
            game.Run("click OptionsOverlay LevelRightDown", "click OptionsOverlay LevelRightUp", "click OptionsOverlay LevelRightDown", "click OptionsOverlay LevelRightUp");
            // Two right presses go 2, then 3, then wrap past the top level back to 1.
            Assert.Equal(1, Master.StartLevel);
            game.Run("click OptionsOverlay LevelLeftDown", "click OptionsOverlay LevelLeftUp");
            // A left press from 1 wraps back down to the top level, 3.
            Assert.Equal(3, Master.StartLevel);

            // With TopLevel at the endless unlock level, the choice past the top level is Endless,
            // not a wrap.
            game = new Game(before: g => LocalDataHelper.TopLevel = Constants.Polygon.EndlessUnlockLevel).Ready().Run("click OptionsOverlay Show");
            options = Host.FindAll<OptionsOverlay>()[0];
            game.Run("click OptionsOverlay LevelRightDown", "click OptionsOverlay LevelRightUp");
            Assert.Equal(GameMode.Endless, LocalDataHelper.GameMode);
            Assert.Equal("Endless", options.LevelText.text);
            // The last Down is left unreleased for 40 frames. The held arrow keeps stepping, so
            // the level is only checked against a range of 3 to 7.
            game.Run("click OptionsOverlay LevelRightDown", "click OptionsOverlay LevelRightUp", "click OptionsOverlay LevelRightDown").Frames(40);
            Assert.InRange(Master.StartLevel, 3, 7);
            game.Run("click OptionsOverlay LevelRightUp");
            // After the button is released, thirty more frames leave the level where it was.
            var held = Master.StartLevel;
            game.Frames(30);
            Assert.Equal(held, Master.StartLevel);
        }

        [Fact]
        public void PromptShowsDefaultTextsAndFiresItsEvents()
        {
            var game = new Game().Ready();
            var listener = new Listener(Events.Prompts.RateAccept, Events.Prompts.RateReject);
            PromptOverlay.Instance.Show("Question", true, Events.Prompts.RateAccept, Events.Prompts.RateReject);
            game.Frames(40);
            // The prompt was shown without button labels, so it falls back to the default accept
            // and reject texts.
            Assert.Equal(("Sure", "No thanks"), (PromptOverlay.Instance.AcceptText.text, PromptOverlay.Instance.RejectText.text));
            Assert.True(Game.Group<PromptOverlay>().blocksRaycasts);
            // Reject is clicked before accept, and the heard codes keep that order.
            game.Run("click PromptOverlay OnReject", "click PromptOverlay OnAccept").Frames(40);
            EventManager.Global.Unsubscribe(listener);
            Assert.Equal(new[] { Events.Prompts.RateReject, Events.Prompts.RateAccept }, listener.Heard.Select(h => h.code));
            Assert.Equal(0f, Game.Group<PromptOverlay>().alpha);
            // Accepting the rate prompt also opens the store page, which shows up in
            // Application.OpenedUrls.
            Assert.Contains("market://details?id=YOUR_ANDROID_PACKAGE_ID", Application.OpenedUrls);

            // Rejected while it still fades in, the hidden prompt takes no touches.
            PromptOverlay.Instance.Show("Question", true, Events.Prompts.RateAccept, Events.Prompts.RateReject);
            game.Frames(10).Run("click PromptOverlay OnReject").Frames(60);
            Assert.Equal(0f, Game.Group<PromptOverlay>().alpha);
            Assert.False(Game.Group<PromptOverlay>().blocksRaycasts);
        }

        [Fact]
        public void ScoreLabelMovesIntoTheSummaryAndBack()
        {
            // Clicking Home ends the round, so the score label moves into the summary layout.
            var game = new Game().Ready().Frames(40).Run("click Polymaster Home").Frames(45);
            var score = Host.FindAll<ScoreOverlay>()[0];
            var rect = (RectTransform)score.ScoreText.transform;
            // In the summary the label sits at SummaryPosition and uses the result font size.
            Assert.Equal(score.SummaryPosition, rect.anchoredPosition.y);
            Assert.Equal(score.LevelsScoreResultSize, score.ScoreText.fontSize);
            // After a defeat, a tap and a new ready round return the label to DefaultPosition.
            game.Until(() => Master.GameState == GameState.Defeated).Frames(30).Run("tap").Ready().Frames(80);
            Assert.Equal(score.DefaultPosition, rect.anchoredPosition.y);
            Assert.Equal(1f, Game.Group<ScoreOverlay>().alpha);
        }

        [Fact]
        public void StreakBadgeShowsFromTenHitsInEndless()
        {
            var game = new Game(before: g => LocalDataHelper.GameMode = GameMode.Endless).Ready();
            var score = Host.FindAll<ScoreOverlay>()[0];
            // All edges are hit, then the test waits until the round has started and every edge is
            // unlit, so the streak counts from a known state.
            game.HitAll().Frames(5).Until(() => Master.GameState == GameState.Started && Game.Edges.All(e => !e.Lit));
            game.Run("hit 0", "hit 1", "hit 2");
            game.Run("fire ShooterShotSpawned").Frames(2);
            // Three hit commands followed by ShooterShotSpawned still leave the badge hidden.
            Assert.Equal(0f, score.StreakContainer.CanvasGroup.alpha);
            game.Run("hit 3", "fire ShooterShotSpawned").Frames(2);
            // The fourth hit command brings the streak text to 10, and the badge becomes visible.
            Assert.Equal("10", score.StreakText.text);
            Assert.Equal(1f, score.StreakContainer.CanvasGroup.alpha);
        }

        [Fact]
        public void SummaryShowsTheBannerOnlyForANewTopScore()
        {
            var game = new Game(before: g => LocalDataHelper.GameMode = GameMode.Endless).Ready().Run("click Polymaster Home").Frames(120);
            var summary = Host.FindAll<SummaryOverlay>()[0];
            // The top score banner stays parked at the off-left anchor.
            Assert.Equal(Constants.Anchor.OffLeft, ((RectTransform)summary.TopScoreText.transform).anchorMin);
            // The finished round counts as the first play.
            Assert.Equal(1, LocalDataHelper.PlayCount);
            game.Run("click SummaryOverlay OnRate", "click SummaryOverlay OnLike");
            // After rate and like, the review offer is cleared, and exactly two links have been
            // opened.
            Assert.False(LocalDataHelper.OfferReview);
            Assert.Equal(2, Application.OpenedUrls.Count);

            // The new game's list holds only the two iPhone links, so opened links start empty
            // again with each Game. The same buttons use platform-specific addresses.
            new Game(RuntimePlatform.IPhonePlayer).Ready().Run("click SummaryOverlay OnRate", "click SummaryOverlay OnLike");
            Assert.Equal(new[] { "itms-apps://itunes.apple.com/app/idYOUR_APP_STORE_ID", "fb://profile/YOUR_FACEBOOK_PAGE_ID" }, Application.OpenedUrls);
        }

        [Fact]
        public void WeaponOverlayShowsTheShooterSpriteAndHidesOnDefeat()
        {
            var game = new Game().Ready().Run("pickup 2").Frames(40);
            var weapon = Host.FindAll<WeaponOverlay>()[0];
            // Picking up 2 shows the Mono sprite, picking up 1 shows Duo, and the overlay is fully
            // visible while playing.
            Assert.Equal("Mono", weapon.WeaponImage.sprite.name);
            Assert.Equal(1f, Game.Group<WeaponOverlay>().alpha);
            game.Run("pickup 1");
            Assert.Equal("Duo", weapon.WeaponImage.sprite.name);
            game.Run("click Polymaster Home").Frames(60);
            Assert.Equal(0f, Game.Group<WeaponOverlay>().alpha);

            // With only one supported shooter, a PickupHit after the defeat leaves the weapon
            // overlay hidden.
            ShooterPivot.Instance.SupportedShooterCount = 1;
            game.Run("fire PickupHit").Frames(40);
            Assert.Equal(0f, Game.Group<WeaponOverlay>().alpha);
        }

        [Fact]
        public void TextButtonScalesWhilePressedAndFiresButtonPressed()
        {
            new Game().Ready();
            var button = Host.FindAll<TextButton>()[0];
            var listener = new Listener(EventTypeId.ButtonPressed);
            button.OnPointerDown(new PointerEventData(null));
            // Pressing scales the button to 1.05, and moving the pointer off returns it to 1.
            Assert.Equal(1.05f, button.transform.localScale.x, 3);
            button.OnPointerExit(new PointerEventData(null));
            Assert.Equal(1f, button.transform.localScale.x, 3);
            EventManager.Global.Unsubscribe(listener);
            // Exactly one ButtonPressed is heard across the press and the exit.
            Assert.Single(listener.Heard);
        }

        [Fact]
        public void LoaderShowsItsTextAndActivatesTheGameAfterTheFade()
        {
            // After a single frame the loader shows its info text. The SDK is initialized and
            // activated once, and the local social user is authenticated.
            var game = new Game().Frames(1);
            var loader = Host.FindAll<LoaderOverlay>()[0];
            Assert.Equal("Best with headphones", loader.InfoText.text);
            Assert.Contains(ColorSchemeManager_Loading(), loader.ColorSchemes);
            Assert.True(Facebook.Unity.FB.IsInitialized);
            Assert.Equal(1, Facebook.Unity.FB.Activations);
            Assert.True(Social.localUser.authenticated);
            // Eight more frames keep the game in scene 0 with the info text partway through its
            // fade.
            game.Frames(8);
            Assert.Equal(0, Host.SceneIndex);
            Assert.InRange(loader.InfoText.color.a, 0.01f, 0.99f);
            game.Until(() => Host.SceneIndex == 1);
            // After the switch to scene 1, the loading colour scheme is still the current one.
            Assert.Same(ColorSchemeManager_Loading(), Galbetro.Components.Manager.ColorSchemeManager.Instance.CurrentColorScheme);
        }

        private static ColorScheme ColorSchemeManager_Loading() => Galbetro.Components.Manager.ColorSchemeManager.LoadingColorScheme;

        [Fact]
        public void DefaultLanguageFollowsTheSystemAndPacksFindById()
        {
            // Simplified Chinese maps to its own language, plain Chinese maps to Traditional, and
            // a language without a pack, such as Dutch, falls back to English.
            Host.Language = SystemLanguage.ChineseSimplified;
            Assert.Equal(Languages.SimplifiedChinese, Localization.DefaultLanguage);
            Host.Language = SystemLanguage.Chinese;
            Assert.Equal(Languages.TraditionalChinese, Localization.DefaultLanguage);
            Host.Language = SystemLanguage.Dutch;
            Assert.Equal(Languages.English, Localization.DefaultLanguage);
            // English is restored as the host language before the pack checks.
            Host.Language = SystemLanguage.English;

            var pack = ScriptableObject.CreateInstance<LocalizationPack>();
            // The pack is filled from the JSON localizations, and lookup by language id returns
            // the matching entry.
            pack.Localizations = Galbetro.Example.Scenes.Load<List<Localization>>("Localizations.json");
            Assert.Equal("Level {0}", pack.GetByLocalizationId(Languages.English).Level);
            Assert.Equal("Deutsch", pack.GetByLocalizationId(Languages.German).LocalizationName);
            // An id with no entry in the pack returns null.
            Assert.Null(pack.GetByLocalizationId((Languages)6));
        }

        [Fact]
        public void ArpeggioRunsUpAndBackDownThroughTheOctaves()
        {
            var arpeggio = ScriptableObject.CreateInstance<Arpeggio>();
            arpeggio.ChordNotes = new List<int> { 0, 4 };
            arpeggio.Octaves = 1;
            arpeggio.OctaveOffset = 1;
            // One octave over a two-note chord gives 5 notes.
            Assert.Equal(5, arpeggio.Notes);
            // The note index rises through three steps to a peak in the middle, then falls back
            // down the same values.
            Assert.Equal(new[] { 7, 11, 14, 11, 7 }, Enumerable.Range(0, arpeggio.Notes).Select(arpeggio.GetNoteIndex));
        }
    }
}
