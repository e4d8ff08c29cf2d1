/*
 * Shows a text message as a modal screen. The constructor splits the text into lines and lays them
 * out once. Enter and Exit add and remove the sprites, strings and button, and Update keeps the
 * background and cursor sized while waiting for Escape, Enter or the Done button to pop the state.
 * Pause and Resume reuse Exit and Enter, so the same objects come and go.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;
using XNAEngine;
using XNAEngine.XNACameras;
using XNAEngine.XNAObjects;
using static XNAEngine.XNASound;
using XNADemo;

namespace StateManager
{
    public class LostMessageState : IXNAGameState
    {
        XNASprite m_Background;
        XNASprite m_spriteCursor;

        UI m_UI = new UI();

        List<XNAString> m_Briefing;

        /// <summary>
        /// Uses a fixed pixel rectangle that does not scale with the viewport the way the
        /// background does.
        /// </summary>
        UI.ButtonShaky m_buttonDone = new UI.ButtonShaky(new Rectangle(540, 400, 100, 50),
                new XNASprite("Resources/UI/ButtonDoneOn", Color.White, 0.0f),
                new XNASprite("Resources/UI/ButtonDone", PlayState.LogGreen, 0.0f),
                new XNASprite("Resources/UI/ButtonDoneOn", Color.White, 0.0f), 4);

        public LostMessageState(string sBriefing)
        {
            m_Briefing = new List<XNAString>();

            // Integer division happens before the conversion to float, so an 801-wide viewport
            // gives 400.
            float fCenterX = XNACameraManager.ActiveCamera.Viewport.Width / 2;
            float fCenterY = XNACameraManager.ActiveCamera.Viewport.Height / 2;

            m_spriteCursor = new XNASprite("Resources/Cursor");

            m_Background = new XNASprite("Resources/UI/MessageBack");
            m_Background.SetColor(Color.White);

            float Y = 80;
            string sString = "";

            // The added newline flushes the last line: "A\nB" yields lines "A" and "B", an empty
            // message yields one empty line, and two newlines in a row give an empty line.
            sBriefing += '\n';

            foreach (char c in sBriefing)
            {
                if (c == '\n')
                {
                    // Lines start 120 pixels above centre and step down 20 pixels each. Their
                    // positions are fixed from the viewport at construction.
                    XNAString msgStr = new XNAString(sString, "Resources/Fonts/Arial", new Vector2(fCenterX, fCenterY + Y - 200), 0, new Color(0, 255, 4, 255));
                    m_Briefing.Add(msgStr);
                    Y += 20;

                    sString = "";
                }
                else
                {
                    sString += c;
                }
            }
        }

        public void Enter()
        {
            XNAEngine.XNAGame.Global.Add(m_Background);

            XNAInput.RecenterMouse = false;

            foreach (XNAString s in m_Briefing)
            {
                XNAEngine.XNAGame.Global.Add(s);
            }

            m_UI.AddElement(m_buttonDone);

            XNAEngine.XNAGame.Global.Add(m_spriteCursor);
        }

        public void Update(GameTime gametime)
        {
            XNAInput.RecenterMouse = false;

            m_UI.Update();

            float fCenterX = XNACameraManager.ActiveCamera.Viewport.Width / 2;
            float fCenterY = XNACameraManager.ActiveCamera.Viewport.Height / 2;

            float fWidth = XNACameraManager.ActiveCamera.Viewport.Width * .75f;
            float fHeight = XNACameraManager.ActiveCamera.Viewport.Height * .75f;

            // Recomputed each frame at 75% of the viewport, centred: an 800 by 600 viewport gives
            // a 600 by 450 rectangle at (100, 75).
            m_Background.SetRect(new Rectangle((int)(fCenterX - fWidth / 2), (int)(fCenterY - fHeight / 2), (int)fWidth, (int)fHeight));

            Point vMousePoint = XNAEngine.XNAGame.Global.Input.MousePosition;

            float fCursorSize = 30;
            // A 30-pixel square centred on the mouse.
            m_spriteCursor.SetRect(new Rectangle((int)(vMousePoint.X - fCursorSize / 2), (int)(vMousePoint.Y - fCursorSize / 2), (int)fCursorSize, (int)fCursorSize));

            if (XNAEngine.XNAGame.Global.Input.KeyClicked(Keys.Escape) || XNAEngine.XNAGame.Global.Input.KeyClicked(Keys.Enter) || m_buttonDone.Pushed)
            {
                XNAEngine.XNAGame.Global.PopState();
            }
        }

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
            XNAEngine.XNAGame.Global.Remove(m_spriteCursor);

            foreach (XNAString s in m_Briefing)
            {
                XNAEngine.XNAGame.Global.Remove(s);
            }

            XNAEngine.XNAGame.Global.Remove(m_Background);

            m_UI.Clear();
        }
    }
}
