// Stand-in for Unity's legacy Input and for the Input System package: each frame, every device
// reads the one state that the host sets.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only these keys exist, numbered in order from 0, unlike Unity's KeyCode values. Program
    /// parses them by name.
    /// </summary>
    public enum KeyCode
    {
        None,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Space, Escape, F1,
        A, C, D, E, F, G, L, M, N, Q, S, V, W,
        UpArrow, DownArrow, LeftArrow, RightArrow, PageUp, PageDown
    }

    public static class Input
    {
        private static HashSet<KeyCode> held = new HashSet<KeyCode>(), last = new HashSet<KeyCode>();

        /// <summary>
        /// Host side: the keys held this frame.
        /// </summary>
        public static void SetKeys(params KeyCode[] keys)
        {
            last = held;
            held = new HashSet<KeyCode>(keys);
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);

        /// <summary>
        /// Down this frame and not the last.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !last.Contains(key);

        public static bool anyKeyDown => held.Any(key => !last.Contains(key));
    }
}

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Holds the value that the host sets.
    /// </summary>
    public class InputControl<T>
    {
        public T value;

        public T ReadValue() => value;
    }

    public class KeyControl
    {
        private readonly KeyCode key;

        public KeyControl(KeyCode key)
        {
            this.key = key;
        }

        public bool isPressed => Input.GetKey(key);
    }

    public class Keyboard
    {
        /// <summary>
        /// Never null here, whereas Unity's Keyboard.current is null while no keyboard is
        /// connected. Mouse.current below is the same.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        public readonly KeyControl leftArrowKey = new KeyControl(KeyCode.LeftArrow);
        public readonly KeyControl rightArrowKey = new KeyControl(KeyCode.RightArrow);
        public readonly KeyControl upArrowKey = new KeyControl(KeyCode.UpArrow);
        public readonly KeyControl downArrowKey = new KeyControl(KeyCode.DownArrow);
        public readonly KeyControl pageUpKey = new KeyControl(KeyCode.PageUp);
        public readonly KeyControl pageDownKey = new KeyControl(KeyCode.PageDown);
        public readonly KeyControl aKey = new KeyControl(KeyCode.A);
        public readonly KeyControl dKey = new KeyControl(KeyCode.D);
        public readonly KeyControl wKey = new KeyControl(KeyCode.W);
        public readonly KeyControl sKey = new KeyControl(KeyCode.S);
        public readonly KeyControl qKey = new KeyControl(KeyCode.Q);
        public readonly KeyControl eKey = new KeyControl(KeyCode.E);
    }

    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();

        public readonly InputControl<Vector2> delta = new InputControl<Vector2>();
    }

    public class Gamepad
    {
        /// <summary>
        /// Null until the host gives a gamepad.
        /// </summary>
        public static Gamepad current;

        public readonly InputControl<Vector2> leftStick = new InputControl<Vector2>();
        public readonly InputControl<Vector2> rightStick = new InputControl<Vector2>();
        public readonly InputControl<float> leftTrigger = new InputControl<float>();
        public readonly InputControl<float> rightTrigger = new InputControl<float>();
    }
}
