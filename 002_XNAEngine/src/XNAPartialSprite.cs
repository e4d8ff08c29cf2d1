using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace XNAEngine
{
    /// <summary>
    /// Draws a source rectangle of its texture into a destination rectangle, e.g. a bar that shows
    /// only part of its full length.
    /// </summary>
    public class XNAPartialSprite : XNA2DObject
    {
        private string m_sTexture;
        private Texture2D m_texture;
        private Rectangle m_rectSource;
        private Rectangle m_rectDestination;

        public XNAPartialSprite(string sTexture)
        {
            m_sTexture = sTexture;
        }

        public void SetRect(Rectangle rectSource, Rectangle rectDestination)
        {
            m_rectSource = rectSource;
            m_rectDestination = rectDestination;
        }

        public override void LoadGraphicsContent(GraphicsDevice device, ContentManager loader)
        {
            m_texture = loader.Load<Texture2D>(m_sTexture);
        }

        public override void Render(GraphicsDevice device)
        {
            if (m_bVisible)
            {
                XNAGame.Global.SpriteBatch.Draw(m_texture, m_rectDestination, m_rectSource, Color.White);
            }
        }
    }
}
