namespace Galbetro.Components.UI
{
    using System.Collections;
    using Helpers;
    using Manager;
    using Managers;
    using Poly;
    using UnityEngine;
    using UnityEngine.Audio;
    using UnityEngine.UI;

    /// <summary>
    /// Class that handles showing the options, and their functionality.
    /// </summary>
    public class OptionsOverlay : BaseComponent
    {
        /// <summary>
        /// Reference to the master audio mixer.
        /// </summary>
        public AudioMixerGroup Mixer;

        /// <summary>
        /// The text element that shows the options title.
        /// </summary>
        public Text OptionsLabel;

        /// <summary>
        /// The text element that shows whether we have sound enabled.
        /// </summary>
        public Text SoundOption;

        /// <summary>
        /// The text element that shows whether we have music enabled.
        /// </summary>
        public Text MusicOption;

        /// <summary>
        /// The text element showing the level select label.
        /// </summary>
        public Text LevelLabel;

        /// <summary>
        /// The text element showing the level number.
        /// </summary>
        public Text LevelText;

        /// <summary>
        /// The text element showing the language select label.
        /// </summary>
        public Text LanguageLabel;

        /// <summary>
        /// The text element showing the current language.
        /// </summary>
        public Text LanguageText;

        /// <summary>
        /// The text element that shows the restore purchases option.
        /// </summary>
        public Text RestoreText;

        /// <summary>
        /// The text element that shows the save progress option
        /// </summary>
        public Text SaveText;
        
        /// <summary>
        /// The text element that shows the privacy policy link.
        /// </summary>
        public Text PrivacyText;

        /// <summary>
        /// The overlay group this component uses.
        /// </summary>
        protected OverlayGroup Overlay;

        /// <summary>
        /// Coroutine that ensures level selection starts working if we hold.
        /// </summary>
        private Coroutine LevelTickCoroutine;

        /// <summary>
        /// The time level left was pressed.
        /// </summary>
        private float LevelLeftStart;

        /// <summary>
        /// The time the level right was pressed.
        /// </summary>
        private float LevelRightStart;

        /// <summary>
        /// The event types this component is listening for.
        /// </summary>
        private static readonly int[] EventTypes =
        {
            Constants.EventTypes.LocalizationChanged
        };

        /// <summary>
        /// Listen for localization change events.
        /// </summary>
        public override void SubscribeEvents()
        {
            // Unlike MenuOverlay, this override does not call base.SubscribeEvents.
            EventManager.Global.Subscribe(this, EventTypes);
        }

        /// <summary>
        /// Respond to some event.
        /// </summary>
        /// <param name="eventName">Name of event.</param>
        /// <param name="data">Associated data.</param>
        public override void OnEvent(int eventName, object data)
        {
            switch (eventName)
            {
                // Change localization strings.
                case Constants.EventTypes.LocalizationChanged:
                    // All labels are refreshed from the current localization. The option and level
                    // texts are rebuilt too, because their wording also depends on the language.
                    OptionsLabel.text = LocalizationManager.Instance.CurrentLocalization.Options;
                    LevelLabel.text = LocalizationManager.Instance.CurrentLocalization.LevelSelect;
                    LanguageLabel.text = LocalizationManager.Instance.CurrentLocalization.LanguageSelect;
                    LanguageText.text = LocalizationManager.Instance.CurrentLocalization.LocalizationName;
                    RestoreText.text = LocalizationManager.Instance.CurrentLocalization.RestorePurchases;
                    SaveText.text = LocalizationManager.Instance.CurrentLocalization.Save;
                    PrivacyText.text = LocalizationManager.Instance.CurrentLocalization.PrivacyPolicy;
                    UpdateOptions();
                    UpdateLevelText();
                    break;
                
                default:
                    break;
            }
        }

        /// <summary>
        /// Get a reference to overlay parts.
        /// </summary>
        protected override void Awake()
        {
            Overlay = GetComponent<OverlayGroup>();
            base.Awake();
        }
        
        /// <summary>
        /// Update sound and music options.
        /// </summary>
        protected override void Start()
        {
            // The mixer volumes are applied at start, so the stored sound and music settings take
            // effect before the panel is ever opened.
            UpdateOptions();

            base.Start();
        }

        /// <summary>
        /// Update the options.
        /// </summary>
        private void UpdateOptions()
        {
            // Each option label names the action a tap would perform, so it shows "disable" while
            // the setting is on.
            SoundOption.text = LocalDataHelper.Sound
                ? LocalizationManager.Instance.CurrentLocalization.DisableSound
                : LocalizationManager.Instance.CurrentLocalization.EnableSound;

            MusicOption.text = LocalDataHelper.Music
                ? LocalizationManager.Instance.CurrentLocalization.DisableMusic
                : LocalizationManager.Instance.CurrentLocalization.EnableMusic;
            
            // A volume of 0 dB leaves the exposed mixer parameter at full level, and -80 dB is the
            // mixer's silent floor.
            Mixer.audioMixer.SetFloat(
                "SoundVolume", 
                LocalDataHelper.Sound ? 0f : -80f);

            Mixer.audioMixer.SetFloat(
                "MusicVolume",
                LocalDataHelper.Music ? 0f : -80f);
        }

        /// <summary>
        /// Toggle sound on and off.
        /// </summary>
        public void ToggleSound()
        {
            // The setting is toggled first, then UpdateOptions reads the new value to refresh both
            // the label and the mixer.
            LocalDataHelper.Sound = !LocalDataHelper.Sound;
            UpdateOptions();
        }

