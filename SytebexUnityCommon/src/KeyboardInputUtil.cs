using UnityEngine;

namespace Sytebex.UnityCommon
{
    /// <summary>
    /// Keyboard checks only report keys in the editor or a Windows or macOS player; on every other
    /// platform the filtered helpers return false.
    /// </summary>
    public static class KeyboardInputUtil
    {
        /// <sumamry>
        /// Back Button is Escape in Unity
        /// </sumamry>
        public static bool BackButtonDown()
        {
            // Unlike the helpers below, this reads Escape on every platform without the keyboard
            // filter.
            return Input.GetKeyDown(KeyCode.Escape);
        }

        /// <summary>
        /// Command keys count as Control as well, so shortcuts match on both keyboard layouts.
        /// </summary>
        public static bool ControlActive()
        {
            return GetKey(KeyCode.LeftControl) ||
                   GetKey(KeyCode.RightControl) ||
                   GetKey(KeyCode.LeftCommand) ||
                   GetKey(KeyCode.RightCommand);
        }

        public static bool AltActive()
        {
            return GetKey(KeyCode.LeftAlt) || GetKey(KeyCode.RightAlt);
        }

        public static bool ShiftActive()
        {
            return GetKey(KeyCode.LeftShift) || GetKey(KeyCode.RightShift);
        }

        public static bool GetKeyDown(KeyCode keyCode)
        {
            if(IsKeyboardAllowed())
            {
                return Input.GetKeyDown(keyCode);
            }
            return false;
        }

        public static bool GetKeyUp(KeyCode keyCode)
        {
            if(IsKeyboardAllowed())
            {
                return Input.GetKeyUp(keyCode);
            }
            return false;
        }

        public static bool GetKey(KeyCode keyCode)
        {
            if(IsKeyboardAllowed())
            {
                return Input.GetKey(keyCode);
            }
            return false;
        }

        /// <summary>
        /// Only the editor and Windows and macOS players pass.
        /// </summary>
        private static bool IsKeyboardAllowed()
        {
            return Application.isEditor ||
                   Application.platform == RuntimePlatform.WindowsPlayer ||
                   Application.platform == RuntimePlatform.OSXPlayer;
        }
    }
}
