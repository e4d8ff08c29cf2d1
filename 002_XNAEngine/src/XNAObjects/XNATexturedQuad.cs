using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using XNAEngine.XNAObjects.XNAObjectComponents;

namespace XNAEngine.XNAObjects
{
    /// <summary>
    /// A textured quad through four corners, drawn as a strip: the first two corners make one end
    /// and the last two the other.
    /// </summary>
    public class XNATexturedQuad : XNAObject, IXNALoadable, IXNARenderable, IXNAHasMaterial
    {
        private string m_sTexture;
        private Texture2D m_texture;
        private VertexPositionColorTexture[] m_vertices;
        private VertexBuffer m_vertexbuffer;
        private VertexDeclaration m_declaration;

        public XNATexturedQuad(string sTexture, Vector3 v0, Vector3 v1, Vector3 v2, Vector3 v3)
        {
            m_sTexture = sTexture;
            m_vertices = new VertexPositionColorTexture[] {
                new VertexPositionColorTexture(v0, Color.White, new Vector2(0, 0)),
                new VertexPositionColorTexture(v1, Color.White, new Vector2(1, 0)),
                new VertexPositionColorTexture(v2, Color.White, new Vector2(0, 1)),
                new VertexPositionColorTexture(v3, Color.White, new Vector2(1, 1)) };
        }

        public void LoadGraphicsContent(GraphicsDevice device, ContentManager loader)
        {
            m_texture = loader.Load<Texture2D>(m_sTexture);
            m_vertexbuffer = new VertexBuffer(device, typeof(VertexPositionColorTexture), m_vertices.Length,
                ResourceUsage.WriteOnly, ResourceManagementMode.Automatic);
            m_vertexbuffer.SetData(m_vertices);
            if (m_declaration != null) m_declaration.Dispose();
            m_declaration = new VertexDeclaration(device, VertexPositionColorTexture.VertexElements);
        }

        public void SetAmbientLightColor(Vector3 color)
        {
        }

        public void SetMaterialProperties()
        {
            if (m_shader != null)
                m_shader.Effect.Parameters["Texture"].SetValue(m_texture);
        }

        public void Render(GraphicsDevice device)
        {
            device.Vertices[0].SetSource(m_vertexbuffer, 0, VertexPositionColorTexture.SizeInBytes);
            device.VertexDeclaration = m_declaration;
            device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
        }
    }

    /// <summary>
    /// A unit quad around its position. A billboard lies in its X-Y plane, to face the camera
    /// through FaceCamera; a beam (bBillboard false) lies in its X-Z plane, X across and Z along,
    /// as XNAObject.Beam scales and turns it.
    /// </summary>
    public class XNABillboardQuad : XNATexturedQuad
    {
        public XNABillboardQuad(string sTexture)
            : this(sTexture, true)
        {
        }

        public XNABillboardQuad(string sTexture, bool bBillboard)
            : base(sTexture,
                new Vector3(-0.5f, bBillboard ? -0.5f : 0, bBillboard ? 0 : -0.5f),
                new Vector3(0.5f, bBillboard ? -0.5f : 0, bBillboard ? 0 : -0.5f),
                new Vector3(-0.5f, bBillboard ? 0.5f : 0, bBillboard ? 0 : 0.5f),
                new Vector3(0.5f, bBillboard ? 0.5f : 0, bBillboard ? 0 : 0.5f))
        {
        }
    }
}
