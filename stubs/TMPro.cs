// Stand-in do TextMeshPro (TMPro): o texto rico fica guardado como foi montado; nada é desenhado.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>Uma fonte carregada; quem faz o papel do jogo cria as suas.</summary>
    public sealed class TMP_FontAsset : Object { }

    public static class TMP_Settings
    {
        /// <summary>Sem o asset de TMP Settings carregado, não há fonte padrão.</summary>
        public static TMP_FontAsset defaultFontAsset => null;
    }

    public enum TextAlignmentOptions { TopLeft, Left, BottomLeft }

    public enum TextOverflowModes { Overflow }

    public sealed class TextMeshProUGUI : Graphic
    {
        public string text = "";
        public TMP_FontAsset font;
        public float fontSize;
        public TextAlignmentOptions alignment;
        public bool richText;
        public TextOverflowModes overflowMode;
        public float outlineWidth;
        public Color32 outlineColor;
    }
}
