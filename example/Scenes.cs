/*
 * Builds the loader and game scenes in code. Start registers BuildLoader and BuildGame with Host
 * under indexes 0 and 1, then loads scene 0. Each builder creates inactive roots through Root and
 * wires components, child objects and settings read from JSON files in DataFolder. Activate then
 * switches the roots on in creation order, so each component's references are set before it wakes.
 * BuildGame also fills Buttons, which Player.Click looks up. ShowTitle and EnableAnalytics are
 * read only while the game scene is built, so they must be set before it loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Assets.Scripts.Galbetro.Components.Manager;
using Galbetro.Components;
using Galbetro.Components.Cameras;
using Galbetro.Components.Lighting;
using Galbetro.Components.Manager;
using Galbetro.Components.Poly;
using Galbetro.Components.UI;
using Galbetro.Data;
using Galbetro.Data.Assets;
using Scripts.Galbetro.Components.UI;
using Scripts.Galbetro.Data;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using static Galbetro.Helpers.Enums;

namespace Galbetro.Example
{
    /// <summary>
    /// The two scenes of the build, as Unity's scene files would hold them: build index 0 is the
    /// loader, 1 the game. Settings come from the data that ships with src/ (Data/Settings).
    /// </summary>
    public class Scenes
    {
        /// <summary>
        /// Data files are found next to the running program, under Data/Settings, not in the
        /// working directory.
        /// </summary>
        public static readonly string DataFolder = Path.Combine(AppContext.BaseDirectory, "Data", "Settings");

        /// <summary>
        /// IncludeFields lets public fields of the data types be filled, not only properties; the
        /// converter accepts enum values written as names.
        /// </summary>
        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            IncludeFields = true,
            Converters = { new JsonStringEnumConverter() }
        };

        /// <summary>Buttons by "Type.Method", so a click presses the button before the call.</summary>
        public readonly Dictionary<string, TextButton> Buttons = new Dictionary<string, TextButton>();

        /// <summary>Whether the title letters play before the round; false fires MenuShow at once.</summary>
        public bool ShowTitle = true;

        /// <summary>Whether analytics events are sent.</summary>
        public bool EnableAnalytics = true;

        /// <summary>
        /// Roots made since the last Activate.
        /// </summary>
        private readonly List<GameObject> roots = new List<GameObject>();

        /// <summary>Registers both scenes with the host and loads scene 0, as a started game does.</summary>
        public void Start()
        {
            // The builders are stored, not run; only LoadScene(0) builds anything here.
            Host.Scenes[0] = BuildLoader;
            Host.Scenes[1] = BuildGame;
            Host.LoadScene(0);
        }

        /// <summary>
        /// A missing file or malformed JSON throws out of the builder that called this.
        /// </summary>
        public static T Load<T>(string file) => JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(DataFolder, file)), Json);

        private GameObject Root(string name, bool ui = false)
        {
            // UI roots get a RectTransform when created. Every root starts inactive, so nothing
            // wakes before Activate.
            var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.SetActive(false);
            roots.Add(go);
            return go;
        }

        private static GameObject Child(string name, GameObject parent, bool ui = true)
        {
            var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            // Children are UI objects by default and take their activeness from their root, so
            // they wake together with it.
            go.transform.SetParent(parent.transform);
            return go;
        }

        private static Text Label(string name, GameObject parent, string text = "")
        {
            var label = Child(name, parent).AddComponent<Text>();
            label.text = text;
            return label;
        }

        /// <summary>Wakes the scene's objects in the order they were made.</summary>
        private void Activate()
        {
            foreach (var go in roots) go.SetActive(true);
            // Clearing the list keeps this build's roots from being activated again by the next
            // scene build.
            roots.Clear();
        }

        private TextButton Button(string name, GameObject parent, params string[] calls)
        {
            var button = Child(name, parent).AddComponent<TextButton>();
            // A later registration under the same name replaces the earlier one; one button may
            // serve several names.
            foreach (var call in calls) Buttons[call] = button;
            return button;
        }

        private static GameObject Overlay(GameObject go, float alpha)
        {
            var group = go.AddComponent<CanvasGroup>();
            group.alpha = alpha;
            // An overlay that starts visible takes touches, and one that starts hidden at alpha 0
            // does not.
            group.blocksRaycasts = alpha > 0;
            go.AddComponent<OverlayGroup>();
            return go;
        }

        private static LocalizationPack LoadLocalizations()
        {
            // Each call creates a new pack, so the loader and the game's LocalizationManager hold
            // separate instances.
            var pack = ScriptableObject.CreateInstance<LocalizationPack>();
            pack.Localizations = Load<List<Localization>>("Localizations.json");
            return pack;
        }

        public void BuildLoader()
        {
            var cameraObject = Root("Loader Camera");
            // Tagged MainCamera, the tag Unity's Camera.main looks up.
            cameraObject.tag = "MainCamera";
            var camera = cameraObject.AddComponent<Camera>();

            var loaderObject = Root("Loader", true);
            var loader = loaderObject.AddComponent<LoaderOverlay>();
            loader.Camera = camera;
            loader.TopGradient = Child("Top Gradient", loaderObject).AddComponent<Image>();
            loader.InfoText = Label("Info", loaderObject);
            // Only the loader gets the scheme list; the game scene's ColorSchemeManager takes its
            // scheme from the static LoadingColorScheme instead.
            loader.ColorSchemes = Load<List<ColorScheme>>("ColorSchemes.json");
            loader.Localizations = LoadLocalizations();
            Activate();
        }

        public void BuildGame()
        {
            // Cleared so that a rebuild registers fresh buttons instead of keeping those from the
            // last build.
            Buttons.Clear();

            // Pool and its prototypes.
            var poolObject = Root("ComponentManager");
            var pool = poolObject.AddComponent<ComponentManager>();

            // The Edge prototype is a plain inactive object, not a root, so Activate never
            // switches it on; the pool gets it only through PoolableTypeMappings.
            var edgeObject = new GameObject("Edge");
            edgeObject.SetActive(false);
            var edge = edgeObject.AddComponent<Edge>();
            edge.PoolableType = PoolableType.Edge;
            edge.GlowObject = new GameObject("Glow");
            edge.GlowObject.transform.SetParent(edgeObject.transform);
            edge.GlowObject.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = "Edge" };

            // The Polyhedron prototype is likewise kept out of the roots, and it shares
            // polyMaterial with the first poly built below.
            var polyPrototype = new GameObject("Polyhedron");
            polyPrototype.SetActive(false);
            var polyMaterial = new Material { name = "Poly" };
            BuildPolyhedron(polyPrototype, polyMaterial);

            pool.PoolableTypeMappings = new List<PoolableTypeMapping>
            {
                new PoolableTypeMapping { PoolableType = PoolableType.Edge, Prototype = edgeObject },
                new PoolableTypeMapping { PoolableType = PoolableType.Polyhedron, Prototype = polyPrototype }
            };

            var levels = Load<PolySettings>("LevelsSettings.json");
            var endless = Load<PolySettings>("EndlessSettings.json");
            // Each custom poly's outline file is read and imported while the scene builds, so a
            // missing outline file stops the build.
            var customPolys = Load<List<CustomPolyData>>("CustomPolys.json").ConvertAll(c => c.Import());

            // Cameras, lights and managers.
            var cameraObject = Root("Main Camera");
            cameraObject.tag = "MainCamera";
            var mainCamera = cameraObject.AddComponent<Camera>();
            mainCamera.fieldOfView = 60f;
            // Every layer but UI (5): CaptureCamera adds it for a share only.
            mainCamera.cullingMask = ~(1 << 5);
            cameraObject.AddComponent<MainCamera>().Resolutions = new List<Vector2>
            {
                new Vector2(1280, 720), new Vector2(1920, 1080), new Vector2(1080, 1920)
            };
            cameraObject.AddComponent<CaptureCamera>();

            var primary = Root("Primary Light");
            primary.transform.localPosition = new Vector3(0f, 2f, -2f);
            primary.AddComponent<PrimaryLight>();
            var bounce = Root("Bounce Light");
            bounce.transform.localPosition = new Vector3(2f, -0.2f, -6f);
            bounce.AddComponent<BounceLight>();

            Root("Orientation").AddComponent<OrientationTracker>();
            var shooters = Root("Shooter Pivot").AddComponent<ShooterPivot>();
            // Two shooters are supported and the run starts with one; the pickup command
            // overwrites ShooterCount.
            shooters.SupportedShooterCount = 2;
            shooters.ShooterCount = 1;

            // The poly.
            var pivot = Root("Pivot");
            // Polymaster is not a root: it sits under the Pivot root with the first Polyhedron as
            // its child, and wakes when Pivot is activated.
            var masterObject = new GameObject("Polymaster");
            masterObject.transform.SetParent(pivot.transform);
            var master = masterObject.AddComponent<Polymaster>();
            var first = new GameObject("Polyhedron");
            first.transform.SetParent(masterObject.transform);
            var firstPoly = BuildPolyhedron(first, polyMaterial);
            master.Pivot = pivot;
            // The master and the first poly share the same two settings objects, one chained
            // assignment each.
            master.LevelsSettings = firstPoly.LevelsSettings = levels;
            master.EndlessSettings = firstPoly.EndlessSettings = endless;
            // LevelStreakRotateSpeed, PolygramStart, SteppedPolygramStart and FlipDuration are set
            // to the same values in BuildPolyhedron; changing only one side makes the master and
            // its polys differ.
            master.LevelStreakRotateSpeed = 360f;
            master.PolygramStart = 6;
            master.SteppedPolygramStart = 12;
            master.DegreePerScreenPercentage = new Vector2(360f, 90f);
            master.DeathShakeInterval = 0.05f;
            master.DeathShakeIterations = 5;
            master.DeathShakePositionDelta = 0.1f;
            master.DeathShakeScaleDelta = 0.02f;
            master.DeathShakeTimeScale = 0.5f;
            master.FlipDuration = 0.6f;
            master.StreakFadeDuration = 0.5f;
            master.FadeDuration = 0.3f;
            master.MaxUltraShots = 3;
            master.CustomPolys = customPolys;
            // The list starts with the first poly only.
            master.Polyhedrons = new List<Polyhedron> { firstPoly };

            // Overlays.
            var title = Overlay(Root("Title", true), 1f).AddComponent<TitleOverlay>();
            // Copied at build time, so changing ShowTitle after the game scene loads does not
            // affect that build.
            title.ShowTitle = ShowTitle;
            title.Letters = new List<GameObject>();
            // One Text child per letter of GALBETRO, each showing its own letter.
            foreach (var letter in "GALBETRO") title.Letters.Add(Label(letter.ToString(), title.gameObject, letter.ToString()).gameObject);

            // Title, Streak and Score start shown at alpha 1; every other overlay starts hidden at
            // alpha 0.
            var menu = Overlay(Root("Menu", true), 0f);
            menu.AddComponent<MenuOverlay>();
            Button("Options Button", menu, "OptionsOverlay.Show");

            var optionsObject = Overlay(Root("Options", true), 0f);
            var options = optionsObject.AddComponent<OptionsOverlay>();
            // The mixer is made in code; State reads its SoundVolume and MusicVolume back.
            options.Mixer = new AudioMixerGroup { name = "Master", audioMixer = new AudioMixer { name = "Mixer" } };
            options.OptionsLabel = Label("Options Label", optionsObject);
            options.SoundOption = Label("Sound", optionsObject);
            options.MusicOption = Label("Music", optionsObject);
            options.LevelLabel = Label("Level Label", optionsObject);
            options.LevelText = Label("Level", optionsObject);
            options.LanguageLabel = Label("Language Label", optionsObject);
            options.LanguageText = Label("Language", optionsObject);
            options.RestoreText = Label("Restore", optionsObject);
            options.SaveText = Label("Save", optionsObject);
            options.PrivacyText = Label("Privacy", optionsObject);
            Button("Sound Button", optionsObject, "OptionsOverlay.ToggleSound");
            Button("Music Button", optionsObject, "OptionsOverlay.ToggleMusic");
            // Each arrow answers to a Down and an Up method, so clicking either name presses the
            // same button.
            Button("Left Button", optionsObject, "OptionsOverlay.LevelLeftDown", "OptionsOverlay.LevelLeftUp");
            Button("Right Button", optionsObject, "OptionsOverlay.LevelRightDown", "OptionsOverlay.LevelRightUp");
            Button("Restore Button", optionsObject, "OptionsOverlay.RestorePurchases");
            Button("Privacy Button", optionsObject, "OptionsOverlay.ShowPrivacy");
            Button("Save Button", optionsObject, "OptionsOverlay.Close");

            var promptObject = Overlay(Root("Prompt", true), 0f);
            var prompt = promptObject.AddComponent<PromptOverlay>();
            prompt.PromptText = Label("Prompt", promptObject);
            prompt.AcceptText = Label("Accept", promptObject);
            prompt.RejectText = Label("Reject", promptObject);
            prompt.AcceptImage = Child("Accept Image", promptObject).AddComponent<Image>();
            prompt.RejectImage = Child("Reject Image", promptObject).AddComponent<Image>();
            prompt.OverlayImage = Child("Backdrop", promptObject).AddComponent<Image>();
            prompt.DefaultColor = new Color(0.2f, 0.2f, 0.2f, 1f);
            Button("Accept Button", promptObject, "PromptOverlay.OnAccept");
            Button("Reject Button", promptObject, "PromptOverlay.OnReject");

            var purchaseObject = Overlay(Root("Purchase", true), 0f);
            var purchase = purchaseObject.AddComponent<PurchaseOverlay>();
            purchase.Message = Label("Message", purchaseObject);
            purchase.FadeDuration = 0.25f;
            Button("Dismiss Button", purchaseObject, "PurchaseOverlay.Dismiss");

            // Streak is its own overlay root, made before Score; ScoreOverlay gets its
            // OverlayGroup, and the two streak labels are children of Streak, not of Score.
            var streak = Overlay(Root("Streak", true), 1f).GetComponent<OverlayGroup>();
            var scoreObject = Overlay(Root("Score", true), 1f);
            var score = scoreObject.AddComponent<ScoreOverlay>();
            score.ScoreText = Label("Score", scoreObject);
            score.ShareScoreText = Label("Share Score", scoreObject);
            score.PerfectText = Label("Perfect", scoreObject);
            score.StreakContainer = streak;
            score.StreakText = Label("Streak Count", streak.gameObject);
            score.StreakLabel = Label("Streak Label", streak.gameObject);
            score.BlinkDuration = 0.3f;
            score.DefaultPosition = 0f;
            score.SummaryPosition = -300f;
            score.StreakOffset = 20f;
            score.StreakOffsetPerDigit = 10f;
            score.InAnchorMin = new Vector3(0f, 0.6f, 0f);
            score.OutAnchorMin = new Vector3(-1f, 0.6f, 0f);
            score.AnchorMax = new Vector3(1f, 0.7f, 0f);
            score.BlinkScale = new Vector3(1.3f, 1.3f, 1f);
            score.SummaryScale = new Vector3(1.5f, 1.5f, 1f);
            score.EndlessScoreSize = 120;
            score.EndlessScoreResultSize = 160;
            score.LevelsScoreSize = 60;
            score.LevelsScoreResultSize = 90;
            Button("Home Button", scoreObject, "Polymaster.Home");

            var summaryObject = Overlay(Root("Summary", true), 0f);
            var summary = summaryObject.AddComponent<SummaryOverlay>();
            summary.TopScoreText = Label("Top Score", summaryObject);
            summary.ChallengeText = Label("Challenge", summaryObject);
            summary.RestartText = Label("Restart", summaryObject);
            // The No Ads button's object is also handed to the summary as NoAdsObject.
            summary.NoAdsObject = Button("No Ads Button", summaryObject, "SummaryOverlay.OnBuyPremium").gameObject;
            Button("Rate Button", summaryObject, "SummaryOverlay.OnRate");
            Button("Like Button", summaryObject, "SummaryOverlay.OnLike");

            var weaponObject = Overlay(Root("Weapon", true), 0f);
            var weapon = weaponObject.AddComponent<WeaponOverlay>();
            weapon.WeaponImage = Child("Weapon Image", weaponObject).AddComponent<Image>();
            // State lists the weapon image by these sprite names, e.g. [Duo].
            weapon.MonoSprite = new Sprite { name = "Mono" };
            weapon.DuoSprite = new Sprite { name = "Duo" };
            weapon.TrioSprite = new Sprite { name = "Trio" };
            weapon.QuattroSprite = new Sprite { name = "Quattro" };

            // The managers wake last, so the overlays hear an event before a manager answers it.
            var managers = Root("Managers");
            // All six managers share the one Managers root.
            managers.AddComponent<ColorSchemeManager>();
            managers.AddComponent<LocalizationManager>().Localizations = LoadLocalizations();
            managers.AddComponent<SocialManager>();
            managers.AddComponent<AdsManager>().InitRetryInterval = 5f;
            managers.AddComponent<AchievementManager>();
            // Copied at build time, like ShowTitle.
            managers.AddComponent<AnalyticsManager>().EnableAnalytics = EnableAnalytics;

            Activate();
        }

        private static Polyhedron BuildPolyhedron(GameObject go, Material material)
        {
            // Builds the hierarchy Polyhedron > Mesh > Edges for both the pool prototype and the
            // first poly; both receive the same material object.
            var mesh = new GameObject("Mesh");
            mesh.transform.SetParent(go.transform);
            mesh.AddComponent<MeshFilter>();
            mesh.AddComponent<MeshRenderer>().sharedMaterial = material;
            var edges = new GameObject("Edges");
            edges.transform.SetParent(mesh.transform);

            var poly = go.AddComponent<Polyhedron>();
            poly.PoolableType = PoolableType.Polyhedron;
            poly.MeshObject = mesh;
            poly.EdgeContainer = edges;
            poly.SteppedRatioMin = 0.5f;
            poly.SteppedRatioMax = 1f;
            poly.SteppedRatioCurve = 20f;
            poly.FanRatioMin = 0.5f;
            poly.FanRatioMax = 1f;
            poly.FanRatioCurve = 6f;
            poly.FanSidesRatioMin = 0.6f;
            poly.FanSidesRatioMax = 1f;
            poly.FanSidesRatioCurve = 30f;
            poly.FanDepthMin = 0.2f;
            poly.FanDepthMax = 0.45f;
            poly.HammerDepthMin = 0.15f;
            poly.HammerDepthMax = 0.3f;
            poly.PolygramRatioMin = 0.5f;
            poly.PolygramRatioMax = 0.85f;
            poly.PolygramRatioCurve = 12f;
            poly.FlipDuration = 0.6f;
            poly.TopHeight = 0.5f;
            poly.BottomHeight = 0.5f;
            poly.LevelStreakRotateSpeed = 360f;
            poly.PolygramStart = 6;
            poly.SteppedPolygramStart = 12;
            return poly;
        }

        /// <summary>A custom poly as shipped: the asset's fields and the outline file it imports.</summary>
        private class CustomPolyData : CustomPoly
        {
            /// <summary>
            /// Outline file path relative to DataFolder, read from the JSON together with
            /// CustomPoly's own fields.
            /// </summary>
            public string ImportFile = "";

            public CustomPoly Import()
            {
                // ImportData is set before ImportOutline runs. Returning this lets ConvertAll
                // produce the list of CustomPoly.
                ImportData = new TextAsset(File.ReadAllText(Path.Combine(DataFolder, ImportFile)));
                ImportOutline();
                return this;
            }
        }
    }
}
