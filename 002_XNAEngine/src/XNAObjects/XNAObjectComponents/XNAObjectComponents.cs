/*
 * Declares optional capabilities an object component can expose: loading graphics content,
 * updating, rendering itself, rendering its children, and taking ambient light and material
 * settings. Each one extends IXNAObjectComponent, so a single component can implement several of
 * them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace XNAEngine.XNAObjects.XNAObjectComponents
{
    interface IXNAChildRenderer : IXNAObjectComponent
    {
        void RenderChildren(GraphicsDevice device);
    }

    interface IXNAHasMaterial : IXNAObjectComponent
    {
        void SetAmbientLightColor(Vector3 color);
        void SetMaterialProperties();
    }

    interface IXNALoadable : IXNAObjectComponent
    {
        void LoadGraphicsContent(GraphicsDevice device, ContentManager loader);
    }

    interface IXNARenderable : IXNAObjectComponent
    {
        void Render(GraphicsDevice device);
    }

    interface IXNAUpdateable : IXNAObjectComponent
    {
        void Update();
    }
}
