// Stand-in for the Unity engine: UI (Text, Image, CanvasGroup, LayoutUtility), pointer events,
// the audio mixer and scene loading.
using System.Collections.Generic;

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public int fontSize = 14;
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
    }

    public static class LayoutUtility
    {
        /// <summary>The width the Text on the object wants: half its font size per character.</summary>
        public static float GetPreferredWidth(RectTransform rect)
        {
            var text = rect.GetComponent<Text>();
            return text == null ? 0f : text.text.Length * text.fontSize * 0.5f;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour { }

    public class BaseEventData
    {
        /// <summary>
        /// Drops the event system here, unlike Unity, whose event data keeps it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IEventSystemHandler { }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> values = new Dictionary<string, float>();

        /// <summary>
        /// Accepts any name and always returns true in this stub, unlike Unity, which returns false
        /// when the mixer exposes no parameter of that name.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Loads over frames up to 0.9, then activates once allowSceneActivation is set.</summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Host.LoadSceneAsync(sceneBuildIndex);
    }
}
