using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ValheimStreamHUD
{
    /// <summary>
    /// Um painel de HUD: Canvas (World no VR ou ScreenSpace no monitor), caixinha de
    /// mensagem (fundo escuro + barra dourada vertical + linhas de borda) e texto TMP rico.
    /// </summary>
    public class HudPanel
    {
        public GameObject Root;
        public CanvasGroup Group;
        public RectTransform Content;
        public TextMeshProUGUI Text;
        public Image Slash;
        public Image AccentBar;
        public float Width;

        public static HudPanel Create(
            string name, Transform parent, bool world, int layer,
            float w, float h,
            TMP_FontAsset font, float fontSize, Color bg, Color accent, Color textColor,
            TextAlignmentOptions align, bool withSlash, bool solid)
        {
            var p = new HudPanel { Width = w };
            p.Root = new GameObject("StreamHUD_" + name, typeof(RectTransform));
            p.Root.transform.SetParent(parent, false);

            var canvas = p.Root.AddComponent<Canvas>();
            if (world)
            {
                // World-space: o tamanho é definido pelo RectTransform em metros.
                canvas.renderMode = RenderMode.WorldSpace;
                // In VR the canvas size is in world units, scaled later by localScale in
                // UpdatePoses.
                canvas.sortingOrder = 50;
                p.Root.GetComponent<RectTransform>().sizeDelta = new Vector2(w, h);
            }
            else
            {
                // Overlay: preso na tela do monitor, sempre visível e nítido.
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                canvas.sortingOrder = 500;
                var sc = p.Root.AddComponent<CanvasScaler>();
                sc.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                sc.referenceResolution = new Vector2(1920, 1080);
                // Scaling follows screen height. At 1440 px tall, the panels grow by 1440/1080 ≈
                // 1.33.
                sc.matchWidthOrHeight = 1f; // escala pela altura da tela
            }

            p.Group = p.Root.AddComponent<CanvasGroup>();
            // The panel never takes clicks or blocks raycasts, so the game's UI underneath keeps
            // working.
            p.Group.interactable = false;
            p.Group.blocksRaycasts = false;
            // Every panel starts invisible, and HudManager raises alpha when there is something to
            // show.
            p.Group.alpha = 0f;

            var content = NewChild("Content", p.Root.transform);
            p.Content = content;
            content.sizeDelta = new Vector2(w, h);

            // Fundo: degradê horizontal que desaparece no fim (a menos que seja sólido).
            var bgImg = content.gameObject.AddComponent<RawImage>();
            bgImg.texture = MakeGradient(bg, solid);
            bgImg.raycastTarget = false;
            // Text and the growing slash are clipped to the Content rectangle.
            content.gameObject.AddComponent<RectMask2D>();

            // Barra dourada vertical na esquerda do painel.
            var strip = NewChild("Accent", content);
            strip.anchorMin = new Vector2(0, 0);
            strip.anchorMax = new Vector2(0, 1);
            strip.pivot = new Vector2(0, 0.5f);
            // The bar is 5 wide, and its zero height plus stretched anchors make it span the full
            // height.
            strip.sizeDelta = new Vector2(5f, 0f);
            var stripImg = strip.gameObject.AddComponent<Image>();
            stripImg.color = accent;
            stripImg.raycastTarget = false;
            p.AccentBar = stripImg;

            // Linha fina em cima (e embaixo, se o painel for sólido).
            AddLine(content, true, accent, solid ? 1f : 0.8f);
            if (solid) AddLine(content, false, accent, 1f);

            // Texto
            var textRect = NewChild("Text", content);
            textRect.anchorMin = Vector2.zero;
            textRect.anchorMax = Vector2.one;
            // The 18 left padding clears the 5-wide accent bar.
            textRect.offsetMin = new Vector2(18f, 10f);
            textRect.offsetMax = new Vector2(-14f, -10f);
            p.Text = textRect.gameObject.AddComponent<TextMeshProUGUI>();
            if (font != null) p.Text.font = font;
            p.Text.fontSize = fontSize;
            p.Text.color = textColor;
            p.Text.alignment = align;
            p.Text.richText = true;
            p.Text.raycastTarget = false;
            // TextMeshPro doesn't cut overflowing text; the RectMask2D on Content does.
            p.Text.overflowMode = TextOverflowModes.Overflow;
            // The outline is only set when a font was passed in.
            if (font != null)
            {
                // Contorno escuro pra ler sobre qualquer fundo.
                p.Text.outlineWidth = 0.18f;
                p.Text.outlineColor = new Color32(18, 10, 4, 255);
            }

            // Risco fino inclinado que corta o alerta (só com withSlash).
            var slashRect = NewChild("Slash", content);
            slashRect.anchorMin = new Vector2(0, 0.5f);
            slashRect.anchorMax = new Vector2(0, 0.5f);
            slashRect.pivot = new Vector2(0, 0.5f);
            slashRect.localRotation = Quaternion.Euler(0f, 0f, -6f);
            slashRect.sizeDelta = new Vector2(0f, 4f);
            p.Slash = slashRect.gameObject.AddComponent<Image>();
            p.Slash.color = new Color(1f, 0.95f, 0.75f, 0f);
            p.Slash.raycastTarget = false;
            // Slash always exists, so callers never check for null; without withSlash it stays
            // inactive.
            slashRect.gameObject.SetActive(withSlash);

            // Screen mode uses layer 5, Unity's UI layer, instead of the configured one.
            SetLayerRecursive(p.Root, world ? layer : 5);
            return p;
        }

        /// <summary>
        /// Em modo tela, prende o painel num canto do monitor por um Holder; o Content
        /// fica centrado nele e continua livre pra se mexer nas animações.
        /// </summary>
        public void SetScreenPlacement(Vector2 corner, Vector2 margin)
        {
            // Only screen mode uses corner placement; in VR, UpdatePoses positions the Root.
            if (Root.GetComponent<Canvas>().renderMode != RenderMode.ScreenSpaceOverlay) return;
            var holder = new GameObject("Holder", typeof(RectTransform)).GetComponent<RectTransform>();
            holder.SetParent(Content.parent, false);
            // The margin is measured from the corner. (1,0) with (-30,30) sits 30 px left of and
            // above the bottom-right.
            holder.pivot = holder.anchorMin = holder.anchorMax = corner; // fixo no cantinho do monitor
            holder.anchoredPosition = margin;
            holder.sizeDelta = Content.sizeDelta;
            // The Holder is created after SetLayerRecursive ran, so its layer has to be copied by
            // hand.
            holder.gameObject.layer = Root.layer;
            Content.SetParent(holder, false);
            // With Content centered in the Holder, UpdateAlert's anchoredPosition offsets are
            // relative to the corner.
            Content.pivot = Content.anchorMin = Content.anchorMax = new Vector2(0.5f, 0.5f); // sobe/desce/mexe
            Content.anchoredPosition = Vector2.zero;
        }

        static void AddLine(RectTransform content, bool top, Color accent, float widthFrac)
        {
            var lineRect = NewChild(top ? "TopLine" : "BottomLine", content);
            float edge = top ? 1f : 0f;
            lineRect.anchorMin = new Vector2(0f, edge);
            lineRect.anchorMax = new Vector2(widthFrac, edge);
            lineRect.pivot = new Vector2(0f, edge);
            lineRect.sizeDelta = new Vector2(0f, 2f);
            var img = lineRect.gameObject.AddComponent<Image>();
            // Edge lines use the accent color at 0.45 alpha.
            img.color = new Color(accent.r, accent.g, accent.b, 0.45f);
            img.raycastTarget = false;
        }

        static RectTransform NewChild(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go.GetComponent<RectTransform>();
        }

        /// <summary>Degradê horizontal: forte até 60% da largura, some perto da borda.</summary>
        static Texture2D MakeGradient(Color c, bool solid)
        {
            const int n = 64;
            var tex = new Texture2D(n, 1, TextureFormat.RGBA32, false);
            // Clamp keeps the faded right edge from wrapping back into the opaque left.
            tex.wrapMode = TextureWrapMode.Clamp;
            for (int x = 0; x < n; x++)
            {
                // x runs 0 to 63, so t goes from 0 to 1. At x = 51, t ≈ 0.81 and alpha ≈ 0.48.
                float t = x / (float)(n - 1);
                float a;
                if (solid) a = 1f;
                else if (t < 0.6f) a = 1f;
                else a = Mathf.Lerp(1f, 0f, (t - 0.6f) / 0.4f);
                tex.SetPixel(x, 0, new Color(c.r, c.g, c.b, c.a * a));
            }
            tex.Apply();
            return tex;
        }

        static void SetLayerRecursive(GameObject go, int layer)
        {
            go.layer = layer;
            foreach (Transform t in go.transform) SetLayerRecursive(t.gameObject, layer);
        }
    }
}
