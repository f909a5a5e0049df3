/*
 * Turns one text command at a time into game input. Run splits a line on spaces, skips blanks and
 * lines starting with #, and dispatches on the first word. The helpers it calls fire events on
 * EventManager.Global, strike an edge with a temporary Bullet, invoke a public method on a scene
 * component through reflection, or print the scene's state through Host.Print. Edges reads
 * Polymaster's non-public Edges field, and both Hit and State build on it. Click relies on the
 * Buttons map that Scenes fills while building the game scene, so a registered button is pressed
 * before its method runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Galbetro.Components;
using Galbetro.Components.Cameras;
using Galbetro.Components.Lighting;
using Galbetro.Components.Managers;
using Galbetro.Components.Poly;
using Galbetro.Components.UI;
using Galbetro.Data.EventData.Gesture;
using Galbetro.Helpers;
using Galbetro.Helpers.Pools;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Galbetro.Example
{
    /// <summary>
    /// Plays Unity's part: starts the build, runs frames, and turns each input line into what
    /// Unity or the parts of the game outside this repository would deliver.
    /// </summary>
    public class Player
    {
        /// <summary>
        /// The one Scenes instance; Start hands its builders to the host, and Click reads its
        /// Buttons map.
        /// </summary>
        public readonly Scenes Scenes = new Scenes();

        /// <summary>
        /// Types searched in this order for a public static field named by a fire command; the
        /// first type holding the field wins, so a name shared by two of them resolves to the
        /// earlier type.
        /// </summary>
        private static readonly Type[] EventNames = { typeof(EventType), typeof(EventTypeId), typeof(Constants.EventTypes) };

        public void Start() => Scenes.Start();

        /// <summary>Runs one input line; a mistaken line prints why and changes nothing.</summary>
        public void Run(string line)
        {
            // RemoveEmptyEntries makes a run of spaces act as one separator, so "hit   3" still
            // gives the two words "hit" and "3".
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // An empty line or a comment line does nothing, not even a frame.
            if (words.Length == 0 || words[0].StartsWith("#")) return;
            try
            {
                switch (words[0])
                {
                    case "frames":
                        // Without a count one frame runs, so "frames" is the same as "frames 1".
                        Host.RunFrames(words.Length > 1 ? int.Parse(words[1]) : 1);
                        break;
                    case "hit":
                        // The shooter index is optional and defaults to 1; a missing edge index
                        // throws IndexOutOfRangeException, which the first catch reports as
                        // unreadable.
                        Hit(int.Parse(words[1]), words.Length > 2 ? int.Parse(words[2]) : 1);
                        break;
                    case "drag":
                        // Both numbers are read with Number, so "drag 0.25 -0.1" fires TouchMove
                        // with a normalized delta of (0.25, -0.1).
                        EventManager.Global.Fire(EventType.TouchMove, new SwipeGestureData
                        {
                            NormalizedSwipeDelta = new Vector2(Number(words[1]), Number(words[2]))
                        });
                        break;
                    case "release":
                        EventManager.Global.Fire(EventType.TouchEnd);
                        break;
                    case "tap":
                        EventManager.Global.Fire(EventType.Tap);
                        break;
                    case "click":
                        Click(words[1], words[2]);
                        break;
                    case "fire":
                        // The words after the event name are joined back with single spaces into
                        // one value, so "fire X a b" passes "a b"; with no value the data is null.
                        Fire(words[1], words.Length > 2 ? string.Join(" ", words.Skip(2)) : null);
                        break;
                    case "pickup":
                        // Needs the game scene's ShooterPivot; the count is set before PickupHit
                        // fires, so its handlers already see the new count.
                        if (ShooterPivot.Instance == null)
                        {
                            Host.Print("no shooters: the game scene is not loaded");
                            break;
                        }
                        ShooterPivot.Instance.ShooterCount = int.Parse(words[1]);
                        EventManager.Global.Fire(EventTypeId.PickupHit);
                        break;
                    case "screen":
                        Screen.Resize(int.Parse(words[1]), int.Parse(words[2]));
                        break;
                    case "state":
                        Host.Print(State());
                        break;
                    default:
                        Host.Print("unknown command: " + words[0]);
                        break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
            {
                // A FormatException, IndexOutOfRangeException or OverflowException is reported as
                // an unreadable line, whether it came from parsing the words or from code further
                // in.
                Host.Print("cannot read: " + line);
            }
            catch (Exception e)
            {
                // As Unity, log what a handler or a clicked method threw and run on.
                Debug.LogException(e is TargetInvocationException call ? call.InnerException : e);
            }
        }

        /// <summary>
        /// Parses with the invariant culture, so the decimal point is '.' on any machine locale:
        /// "0.5" always reads as 0.5.
        /// </summary>
        private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

        /// <summary>The edges as Polymaster lists them.</summary>
        public static List<Edge> Edges()
        {
            // Edges is a non-public instance field, so it is read by reflection; without a
            // Polymaster instance an empty list is returned, and callers see a poly with no edges.
            var field = typeof(Polymaster).GetField("Edges", BindingFlags.Instance | BindingFlags.NonPublic);
            return Polymaster.Instance == null ? new List<Edge>() : (List<Edge>)field.GetValue(Polymaster.Instance);
        }

        private void Hit(int index, int shooter)
        {
            var edges = Edges();
            // With 6 edges the valid indexes are 0 to 5, and "hit 6" prints "no edge 6: the poly
            // has 6".
            if (index < 0 || index >= edges.Count)
            {
                Host.Print($"no edge {index}: the poly has {edges.Count}");
                return;
            }
            // A throwaway Bullet carries the shooter index into Edge.Hit, and Destroy is called on
            // it as soon as the hit returns.
            var bullet = new GameObject("Bullet").AddComponent<Bullet>();
            bullet.ShooterIndex = shooter;
            edges[index].Hit(bullet);
            UnityEngine.Object.Destroy(bullet.gameObject);
        }

        private void Click(string typeName, string method)
        {
            // The type is matched by its short name among Component types in Polymaster's
            // assembly, taking the first match; the target is the first live component of that
            // type or a subtype.
            var type = typeof(Polymaster).Assembly.GetTypes().FirstOrDefault(t => t.Name == typeName && typeof(Component).IsAssignableFrom(t));
            var target = type == null ? null : Host.FindAll<Component>().FirstOrDefault(c => type.IsInstanceOfType(c));
            if (target == null)
            {
                Host.Print("no component " + typeName + " in the scene");
                return;
            }
            // Only a public instance method with no parameters qualifies; overloads that take
            // arguments are never chosen.
            var call = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public, Type.EmptyTypes);
            if (call == null)
            {
                Host.Print(typeName + " has no public method " + method);
                return;
            }
            // A method registered under "Type.Method" first gets a pointer down and up on its
            // button, as a real press would; a method without a button is invoked directly.
            if (Scenes.Buttons.TryGetValue(typeName + "." + method, out var button))
            {
                button.OnPointerDown(new PointerEventData(null));
                button.OnPointerUp(new PointerEventData(null));
            }
            // Invoke wraps anything the method throws in TargetInvocationException; the last catch
            // in Run unwraps it before logging.
            call.Invoke(target, null);
        }

        private void Fire(string name, string value)
        {
            var field = EventNames.Select(t => t.GetField(name, BindingFlags.Public | BindingFlags.Static)).FirstOrDefault(f => f != null);
            if (field == null)
            {
                Host.Print("unknown event: " + name);
                return;
            }
            object data = value;
            // The data type follows the text: exactly "true" or "false" gives a bool, anything
            // float.TryParse accepts gives a float ("3" gives 3f, "1e2" gives 100f), and anything
            // else stays a string.
            if (value == "true" || value == "false") data = value == "true";
            else if (value != null && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)) data = number;
            EventManager.Global.Fire((int)field.GetValue(null), data);
        }

        /// <summary>What a player would see, and what the jobs change.</summary>
        public static string State()
        {
            var s = new StringBuilder();
            var master = Polymaster.Instance;
            // Until scene 1 is loaded and a Polymaster exists, only the loading line with the
            // current scene index is printed.
            if (master == null || Host.SceneIndex != 1)
            {
                s.Append("loading (scene " + Host.SceneIndex + ")");
                return s.ToString();
            }
            var edges = Edges();
            // First line: progress and records from LocalDataHelper, next to the master's live
            // values.
            s.AppendLine($"mode {LocalDataHelper.GameMode}, level {master.StartLevel} (top {LocalDataHelper.TopLevel}, endless level {master.Level}), score {master.Score} (top {LocalDataHelper.TopScore}), streak {master.Streak}, losing streak {LocalDataHelper.LosingStreak}, plays {LocalDataHelper.PlayCount}, state {master.GameState}");
            // Second line: the poly's shape, plus edge counts by flag. The ?. prints blanks
            // instead of throwing when CurrentPolyType is null.
            s.AppendLine($"poly {master.CurrentPolyType?.PolyType} {master.CurrentPolyType?.PolyProfile}, sides {master.CurrentSides}, edges {edges.Count}, lit {edges.Count(e => e.Lit)}, critical {edges.Count(e => e.Critical)}, scale {master.transform.localScale.x:0.00}, polyhedrons {master.Polyhedrons.Count}");
            foreach (var overlay in Host.FindAll<OverlayGroup>())
            {
                // Overlays with no CanvasGroup or with alpha at or below 0 are left out, so only
                // overlays on screen are listed; "takes touches" marks those that block raycasts.
                if (overlay.CanvasGroup == null || overlay.CanvasGroup.alpha <= 0f) continue;
                var texts = Texts(overlay.gameObject);
                s.AppendLine($"overlay {overlay.name} ({overlay.CanvasGroup.alpha:0.00}{(overlay.CanvasGroup.blocksRaycasts ? ", takes touches" : "")}): {texts}");
            }
            var options = Host.FindAll<OptionsOverlay>().FirstOrDefault();
            if (options != null)
            {
                // The volumes are read back from the mixer by parameter name, so a sound or music
                // toggle shows up in decibels.
                options.Mixer.audioMixer.GetFloat("SoundVolume", out var sound);
                options.Mixer.audioMixer.GetFloat("MusicVolume", out var music);
                s.AppendLine($"options: {options.SoundOption.text} | {options.MusicOption.text} | {options.LevelText.text}; mixer SoundVolume {sound} dB, MusicVolume {music} dB");
            }
            var camera = Host.FindAll<MainCamera>().FirstOrDefault();
            if (camera != null) s.AppendLine($"camera fov {camera.Camera.fieldOfView:0.0}, screen {Screen.width}x{Screen.height}");
            var primary = Host.FindAll<PrimaryLight>().FirstOrDefault();
            var bounce = Host.FindAll<BounceLight>().FirstOrDefault();
            // Light positions are printed only when both lights exist.
            if (primary != null && bounce != null) s.Append($"lights primary {primary.transform.localPosition}, bounce {bounce.transform.localPosition}");
            return s.ToString();
        }

        private static string Texts(GameObject go)
        {
            var texts = new List<string>();
            void Walk(GameObject g)
            {
                // An inactive object, or one anchored left of the screen (anchorMin.x below 0), is
                // skipped together with its whole subtree.
                if (!g.activeSelf || (g.transform is RectTransform rect && rect.anchorMin.x < 0)) return;
                var t = g.GetComponent<Text>();
                // A text is listed only when it is non-empty and not fully transparent, and it is
                // quoted. An image is listed by sprite name in brackets, e.g. "12" [Mono].
                if (t != null && !string.IsNullOrEmpty(t.text) && t.color.a > 0) texts.Add("\"" + t.text + "\"");
                var image = g.GetComponent<Image>();
                if (image != null && image.sprite != null) texts.Add("[" + image.sprite.name + "]");
                // Children are walked depth-first in transform order, so entries follow the order
                // of the hierarchy.
                foreach (Transform child in g.transform) Walk(child.gameObject);
            }
            Walk(go);
            return string.Join(" ", texts);
        }
    }
}