        /// <summary>
        /// Toggle music on and off.
        /// </summary>
        public void ToggleMusic()
        {
            LocalDataHelper.Music = !LocalDataHelper.Music;
            UpdateOptions();
        }

        /// <summary>
        /// Restore IAP purchases.
        /// </summary>
        public void RestorePurchases()
        {
            PurchaseOverlay.Instance.PurchaseManager.RestorePurchases();
        }

        /// <summary>
        /// Open the privacy policy to the web.
        /// </summary>
        public void ShowPrivacy()
        {
            Application.OpenURL("http://www.gamestudio.example/privacy");
        }

        /// <summary>
        /// Show the options overlay.
        /// </summary>
        public void Show()
        {
            UpdateLevelText();
            // Raycasts are enabled before the fade starts, so the panel takes input right away.
            Overlay.CanvasGroup.blocksRaycasts = true;
            StartCoroutine(Overlay.Fade(0, 1));
            // The hold-repeat loop runs only while the panel is open, and Close stops it again.
            LevelTickCoroutine = StartCoroutine(LevelTick());
        }

        /// <summary>
        /// Hide the options overlay.
        /// </summary>
        public void Close()
        {
            // Cached preferences are written out when the panel closes, so changes made here are
            // persisted.
            CachedPlayerPrefs.Flush();
            System.GC.Collect();

            Overlay.CanvasGroup.blocksRaycasts = false;
            StartCoroutine(Overlay.Fade(1, 0));
            StopCoroutine(LevelTickCoroutine);
        }

        /// <summary>
        /// Keep level changing as we hold the arrow down.
        /// </summary>
        /// <returns>Iterator to run in coroutine.</returns>
        private IEnumerator LevelTick()
        {
            while (true)
            {
                // A held arrow repeats only after it has been pressed for more than 0.5 seconds. A
                // start value of 0 means the button is not held. The repeat then fires on every
                // Twentieth wait while the button stays down.
                if (LevelRightStart > 0 && (Time.time - LevelRightStart) > 0.5f)
                {
                    LevelRight();
                }

                if (LevelLeftStart > 0 && (Time.time - LevelLeftStart) > 0.5f)
                {
                    LevelLeft();
                }

                yield return Constants.Wait.Twentieth;
            }
        }

        /// <summary>
        /// Go left one level, or go to endless mode if its unlocked. From level 1, go to the highest level we've reached.
        /// </summary>
        private void LevelLeft()
        {
            // The selection is a cycle. In level mode, the level goes down by one. Below level 1,
            // the selection moves to endless if it is unlocked, or otherwise wraps to TopLevel.
            if (LocalDataHelper.GameMode != Enums.GameMode.Endless)
            {
                if (Polymaster.Instance.StartLevel > 1)
                {
                    Polymaster.Instance.StartLevel--;
                }
                else if (LocalDataHelper.TopLevel >= Constants.Polygon.EndlessUnlockLevel)
                {
                    LocalDataHelper.GameMode = Enums.GameMode.Endless;
                }
                else
                {
                    Polymaster.Instance.StartLevel = LocalDataHelper.TopLevel;
                }

                UpdateLevelText();
            }
            else
            {
                // Leaving endless by going left lands on the highest level reached.
                LocalDataHelper.GameMode = Enums.GameMode.Levels;
                Polymaster.Instance.StartLevel = LocalDataHelper.TopLevel;
                UpdateLevelText();
            }
        }
        /// <summary>
        /// Left down.
        /// </summary>
        public void LevelLeftDown()
        {
            // The level changes once immediately on press. The timestamp then starts the
            // hold-repeat delay.
            LevelLeft();
            LevelLeftStart = Time.time;
        }

        /// <summary>
        /// Left up.
        /// </summary>
        public void LevelLeftUp()
        {
            LevelLeftStart = 0;
        }


        /// <summary>
        /// Go right one level.
        /// </summary>
        private void LevelRight()
        {
            // Going right mirrors LevelLeft. Endless wraps to level 1, and going past TopLevel
            // moves to endless or wraps back to 1.
            if (LocalDataHelper.GameMode == Enums.GameMode.Endless)
            {
                Polymaster.Instance.StartLevel = 1;
                LocalDataHelper.GameMode = Enums.GameMode.Levels;
                UpdateLevelText();
            }
            else
            {
                // StartLevel cannot go above TopLevel, so only levels already reached can be
                // chosen.
                if (Polymaster.Instance.StartLevel < LocalDataHelper.TopLevel)
                {
                    Polymaster.Instance.StartLevel++;
                    UpdateLevelText();
                }
                else
                {
                    if (LocalDataHelper.TopLevel >= Constants.Polygon.EndlessUnlockLevel)
                    {
                        LocalDataHelper.GameMode = Enums.GameMode.Endless;
                    }
                    else
                    {
                        Polymaster.Instance.StartLevel = 1;
                    }
                
                    UpdateLevelText();
                }
            }
        }

        /// <summary>
        /// Right down.
        /// </summary>
        public void LevelRightDown()
        {
            LevelRight();
            LevelRightStart = Time.time;
        }

        /// <summary>
        /// Right up.
        /// </summary>
        public void LevelRightUp()
        {
            LevelRightStart = 0;
        }

        /// <summary>
        /// Update the level text.
        /// </summary>
        protected void UpdateLevelText()
        {
            // Level is used as a format string, and StartLevelText fills its {0} placeholder.
            LevelText.text = LocalDataHelper.GameMode == Enums.GameMode.Endless
                ? LocalizationManager.Instance.CurrentLocalization.Endless
                : string.Format(LocalizationManager.Instance.CurrentLocalization.Level, Polymaster.Instance.StartLevelText);
        }
    }
}
