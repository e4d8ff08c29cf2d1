/*
 * Draws a textured rectangle in screen space through the game's shared SpriteBatch, using a tint
 * colour, rotation, origin and layer depth. The texture is loaded by asset name in
 * LoadGraphicsContent, which must run before Render. The rectangle is the destination, so its size
 * scales the texture and SetRect or MoveTo decide where it appears.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using XNAEngine.XNAObjects;

namespace XNAEngine
{
    public class XNASprite : XNA2DObject
    {
        private string m_sTexture;
        /// <summary>
        /// Passed straight to SpriteBatch, where depth runs from 0 to 1; 0.5 is the default middle.
        /// </summary>
        private float m_fLayerDepth = 0.5f;
        public float LayerDepth
        {
            get { return m_fLayerDepth; }
            set { m_fLayerDepth = value; }
        }
        private Texture2D m_texture;
        /// <summary>
        /// Empty until SetRect is called, so the sprite has no on-screen area before that.
        /// </summary>
        private Rectangle m_rect;
        private float m_fRotation;
        private Color m_color;
        private Vector2 m_vOrigin;

        public XNASprite(string sTexture)
        {
            m_sTexture = sTexture;
            m_fRotation = 0.0f;
            m_color = Color.White;
        }
        public XNASprite(string sTexture, Color color, float fRotation)
        {
            m_sTexture = sTexture;
            m_fRotation = fRotation;
            m_color = color;
        }

        public void SetRect(Rectangle rect)
        {
            m_rect = rect;
        }

        public void SetColor(Color color)
        {
            m_color = color;
        }

        public void SetOrigin(Vector2 vOrigin)
        {
            m_vOrigin = vOrigin;
        }

        public void MoveTo(float fX, float fY)
        {
            // Centres the current rectangle on the point using integer halves. A 64 by 32
            // rectangle moved to (100,100) gets its corner at (68,84), and an odd width of 65 is
            // halved to 32.
            m_rect = new Rectangle((int)(fX - m_rect.Width / 2),
                (int)(fY - m_rect.Height / 2), m_rect.Width, m_rect.Height);
        }
        public override void LoadGraphicsContent(GraphicsDevice device, ContentManager loader)
        {
            m_texture = loader.Load<Texture2D>(m_sTexture);
        }
        public override void Render(GraphicsDevice device)
        {
            if (m_bVisible)
            {
                XNAGame.Global.SpriteBatch.Draw(m_texture, m_rect, null, m_color,
                    m_fRotation, m_vOrigin, SpriteEffects.None, m_fLayerDepth);

            }
        }
    }
}
