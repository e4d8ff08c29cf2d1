/*
 * Shows a modal briefing screen: the given text is split into one green text line per newline,
 * drawn in a column over a background sprite, with a Done button and a mouse cursor sprite. Enter
 * adds all of these to the game's draw list and Exit removes them, and Pause and Resume map to
 * Exit and Enter, so the screen disappears while another state sits on top. Update keeps the
 * background and cursor sized to the current viewport and mouse, and pops this state on Escape,
 * Enter or a press of Done.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using XNAEngine;
using XNAEngine.XNAObjects;
using XNAEngine.XNACameras;

namespace StateManager
{
    public class MessageState : IXNAGameState
    {
        // Objects
        XNASprite m_Background;          // Background
        XNADemo.UI m_UI = new XNADemo.UI();  // UI object
        /// <summary>
        /// One text object per line of the briefing, built once in the constructor and reused on
        /// every Enter.
        /// </summary>
        List<XNAString> m_Briefing;
 
        // Buttons
        XNADemo.UI.ButtonShaky m_buttonDone = new XNADemo.UI.ButtonShaky(
                                                new Rectangle(540, 400, 100, 50),
                                                new XNASprite("Resources/UI/ButtonDoneOn", Color.White, 0.0f),
                                                new XNASprite("Resources/UI/ButtonDone", PlayState.LogGreen, 0.0f),
                                                new XNASprite("Resources/UI/ButtonDoneOn", Color.White, 0.0f), 4.0f);

        // Cursor
        XNASprite m_spriteCursor = null;


        public MessageState(string sBriefing)
        {
            m_Briefing = new List<XNAString>();

            // Viewport sizes are integers, so the halving truncates before the float conversion: a
            // width of 801 gives 400.
            float fMiddleX = XNACameraManager.ActiveCamera.Viewport.Width / 2;
            float fMiddleY = XNACameraManager.ActiveCamera.Viewport.Height / 2;

            // Cursor
            m_spriteCursor = new XNASprite("Resources/Cursor");

            // Quad for this screen
            m_Background = new XNASprite("Resources/UI/MessageBack");
            m_Background.SetColor(Color.White);

            // UI
            float fVertAdvance = 80.0f;
            string sLine = "";
            // The appended newline makes the loop emit the last line; input already ending in a
            // newline gets an extra empty line, and an empty briefing yields one empty line.
            sBriefing += '\n';   // add a newline at the end to print the last line
            foreach (char c in sBriefing)
            {
                if (c != '\n')
                {
                    sLine += c;
                }
                else
                {
                    // Lines start 120 pixels above the middle and step down 20 pixels: with a
                    // middle of 300 the first line is at 180 and the second at 200.
                    XNAString xnastring = new XNAString(sLine, "Resources/Fonts/Arial", new Vector2(fMiddleX, fMiddleY+fVertAdvance-200), 0, new Color(0, 255, 4, 255));
                    m_Briefing.Add(xnastring);
                    fVertAdvance += 20;
                    sLine = "";
                }
            }
        }


        // IXNAGameState
        public void Enter()
        {
            // Show the UI
            XNAGame.Global.Add(m_Background);
            // Mouse recentering is turned off so the cursor can move freely over the button.
            XNAInput.RecenterMouse = false;

            foreach (XNAString line in m_Briefing)
            {
                XNAGame.Global.Add(line);
            }

            // Buttons
            m_UI.AddElement(m_buttonDone);

            // Show the cursor
            XNAGame.Global.Add(m_spriteCursor);
        }

        public void Update(GameTime gametime)
        {
            m_UI.Update();

            float fMiddleX = XNACameraManager.ActiveCamera.Viewport.Width / 2;
            float fMiddleY = XNACameraManager.ActiveCamera.Viewport.Height / 2;
            float fWidth = XNACameraManager.ActiveCamera.Viewport.Width * 0.75f;
            float fHeight = XNACameraManager.ActiveCamera.Viewport.Height * 0.75f;

            // The background covers the middle 75 percent of the viewport, recomputed each frame:
            // 800 by 600 gives a rectangle at 100, 75 sized 600 by 450.
            m_Background.SetRect(new Rectangle((int)(fMiddleX - fWidth / 2),
                                                (int)(fMiddleY - fHeight / 2),
                                                (int)fWidth,
                                                (int)fHeight));

            // Update cursor position
            Point mousepos = XNAGame.Global.Input.MousePosition;
            float fCursorSize = 30.0f;
            // A 30 pixel cursor square is centred on the mouse position.
            m_spriteCursor.SetRect(new Rectangle((int)(mousepos.X - fCursorSize / 2),
                                                (int)(mousepos.Y - fCursorSize / 2),
                                                (int)(fCursorSize),
                                                (int)(fCursorSize)));

            // Transition properly based on input
            if(XNAGame.Global.Input.KeyClicked(Keys.Escape)==true || XNAGame.Global.Input.KeyClicked(Keys.Enter)==true || m_buttonDone.Pushed==true)
            {
                // Popping this state ends the briefing and hands control back to the state beneath
                // it.
                XNAGame.Global.PopState();
            }
        }

        /// <summary>
        /// Hides everything while another state is on top; Resume shows it again through Enter.
        /// </summary>
        public void Pause()
        {
            Exit();
        }

        public void Resume()
        {
            Enter();
        }

        public void Exit()
        {
            // Remove the cursor
            XNAGame.Global.Remove(m_spriteCursor);

            // Remove the GUI
            foreach (XNAString line in m_Briefing)
            {
                XNAGame.Global.Remove(line);
            }
            XNAGame.Global.Remove(m_Background);

            // Remove the buttons
            m_UI.Clear();
        }
    }


}
