/*
 * Draws a text label in screen space through the game's shared SpriteBatch. The font is loaded by
 * asset name in LoadGraphicsContent, which must run before Render because Render measures with it.
 * Half the measured string size is used as the origin, so Position marks the text's centre and
 * rotation pivots about it. Text is drawn at scale 1 and layer depth 0.5.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using XNAEngine;
using XNAEngine.XNACameras;

namespace XNAEngine.XNAObjects
{
    public class XNAString : XNA2DObject
    {
        #region Declarations
        private string m_sDisplay;
        private string m_sFont;
        private SpriteFont m_spritefont;
        public Vector2 Position;
        public Color ForeColor;
        private float m_fRotation;

        #endregion
        #region Properties

        public string Text
        {
            set { m_sDisplay = value; }
            get { return m_sDisplay; }
        }

        #endregion
        public XNAString(string sDisplay, string sFont, Vector2 vPos, float fRotation, Color color)
        {
            m_sDisplay = sDisplay;
            m_sFont = sFont;

            ForeColor = color;
            Position = vPos;
            m_fRotation = fRotation;
        }

        public override void LoadGraphicsContent(GraphicsDevice device, ContentManager loader)
        {
            
            m_spritefont = loader.Load<SpriteFont>(m_sFont);
           
        }
        public override void Render(GraphicsDevice device)
        {
            if (m_bVisible)
            {
                // The offset is recomputed every draw, so changing the text through Text or
                // SetString keeps the label centred.
                Vector2 vCenter = m_spritefont.MeasureString(m_sDisplay) / 2.0f;
                XNAGame.Global.SpriteBatch.DrawString(m_spritefont, m_sDisplay, Position, ForeColor, m_fRotation, vCenter, 1.0f, SpriteEffects.None, 0.5f);
                
            }
        }
        // Allows changes
        public void SetString(string s, Color color)
        {
            // Changes the text and colour together; the font stays loaded.
            m_sDisplay = s;
            ForeColor = color;
        }
    }
}
