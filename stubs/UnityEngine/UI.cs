// Stand-in for Unity's UI (UnityEngine.UI), written for this project. Graphics keep their colour,
// sprite, fill and text; Text measures its preferred size from the text itself, with no font.
using System.Linq;

namespace UnityEngine.EventSystems {
    public abstract class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI {
    using UnityEngine.EventSystems;

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour {
        Color col = Color.white;
        public virtual Color color { get => col; set => col = value; }
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic {
        float fill = 1f;
        public Sprite sprite { get; set; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class Text : MaskableGraphic {
        string content = "";
        public virtual string text { get => content; set => content = value ?? ""; }
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; } = 14;
        public float lineSpacing { get; set; } = 1f;

        string[] Lines => content.Length == 0 ? new string[0] : content.Split('\n');
        /// <summary>The longest line at half the font size per character.</summary>
        public float preferredWidth => Lines.Select(l => l.Length).DefaultIfEmpty(0).Max() * fontSize * 0.5f;
        /// <summary>The number of lines at 1.15 times the font size each.</summary>
        public float preferredHeight => Lines.Length * fontSize * 1.15f * lineSpacing;
    }
}
