namespace Scripts.Galbetro.Components.UI
{
    using global::Galbetro.Data.Assets;
    using global::Galbetro.Components.Manager;
    using global::Galbetro.Components.Managers;
    using global::Galbetro.Helpers;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.SceneManagement;
    using Facebook.Unity;

    /// <summary>
    /// Class handling the animating logo screen and loading.
    /// Used when first entering the game and when reloading the scene.
    /// </summary>
    public class LoaderOverlay : MonoBehaviour
    {
        /// <summary>
        /// Camera that renders the overlay.
        /// </summary>
        public Camera Camera;

        /// <summary>
        /// The top gradient image.
        /// </summary>
        public Image TopGradient;

        /// <summary>
        /// Informational text.
        /// </summary>
        public Text InfoText;

        /// <summary>
        /// The list of ColorSchemes to pick from.
        /// </summary>
        public List<ColorScheme> ColorSchemes;

        /// <summary>
        /// Asset list of localized strings.
        /// </summary>
        public LocalizationPack Localizations;

        /// <summary>
        /// Async loader for game scene.
        /// </summary>
        protected AsyncOperation LoadAsync;

        /// <summary>
        /// Whether we've begun loading.
        /// </summary>
        protected bool Loaded;

        /// <summary>
        /// Whether load is complete.
        /// </summary>
        protected bool LoadComplete;

        /// <summary>
        /// First stage loading, things that need to load before load screen animates.
        /// </summary>
        public void Awake()
        {
            // Target 60 frames per second.
            Application.targetFrameRate = 60;

            // Pick a random loading color scheme.
            ColorSchemeManager.LoadingColorScheme = ColorSchemes.Random();

            // Set colors.
            TopGradient.color = ColorSchemeManager.LoadingColorScheme.GradientTop;
            // The camera background supplies the bottom gradient colour, so the top image and the
            // camera together form the loading gradient.
            Camera.backgroundColor = ColorSchemeManager.LoadingColorScheme.GradientBottom;
            InfoText.color = ColorSchemeManager.LoadingColorScheme.Font;

            // Set localized strings.
            InfoText.text = Localizations.GetByLocalizationId(LocalDataHelper.Localization).Headphones;


            // Facebook is initialised during Awake so the app activation is signalled as early as
            // possible on launch.
            InitFacebook();
        }

        public void Start()
        {
            // A null callback means the result of the platform sign-in is ignored here.
            Social.localUser.Authenticate(null);
        }

        public void InitFacebook()
        {
            // When the SDK is already initialised, for example after the scene is reloaded, only
            // the activation is signalled again.
            if (FB.IsInitialized)
            {
                FB.ActivateApp();
            }
            else
            {
                // Initialize the Facebook SDK
                FB.Init(() =>
                {
                    // Once the Facebook SDK is initialized, signal an app activation.
                    if (FB.IsInitialized)
                        FB.ActivateApp();
                    }
                );
            }
        }

        /// <summary>
        /// Handle the when the fade animation has finished, and loading has completed.
        /// </summary>
        protected void Update()
        {
            // Loading waits until the Unity splash screen is gone. Setting Loaded first ensures
            // the coroutine starts only once.
            if (!Loaded && !Application.isShowingSplashScreen)
            {
                Loaded = true;
                StartCoroutine(Load());
            }

            if (LoadAsync != null)
            {
                // Progress is scaled by MaxProgress and clamped to 1. With scene activation held
                // back, Unity stops reporting progress below 1, so the 0.9 threshold marks the
                // point where loading is done and waiting for activation.
                var progress = Mathf.Min(1, LoadAsync.progress / Constants.UI.MaxProgress);
                // The LoadComplete flag makes the fade start only once, even though Update keeps
                // seeing progress at or above the threshold.
                if (progress >= 0.9f && !LoadComplete)
                {
                    LoadComplete = true;
                    StartCoroutine(FadeOut());
                }
            }
        }

        /// <summary>
        /// Fade out the loading text and then complete the load and manually activate the scene.
        /// </summary>
        /// <returns>Iterator to run in coroutine.</returns>
        protected IEnumerator FadeOut()
        {
            // Fade out the loader text.
            var time = 0f;
            var duration = 0.25f;
            // The fade is driven by frame time, so the last step can overshoot the duration.
            // Color.Lerp clamps t, so the colour still ends exactly at ClearWhite.
            while (time < duration)
            {
                time += Time.deltaTime;
                // The fade always starts from white, not from the scheme font colour set in Awake.
                InfoText.color = Color.Lerp(Color.white, Constants.Colors.ClearWhite, time / duration);
                yield return null;
            }

            // Complete the load.
            LoadAsync.allowSceneActivation = true;
        }

        /// <summary>
        /// Load the game scene.
        /// </summary>
        /// <returns>Iterator to run in coroutine.</returns>
        protected IEnumerator Load()
        {
            // Begin loading.
            LoadAsync = SceneManager.LoadSceneAsync(1);
            // Activation is held back so the scene does not switch until the text fade-out has
            // finished and sets this flag to true.
            LoadAsync.allowSceneActivation = false;

            // Yielding the operation keeps this coroutine alive until the scene activates. Update
            // polls LoadAsync itself rather than waiting on this coroutine.
            yield return LoadAsync;
        }
    }
}
