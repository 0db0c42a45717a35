// Stand-in for the Unity 5 engine: UI components, events, event system and the (empty) social platforms
// namespace (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems, UnityEngine.SocialPlatforms).
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void RemoveAllListeners() => _listeners.Clear();

        public void Invoke()
        {
            foreach (var call in _listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public Material material;
    }

    public sealed class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;

        /// <summary>
        /// Does nothing here, whereas Unity resizes the image's RectTransform to its sprite's pixel
        /// size.
        /// </summary>
        public void SetNativeSize() { }
    }

    public sealed class Text : Graphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
    }

    /// <summary>The host clicks a button by setting EventSystem.current.currentSelectedGameObject and calling onClick.Invoke().</summary>
    public sealed class Button : Behaviour
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }
}

namespace UnityEngine.EventSystems
{
    public sealed class EventSystem : Behaviour
    {
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get; set; }

        private void OnEnable() => current = this;

        private void OnDisable()
        {
            if (ReferenceEquals(current, this)) current = null;
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    internal static class NamespacePlaceholder { }
}
