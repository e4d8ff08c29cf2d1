// Stand-in for XNA Framework 1.0 input: keyboard and mouse state that InputFeed (from standard input)
// or a test sets directly.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Input
{
    public enum ButtonState { Released, Pressed }

    public enum Keys
    {
        None = 0, Back = 8, Tab = 9, Enter = 13, Pause = 19, CapsLock = 20, Kana = 21, Kanji = 25, Escape = 27,
        ImeConvert = 28, ImeNoConvert = 29, Space = 32, PageUp = 33, PageDown = 34, End = 35, Home = 36,
        Left = 37, Up = 38, Right = 39, Down = 40, Select = 41, Print = 42, Execute = 43, PrintScreen = 44,
        Insert = 45, Delete = 46, Help = 47,
        D0 = 48, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftWindows = 91, RightWindows = 92, Apps = 93, Sleep = 95,
        NumPad0 = 96, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
        Multiply = 106, Add = 107, Separator = 108, Subtract = 109, Decimal = 110, Divide = 111,
        F1 = 112, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15, F16, F17, F18, F19, F20, F21, F22, F23, F24,
        NumLock = 144, Scroll = 145,
        LeftShift = 160, RightShift = 161, LeftControl = 162, RightControl = 163, LeftAlt = 164, RightAlt = 165,
        BrowserBack = 166, BrowserForward = 167, BrowserRefresh = 168, BrowserStop = 169, BrowserSearch = 170,
        BrowserFavorites = 171, BrowserHome = 172, VolumeMute = 173, VolumeDown = 174, VolumeUp = 175,
        MediaNextTrack = 176, MediaPreviousTrack = 177, MediaStop = 178, MediaPlayPause = 179, LaunchMail = 180,
        SelectMedia = 181, LaunchApplication1 = 182, LaunchApplication2 = 183,
        OemSemicolon = 186, OemPlus = 187, OemComma = 188, OemMinus = 189, OemPeriod = 190, OemQuestion = 191,
        OemTilde = 192, OemOpenBrackets = 219, OemPipe = 220, OemCloseBrackets = 221, OemQuotes = 222, Oem8 = 223,
        OemBackslash = 226, ProcessKey = 229, Attn = 246, Crsel = 247, Exsel = 248, EraseEof = 249, Play = 250,
        Zoom = 251, Pa1 = 253, OemClear = 254
    }

    public struct KeyboardState
    {
        private readonly Keys[] m_pressed;
        public KeyboardState(params Keys[] keys) { m_pressed = (Keys[])keys.Clone(); }
        public bool IsKeyDown(Keys key) { return m_pressed != null && Array.IndexOf(m_pressed, key) >= 0; }
        public Keys[] GetPressedKeys() { return m_pressed == null ? new Keys[0] : (Keys[])m_pressed.Clone(); }
    }

    public static class Keyboard
    {
        private static readonly List<Keys> s_down = new List<Keys>();
        private static readonly object s_lock = new object();

        /// <summary>
        /// The state comes from what SetKey left held, not from the hardware as in XNA.
        /// </summary>
        public static KeyboardState GetState()
        {
            lock (s_lock) return new KeyboardState(s_down.ToArray());
        }
        /// <summary>Holds or lets go of a key, as the player's hand would.</summary>
        public static void SetKey(Keys key, bool down)
        {
            lock (s_lock)
            {
                s_down.Remove(key);
                if (down) s_down.Add(key);
            }
        }
        public static void ReleaseAll() { lock (s_lock) s_down.Clear(); }
    }

    public struct MouseState
    {
        public int X, Y, ScrollWheelValue;
        public ButtonState LeftButton, MiddleButton, RightButton, XButton1, XButton2;
    }

    public static class Mouse
    {
        private static MouseState s_state;
        private static readonly object s_lock = new object();

        public static MouseState GetState() { lock (s_lock) return s_state; }
        /// <summary>
        /// Unlike XNA, which moves the pointer in the window, this only changes the position later
        /// returned by GetState.
        /// </summary>
        public static void SetPosition(int x, int y) { lock (s_lock) { s_state.X = x; s_state.Y = y; } }
        /// <summary>Sets a button by index: 0 left, 1 middle, 2 right, 3 and 4 the X buttons.</summary>
        public static void SetButton(int button, ButtonState state)
        {
            lock (s_lock)
            {
                switch (button)
                {
                    case 0: s_state.LeftButton = state; break;
                    case 1: s_state.MiddleButton = state; break;
                    case 2: s_state.RightButton = state; break;
                    case 3: s_state.XButton1 = state; break;
                    case 4: s_state.XButton2 = state; break;
                    default: throw new ArgumentOutOfRangeException("button");
                }
            }
        }
        public static void Scroll(int delta) { lock (s_lock) s_state.ScrollWheelValue += delta; }
        public static void Reset() { lock (s_lock) s_state = new MouseState(); }
    }
}
