// Stand-in for TextMeshPro: a text component that only keeps its text and settings.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { Center = 514 }
    public enum FontStyles { Normal = 0, Bold = 1 }
    public enum TextWrappingModes { NoWrap, Normal }
    public class TMP_FontAsset : Object { }

    public class TextMeshProUGUI : Graphic
    {
        public string text = "";
        public float fontSize = 36f;
        public TextAlignmentOptions alignment;
        public FontStyles fontStyle;
        public bool richText = true;
        public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;
        public TMP_FontAsset font;
    }
}
