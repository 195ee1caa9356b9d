// Stand-in for the Unity engine: a keyboard whose keys the host presses and releases.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape,
        RightShift,
        LeftShift,
        RightControl,
        LeftControl,
        RightAlt,
        LeftAlt,
        RightCommand,
        LeftCommand
    }

    /// <summary>
    /// GetKeyDown and GetKeyUp hold until the end of the frame in which the key changed.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> downThisFrame = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> upThisFrame = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return downThisFrame.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return upThisFrame.Contains(key);
        }

        public static void Press(KeyCode key)
        {
            if (held.Add(key))
            {
                downThisFrame.Add(key);
            }
        }

        public static void Release(KeyCode key)
        {
            if (held.Remove(key))
            {
                upThisFrame.Add(key);
            }
        }

        internal static void EndFrame()
        {
            downThisFrame.Clear();
            upThisFrame.Clear();
        }
    }
}
