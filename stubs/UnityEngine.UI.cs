// Stand-in for Unity's UI, TextMesh Pro and event system: only what src/ calls. Nothing is drawn.
using System;

namespace UnityEngine.UI
{
    public class Image : Component
    {
        float fill = 1;
        public float fillAmount { get => fill; set => fill = Math.Clamp(value, 0, 1); }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component
    {
        public string text;
    }
}

namespace UnityEngine.EventSystems
{
    // Only so that the namespace exists.
    public class EventSystem { }
}
