/*
 * Starts the game: Main creates the XNAGame and, if no suitable graphics device is found, sets
 * XNAGame.UseLaptopHack and tries once more. ActualMain loads the sound banks, hooks
 * DisplayControls to the input update event, pushes StartState and enters the game loop. The class
 * is also an empty game state and holds a free-flight camera handler.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using XNAEngine.XNACameras;
using XNAEngine.XNAObjects;
using XNAEngine.XNAScene;
using XNAEngine;

namespace StateManager
{
	class Demo : IXNAGameState
	{
        protected static XNAGame g_game;
        public static XNAGame Game { get { return(g_game); } }
        public static void Main()
        {
            try
            {
                Console.WriteLine("Trying to run using default settings");
                g_game = new XNAGame();
                // g_game must be assigned before ActualMain runs, because ActualMain reads it
                // through the Game property.
                ActualMain();
            }
            catch (NoSuitableGraphicsDeviceException)
            {
                Console.WriteLine("Failed, trying to run using laptop settings");
                XNAGame.UseLaptopHack = true;
                g_game = new XNAGame();
                ActualMain();
            }
        }

        public static void ActualMain()
        {
            
            // The XNASound instance is not kept in a variable here.
            new XNASound("Resources/Sounds/XACT.xgs", "Resources/Sounds/Wave Bank.xwb", "Resources/Sounds/Sound Bank.xsb");

            Game.Input.OnUpdate += DisplayControls;
            Game.PushState(new StartState());
            Game.Run();
            
        }

        /// <summary>
        /// Each setting is flipped in place on a key click, so a second click restores it.
        /// </summary>
        public static void DisplayControls()
        {
            if (Game.Input.KeyClicked(Keys.F11))
                Game.Wireframe = !Game.Wireframe;

            if (Game.Input.KeyClicked(Keys.F10))
                Game.HackForMySlowPS_1_3Laptop = !Game.HackForMySlowPS_1_3Laptop;

            if (Game.Input.KeyClicked(Keys.F1))
                XNASound.Enable = !XNASound.Enable;
        }

        /// <summary>
        /// Mouse movement rotates the camera by 0.01 per unit on each axis. WASD moves 0.3 per
        /// call, or 3.0 while left shift is held. Space and C move vertically by 0.3 and ignore
        /// shift, and Q and E roll by 0.03. Key 1 pushes a new PlayState.
        /// </summary>
        public static void CameraControls()
        {
            Vector3 MouseMovement = Game.Input.MouseMoved;

            XNACameraManager.ActiveCamera.Rotate(Vector3.UnitX, MouseMovement.Y * 0.01f);
            XNACameraManager.ActiveCamera.Rotate(Vector3.UnitY, MouseMovement.X * 0.01f);

            float fSpeed = 1.0f;
            if (Game.Input.Keys.Contains(Keys.LeftShift))
            {
                fSpeed = 10.0f;
            }
            else
            {
                fSpeed = 1.0f;
            }

            if (Game.Input.Keys.Contains(Keys.W))
            {
                XNACameraManager.ActiveCamera.Translate(new Vector3(0, 0, -.3f * fSpeed));
            }
            if (Game.Input.Keys.Contains(Keys.S))
            {
                XNACameraManager.ActiveCamera.Translate(new Vector3(0, 0, .3f * fSpeed));
            }
            if (Game.Input.Keys.Contains(Keys.A))
            {
                XNACameraManager.ActiveCamera.Translate(new Vector3(-.3f * fSpeed, 0, 0));
            }
            if (Game.Input.Keys.Contains(Keys.D))
            {
                XNACameraManager.ActiveCamera.Translate(new Vector3(.3f * fSpeed, 0, 0));
            }
            if (Game.Input.Keys.Contains(Keys.Space))
            {
                XNACameraManager.ActiveCamera.Translate(new Vector3(0, .3f, 0));
            }
            if (Game.Input.Keys.Contains(Keys.C))
            {
                XNACameraManager.ActiveCamera.Translate(new Vector3(0, -.3f, 0));
            }
            if (Game.Input.Keys.Contains(Keys.Q))
            {
                XNACameraManager.ActiveCamera.Rotate(new Vector3(0, 0, 1), 1 * .03f);
            }
            if (Game.Input.Keys.Contains(Keys.E))
            {
                XNACameraManager.ActiveCamera.Rotate(new Vector3(0, 0, 1), -1 * .03f);
            }
            if (Game.Input.KeyClicked(Keys.D1))
            {
                Game.PushState(new PlayState());
            }
        }

        #region IXNAGameState Members

        /// <summary>
        /// Enter and Exit forward to Resume and Pause, which are empty, as is Update.
        /// </summary>
        public void Enter()
        {
            Resume();
        }

        public void Pause()
        {
            
        }

        public void Update(GameTime gametime)
        {

        }

        public void Resume()
        {
            
        }

        public void Exit()
        {
            Pause();
        }

        #endregion
    }
}
