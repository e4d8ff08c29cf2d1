/*
 * Polls the mouse and keyboard once per game update and exposes the results to the rest of the
 * game. Each frame it records the mouse delta (X, Y and wheel), the five mouse button states and
 * the list of currently pressed keys. It also keeps per-key and per-button hold counts: 1 on the
 * first frame something is down, rising while it is held and reset to 0 on release. MouseClicked
 * and KeyClicked test for a count of exactly 1. Initialize must run before Update or any query,
 * because it creates the collections and seeds every key's count. When recentering is on, each
 * update warps the pointer to the centre of the active camera's viewport, so an active camera must
 * exist.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using System.Collections;
using XNAEngine;
using XNAEngine.XNACameras;

namespace XNAEngine
{
    public class XNAInput : GameComponent
    {
        public const int MaxMouseButtons = 5;

        #region Variables
        /// <summary>
        /// Z holds the scroll wheel value, so the wheel delta is computed the same way as X and Y.
        /// </summary>
        private Vector3 lastMouseLocation;
        // Mouse moved for an update frame
        private Vector3 mouseMoved;

        // Mouse buttons and keys
        private ButtonList mouseButtons;
        private KeyList keys;

        // Holds a hold count for key extended functionality
        private Hashtable keysext;
        /// <summary>
        /// Indexed in the order the buttons are added in Update: left, middle, right, X1, X2.
        /// </summary>
        private int[] mouseButtonsExt = new int[MaxMouseButtons];

        // recenter mouse
        private static bool m_bRecenterMouse = true;
        /// <summary>
        /// Static, so the setting is shared by every instance of this component.
        /// </summary>
        public static bool RecenterMouse
        {
            get { return m_bRecenterMouse; }
            set {
                m_bRecenterMouse = value;
            }
        }
        #endregion Variables
        #region Property
        /// <summary>
        /// Computed as last minus current, so moving the pointer from X 400 to 410 gives a delta X
        /// of -10.
        /// </summary>
        public Vector3 MouseMoved
        {
            get { return mouseMoved; }
        }
        #endregion Property
        public UpdateMethod OnUpdate;
        public Point MousePosition
        {
            get
            {
                MouseState state = Mouse.GetState();
                return new Point(state.X, state.Y);
            }
        }
        public ButtonList MouseButtons
        {
            get
            {
                return mouseButtons;
            }
        }
        public KeyList Keys
        {
            get
            {
                return keys;
            }
        }
        public int MousePressCode(int i)
        {
            // Valid indexes are 0 to 4; anything else throws.
            return mouseButtonsExt[i];
        }
        public int KeyPressCode(Keys key)
        {
            // Unboxes the stored count; Initialize seeds every Keys value, so a lookup before
            // Initialize fails.
            return (int)keysext[key];
        }
        public bool MouseClicked(int iButton) 
        { 
            return mouseButtonsExt[iButton] == 1; 
        }
        public bool KeyClicked(Keys key) 
        {
            // True only on the first frame of a press; a key held for three frames reads 1, 2 and
            // then 3.
            return ((int)keysext[key])==1;
        }
        public XNAInput(Game game)
            :base(game)
        {
            lastMouseLocation = new Vector3();
        }

        public override void Initialize()
        {
            mouseButtons = new ButtonList();
            keys = new KeyList();
            keysext = new Hashtable();

            Array ka = Enum.GetValues(typeof(Keys));
            foreach(Keys k in ka)
            {
                // Seeds a zero for every key so later unboxing never meets a missing entry.
                keysext[k] = 0;
            }

            for (int k = 0; k < MaxMouseButtons; k++)
                mouseButtonsExt[k] = 0;

            MouseState mstate = Mouse.GetState();
            // Starting from the current pointer position keeps the first X and Y delta from
            // measuring the distance from the origin.
            lastMouseLocation = new Vector3(mstate.X, mstate.Y, 0);

            base.Initialize();
        }


        public override void Update(GameTime gameTime)
        {
            // Grab the device state
            MouseState mstate = Mouse.GetState();

            #region Mouse Behavior
            // Must run before the recentering below overwrites the last location.
            mouseMoved = new Vector3(lastMouseLocation.X - mstate.X, lastMouseLocation.Y - mstate.Y, lastMouseLocation.Z - mstate.ScrollWheelValue);
            lastMouseLocation = new Vector3(mstate.X, mstate.Y, mstate.ScrollWheelValue);

            // Recenter the mouse if requested
            int x, y;
            if (m_bRecenterMouse)
            {
                x = XNACameraManager.ActiveCamera.Viewport.Width / 2;
                y = XNACameraManager.ActiveCamera.Viewport.Height / 2;
                // The stored location is set to the centre so the warp itself is not counted as
                // movement on the next frame.
                Mouse.SetPosition(x, y);
                lastMouseLocation.X = x;
                lastMouseLocation.Y = y;
            }


            // Rebuilt in the fixed order that the indexes of mouseButtonsExt rely on.
            mouseButtons.Clear();
            mouseButtons.Add(mstate.LeftButton);
            mouseButtons.Add(mstate.MiddleButton);
            mouseButtons.Add(mstate.RightButton);
            mouseButtons.Add(mstate.XButton1);
            mouseButtons.Add(mstate.XButton2);

            #endregion
            keys.Clear();
            int value;
            KeyboardState state = Keyboard.GetState();
            // The public list holds only the keys down this frame; hold counts live separately in
            // keysext.
            foreach (Keys key in state.GetPressedKeys())
            {
                Keys.Add(key);
            }

            // Experimental, holding down keys
            Array ka = Enum.GetValues(typeof(Keys));
            foreach (Keys k in ka)
            {
                 state = Keyboard.GetState();
                
                if (state.IsKeyDown(k))
                {
                    value = (int)keysext[k];
                    // The cap stops a very long hold from overflowing to a negative count.
                    if(value < int.MaxValue)
                        value++;
                    keysext[k] = value;
                }
                else
                {
                    // Key released, reset the hold count
                    keysext[k] = 0;
                }
            }



            // Reads the button list refreshed above, so it must run after that block.
            for (int k = 0; k < MaxMouseButtons; k++)
            {
                if (MouseButtons[k] == ButtonState.Pressed)
                {
                    if (mouseButtonsExt[k] < int.MaxValue)
                        mouseButtonsExt[k]++;
                }
                else
                {
                    // Button released, reset the hold count
                    mouseButtonsExt[k] = 0;
                }
            }
            // Call any registered listeners
            if (OnUpdate != null)
                OnUpdate();

            base.Update(gameTime);
        }
    }
}
