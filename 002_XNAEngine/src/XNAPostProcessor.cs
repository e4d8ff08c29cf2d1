/*
 * Applies a full-screen effect to a rendered frame. PreRender redirects drawing into an offscreen
 * target sized to the viewport. PostRender resolves that target, switches back to the back buffer
 * and draws the captured texture once through each pass of the effect. SetEffect must be called
 * before LoadGraphicsContent, since loading does nothing while no asset name is set.
 * LoadGraphicsContent must run before PreRender and PostRender, which use the target, batch and
 * effect it creates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace XNAEngine
{
    public class XNAPostProcessor
    {
        private string m_Asset;
        private Effect m_effect;
        private SpriteBatch m_spritebatch;
        private RenderTarget2D m_rendertarget;

        public Effect Effect
        {
            get { return m_effect; }
        }

        public void LoadGraphicsContent(GraphicsDevice device, ContentManager loader)
        {
            if (m_Asset != null)
            {
                m_effect = loader.Load<Effect>(m_Asset);
                // The target matches the viewport size when loaded, so it must be loaded again
                // after the viewport changes; the old target and batch are released first.
                if (m_rendertarget != null) m_rendertarget.Dispose();
                if (m_spritebatch != null) m_spritebatch.Dispose();
                // One mip level in the display mode's format, sized to the current viewport.
                m_rendertarget = new RenderTarget2D(device, device.Viewport.Width,
                    device.Viewport.Height, 1, device.DisplayMode.Format);
                m_spritebatch = new SpriteBatch(device);
            }
        }
        public void SetEffect(string sAsset)
        {
            m_Asset = sAsset;
        }
        public void ReloadEffect(ContentManager loader)
        {
            // Replaces only the effect; the render target and sprite batch are kept.
            m_effect = loader.Load<Effect>(m_Asset);
        }
        public void PreRender(GraphicsDevice device)
        {
            device.SetRenderTarget(0, m_rendertarget);
        }
        public void PostRender(GraphicsDevice device)
        {
            // Resolving makes the drawn image readable as a texture; clearing slot 0 returns
            // drawing to the back buffer.
            device.ResolveRenderTarget(0);
            device.SetRenderTarget(0, null);
            m_effect.Begin();
            // Immediate mode draws inside each pass, so the effect applies to the sprite.
            m_spritebatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate,
                SaveStateMode.SaveState);
            foreach (EffectPass pass in m_effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                m_spritebatch.Draw(m_rendertarget.GetTexture(), Vector2.Zero, Color.White);
                pass.End();
            }
            m_spritebatch.End();
            m_effect.End();
        }
        }
    }
