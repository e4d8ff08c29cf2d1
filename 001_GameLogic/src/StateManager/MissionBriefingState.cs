/*
 * Shows a mission briefing over the game: the constructor splits the briefing text into one green
 * text line per newline, stacked 20 pixels apart, and builds the background and cursor sprites.
 * Enter adds the background, lines, Done button and cursor to the game; Exit removes them, and
 * Pause and Resume reuse those two so nothing stays drawn while another state is on top. Update
 * moves the cursor sprite with the mouse and pops the state on Escape, Enter or the Done button.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;

using XNAEngine;
using XNAEngine.XNAObjects;
using XNAEngine.XNACameras;
using XNADemo;

namespace StateManager {
  public class MissionBriefingState : IXNAGameState {

    XNASprite m_Background;
    XNASprite m_spriteCursor;
    UI m_UI = new UI();
    /// <summary>
    /// Done button uses fixed pixel coordinates and is not scaled with the viewport, unlike the
    /// background.
    /// </summary>
    UI.ButtonShaky m_buttonDone = new UI.ButtonShaky(
      new Rectangle(540, 476 - 76, 100, 50),
      new XNASprite("Resources/UI/ButtonDoneOn", Color.White, 0f),
      new XNASprite("Resources/UI/ButtonDone", PlayState.LogGreen, 0f),
      new XNASprite("Resources/UI/ButtonDoneOn", Color.White, 0f),
      4f
      );

    List<XNAString> m_Briefing;

    public MissionBriefingState(string sBriefing) {
      m_Briefing = new List<XNAString>();

      // Width / 2 is integer division before the float conversion, so a 641-pixel width gives 320.
      float cx = XNACameraManager.ActiveCamera.Viewport.Width / 2;
      float cy = XNACameraManager.ActiveCamera.Viewport.Height / 2;

      m_spriteCursor = new XNASprite("Resources/Cursor");
      m_spriteCursor.LayerDepth = 0f;

      m_Background = new XNASprite("Resources/UI/Briefing");
      m_Background.SetColor(Color.White);

      float fBriefingLineCounter = 0;

      string sLine = "";
      // The appended newline flushes the last line; text ending in a newline yields a final empty
      // line, and an empty briefing yields one empty line.
      sBriefing += '\n';
      foreach (char c in sBriefing) {
        if (c != '\n') {
          sLine += c;
        } else {
          // Each line sits at cy - 100 plus 20 per earlier line; on a 480-high viewport lines land
          // at y 140, 160, 180 and so on.
          XNAString xnastr = new XNAString(sLine, "Resources/Fonts/Arial", new Vector2(cx, cy + fBriefingLineCounter - 100f), 0f, new Color(0, 255, 4));
          m_Briefing.Add(xnastr);

          fBriefingLineCounter += 20f;
          sLine = "";
        }
      }
    }

    public void Enter() {
      float cx = XNACameraManager.ActiveCamera.Viewport.Width / 2;
      float cy = XNACameraManager.ActiveCamera.Viewport.Height / 2;
      float w = XNACameraManager.ActiveCamera.Viewport.Width * 0.75f;
      float h = XNACameraManager.ActiveCamera.Viewport.Height * 0.75f;
      // Background covers the central 75% of the viewport; 640x480 gives the rectangle (80, 60,
      // 480, 360).
      m_Background.SetRect(new Microsoft.Xna.Framework.Rectangle((int)(cx - w / 2), (int)(cy - h / 2), (int)w, (int)h));
      XNAGame.Global.Add(m_Background);

      // The mouse is not recentred, so the cursor can travel to the Done button.
      XNAInput.RecenterMouse = false;

      foreach (XNAString xnastr in m_Briefing)
        XNAGame.Global.Add(xnastr);

      m_UI.AddElement(m_buttonDone);

      XNAGame.Global.Add(m_spriteCursor);
    }

    public void Update(GameTime gametime) {
      // UI update runs first so the Done button's Pushed flag is current when checked below.
      m_UI.Update();

      Point mouse = XNAGame.Global.Input.MousePosition;
      float fSize = 30;
      // 30-pixel square centred on the mouse: a mouse at (100, 50) gives (85, 35, 30, 30).
      m_spriteCursor.SetRect(new Rectangle((int)(mouse.X - fSize / 2), (int)(mouse.Y - fSize / 2), (int)fSize, (int)fSize));

      if (XNAGame.Global.Input.KeyClicked(Keys.Escape) || XNAGame.Global.Input.KeyClicked(Keys.Enter) ||
        m_buttonDone.Pushed) {
        XNAGame.Global.PopState();
      }
    }


    public void Pause() {
      // Pause removes everything, so Resume must add it all back through Enter.
      Exit();
    }

    public void Resume() {
      Enter();
    }

    public void Exit() {
      m_UI.RemoveElement(m_buttonDone);

      XNAGame.Global.Remove(m_spriteCursor);

      foreach (XNAString xnastr in m_Briefing) {
        XNAGame.Global.Remove(xnastr);
      }

      XNAGame.Global.Remove(m_Background);
    }
  }
}
