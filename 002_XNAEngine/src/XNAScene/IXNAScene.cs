/*
 * Contract for a scene. AddObject returns a scene node for the object, and RemoveObject takes that
 * node rather than the object itself.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using XNAEngine.XNAObjects;

namespace XNAEngine.XNAScene
{
    public interface IXNAScene
    {
        void LoadGraphicsContent(GraphicsDevice device, ContentManager loader);
        IXNASceneNode AddObject(XNAObject obj);
        void RemoveObject(IXNASceneNode node);
        void Update();
        void Draw(GraphicsDevice device);
        void Clear();
    }
}
