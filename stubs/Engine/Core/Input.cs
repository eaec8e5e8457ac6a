// Stand-in for the engine's input (UnityEngine.Input, KeyCode, TouchScreenKeyboard): there is no
// keyboard, mouse or touch screen here, so no key is down and nothing is touched.
namespace UnityEngine
{
    public class Input
    {
        public static Vector3 mousePosition
        {
            get { return Vector3.zero; }
        }

        public static int touchCount
        {
            get { return 0; }
        }

        public static bool GetKey(KeyCode key)
        {
            return false;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return false;
        }

        public static bool GetMouseButton(int button)
        {
            return false;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Tab = 9,
        Return = 13,
        Escape = 27,
        BackQuote = 96,
        UpArrow = 273,
        DownArrow = 274
    }

    public class TouchScreenKeyboard
    {
        public enum Status
        {
            Visible = 0,
            Done = 1,
            Canceled = 2,
            LostFocus = 3
        }

        public static bool visible
        {
            get { return false; }
        }
    }
}
