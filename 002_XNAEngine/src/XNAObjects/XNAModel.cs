using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using XNAEngine.XNAObjects.XNAObjectComponents;

namespace XNAEngine.XNAObjects
{
    /// <summary>
    /// A model asset drawn mesh by mesh through the object's shader.
    /// </summary>
    public class XNAModel : XNAObject, IXNALoadable, IXNARenderable
    {
        private string m_sAsset;
        private Model m_model;

        public XNAModel(string sAsset)
        {
            m_sAsset = sAsset;
        }

        public void LoadGraphicsContent(GraphicsDevice device, ContentManager loader)
        {
            m_model = loader.Load<Model>(m_sAsset);
        }

        /// <summary>
        /// Must follow LoadGraphicsContent, because before it m_model is null.
        /// </summary>
        public void Render(GraphicsDevice device)
        {
            foreach (ModelMesh mesh in m_model.Meshes)
            {
                // All parts of a mesh share this index buffer, so it is set once per mesh.
                device.Indices = mesh.IndexBuffer;
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    // Stream offset, stride and declaration are set per part, since parts of one
                    // mesh can use different vertex layouts.
                    device.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                    device.VertexDeclaration = part.VertexDeclaration;
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0,
                        part.NumVertices, part.StartIndex, part.PrimitiveCount);
                }
            }
        }
    }
}
