/*
 * Runs the title screen: a background, an optional high-score line, a cursor sprite and buttons to
 * start a game, open help or credits, toggle fullscreen and music, or exit. The constructor builds
 * a scene graph, binds a new Simulation to it and registers shaders under the names game objects
 * request. Enter adds the visuals and buttons and starts the intro cue, and Update polls the
 * buttons each frame. Exit undoes Enter, and Pause and Resume just call Exit and Enter, so the
 * screen is torn down and rebuilt around each pause.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XNAEngine;
using XNAEngine.XNACameras;
using static XNAEngine.XNAInput;
using XNAEngine.XNAObjects;
using XNAEngine.XNAShaders;
using static XNAEngine.XNASound;
using XNAEngine.XNAScene;
using XNADemo;
using GameLogic;

namespace StateManager
{
    /// <summary>
    /// This state handles the start screen of the game.
    /// </summary>
    public class StartState : IXNAGameState
    {
        # region Debug Tools
        /// <summary>
        /// Scratch coordinates changed from the keyboard and printed to the console; nothing else
        /// in this class reads them.
        /// </summary>
        public static float DebugX = 0;
        public static float DebugY = 0;

        public void UpdateDebugCoords()
        {
            bool bDisplayDebug = false;

            if (XNAGame.Global.Input.KeyPressCode(Keys.LeftAlt) > 0)
            {
                if (XNAGame.Global.Input.KeyPressCode(Keys.I) > 0)
                {
                    bDisplayDebug = true;
                    --DebugY;
                }

                if (XNAGame.Global.Input.KeyPressCode(Keys.M) > 0)
                {
                    bDisplayDebug = true;
                    ++DebugY;
                }

                if (XNAGame.Global.Input.KeyPressCode(Keys.J) > 0)
                {
                    bDisplayDebug = true;
                    --DebugX;
                }

                if (XNAGame.Global.Input.KeyPressCode(Keys.K) > 0)
                {
                    bDisplayDebug = true;
                    ++DebugX;
                }

                if (bDisplayDebug)
                {
                    Console.WriteLine("Debug coords (" + DebugX + "," + DebugY + ")");
                }
            }
        }
        #endregion

        private XNASprite m_Background;
        XNAEngine.XNAObjects.XNAString m_xnastringHighScore;
        
        Simulation m_simulation;
        IXNAScene m_scene;

        XNASprite m_spriteCursor;

        /// <summary>
        /// Static, so shared across instances: MaxScore gates the high-score line in Enter, and
        /// MusicEnabled picks the music button shown and whether the intro cue plays or pauses.
        /// </summary>
        public static float MaxScore = 0;
        public static bool MusicEnabled = true;

        UI m_UI = new UI();

        UI.ButtonShaky m_buttonStart = null;
        UI.ButtonShaky m_buttonFullscreen = null;
        UI.ButtonShaky m_buttonWindowed = null;
        UI.Button m_buttonExit = null;
        UI.ButtonShaky m_buttonCredits = null;
        UI.ButtonShaky m_buttonHelp = null;
        UI.ButtonShaky m_buttonMusicOn = null;
        UI.ButtonShaky m_buttonMusicOff = null;

        Cue m_cueIntro;

        public StartState()
        {
            // The scene graph is installed globally and handed to the new Simulation, so both work
            // on the same graph.
            m_scene = new XNAEngine.XNAScene.XNABasicScene.XNABasicSceneGraph();
            XNAGame.Global.SetSceneGraph(m_scene);

            m_simulation = new Simulation();
            m_simulation.SetSceneGraph(m_scene);

            // Shaders are registered by name; objects look them up with SetShader, for example
            // PlasmaBoltShader for bolts, BasicShaderCCW for guns and AlphaShaderBlend for smoke,
            // so those strings must match the names here.
            XNAShaderManager.AddShader(new XNAShader("Resources/Shaders/BasicShader"), "BasicShader");
            XNAShaderManager.AddShader(new XNAShader("Resources/Shaders/BasicShaderCCW"), "BasicShaderCCW");
            XNAShaderManager.AddShader(new XNAShader("Resources/Shaders/BasicTerrainShader"), "BasicTerrainShader");
            XNAShaderManager.AddShader(new XNAShader("Resources/Shaders/PlasmaBoltShader"), "PlasmaBoltShader");
            XNAShaderManager.AddShader(new XNAShader("Resources/Shaders/SkyBox"), "SkyBox");
            XNAShaderManager.AddShader(new XNAShader("Resources/Shaders/DustShader"), "DustShader");
            XNAShaderManager.AddShader(new XNAShader("Resources/Shaders/AlphaShader"), "AlphaShader");
            XNAShaderManager.AddShader(new XNAShader("Resources/Shaders/BeamShader"), "BeamShader");
            XNAShaderManager.AddShader(new XNAShader("Resources/Shaders/AlphaShaderBlend"), "AlphaShaderBlend");

            m_spriteCursor = new XNASprite("Resources/Cursor");
            m_spriteCursor.LayerDepth = 0;

            m_Background = new XNASprite("Resources/StartBackground");

            m_xnastringHighScore = new XNAEngine.XNAObjects.XNAString("",
                                                                      "Resources/Fonts/Arial",
                                                                      new Vector2(300, 400), 0,
                                                                      Color.White);
            #region Add UI Elements
            m_buttonStart = new UI.ButtonShaky(new Rectangle(600, 180, 200, 100),
                new XNASprite("Resources/UI/ButtonStartOn"),
                new XNASprite("Resources/UI/ButtonStart"),
                new XNASprite("Resources/UI/ButtonStartOn"), 10);

            m_buttonExit = new UI.Button(new Rectangle(650, 372, 100, 50),
                new XNASprite("Resources/UI/ButtonExitOn"),
                new XNASprite("Resources/UI/ButtonExit"),
                new XNASprite("Resources/UI/ButtonExitOn"));

            // Fullscreen and Windowed share one rectangle, as do MusicOn and MusicOff below; only
            // one of each pair is added to the UI at a time, chosen from the current setting.
            m_buttonFullscreen = new UI.ButtonShaky(new Rectangle(539, 280, 200, 50),
                new XNASprite("Resources/UI/FullscreenBr"),
                new XNASprite("Resources/UI/Fullscreen"),
                new XNASprite("Resources/UI/FullscreenBr"), 10);

            m_buttonWindowed = new UI.ButtonShaky(new Rectangle(539, 280, 200, 50),
                new XNASprite("Resources/UI/WindowedBr"),
                new XNASprite("Resources/UI/Windowed"),
                new XNASprite("Resources/UI/WindowedBr"), 10);

            m_buttonCredits = new UI.ButtonShaky(new Rectangle(205, 541, 100, 50), 
                new XNASprite("Resources/UI/CreditsBr"), 
                new XNASprite("Resources/UI/Credits"), 
                new XNASprite("Resources/UI/CreditsBr"), 10);

            m_buttonHelp = new UI.ButtonShaky(new Rectangle(85, 445, 100, 50),
                new XNASprite("Resources/UI/HelpBr"),
                new XNASprite("Resources/UI/Help"),
                new XNASprite("Resources/UI/HelpBr"), 10);

            m_buttonMusicOn = new UI.ButtonShaky(new Rectangle(88, 491, 200, 50),
                new XNASprite("Resources/UI/MusicOn"),
                new XNASprite("Resources/UI/MusicOn"),
                new XNASprite("Resources/UI/MusicOnBr"), 10);

            m_buttonMusicOff = new UI.ButtonShaky(new Rectangle(88, 491, 200, 50),
                new XNASprite("Resources/UI/MusicOff"),
                new XNASprite("Resources/UI/MusicOff"),
                new XNASprite("Resources/UI/MusicOffBr"), 10);
            #endregion
        }

        public void Enter()
        {
            // The high-score text starts empty, so nothing shows until a positive MaxScore has
            // been recorded.
            if (MaxScore > 0)
            {
                m_xnastringHighScore.SetString("High score of the Day " + MaxScore.ToString(), Color.Yellow);
            }

            XNAGame.Global.Add(m_Background);
            XNAGame.Global.Add(m_xnastringHighScore);

            XNAInput.RecenterMouse = false;

            m_UI.AddElement(m_buttonStart);
            m_UI.AddElement(m_buttonExit);
            m_UI.AddElement(m_buttonCredits);
            m_UI.AddElement(m_buttonHelp);

            // Which toggle is added depends on the live window mode and music flag; Exit removes
            // by the same tests, so these must still match the buttons actually present when Exit
            // runs.
            if (Demo.Game.Graphics.IsFullScreen)
            {
                m_UI.AddElement(m_buttonWindowed);
            }
            else
            {
                m_UI.AddElement(m_buttonFullscreen);
            }

            if (MusicEnabled)
            {
                m_UI.AddElement(m_buttonMusicOff);
            }
            else
            {
                m_UI.AddElement(m_buttonMusicOn);
            }

            // A cue is created only when none exists; Exit clears it, so every Enter after an Exit
            // starts the intro afresh.
            if (m_cueIntro == null)
            {
                m_cueIntro = XNASound.Global.Play("Intro");
            }

            XNAGame.Global.Add(m_spriteCursor);
        }

        public void Update(GameTime gametime)
        {
            // Keeps the intro cue in step with MusicEnabled: a paused cue resumes once music is
            // enabled, and a playing one is paused when music is disabled. With no cue both checks
            // do nothing.
            if (m_cueIntro?.IsPaused == true)
            {
                if (MusicEnabled)
                {
                    m_cueIntro.Resume();
                }
            }
            else
            {
                if (!MusicEnabled)
                {
                    m_cueIntro?.Pause();
                }
            }

            XNAInput.RecenterMouse = false;

            UpdateDebugCoords();

            m_UI.Update();

            // The background is stretched to the active camera's viewport every frame, so it
            // follows changes of window mode.
            m_Background.SetRect(new Rectangle(0, 0, XNACameraManager.ActiveCamera.Viewport.Width, XNACameraManager.ActiveCamera.Viewport.Height));
            Point pCursor = XNAGame.Global.Input.MousePosition;
            float fSize = 30;
            // The cursor is a 30-pixel square centred on the mouse: a mouse at (400, 300) gives
            // the rectangle (385, 285, 30, 30).
            m_spriteCursor.SetRect(new Rectangle((int)(pCursor.X - (fSize / 2)), (int)(pCursor.Y - (fSize / 2)), (int)fSize, (int)fSize));

            if (m_buttonHelp.Pushed)
            {
                XNAGame.Global.PushState(new MessageState("HELP\n\n" +
                                                          "W - Moves your hovertank forward\n" +
                                                          "A - Turns your hovertank left\n" +
                                                          "D - Turns your hovertank right\n" +
                                                          "S - Reverses your hovertank\n" +
                                                          "Spacebar - Toggles Tactical/Hovertank\n" +
                                                          "Left Mouse Button (Hovertank) - Fire\n" +
                                                          "Left Mouse Button (Tactical) - Select\n" +
                                                          "Right Mouse Button (Tactical) - Move to\n" +
                                                          "Ctrl-<Num> (Tactical) - Forms group\n" +
                                                          "U - Upgrade (Near base or power station)"));
            }

            if (m_buttonCredits.Pushed)
            {
                XNAGame.Global.PushState(new MessageState("CREDITS\n\n" +
                                                          "Design, Programming\n" +
                                                          "Sam T. Porter\n\n" +
                                                          "Music\n" +
                                                          "Golgotha\n\n" +
                                                          "v0.40 with Music Pack"));
            }

            // Starting a game by button or Enter key clears score, credits and crystals before the
            // play state is pushed.
            if ((m_buttonStart.Pushed) || (XNAGame.Global.Input.KeyClicked(Keys.Enter)))
            {
                PlayerData.Singleton.Reset();
                XNAGame.Global.PushState(new PlayState());
            }

            if (m_buttonExit.Pushed)
            {
                // Popping this state is the way out of the title screen.
                XNAGame.Global.PopState();
            }

            if (m_buttonFullscreen.Pushed)
            {
                // Clearing Pushed first makes the toggle act once per click; the two buttons then
                // swap, so the one now shown offers the opposite mode.
                m_buttonFullscreen.Pushed = false;
                
                Demo.Game.Graphics.ToggleFullScreen();

                m_UI.RemoveElement(m_buttonFullscreen);
                m_UI.AddElement(m_buttonWindowed);
            }

            if (m_buttonWindowed.Pushed)
            {
                m_buttonWindowed.Pushed = false;
                
                Demo.Game.Graphics.ToggleFullScreen();

                m_UI.RemoveElement(m_buttonWindowed);
                m_UI.AddElement(m_buttonFullscreen);
            }

            if (m_buttonMusicOff.Pushed)
            {
                // The music toggles work the same way but only flip MusicEnabled, which the top of
                // Update applies to the intro cue on the next frame.
                m_buttonMusicOff.Pushed = false;

                MusicEnabled = false;

                m_UI.RemoveElement(m_buttonMusicOff);
                m_UI.AddElement(m_buttonMusicOn);
            }

            if (m_buttonMusicOn.Pushed)
            {
                m_buttonMusicOn.Pushed = false;
                
                MusicEnabled = true;

                m_UI.RemoveElement(m_buttonMusicOn);
                m_UI.AddElement(m_buttonMusicOff);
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
            // The cue is null while sound is off.
            m_cueIntro?.Stop(AudioStopOptions.AsAuthored);
            m_cueIntro = null;

            XNAGame.Global.Remove(m_spriteCursor);

            XNAGame.Global.Remove(m_xnastringHighScore);
            XNAGame.Global.Remove(m_Background);

            m_UI.RemoveElement(m_buttonStart);
            m_UI.RemoveElement(m_buttonExit);
            m_UI.RemoveElement(m_buttonCredits);
            m_UI.RemoveElement(m_buttonHelp);
            if (Demo.Game.Graphics.IsFullScreen)
            {
                m_UI.RemoveElement(m_buttonWindowed);
            }
            else
            {
                m_UI.RemoveElement(m_buttonFullscreen);
            }
            if (MusicEnabled)
            {
                m_UI.RemoveElement(m_buttonMusicOff);
            }
            else
            {
                m_UI.RemoveElement(m_buttonMusicOn);
            }
        }
    }
}
