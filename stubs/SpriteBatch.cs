// Stand-in for XNA Framework 1.0's SpriteBatch: it draws nothing, and writes to standard output each
// string, and each texture (asset name and destination) at a size, that was not drawn in the frame
// before, so a person can follow the screen as text.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Xna.Framework.Graphics
{
    public class SpriteBatch : GraphicsResource
    {
        /// <summary>Where the screen is written; null writes nothing.</summary>
        public static TextWriter Output = Console.Out;
        /// <summary>Advanced by Game after each Draw.</summary>
        internal static long Frame;

        private long m_frame = -1;
        private HashSet<string> m_drawn = new HashSet<string>();
        private HashSet<string> m_drawnBefore = new HashSet<string>();
        private bool m_begun;

        public SpriteBatch(GraphicsDevice device) { GraphicsDevice = device; }

        public void Begin() { Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None); }
        public void Begin(SpriteBlendMode blendMode) { Begin(blendMode, SpriteSortMode.Deferred, SaveStateMode.None); }
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
        {
            if (m_begun) throw new InvalidOperationException("End must be called before Begin.");
            m_begun = true;
        }
        public void End()
        {
            if (!m_begun) throw new InvalidOperationException("Begin must be called before End.");
            m_begun = false;
        }

        public void Draw(Texture2D texture, Rectangle destination, Color color)
        {
            Show(texture, destination);
        }
        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
            Show(texture, new Rectangle((int)position.X, (int)position.Y, texture.Width, texture.Height));
        }
        public void Draw(Texture2D texture, Rectangle destination, Rectangle? source, Color color)
        {
            Show(texture, destination);
        }
        public void Draw(Texture2D texture, Rectangle destination, Rectangle? source, Color color, float rotation,
            Vector2 origin, SpriteEffects effects, float layerDepth)
        {
            Show(texture, destination);
        }
        public void DrawString(SpriteFont font, string text, Vector2 position, Color color)
        {
            if (string.IsNullOrWhiteSpace(text)) return;
            Show("text \"" + text + "\"", "text \"" + text + "\" at (" + (int)position.X + "," + (int)position.Y + ")");
        }
        public void DrawString(SpriteFont font, string text, Vector2 position, Color color, float rotation,
            Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            // Unlike XNA, which draws the text turned, scaled and flipped, this drops rotation,
            // scale, effects and depth and keeps only the position less the origin.
            DrawString(font, text, position - origin, color);
        }

        private void Show(Texture2D texture, Rectangle r)
        {
            if (texture == null) throw new ArgumentNullException("texture");
            string name = texture.Name ?? "texture";
            Show("sprite " + name + " " + r.Width + "x" + r.Height, "sprite " + name + " at (" + r.X + "," + r.Y + " " + r.Width + "x" + r.Height + ")");
        }

        private void Show(string key, string line)
        {
            if (!m_begun) throw new InvalidOperationException("Begin must be called before drawing.");
            if (m_frame != Frame)
            {
                HashSet<string> t = m_drawnBefore;
                m_drawnBefore = m_frame == Frame - 1 ? m_drawn : new HashSet<string>();
                m_drawn = t;
                m_drawn.Clear();
                m_frame = Frame;
            }
            if (m_drawn.Add(key) && !m_drawnBefore.Contains(key) && Output != null)
                Output.WriteLine(line);
        }
    }
}
