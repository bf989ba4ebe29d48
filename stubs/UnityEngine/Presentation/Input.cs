// Stand-in for Unity engine: Input (touches, mouse) whose state the start sets; Touch and TouchPhase.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4,
    }

    public struct Touch
    {
        public int fingerId { get; set; }

        /// <summary>Screen pixels, origin bottom-left.</summary>
        public Vector2 position { get; set; }

        public Vector2 deltaPosition { get; set; }

        public TouchPhase phase { get; set; }
    }

    /// <summary>The current touches and mouse, as the start (or a test) sets them.</summary>
    public static class Input
    {
        private static Touch[] s_Touches = new Touch[0];
        private static readonly HashSet<int> s_MouseButtons = new HashSet<int>();

        public static int touchCount { get { return s_Touches.Length; } }

        public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= s_Touches.Length)
                throw new System.ArgumentException("Index out of bounds.");
            return s_Touches[index];
        }

        /// <summary>Stand-in extra: the touches of the following frames (none: call with no argument).
        /// As in Unity, Began, Moved and Ended last one frame: a finger that stays is Stationary afterwards, a lifted one is gone.</summary>
        public static void SetTouches(params Touch[] touches)
        {
            s_Touches = touches == null ? new Touch[0] : (Touch[])touches.Clone();
        }

        // End of a frame: the fingers that began or moved in it now rest where they are; the ones that ended are gone.
        internal static void EndFrame()
        {
            // Canceled touches are kept here and stay Canceled; in Unity a canceled touch, like an
            // ended one, is gone the next frame.
            s_Touches = System.Array.FindAll(s_Touches, t => t.phase != TouchPhase.Ended);
            for (int i = 0; i < s_Touches.Length; i++)
            {
                if (s_Touches[i].phase != TouchPhase.Began && s_Touches[i].phase != TouchPhase.Moved) continue;
                s_Touches[i].phase = TouchPhase.Stationary;
                s_Touches[i].deltaPosition = Vector2.zero;
            }
        }

        /// <summary>Screen pixels; settable in the stand-in.</summary>
        public static Vector3 mousePosition { get; set; }

        public static bool GetMouseButton(int button)
        {
            return s_MouseButtons.Contains(button);
        }

        /// <summary>Stand-in extra: holds a mouse button down or releases it.</summary>
        public static void SetMouseButton(int button, bool down)
        {
            if (down) s_MouseButtons.Add(button);
            else s_MouseButtons.Remove(button);
        }

        /// <summary>Virtual axes ("Mouse ScrollWheel"...): no device moves them in the stand-in.</summary>
        public static float GetAxis(string axisName)
        {
            return 0f;
        }
    }
}
