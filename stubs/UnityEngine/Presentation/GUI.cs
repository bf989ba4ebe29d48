// Stand-in for Unity engine: immediate-mode GUI types; OnGUI is never called, GUI.Button returns false.
namespace UnityEngine
{
    /// <summary>
    /// Like the overload above, this gives false where Unity would report a click during OnGUI.
    /// </summary>
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8,
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
            normal = new GUIStyleState();
        }

        public GUIStyle(GUIStyle other)
        {
            normal = new GUIStyleState { textColor = other.normal.textColor };
            fontSize = other.fontSize;
            alignment = other.alignment;
        }

        public GUIStyleState normal { get; set; }

        public int fontSize { get; set; }

        public TextAnchor alignment { get; set; }
    }

    public sealed class GUISkin
    {
        private readonly GUIStyle m_Button = new GUIStyle { alignment = TextAnchor.MiddleCenter };

        public GUIStyle button { get { return m_Button; } }
    }

    public static class GUI
    {
        private static readonly GUISkin s_Skin = new GUISkin();

        public static GUISkin skin { get { return s_Skin; } }

        /// <summary>Never clicked: nothing is drawn.</summary>
        public static bool Button(Rect position, string text)
        {
            return false;
        }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            return false;
        }

        public static void Box(Rect position, string text)
        {
        }

        /// <summary>
        /// Draws nothing here, unlike Unity's GUI.Box; the style is ignored.
        /// </summary>
        public static void Box(Rect position, string text, GUIStyle style)
        {
        }
    }
}
