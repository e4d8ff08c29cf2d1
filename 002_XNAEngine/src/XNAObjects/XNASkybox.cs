using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using XNAEngine.XNACameras;
using XNAEngine.XNAObjects.XNAObjectComponents;

namespace XNAEngine.XNAObjects
{
    /// <summary>
    /// A cube around the camera, one texture a face, read by position: +Y, -Y, -X, +X, +Z, -Z.
    /// </summary>
    public class XNASkybox : XNAObject, IXNALoadable, IXNARenderable, IXNAHasMaterial
    {
        // Each face's centre direction and the two axes it spans.
        private static readonly Vector3[][] m_faces = {
            new Vector3[] { Vector3.UnitY, Vector3.UnitX, Vector3.UnitZ },
            new Vector3[] { -Vector3.UnitY, Vector3.UnitX, -Vector3.UnitZ },
            new Vector3[] { -Vector3.UnitX, Vector3.UnitZ, Vector3.UnitY },
            new Vector3[] { Vector3.UnitX, -Vector3.UnitZ, Vector3.UnitY },
            new Vector3[] { Vector3.UnitZ, -Vector3.UnitX, Vector3.UnitY },
            new Vector3[] { -Vector3.UnitZ, Vector3.UnitX, Vector3.UnitY } };

        /// <summary>
        /// Needs at least six names, read by index in the face order above.
        /// </summary>
        private string[] m_sTextures;
        private Texture2D[] m_textures = new Texture2D[6];
        private VertexBuffer m_vertexbuffer;
        private VertexDeclaration m_declaration;

        public XNASkybox(string[] sTextures)
        {
            m_sTextures = sTextures;
        }

        public void LoadGraphicsContent(GraphicsDevice device, ContentManager loader)
        {
            // 24 vertices: 4 corners for each of 6 faces. Every axis is a unit vector, so the cube
            // spans ±1 around Position, and the top face lies at y = 1.
            VertexPositionColorTexture[] vertices = new VertexPositionColorTexture[24];
            for (int i = 0; i < 6; i++)
            {
                m_textures[i] = loader.Load<Texture2D>(m_sTextures[i]);
                Vector3 vCentre = m_faces[i][0], vU = m_faces[i][1], vV = m_faces[i][2];
                // Corners go -u-v, +u-v, -u+v, +u+v, the order a two-triangle strip needs. Texture
                // v is 1 on the -v edge, so the image top lies along +v.
                vertices[i * 4 + 0] = new VertexPositionColorTexture(vCentre - vU - vV, Color.White, new Vector2(0, 1));
                vertices[i * 4 + 1] = new VertexPositionColorTexture(vCentre + vU - vV, Color.White, new Vector2(1, 1));
                vertices[i * 4 + 2] = new VertexPositionColorTexture(vCentre - vU + vV, Color.White, new Vector2(0, 0));
                vertices[i * 4 + 3] = new VertexPositionColorTexture(vCentre + vU + vV, Color.White, new Vector2(1, 0));
            }
            m_vertexbuffer = new VertexBuffer(device, typeof(VertexPositionColorTexture), vertices.Length,
                ResourceUsage.WriteOnly, ResourceManagementMode.Automatic);
            m_vertexbuffer.SetData(vertices);
            // Reloading disposes the previous declaration before replacing it.
            if (m_declaration != null) m_declaration.Dispose();
            m_declaration = new VertexDeclaration(device, VertexPositionColorTexture.VertexElements);
        }

        public void SetAmbientLightColor(Vector3 color)
        {
        }

        /// <summary>
        /// Follows the camera, so the sky never comes nearer.
        /// </summary>
        public void SetMaterialProperties()
        {
            // Needs an active camera; with none, this throws.
            Position = XNACameraManager.ActiveCamera.Position;
        }

        public void Render(GraphicsDevice device)
        {
            device.Vertices[0].SetSource(m_vertexbuffer, 0, VertexPositionColorTexture.SizeInBytes);
            device.VertexDeclaration = m_declaration;
            for (int i = 0; i < 6; i++)
            {
                // Within an effect pass a changed parameter reaches the device only after
                // CommitChanges, so each face's texture is committed before its draw.
                m_shader.Effect.Parameters["Texture"].SetValue(m_textures[i]);
                m_shader.Effect.CommitChanges();
                // Face i starts at vertex i × 4, so face 3 (+X) starts at vertex 12.
                device.DrawPrimitives(PrimitiveType.TriangleStrip, i * 4, 2);
            }
        }
    }
}
