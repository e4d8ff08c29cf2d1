using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using XNAEngine.XNACameras;
using XNAEngine.XNAScene;
using XNAEngine.XNAShaders;

namespace XNAEngine
{
    /// <summary>
    /// The game: a stack of states of which only the top one updates, a scene drawn in 3D and a
    /// list of 2D objects drawn over it.
    /// </summary>
    public class XNAGame : Game
    {
        public static XNAGame Global = null;
        /// <summary>
        /// Read when a game is constructed: its laptop hack starts on.
        /// </summary>
        public static bool UseLaptopHack = false;

        public GraphicsDeviceManager Graphics;
        public XNAInput Input;
        public SpriteBatch SpriteBatch;
        public bool Wireframe = false;
        public bool HackForMySlowPS_1_3Laptop = false;

        private Stack<IXNAGameState> m_states = new Stack<IXNAGameState>();
        private List<XNA2DObject> m_2DObjects = new List<XNA2DObject>();
        private IXNAScene m_scene;
        // Set once the device exists; objects added after that load at once.
        private bool m_bLoaded = false;

        public XNAGame()
        {
            Global = this;
            Graphics = new GraphicsDeviceManager(this);
            HackForMySlowPS_1_3Laptop = UseLaptopHack;

            // States and input read the active camera from the start.
            Viewport viewport = new Viewport();
            viewport.Width = Graphics.PreferredBackBufferWidth;
            viewport.Height = Graphics.PreferredBackBufferHeight;
            XNACameraManager.AddCamera(new XNACamera(viewport), "default");
            XNACameraManager.SetActiveCamera("default");

            Input = new XNAInput(this);
            Components.Add(Input);
        }

        #region States
        public void PushState(IXNAGameState state)
        {
            if (m_states.Count > 0)
                m_states.Peek().Pause();
            m_states.Push(state);
            state.Enter();
        }

        /// <summary>
        /// The game ends when the last state is popped.
        /// </summary>
        public void PopState()
        {
            m_states.Pop().Exit();
            if (m_states.Count > 0)
                m_states.Peek().Resume();
            else
                Exit();
        }
        #endregion

        #region 2D objects and scene
        public void Add(XNA2DObject obj)
        {
            m_2DObjects.Add(obj);
            if (m_bLoaded)
                obj.LoadGraphicsContent(Graphics.GraphicsDevice, Content);
        }

        public void Remove(XNA2DObject obj)
        {
            m_2DObjects.Remove(obj);
        }

        public void Remove2D()
        {
            m_2DObjects.Clear();
        }

        public void SetSceneGraph(IXNAScene scene)
        {
            m_scene = scene;
            if (m_bLoaded)
                m_scene.LoadGraphicsContent(Graphics.GraphicsDevice, Content);
        }
        #endregion

        protected override void LoadGraphicsContent(bool loadAllContent)
        {
            if (loadAllContent)
            {
                GraphicsDevice device = Graphics.GraphicsDevice;
                SpriteBatch = new SpriteBatch(device);
                XNAShaderManager.LoadGraphicsContent(device, Content);
                if (m_scene != null)
                    m_scene.LoadGraphicsContent(device, Content);
                foreach (XNA2DObject obj in m_2DObjects)
                    obj.LoadGraphicsContent(device, Content);
                m_bLoaded = true;
            }
            base.LoadGraphicsContent(loadAllContent);
        }

        protected override void Update(GameTime gameTime)
        {
            // Components first, so the input is fresh when the state reads it.
            base.Update(gameTime);
            XNASound.Global.Update();

            if (m_states.Count > 0)
                m_states.Peek().Update(gameTime);

            if (m_scene != null)
                m_scene.Update();
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice device = Graphics.GraphicsDevice;
            device.Clear(Color.Black);

            if (m_scene != null)
                m_scene.Draw(device);

            SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.BackToFront, SaveStateMode.SaveState);
            foreach (XNA2DObject obj in m_2DObjects)
                obj.Render(device);
            SpriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
