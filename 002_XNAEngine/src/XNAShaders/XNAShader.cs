using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using XNAEngine.XNACameras;
using XNAEngine.XNAObjects;

namespace XNAEngine.XNAShaders
{
    /// <summary>
    /// An effect loaded from an asset, fed an object's matrices before it draws.
    /// </summary>
    public class XNAShader
    {
        private string m_sAsset;
        private Effect m_effect;

        public Effect Effect
        {
            get { return m_effect; }
        }

        public XNAShader(string sAsset)
        {
            m_sAsset = sAsset;
        }

        public void LoadGraphicsContent(GraphicsDevice device, ContentManager loader)
        {
            m_effect = loader.Load<Effect>(m_sAsset);
        }

        /// <summary>
        /// World from the object's scaling, rotation and position; view and projection from the
        /// active camera.
        /// </summary>
        public void SetParameters(XNAObject obj)
        {
            Matrix world = Matrix.CreateScale(obj.Scaling) *
                Matrix.CreateFromQuaternion(obj.Rotation) *
                Matrix.CreateTranslation(obj.Position);
            XNACamera camera = XNACameraManager.ActiveCamera;

            m_effect.Parameters["World"].SetValue(world);
            m_effect.Parameters["View"].SetValue(camera.View);
            m_effect.Parameters["Projection"].SetValue(camera.Projection);
            m_effect.Parameters["ObjectColor"].SetValue(obj.ObjectColor);
        }
    }

    /// <summary>
    /// Shaders by name. Effects load once the device exists: those added before then load with
    /// the game's content, later ones at once.
    /// </summary>
    public class XNAShaderManager
    {
        private static Dictionary<string, XNAShader> m_shaders = new Dictionary<string, XNAShader>();
        private static GraphicsDevice m_device = null;
        private static ContentManager m_loader = null;

        /// <summary>
        /// Adding under a name already used replaces the old shader.
        /// </summary>
        public static void AddShader(XNAShader shader, string sName)
        {
            m_shaders[sName] = shader;
            if (m_device != null)
                shader.LoadGraphicsContent(m_device, m_loader);
        }

        /// <summary>
        /// Null for a name never added.
        /// </summary>
        public static XNAShader GetShader(string sName)
        {
            XNAShader shader;
            m_shaders.TryGetValue(sName, out shader);
            return shader;
        }

        public static void LoadGraphicsContent(GraphicsDevice device, ContentManager loader)
        {
            m_device = device;
            m_loader = loader;
            foreach (XNAShader shader in m_shaders.Values)
                shader.LoadGraphicsContent(device, loader);
        }
    }
}
