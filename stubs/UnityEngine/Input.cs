// Stands in for Unity's Input (touches and keys), Touch, TouchPhase, KeyCode and Screen; the host feeds it
// through EngineHost.TouchDown/TouchMove/TouchUp/KeyDown.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode { None = 0, Escape = 27 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Screen
    {
        public static int width { get { return 800; } }
        public static int height { get { return 480; } }
    }

    public static class Input
    {
        private static readonly List<Touch> touches = new List<Touch>();
        private static readonly List<Touch> queued = new List<Touch>();
        private static readonly HashSet<KeyCode> keysQueued = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();

        public static int touchCount { get { return touches.Count; } }
        public static Touch GetTouch(int index) { return touches[index]; }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

        internal static void Queue(int finger, float x, float y, TouchPhase phase)
        {
            queued.Add(new Touch { fingerId = finger, position = new Vector2(x, y), phase = phase });
        }

        internal static void QueueKey(KeyCode key) { keysQueued.Add(key); }

        // Each finger takes its oldest queued event; later ones wait for the following frames.
        internal static void BeginFrame()
        {
            var seen = new HashSet<int>();
            for (int i = 0; i < queued.Count; i++)
            {
                Touch e = queued[i];
                if (!seen.Add(e.fingerId)) continue;
                queued.RemoveAt(i--);
                int at = touches.FindIndex(t => t.fingerId == e.fingerId);
                if (e.phase == TouchPhase.Began && at < 0) touches.Add(e);
                else if (e.phase == TouchPhase.Began) touches[at] = e;
                else if (at >= 0) touches[at] = e;
            }
            keysDown.UnionWith(keysQueued);
            keysQueued.Clear();
        }

        internal static void EndFrame()
        {
            touches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < touches.Count; i++)
            {
                Touch t = touches[i];
                t.phase = TouchPhase.Stationary;
                touches[i] = t;
            }
            keysDown.Clear();
        }
    }

    public static partial class EngineHost
    {
        public static void TouchDown(int finger, float x, float y) { Input.Queue(finger, x, y, TouchPhase.Began); }
        public static void TouchMove(int finger, float x, float y) { Input.Queue(finger, x, y, TouchPhase.Moved); }
        public static void TouchUp(int finger, float x, float y) { Input.Queue(finger, x, y, TouchPhase.Ended); }
        public static void KeyDown(KeyCode key) { Input.QueueKey(key); }
    }
}
