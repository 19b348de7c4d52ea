// Stand-in for TextMesh Pro (TMPro): a text component with its colour and font style; nothing is drawn.
using UnityEngine;

namespace TMPro
{
    public enum FontStyles
    {
        Normal,
        Bold,
        Italic
    }

    public class TextMeshProUGUI : Behaviour
    {
        public string text = string.Empty;
        public Color color = new Color(0f, 0f, 0f, 1f);
        public FontStyles fontStyle;
    }
}
