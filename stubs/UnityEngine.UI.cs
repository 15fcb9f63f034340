// Stand-in da UI da Unity (UnityEngine.UI): os componentes só guardam o que recebem; nada é desenhado.
namespace UnityEngine.UI
{
    public class Graphic : Component
    {
        public Color color = new Color(1f, 1f, 1f);
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public sealed class Image : Graphic { }

    public sealed class RawImage : Graphic
    {
        public Texture2D texture;
    }

    public sealed class RectMask2D : Component { }

    public sealed class CanvasScaler : Component
    {
        public enum ScaleMode { ScaleWithScreenSize }

        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
        public float matchWidthOrHeight;
    }
}
