// Stand-in for the game engine (not the engine itself): the drawing types only hold the values
// that the game sets, for reading; nothing is drawn. No scenes exist here.
using System.Linq;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum HorizontalWrapMode { Wrap, Overflow }

    public enum VerticalWrapMode { Truncate, Overflow }

    public sealed class TextMesh : Component
    {
        public string text = string.Empty;
        public Color color = Color.white;
    }

    public sealed class SpriteRenderer : Component
    {
        public Color color = Color.white;
    }

    /// <summary>
    /// Camera.main here takes the first enabled camera found, with no check for the MainCamera tag
    /// that Unity requires.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f;
        public float aspect = 16f / 9f;

        /// <summary>The first live camera.</summary>
        public static Camera main => FindObjectsByType<Camera>(FindObjectsSortMode.None).FirstOrDefault(camera => camera.enabled);
    }

    public sealed class Font : Object
    {
        /// <summary>
        /// Only the first name is kept, as the font's name, and nothing is loaded, unlike Unity,
        /// which builds a dynamic font from the named OS fonts.
        /// </summary>
        public static Font CreateDynamicFontFromOSFont(string[] fontNames, int size) => new Font { name = fontNames.FirstOrDefault() };
    }

    public static class Resources
    {
        /// <summary>No built-in resources ship with the stand-in.</summary>
        public static T GetBuiltinResource<T>(string path) where T : Object => null;
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    public sealed class CanvasGroup : Component
    {
        public float alpha = 1f;
    }
}

namespace UnityEngine.UI
{
    public sealed class CanvasScaler : Behaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }

        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
        public float matchWidthOrHeight;
    }

    public sealed class GraphicRaycaster : Behaviour
    {
    }

    public sealed class Text : Component
    {
        public Font font;
        public string text = string.Empty;
        public int fontSize;
        public TextAnchor alignment;
        public Color color = Color.white;
        public bool raycastTarget = true;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;

        public RectTransform rectTransform => transform as RectTransform;
    }

    public sealed class Image : Component
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public sealed class Outline : Component
    {
        public Color effectColor;
        public Vector2 effectDistance;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>No scenes exist here: the request is only written out.</summary>
        public static void LoadScene(string sceneName) => Debug.Log($"LoadScene: {sceneName}");
    }
}
