/*
 * Abstract base for screen-space items that load their content from a ContentManager and then draw
 * themselves; the shared visible flag is checked by the subclasses here, which skip drawing when
 * it is false.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace XNAEngine
{
    public abstract class XNA2DObject
    {
        protected bool m_bVisible = true;

        public bool Visible
        {
            get { return m_bVisible; }
            set { m_bVisible = value; }
        }

        protected XNA2DObject()
        {
        }

        public abstract void LoadGraphicsContent(GraphicsDevice device, ContentManager loader);
        public abstract void Render(GraphicsDevice device);
    }
}
