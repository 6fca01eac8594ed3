// Stand-in for the Unity engine's UI (UnityEngine.Canvas, RectTransform, TextAnchor and
// UnityEngine.UI.Graphic, MaskableGraphic, Text, Image), with the namespaces UnityEngine.Events and
// UnityEngine.EventSystems that src/ imports: own code written from the callers in src/, not the
// engine. Nothing is laid out or drawn; elements hold their values, and a Text reports changes of
// its text to the host.
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public class Canvas : Behaviour
    {
    }

    public class RectTransform : Component
    {
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : Behaviour
    {
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        private string content = "";

        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;

        public string text
        {
            get { return content; }
            set
            {
                string next = value ?? "";
                if (next == content)
                {
                    return;
                }
                content = next;
                EngineHost.Report("text", this, next);
            }
        }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }
}

namespace UnityEngine.Events
{
    // src/ imports this namespace without using anything from it; this one type makes it exist.
    public delegate void UnityAction();
}

namespace UnityEngine.EventSystems
{
    // src/ imports this namespace without using anything from it; this one type makes it exist.
    public class EventSystem : Behaviour
    {
    }
}
