/*
 * Drives the in-game score label and its extras: the running score or level caption, a pulse when
 * it changes, a hit-streak counter, a "perfect" banner and the share prompt. OnEvent reacts to
 * global events, mostly by raising flags or starting coroutines. Two coroutines started in Awake
 * run for the component's lifetime and check ShouldBlink and StreakShouldBlink every frame, so an
 * event only has to raise a flag to replay a pulse. On defeat the overlay fades out, moves the
 * label to the summary position and fades back in, and DoReset reverses that after a restart.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Galbetro.Components.Managers;
using Galbetro.Components.Poly;
using Galbetro.Components.Cameras;
using Galbetro.Components.Manager;
using Galbetro.Helpers;

namespace Galbetro.Components.UI
{
    public class ScoreOverlay : BaseComponent
    {
        public Text ScoreText;
        public Text ShareScoreText;
        public Text PerfectText;
        public OverlayGroup StreakContainer;
        public Text StreakText;
        public Text StreakLabel;
        /// <summary>
        /// Seconds shared by three animations: the score pulse, the streak pulse, and the streak
        /// container's fade-and-grow.
        /// </summary>
        public float BlinkDuration;
        public float DefaultPosition;
        public float SummaryPosition;
        public float StreakOffset;
        /// <summary>
        /// Extra horizontal shift added for each digit of the streak number (see
        /// ShooterShotSpawned).
        /// </summary>
        public float StreakOffsetPerDigit;
        /// <summary>
        /// PerfectText slides from OutAnchorMin, its resting position, to InAnchorMin, always
        /// paired with AnchorMax as the max anchor.
        /// </summary>
        public Vector3 InAnchorMin;
        public Vector3 OutAnchorMin;
        public Vector3 AnchorMax;
        public Vector3 BlinkScale;
        public Vector3 SummaryScale;
        public int EndlessScoreSize;
        public int EndlessScoreResultSize;
        public int LevelsScoreSize;
        public int LevelsScoreResultSize;
        private string DefaultText = "0";
        private OverlayGroup Overlay;

        /// <summary>
        /// Raised by events and consumed by Blink; raising it mid-pulse restarts the pulse from
        /// BlinkScale.
        /// </summary>
        private bool ShouldBlink;
        private bool Blinking;
        private float BlinkTime;
        /// <summary>
        /// Time spent in the streak container's fade phase; held at zero during the one-second
        /// full-visibility window.
        /// </summary>
        private float StreakShowTime;

        private bool StreakShouldBlink;
        private bool StreakBlinking;
        private float StreakBlinkTime;
        /// <summary>
        /// Time.time of the latest qualifying shot; the container stays fully visible until one
        /// second after it.
        /// </summary>
        private float StreakBlinkStartTime;
        private bool StreakShowing;

        /// <summary>
        /// Mode and level caption captured at defeat, so LocalizationChanged can rebuild the level
        /// caption in the new language.
        /// </summary>
        private Enums.GameMode CurrentGameMode;
        private string CurrentLevel;

        /// <summary>
        /// Handle of the running ShowPerfect, kept so that a new PerfectStreak can stop the old run
        /// first.
        /// </summary>
        private Coroutine PerfectCoroutine;

        private static int[] EventTypes = {
            EventTypeId.ScoreChange,
            EventTypeId.BeforeRestart,
            EventTypeId.LocalizationChanged,
            EventTypeId.PolyDestroyed,
            EventTypeId.RequestRestart,
            EventTypeId.MenuShow,
            EventTypeId.LevelStarted,
            EventTypeId.PerfectStreak,
            EventTypeId.ShooterShotSpawned,
            EventTypeId.TimeReached,
            EventTypeId.OfferShare,
            EventTypeId.ShareYesConfirm,
            EventTypeId.ShareNoConfirm
        };

        protected override void Awake()
        {
            base.Awake();

            Overlay = GetComponent<OverlayGroup>();
            // Starts fully transparent; MenuShow later fades the label in to the scheme's font
            // colour.
            ScoreText.color = Constants.Colors.ClearWhite;

            // Both loops idle until their flags are raised.
            StartCoroutine(Blink());
            StartCoroutine(StreakBlink());

            // The streak counter starts invisible and the Perfect banner starts at its off
            // position.
            StreakContainer.CanvasGroup.alpha = 0f;
            UIHelper.Anchor(PerfectText.gameObject, OutAnchorMin, AnchorMax);
        }

        protected override void Start()
        {
            SetDefaultText();

            base.Start();
        }

        protected void SetDefaultText()
        {
            // Endless shows "0"; any other mode shows the localized caption for Polymaster's start
            // level.
            if(LocalDataHelper.GameMode == Enums.GameMode.Endless)
                ScoreText.text = DefaultText;
            else SetLevelText(Polymaster.Instance.StartLevelText);
        }

        public override void SubscribeEvents()
        {
            EventManager.Global.Subscribe(this, EventTypes);
        }

        public override void OnEvent(int eventName,
                                     object data)
        {
            switch(eventName)
            {
                case EventTypeId.ScoreChange:
                    // Endless mode shows the running score; levels mode keeps the level label
                    // until LevelStarted.
                    if(LocalDataHelper.GameMode == Enums.GameMode.Endless)
                    {
                        ScoreText.text = System.Convert.ToString(Polymaster.Instance.Score);
                        // The Blink loop picks this up on its next frame and replays the pulse.
                        ShouldBlink = true;
                    }

                    break;
                case EventTypeId.RequestRestart:
                    // Fades the whole overlay out over 0.5 s; BeforeRestart later brings it back
                    // through DoReset.
                    StartCoroutine(Overlay.Fade(1f, 0f, 0.5f));

                    break;
                case EventTypeId.BeforeRestart:
                    // DoReset runs only when the overlay is not fully opaque, such as after the
                    // RequestRestart fade; an alpha of exactly 1 skips the reset.
                    if(Overlay.CanvasGroup.alpha != 1f)
                        StartCoroutine(DoReset());

                    break;
                case EventTypeId.MenuShow:
                    // The font size follows the mode, then the label fades from the font colour at
                    // zero alpha to the full colour over one second.
                    ScoreText.fontSize = LocalDataHelper.GameMode == Enums.GameMode.Endless ? EndlessScoreSize : LevelsScoreSize;
                    StartCoroutine(Fade(ScoreText, ColorSchemeManager.Instance.CurrentColorScheme.Font.A(0f), ColorSchemeManager.Instance.CurrentColorScheme.Font, 1f));

                    break;
                case EventTypeId.PolyDestroyed:
                    // data must be a boxed bool, and a null or non-bool value throws on the cast;
                    // only false starts the defeat sequence.
                    if(!(bool) data)
                        StartCoroutine(OnDefeat());

                    break;
                case EventTypeId.LevelStarted:
                    // In levels mode a new level replaces the caption, copies it to ShareScoreText
                    // at the result font sizes, and pulses.
                    if(LocalDataHelper.GameMode == Enums.GameMode.Levels)
                    {
                        SetLevelText(Polymaster.Instance.StartLevelText);
                        UpdateShareScore();
                        ShouldBlink = true;
                    }

                    break;
                case EventTypeId.PerfectStreak:
                    // Stopping first makes a new streak restart the banner from its off position
                    // instead of running two animations on the same text.
                    StopPerfect();
                    PerfectCoroutine = StartCoroutine(ShowPerfect());

                    break;
                case EventTypeId.ShooterShotSpawned:
                    // The counter appears only in Endless, and only for a streak of 10 or more.
                    if(LocalDataHelper.GameMode == Enums.GameMode.Endless &&
                       Polymaster.Instance.HitStreak >= 10)
                    {
                        StreakText.text = System.Convert.ToString(Polymaster.Instance.HitStreak);

                        // Shifts the number by its digit count: a streak of 12 becomes "12", so x
                        // = StreakOffset + 2 * StreakOffsetPerDigit.
                        UIHelper.Position(StreakText.gameObject, StreakOffset + StreakText.text.Length * StreakOffsetPerDigit, 0f);

                        // Each qualifying shot restarts the one-second full-visibility window in
                        // StreakBlink and replays its pulse.
                        StreakBlinkStartTime = Time.time;
                        StreakShowing = true;
                        StreakShouldBlink = true;
                    }

                    break;
                case EventTypeId.LocalizationChanged:
                    PerfectText.text = LocalizationManager.Instance.CurrentLocalization.Perfect;
                    StreakLabel.text = LocalizationManager.Instance.CurrentLocalization.Streak;

                    // Normalized anchor x derived from the label's preferred width. A width of 200
                    // gives (360 - 100 + 40) / 720 = 300 / 720 ≈ 0.417, so a wider label moves the
                    // anchor left.
                    float center = (360f - LayoutUtility.GetPreferredWidth(StreakLabel.transform as RectTransform) / 2f + 40f) / 720f;

                    // The label spans from that x to the top-right corner, while the number is
                    // pinned at the same point with equal min and max anchors.
                    UIHelper.Anchor(StreakLabel.gameObject, new Vector2(center, 1f), Constants.Anchor.TopRight);
                    UIHelper.Anchor(StreakText.gameObject, new Vector2(center, 1f), new Vector2(center, 1f));

                    // The caption is rebuilt only if the last defeat happened in levels mode, and
                    // it uses the level saved at that time.
                    if(CurrentGameMode == Enums.GameMode.Levels)
                        SetLevelText(CurrentLevel);

                    break;
                case EventTypeId.OfferShare:
                    // If a prompt is already visible, the offer is dropped without recording
                    // anything.
                    if(PromptOverlay.Instance.IsShowing)
                        break;

                    // The start level is stored as shared and persisted before the prompt appears,
                    // so it counts even if the player then chooses Continue.
                    LocalDataHelper.LastLevelShared = Polymaster.Instance.StartLevel;
                    CachedPlayerPrefs.Flush();

                    // data is formatted into SharePrompt; a non-string becomes null, which
                    // string.Format renders as empty. The prompt answers with ShareYesConfirm or
                    // ShareNoConfirm, both handled below.
                    PromptOverlay.Instance.Show(string.Format(LocalizationManager.Instance.CurrentLocalization.SharePrompt, data as string),
                                                true,
                                                EventTypeId.ShareYesConfirm,
                                                EventTypeId.ShareNoConfirm,
                                                LocalizationManager.Instance.CurrentLocalization.Share,
                                                LocalizationManager.Instance.CurrentLocalization.Continue);

                    break;
                case EventTypeId.ShareYesConfirm:
                    CaptureCamera.Instance.ShareScreenshot();

                    PromptOverlay.Instance.Hide();

                    break;
                case EventTypeId.ShareNoConfirm:
                    PromptOverlay.Instance.Hide();

                    break;
            }
        }

        /// <summary>
        /// Level is a format string, and the level text fills its {0} slot.
        /// </summary>
        private void SetLevelText(string level)
        {
            ScoreText.text = string.Format(LocalizationManager.Instance.CurrentLocalization.Level, level);
        }

        /// <summary>
        /// Each frame, a raised ShouldBlink resets the timer, then the scale moves from BlinkScale
        /// back to one. Lerp clamps, so the last frame lands exactly on one. With a BlinkDuration
        /// of 0.2, the scale is halfway back after 0.1 s.
        /// </summary>
        private IEnumerator Blink()
        {
            while(true)
            {
                if(ShouldBlink)
                {
                    BlinkTime = 0f;
                    ShouldBlink = false;
                    Blinking = true;
                }

                if(Blinking)
                {
                    BlinkTime += Time.deltaTime;
                    ScoreText.transform.localScale = Vector3.Lerp(BlinkScale, Vector3.one, BlinkTime / BlinkDuration);

                    if(BlinkTime >= BlinkDuration)
                    {
                        Blinking = false;
                    }
                }

                yield return null;
            }
        }

        /// <summary>
        /// Runs the same pulse as Blink for StreakText and also manages the container's lifetime.
        /// The container is fully shown for one second after StreakBlinkStartTime. Over the
        /// following BlinkDuration its alpha goes from 1 to 0 and its scale from 1 to 2.
        /// StreakShowing then clears, and the container stays invisible until the next qualifying
        /// shot.
        /// </summary>
        private IEnumerator StreakBlink()
        {
            while(true)
            {
                if(StreakShouldBlink)
                {
                    StreakBlinkTime = 0f;
                    StreakShouldBlink = false;
                    StreakBlinking = true;
                }

                if(StreakBlinking)
                {
                    StreakBlinkTime += Time.deltaTime;
                    StreakText.transform.localScale = Vector3.Lerp(BlinkScale, Vector3.one, StreakBlinkTime / BlinkDuration);

                    if(StreakBlinkTime >= BlinkDuration)
                    {
                        StreakBlinking = false;
                    }
                }

                if(StreakShowing)
                {
                    if(Time.time - StreakBlinkStartTime < 1f)
                    {
                        StreakContainer.CanvasGroup.alpha = 1f;
                        StreakContainer.transform.localScale = Vector3.one;
                        // Holding this at zero makes the fade begin from full when the window
                        // ends, even if an earlier fade had partly run.
                        StreakShowTime = 0f;
                    }
                    else
                    {
                        StreakShowTime += Time.deltaTime;

                        StreakContainer.CanvasGroup.alpha = Mathf.Lerp(1f, 0f, StreakShowTime / BlinkDuration);
                        StreakContainer.transform.localScale = Vector3.Lerp(Vector3.one, 2f * Vector3.one, StreakShowTime / BlinkDuration);

                        if(StreakShowTime >= BlinkDuration)
                        {
                            StreakShowing = false;
                        }
                    }
                }

                yield return null;
            }
        }

        /// <summary>
        /// Sets both labels to the mode's result font size and mirrors ScoreText into
        /// ShareScoreText. The result size stays on ScoreText until MenuShow or DoReset restores
        /// the normal size.
        /// </summary>
        private void UpdateShareScore()
        {
            ShareScoreText.fontSize = LocalDataHelper.GameMode == Enums.GameMode.Endless ? EndlessScoreResultSize : LevelsScoreResultSize;

            ScoreText.fontSize = ShareScoreText.fontSize;
            ShareScoreText.text = ScoreText.text;
        }

        /// <summary>
        /// The steps run in order: capture the mode and level, fade out over 0.5 s, move the label
        /// to SummaryPosition at result size, wait for Polymaster.WaitDestroy in levels mode, then
        /// fade back in over 0.5 s.
        /// </summary>
        private IEnumerator OnDefeat()
        {
            // Captured before any yield, so a LocalizationChanged during the sequence already sees
            // these values.
            CurrentGameMode = LocalDataHelper.GameMode;
            CurrentLevel = Polymaster.Instance.StartLevelText;

            yield return Overlay.Fade(1f, 0f, 0.5f);

            UIHelper.Position(ScoreText.gameObject, 0f, SummaryPosition);
            UpdateShareScore();

            if(LocalDataHelper.GameMode == Enums.GameMode.Levels)
            {
                yield return Polymaster.Instance.WaitDestroy;
            }

            yield return Overlay.Fade(0f, 1f, 0.5f);
        }

        /// <summary>
        /// Waits Constants.Wait.Half, restores the normal font size, default caption and
        /// DefaultPosition, then fades the overlay in over 0.5 s.
        /// </summary>
        private IEnumerator DoReset()
        {
            yield return Constants.Wait.Half;

            ScoreText.fontSize = LocalDataHelper.GameMode == Enums.GameMode.Endless ? EndlessScoreSize : LevelsScoreSize;

            SetDefaultText();
            UIHelper.Position(ScoreText.gameObject, 0f, DefaultPosition);

            yield return Overlay.Fade(0f, 1f, 0.5f);
        }

        /// <summary>
        /// Steps the colour by Time.deltaTime each frame. Color.Lerp clamps, so the final frame
        /// sets end even when time overshoots duration. A duration of zero or less returns without
        /// touching the colour.
        /// </summary>
        private IEnumerator Fade(MaskableGraphic graphic,
                                 Color start,
                                 Color end,
                                 float duration)
        {
            float time = 0f;

            while(time < duration)
            {
                time += Time.deltaTime;

                graphic.color = Color.Lerp(start, end, time / duration);

                yield return null;
            }
        }

        private void StopPerfect()
        {
            if(PerfectCoroutine != null)
            {
                StopCoroutine(PerfectCoroutine);

                PerfectCoroutine = null;
            }
        }

        /// <summary>
        /// Runs in three phases: a slide from OutAnchorMin to InAnchorMin over 0.15 s, a hold for
        /// Constants.Wait.FourFifth, then a fade to zero alpha while growing to twice the size over
        /// 0.15 s. The colour and scale are reset first because a stopped run may have left the
        /// text faded or enlarged.
        /// </summary>
        private IEnumerator ShowPerfect()
        {
            PerfectText.color = ColorSchemeManager.Instance.CurrentColorScheme.Font;
            PerfectText.transform.localScale = Vector3.one;

            float time = 0f;
            float duration = 0.15f;

            while(time < duration)
            {
                time += Time.deltaTime;

                UIHelper.Anchor(PerfectText.gameObject, Vector3.Lerp(OutAnchorMin, InAnchorMin, time / duration), AnchorMax);

                yield return null;
            }

            yield return Constants.Wait.FourFifth;

            time = 0f;

            Color startColor = PerfectText.color;
            Color endColor = PerfectText.color.A(0f);

            Vector3 endScale = 2f * Vector3.one;

            while(time < duration)
            {
                time += Time.deltaTime;

                PerfectText.color = Color.Lerp(startColor, endColor, time / duration);
                PerfectText.transform.localScale = Vector3.Lerp(Vector3.one, endScale, time / duration);

                yield return null;
            }
        }
    }
}
