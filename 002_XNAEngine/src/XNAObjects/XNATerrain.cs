/*
 * Builds a square heightmapped terrain centred on the origin and split into a grid of patches,
 * each with its own level of detail (LOD) and GPU buffers. The constructor creates the patches,
 * links each to four neighbours with wrap-around at the grid edges, and balances their LODs.
 * LoadGraphicsContent must run next: it loads the height and colour textures, sets the
 * world-to-texel scales and builds every patch's buffers, all of which the height and colour
 * lookups and patch drawing read. Each frame, Render culls patches against the active camera
 * frustum and draws the visible ones as an interior triangle strip plus border triangles that
 * stitch to neighbour edges. GetHeightAt, GetColorAt, GetIntersection and WorldToTexture turn
 * world X/Z into texel coordinates by adding half the size and scaling.
 */
namespace XNAEngine.XNAObjects
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using XNAEngine.XNAObjects.XNAObjectComponents;

    /// <summary>
    /// Covers fSize world units on X and Z, from -fSize/2 to fSize/2, with heights from 0 up to
    /// m_fHeight taken from the green byte of the height texture.
    /// </summary>
    public class XNATerrain : XNAObject, IXNALoadable, IXNARenderable, IXNAUpdateable, IXNAObjectComponent
    {
        protected string m_sHeightMap;

        /// <summary>
        /// Indexed [x][y], where x is the texel column and y the texel row; each byte is one
        /// texel's height from 0 to 255.
        /// </summary>
        protected byte[][] m_HeightMap;

        /// <summary>
        /// Same [x][y] layout as the height map, holding the raw 32-bit texels of the main texture.
        /// </summary>
        protected uint[][] m_ColorMap;

        /// <summary>
        /// Texels per side; LoadGraphicsContent requires both textures to be square, so one number
        /// describes each.
        /// </summary>
        protected int m_iHeightMapSize;

        protected int m_iColorMapSize;

        /// <summary>
        /// World width and depth; every world-to-texel conversion adds m_fSize / 2 so the low edge
        /// maps to texel 0.
        /// </summary>
        protected float m_fSize;

        /// <summary>
        /// World height of a height-map value of 255.
        /// </summary>
        protected float m_fHeight;

        /// <summary>
        /// Indexed [i][j], where i steps along world X and j along world Z.
        /// </summary>
        protected XNAPatch[][] m_Patches;

        protected int m_iPatchesPerSide;

        protected float m_fPatchSize;

        /// <summary>
        /// Stored so patches can create buffers and draw; null until LoadGraphicsContent runs.
        /// </summary>
        private GraphicsDevice m_device;

        // One declaration serves every patch; it is made when the device is known.
        private VertexDeclaration m_declaration;

        /// <summary>
        /// Texels per world unit; zero until LoadGraphicsContent, so every height lookup before
        /// then reads texel 0 of an empty map and yields 0.
        /// </summary>
        protected float m_fWorldToHeightMap;

        /// <summary>
        /// Kept apart from the height scale because the colour texture may have a different size.
        /// </summary>
        protected float m_fWorldToColorMap;

        /// <summary>
        /// Inset 30 world units from each edge: with fSize 1000 the rectangle starts at -470 and is
        /// 940 wide and deep.
        /// </summary>
        protected Rectangle m_WorldLimits;

        public Rectangle WorldLimits
        {
            get { return m_WorldLimits; }
        }

        protected string m_sTexture;

        protected string m_sDetailTexture;

        protected string m_sDetailTexture2;

        /// <summary>
        /// Besides being loaded as a texture, m_tTexture is copied into m_ColorMap, which is where
        /// vertex colours come from.
        /// </summary>
        protected Texture2D m_tTexture;

        protected Texture2D m_tDetailTexture;

        protected Texture2D m_tDetailTexture2;

        /// <summary>
        /// Builds patches and LODs only; no GPU resources exist until LoadGraphicsContent is
        /// called.
        /// </summary>
        public XNATerrain(string sHeightMap, float fSize, float fHeight, int iPatchesPerSide, string sTexture, string sDetailTexture, string sDetailTexture2)
        {
            m_WorldLimits = new Rectangle(
                (int)(-fSize / 2 + 30),
                (int)(-fSize / 2 + 30),
                (int)(fSize - 60),
                (int)(fSize - 60));
            m_sTexture = sTexture;
            m_sDetailTexture = sDetailTexture;
            m_sDetailTexture2 = sDetailTexture2;

            m_fSize = fSize;
            m_fHeight = fHeight;
            m_sHeightMap = sHeightMap;

            // Divide into patches
            m_iPatchesPerSide = iPatchesPerSide;
            // With fSize 1000 and 8 patches per side each patch is 125 world units wide.
            m_fPatchSize = m_fSize / iPatchesPerSide;
            m_Patches = new XNAPatch[m_iPatchesPerSide][];

            Vector3 vOffset;
            for (int i = 0; i < m_iPatchesPerSide; i++)
            {
                m_Patches[i] = new XNAPatch[m_iPatchesPerSide];
                for (int j = 0; j < m_iPatchesPerSide; j++)
                {
                    // Each patch origin is its min-X, min-Z corner; i = 0 gives -fSize/2, and i =
                    // 7 of 8 gives 375 for fSize 1000.
                    vOffset = new Vector3(
                        (i * m_fPatchSize) - (m_fSize / 2),
                        0,
                        (j * m_fPatchSize) - (m_fSize / 2));
                    m_Patches[i][j] = new XNAPatch(this, vOffset);
                    // LOD 3 gives 17 vertices per side (see XNAPatch.SetLOD).
                    m_Patches[i][j].SetLOD(3);
                }
            }

            // Neighbour links wrap around, so patches on one grid edge are linked to the patches
            // on the opposite edge and LOD balancing crosses that seam.
            for (int i = 0; i < m_iPatchesPerSide; i++)
            {
                for (int j = 0; j < m_iPatchesPerSide; j++)
                {
                    int iLeft, iTop, iRight, iBottom;
                    // j moves along Z and i along X, so iLeft/iRight are the lower-Z/higher-Z
                    // neighbours and iBottom/iTop the lower-X/higher-X ones.
                    iLeft = j - 1;
                    iTop = i + 1;
                    iRight = j + 1;
                    iBottom = i - 1;
                    // Wrap example with 8 per side: j = 0 gives iLeft 7, and j = 7 gives iRight 0.
                    if (iLeft < 0)
                    {
                        iLeft = m_iPatchesPerSide - 1;
                    }

                    if (iTop > m_iPatchesPerSide - 1)
                    {
                        iTop = 0;
                    }

                    if (iRight > m_iPatchesPerSide - 1)
                    {
                        iRight = 0;
                    }

                    if (iBottom < 0)
                    {
                        iBottom = m_iPatchesPerSide - 1;
                    }

                    // Slot 0 gets the lower-Z patch, 1 the higher-X, 2 the higher-Z and 3 the
                    // lower-X, which matches the edges CreateResources stitches for each slot: row
                    // 0, last column, last row and column 0.
                    m_Patches[i][j].SetSides(m_Patches[i][iLeft], m_Patches[iTop][j], m_Patches[i][iRight], m_Patches[iBottom][j]);
                }
            }

            // Every patch is at LOD 3 here, so the first pass finds no differences and the loop
            // ends after one pass.
            BalanceLODs();
        }

        /// <summary>
        /// Out-of-grid indices are ignored, so callers can pass raw indices computed from any
        /// position.
        /// </summary>
        protected void SetLOD(int iX, int iY, int iLOD)
        {
            if (iX >= 0 && iY >= 0 && iX < m_iPatchesPerSide && iY < m_iPatchesPerSide)
            {
                m_Patches[iX][iY].SetLOD(iLOD);
            }
        }

        /// <summary>
        /// Raises the patch under the camera to LOD 4, then balances so that every neighbour pair
        /// differs by at most one LOD. Only LOD numbers change here; buffers are built from them in
        /// CreateResources, which LoadGraphicsContent calls.
        /// </summary>
        public void UpdateLODs()
        {
            Vector3 vPosition = XNACameras.XNACameraManager.ActiveCamera.Position;
            // Camera X and Z are shifted by fSize/2, as the patch origins are, and turned into patch
            // indices. Results outside the grid are dropped by SetLOD.
            int iHighDetail = (int)(((vPosition.X + m_fSize / 2) * m_iPatchesPerSide) / m_fSize);
            // The int cast truncates toward zero, so with fSize 1000 and 8 patches, X = -600 gives
            // -0.8, which becomes index 0, not -1; X = 100 gives 4.8, which becomes 4.
            int iHighDetailY = (int)(((vPosition.Z + m_fSize / 2) * m_iPatchesPerSide) / m_fSize);

            SetLOD(iHighDetail, iHighDetailY, 4);

            BalanceLODs();
        }

        /// <summary>
        /// Repeats full passes until one makes no change. AdjustLODs only ever raises LODs, and
        /// never above the highest LOD present, so the loop ends. Because neighbour links are
        /// mutual, a pass with no change means every adjacent pair differs by at most one.
        /// </summary>
        protected void BalanceLODs()
        {
            int iLODChanges;

            do
            {
                iLODChanges = 0;
                for (int i = 0; i < m_iPatchesPerSide; i++)
                {
                    for (int j = 0; j < m_iPatchesPerSide; j++)
                    {
                        iLODChanges += m_Patches[i][j].AdjustLODs();
                    }
                }
            }
            while (iLODChanges != 0);
        }

        /// <summary>
        /// Floors to the texel containing the point, without clamping: with scale 0.5 and fSize
        /// 1000, fX = -499 gives 0.5, which becomes texel 0, and points off the map give indices
        /// outside the map.
        /// </summary>
        public Point WorldToTexture(float fX, float fY)
        {
            float fHeightMapPosX = (fX + m_fSize / 2) * m_fWorldToHeightMap;
            float fHeightMapPosY = (fY + m_fSize / 2) * m_fWorldToHeightMap;

            int iHeightMapX = (int)Math.Floor(fHeightMapPosX);
            int iHeightMapY = (int)Math.Floor(fHeightMapPosY);

            return new Point(iHeightMapX, iHeightMapY);
        }

        /// <summary>
        /// Returns the texel's low corner in world space, with Y fixed at 0; texel 0 maps to
        /// -fSize/2. Needs the scale set by LoadGraphicsContent, since it divides by it.
        /// </summary>
        public Vector3 TextureToWorld(int iX, int iY)
        {
            float fWorldX = (float)iX / m_fWorldToHeightMap - m_fSize / 2;
            float fWorldZ = (float)iY / m_fWorldToHeightMap - m_fSize / 2;

            return new Vector3(fWorldX, 0, fWorldZ);    
        }

        public Vector3 TextureToWorld(Point p)
        {
            return TextureToWorld(p.X, p.Y);
        }

        /// <summary>
        /// Marches along the ray in height-map space and returns the first sampled point under the
        /// terrain, or a vector of NaN if none is found. fDist is reduced by fStep on each step, so
        /// fStep must be positive for the loop to end without a hit.
        /// </summary>
        public Vector3 GetIntersection(Ray ray, float fDist, float fStep)
        {
            // Trace: fDist 10 with scale 0.5 gives ceil(5) = 5, so fDist becomes 50.
            fDist *= (float)Math.Ceiling(fDist * m_fWorldToHeightMap); // Extend to maximum backlits length in texture distance - values must be integers for the line traverse to work

            // Current position along the ray
            float fOldX = (ray.Position.X + m_fSize / 2) * m_fWorldToHeightMap;
            float fOldZ = (ray.Position.Z + m_fSize / 2) * m_fWorldToHeightMap;
            // Height is expressed in 0..255 height-map units so it compares directly with the
            // stored bytes.
            float fOldY = ray.Position.Y * 255 / m_fHeight;

            // How much the position get's incremented everytime
            Vector3 vOffset =
                new Vector3(
                    ray.Direction.X * m_fWorldToHeightMap,
                    ray.Direction.Y * 255 / m_fHeight,
                    ray.Direction.Z * m_fWorldToHeightMap);
            // After normalising, each step moves one unit of length in this mixed texel/height
            // space; fStep affects only how many steps are taken, not how far each one goes.
            vOffset.Normalize();

            // NaN marks the no-hit result; callers can test any component with float.IsNaN.
            Vector3 vResult = new Vector3(float.NaN);

            while (fDist > 0)
            {
                // Samples at the floored position, as GetHeightAt does. Samples outside the map
                // read as 0, so off-map the ray only counts as hitting once it is below height 0.
                if (GetHeightmapValue((int)(System.Math.Floor(fOldX)), (int)(System.Math.Floor(fOldZ))) > fOldY)
                {
                    // The hit is converted back to world X/Z; Y is scaled by m_fHeight / 255 and,
                    // unlike GetHeightAt, has no Position.Y added.
                    vResult.X = fOldX / m_fWorldToHeightMap - m_fSize / 2;
                    vResult.Z = fOldZ / m_fWorldToHeightMap - m_fSize / 2;
                    vResult.Y = fOldY * m_fHeight / 255;

                    break;
                }

                // Moves one normalised step along the ray.
                fOldX += vOffset.X;
                fOldY += vOffset.Y;
                fOldZ += vOffset.Z;
                fDist -= fStep;
            }

            return vResult;
        }

        /// <summary>
        /// Bilinearly interpolates the four texels around the point, scales the result to world
        /// height and adds Position.Y.
        /// </summary>
        public float GetHeightAt(float fX, float fY)
        {
            float fResult;
            float fHeightMapX = (fX + m_fSize / 2) * m_fWorldToHeightMap;
            float fHeightMapY = (fY + m_fSize / 2) * m_fWorldToHeightMap;

            int iLeft, iTop, iRight, iBottom;
            iLeft = (int)Math.Floor(fHeightMapX);
            iTop = (int)Math.Floor(fHeightMapY);
            iRight = iLeft + 1;
            iBottom = iTop + 1;

            // Blend fractions lie in [0, 1): a height-map X of 3.25 gives iLeft 3 and a horizontal
            // blend of 0.25.
            float fBlendHoriz = fHeightMapX - iLeft;
            float fBlendVert = fHeightMapY - iTop;

            byte cTopLeft = GetHeightmapValue(iLeft, iTop);
            byte cTopRight = GetHeightmapValue(iRight, iTop);
            byte cBottomLeft = GetHeightmapValue(iLeft, iBottom);
            byte cBottomRight = GetHeightmapValue(iRight, iBottom);

            // Example: top-left 100 and top-right 200 with a blend of 0.25 give 100 × 0.75 + 200 ×
            // 0.25 = 125.
            float fTop = cTopLeft * (1 - fBlendHoriz) + cTopRight * (fBlendHoriz);
            float fBottom = cBottomLeft * (1 - fBlendHoriz) + cBottomRight * (fBlendHoriz);

            // Blends the top and bottom results along Y in the same way.
            fResult = fTop * (1 - fBlendVert) + fBottom * (fBlendVert);

            // Example: fResult 127.5 with m_fHeight 510 gives 255 world units above Position.Y.
            return (fResult * m_fHeight / 255) + Position.Y;
        }

        /// <summary>
        /// Reads outside the map return 0, so in GetHeightAt the last row and column blend toward
        /// zero height through their missing neighbours.
        /// </summary>
        private byte GetHeightmapValue(int iX, int iY)
        {
            byte cResult;

            if (iX >= 0 && iY >= 0 && iX < m_iHeightMapSize && iY < m_iHeightMapSize)
            {
                cResult = m_HeightMap[iX][iY];
            }
            else
            {
                cResult = 0;
            }

            return cResult;
        }

        /// <summary>
        /// Uses the nearest-lower texel with no blending, and returns 0 outside the colour map.
        /// </summary>
        public UInt32 GetColorAt(float fX, float fY)
        {
            UInt32 result;
            // Truncates rather than floors, so positions less than one texel beyond the low edge
            // map to texel 0 instead of failing the bounds check.
            int iColorMapX = (int)((fX + m_fSize / 2) * m_fWorldToColorMap);
            int iColorMapY = (int)((fY + m_fSize / 2) * m_fWorldToColorMap);

            if (iColorMapX >= 0 && iColorMapY >= 0 && iColorMapX < m_iColorMapSize && iColorMapY < m_iColorMapSize)
            {
                result = m_ColorMap[iColorMapX][iColorMapY];
            }
            else
            {
                result = 0;
            }

            return result;
        }

        /// <summary>
        /// Example: a 512-texel map on a 2048-unit terrain gives 0.25 texels per world unit.
        /// </summary>
        public void SetConstantsUsingTextureSize(int iSize)
        {
            m_fWorldToHeightMap = (float)iSize / m_fSize;
        }

        /// <summary>
        /// Order matters: the device and maps must be set before the patches are rebuilt at the
        /// end, because CreateResources samples heights and colours and uses the stored device.
        /// </summary>
        public void LoadGraphicsContent(GraphicsDevice device, ContentManager loader)
        {
            m_device = device;
            // Disposing the previous declaration lets this method run again, for example after a
            // device reset, and replace the declaration instead of keeping the old one alive.
            if (m_declaration != null) m_declaration.Dispose();
            m_declaration = new VertexDeclaration(device, VertexPositionColorTexture.VertexElements);
            m_tTexture = loader.Load<Texture2D>(m_sTexture);
            m_tDetailTexture = loader.Load<Texture2D>(m_sDetailTexture);
            m_tDetailTexture2 = loader.Load<Texture2D>(m_sDetailTexture2);

            // The effect must declare parameters with these two names.
            m_shader.Effect.Parameters["DetailTexture"].SetValue(m_tDetailTexture);
            m_shader.Effect.Parameters["DetailTexture2"].SetValue(m_tDetailTexture2);

            Texture2D heightmap = loader.Load<Texture2D>(m_sHeightMap);
            // Only the height texture and the main texture must be square, and they may differ in
            // size; the detail textures are not checked.
            if (heightmap.Width != heightmap.Height || m_tTexture.Width != m_tTexture.Height)
            {
                throw new Exception("Textures must be square");
            }

            m_iHeightMapSize = heightmap.Width;
            // Sets the height scale before any height lookup below, including those made while
            // building patches.
            SetConstantsUsingTextureSize(m_iHeightMapSize);

            uint[] data = new uint[m_iHeightMapSize * m_iHeightMapSize];
            // Texels arrive in row-major order, so texel (x, y) is at x + y * width.
            heightmap.GetData<uint>(data);

            m_HeightMap = new byte[m_iHeightMapSize][];
            for (int x = 0; x < m_iHeightMapSize; x++)
            {
                m_HeightMap[x] = new byte[m_iHeightMapSize];
                for (int y = 0; y < m_iHeightMapSize; y++)
                {
                    // Bits 8–15 of each texel become the height: 0xFF80C040 masked gives 0xC000,
                    // which shifted right by 8 gives 192.
                    m_HeightMap[x][y] = (byte)((data[x + y * m_iHeightMapSize] & 0xFF00) >> 8);
                }
            }

            m_iColorMapSize = m_tTexture.Width;
            // Colour scale, worked like SetConstantsUsingTextureSize but using the main texture's
            // width.
            m_fWorldToColorMap = (float)m_iColorMapSize / m_fSize;
            data = new uint[m_iColorMapSize * m_iColorMapSize];
            m_tTexture.GetData<uint>(data);
            m_ColorMap = new uint[m_iColorMapSize][];
            for (int x = 0; x < m_iColorMapSize; x++)
            {
                m_ColorMap[x] = new uint[m_iColorMapSize];
                for (int y = 0; y < m_iColorMapSize; y++)
                {
                    // Transposed into [x][y] order for GetColorAt.
                    m_ColorMap[x][y] = data[x + y * m_iColorMapSize];
                }
            }

            // Disposes any earlier buffers, then builds new ones at each patch's current LOD and
            // neighbour LODs.
            for (int i = 0; i < m_iPatchesPerSide; i++)
            {
                for (int j = 0; j < m_iPatchesPerSide; j++)
                {
                    m_Patches[i][j].ResetResources();
                    m_Patches[i][j].CreateResources();
                }
            }
        }

        /// <summary>
        /// Refreshes each patch's frustum test; IsVisible returns the stored result.
        /// </summary>
        public void Update()
        {
            for (int i = 0; i < m_iPatchesPerSide; i++)
            {
                for (int j = 0; j < m_iPatchesPerSide; j++)
                {
                    m_Patches[i][j].CalcVisibility();
                }
            }
        }

        /// <summary>
        /// The device argument is used only for fill mode; patches draw through the device stored
        /// by LoadGraphicsContent.
        /// </summary>
        public void Render(GraphicsDevice device)
        {
            // A hack now to that it woun't lag my laptop
            if (XNAGame.Global.HackForMySlowPS_1_3Laptop)
            {
            }
            else
            {
                // Visibility is recomputed on every render so culling follows the current camera.
                Update();

                if (XNAGame.Global.Wireframe)
                {
                    // Fill mode is switched back to solid after the patches so that later draws
                    // are not affected.
                    device.RenderState.FillMode = FillMode.WireFrame;
                }

                for (int i = 0; i < m_iPatchesPerSide; i++)
                {
                    for (int j = 0; j < m_iPatchesPerSide; j++)
                    {
                        // Patches that are completely outside the frustum are skipped.
                        if (m_Patches[i][j].IsVisible())
                        {
                            m_Patches[i][j].Render();
                        }
                    }
                }

                if (XNAGame.Global.Wireframe)
                {
                    device.RenderState.FillMode = FillMode.Solid;
                }
            }
        }

        /// <summary>
        /// One square block of terrain, with four neighbour links, an LOD, a vertex buffer, an
        /// index buffer for its interior triangle strip and one for its border triangle list. As a
        /// nested class it reads the terrain's private device, declaration and size fields.
        /// </summary>
        public class XNAPatch
        {
            /// <summary>
            /// Slot 0 borders vertex row 0 (min Z), slot 1 the last column (max X), slot 2 the last
            /// row (max Z) and slot 3 column 0 (min X).
            /// </summary>
            protected XNAPatch[] m_Sides;

            protected XNATerrain m_Terrain;

            /// <summary>
            /// Starts at -1 so the first SetLOD never takes the early return.
            /// </summary>
            protected int m_iLOD = -1;

            /// <summary>
            /// Stays true until the first CalcVisibility, so a patch draws before any test is made.
            /// </summary>
            protected bool m_bVisible = true;

            protected Vector3 m_vOffset;

            private VertexBuffer m_vertexbuffer;

            private IndexBuffer m_indexbuffer;

            private IndexBuffer m_indexbufferBorder;

            /// <summary>
            /// Equals 2^(LOD+1) + 1, so neighbouring LODs share every other edge vertex.
            /// </summary>
            protected int m_iVertsPerSide;

            /// <summary>
            /// Index counts set by CreateResources; Render derives its primitive counts from them.
            /// </summary>
            protected int m_iTotalIndices;

            protected int m_iTotalIndicesBorder;

            protected BoundingBox m_boundingbox;

            /// <summary>
            /// ResetResources only nulls the fields here, since no buffers exist yet.
            /// </summary>
            public XNAPatch(XNATerrain terrain, Vector3 vOffset)
            {
                m_Terrain = terrain;
                // Empty slots keep AdjustLODs' null checks valid until SetSides runs.
                m_Sides = new XNAPatch[4];
                m_vOffset = vOffset;
                ResetResources();
            }

            public void CalcVisibility()
            {
                // Patches that intersect or lie inside the frustum count as visible; only those
                // entirely outside are culled.
                m_bVisible = (XNACameras.XNACameraManager.ActiveCamera.Frustum.Contains(m_boundingbox) != ContainmentType.Disjoint);
            }

            public bool IsVisible()
            {
                return m_bVisible;
            }

            /// <summary>
            /// Arguments fill slots 0 to 3 in the order given; the terrain's constructor chooses
            /// which neighbour goes in each slot.
            /// </summary>
            public void SetSides(XNAPatch Top, XNAPatch Right, XNAPatch Bottom, XNAPatch Left)
            {
                m_Sides = new XNAPatch[4];
                m_Sides[0] = Top;
                m_Sides[1] = Right;
                m_Sides[2] = Bottom;
                m_Sides[3] = Left;
            }

            /// <summary>
            /// Can be called any number of times: fields that are already null skip Dispose.
            /// </summary>
            public void ResetResources()
            {
                if (m_vertexbuffer != null) m_vertexbuffer.Dispose();
                if (m_indexbuffer != null) m_indexbuffer.Dispose();
                if (m_indexbufferBorder != null) m_indexbufferBorder.Dispose();
                m_vertexbuffer = null;
                m_indexbuffer = null;
                m_indexbufferBorder = null;
            }

            /// <summary>
            /// Examples: LOD 0 gives 3 vertices per side, LOD 3 gives 17 and LOD 4 gives 33. Only
            /// the size changes here; buffers are rebuilt only by CreateResources.
            /// </summary>
            public void SetLOD(int iLOD)
            {
                if (iLOD == m_iLOD)
                {
                    return;
                }

                m_iLOD = iLOD;
                m_iVertsPerSide = 2;

                for (int i = 0; i < iLOD; i++)
                {
                    m_iVertsPerSide *= 2;
                }

                m_iVertsPerSide++;
            }

            /// <summary>
            /// Needs the terrain's device and maps loaded, the LOD set and the neighbours linked.
            /// The border pattern depends on neighbour LODs at the moment of the call, so it should
            /// run after balancing.
            /// </summary>
            public void CreateResources()
            {
                float fSpacing;
                float fMinY = float.MaxValue;
                float fMaxY = float.MinValue;

                VertexPositionColorTexture[] vertices =
                    new VertexPositionColorTexture[m_iVertsPerSide * m_iVertsPerSide];

                // Example: a 125-unit patch at LOD 3 has 16 gaps of 7.8125 units.
                fSpacing = m_Terrain.m_fPatchSize / (m_iVertsPerSide - 1);
                Vector3 vPosition;
                Vector2 vTexCoord;
                int iVertex;
                UInt32 uColor;
                for (int i = 0; i < m_iVertsPerSide; i++)
                {
                    for (int j = 0; j < m_iVertsPerSide; j++)
                    {
                        // Row-major layout: i is the row along Z and j the column along X.
                        iVertex = j + (i * m_iVertsPerSide);

                        vPosition.X = m_vOffset.X + j * fSpacing;
                        vPosition.Z = m_vOffset.Z + i * fSpacing;
                        // Heights come from the terrain's bilinear lookup, so they include
                        // Position.Y.
                        vPosition.Y = m_Terrain.GetHeightAt(vPosition.X, vPosition.Z);
                        vertices[iVertex].Position = vPosition;

                        uColor = m_Terrain.GetColorAt(vPosition.X, vPosition.Z);
                        // Bits 16–23 give red, 8–15 green and 0–7 blue; alpha is always opaque.
                        vertices[iVertex].Color = new Color(
                            (byte)((uColor & 0x00ff0000) >> 16),
                            (byte)((uColor & 0x00ff00) >> 8),
                            (byte)(uColor & 0x00ff),
                            255);

                        // World position divided by the terrain size, so coordinates run from -0.5
                        // to 0.5 across the whole terrain.
                        vTexCoord.X = vPosition.X / m_Terrain.m_fSize;
                        vTexCoord.Y = vPosition.Z / m_Terrain.m_fSize;
                        vertices[iVertex].TextureCoordinate = vTexCoord;

                        // Tracks the height range for the bounding box.
                        fMinY = (vPosition.Y < fMinY) ? vPosition.Y : fMinY;
                        fMaxY = (vPosition.Y > fMaxY) ? vPosition.Y : fMaxY;
                    }
                }

                m_boundingbox =
                    new BoundingBox(
                        new Vector3(m_vOffset.X, fMinY, m_vOffset.Z),
                        new Vector3(m_vOffset.X + m_iVertsPerSide * fSpacing, fMaxY, m_vOffset.Z + m_iVertsPerSide * fSpacing));

                // Indices are 16-bit signed, so the vertex count must stay within range: LOD 6
                // (129² = 16641) fits, while LOD 7 (257² = 66049) does not.
                m_vertexbuffer = new VertexBuffer(m_Terrain.m_device, typeof(VertexPositionColorTexture), m_iVertsPerSide * m_iVertsPerSide, ResourceUsage.WriteOnly, ResourceManagementMode.Automatic);
                m_vertexbuffer.SetData(vertices);

                m_iTotalIndices = 0;
                // Upper bound; only the first m_iTotalIndices entries are filled and uploaded.
                short[] indices = new short[((m_iVertsPerSide * 2) * (m_iVertsPerSide - 1)) + ((m_iVertsPerSide - 1) * 4)];
                // The strip covers rows and columns 1 to vps-2; the outer ring of vertices is left
                // to the border triangles. Each iteration zig-zags across the band between rows
                // indX and indX+1.
                for (int indX = 1; indX < m_iVertsPerSide - 2; indX++)
                {
                    // Trace for 5 vertices per side: the first band emits 6, 11, 7, 12, 8, 13,
                    // covering rows 1 and 2 across columns 1 to 3.
                    indices[m_iTotalIndices++] = (short)((1 + (indX * m_iVertsPerSide)));
                    for (int indY = 1; indY < m_iVertsPerSide - 2; indY++)
                    {
                        indices[m_iTotalIndices++] = (short)((indY + ((indX + 1) * m_iVertsPerSide)));
                        indices[m_iTotalIndices++] = (short)((indY + 1 + (indX * m_iVertsPerSide)));
                    }

                    // Column vps-2 of the lower row closes the band.
                    indices[m_iTotalIndices++] = (short)(((m_iVertsPerSide - 1) - 1 + ((indX + 1) * m_iVertsPerSide)));
                    // Between bands, repeated indices form zero-area triangles that move the strip
                    // to row indX+1, column 1, which the next iteration emits again, so all bands
                    // draw in one call.
                    if (indX < m_iVertsPerSide - 3)
                    {
                        indices[m_iTotalIndices++] = (short)(((m_iVertsPerSide - 1) - 1 + ((indX + 1) * m_iVertsPerSide)));
                        indices[m_iTotalIndices++] = (short)((1 + ((indX + 1) * m_iVertsPerSide)));
                        indices[m_iTotalIndices++] = (short)((1 + ((indX + 1) * m_iVertsPerSide)));
                        indices[m_iTotalIndices++] = (short)((1 + ((indX + 1) * m_iVertsPerSide)));
                    }
                }

                m_indexbuffer = new IndexBuffer(m_Terrain.m_device, typeof(short), m_iTotalIndices, ResourceUsage.WriteOnly, ResourceManagementMode.Automatic);
                m_indexbuffer.SetData(indices, 0, m_iTotalIndices, SetDataOptions.None);

                // Border triangles connect each edge row or column to the inner one next to it,
                // one side at a time.
                m_iTotalIndicesBorder = 0;
                indices = new short[(m_iVertsPerSide * 6) * 4];

                // Coarser neighbour: each step of 2 spans two edge segments, so only every other
                // edge vertex is used, matching a neighbour one LOD lower (33 against 17
                // vertices). The loop condition never changes, so for each side either this loop
                // or the next runs.
                for (int indX = 0; m_Sides[0].m_iLOD < m_iLOD && indX < m_iVertsPerSide - 1; indX += 2)
                {
                    indices[m_iTotalIndicesBorder++] = (short)(indX + 0 * m_iVertsPerSide);
                    indices[m_iTotalIndicesBorder++] = (short)(indX + 1 + (1 * m_iVertsPerSide));
                    indices[m_iTotalIndicesBorder++] = (short)(indX + 2 + 0 * m_iVertsPerSide);
                    // The two extra triangles fill the gap on the inner row between this fan and
                    // the previous one; they are skipped at the first and last positions next to
                    // the corners.
                    if (indX > 0 && indX < m_iVertsPerSide - 2)
                    {
                        indices[m_iTotalIndicesBorder++] = (short)(indX + 0 * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indX + (1 * m_iVertsPerSide));
                        indices[m_iTotalIndicesBorder++] = (short)(indX + 1 + (1 * m_iVertsPerSide));
                        indices[m_iTotalIndicesBorder++] = (short)(indX + 0 * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indX - 1 + (1 * m_iVertsPerSide));
                        indices[m_iTotalIndicesBorder++] = (short)(indX + (1 * m_iVertsPerSide));
                    }
                }

                // Same-or-finer neighbour: two triangles per edge segment, using every edge
                // vertex.
                for (int indX = 0; m_Sides[0].m_iLOD >= m_iLOD && indX < m_iVertsPerSide - 1; indX++)
                {
                    if (indX > 0)
                    {
                        indices[m_iTotalIndicesBorder++] = (short)(indX + 0 * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indX + (1 * m_iVertsPerSide));
                        indices[m_iTotalIndicesBorder++] = (short)(indX + 1 + 0 * m_iVertsPerSide);
                        if (indX < m_iVertsPerSide - 2)
                        {
                            indices[m_iTotalIndicesBorder++] = (short)(indX + (1 * m_iVertsPerSide));
                            indices[m_iTotalIndicesBorder++] = (short)(indX + 1 + (1 * m_iVertsPerSide));
                            indices[m_iTotalIndicesBorder++] = (short)(indX + 1 + 0 * m_iVertsPerSide);
                        }
                    }

                    // Corner triangle joining vertex 0 to the inner vertex at row 1, column 1.
                    if (indX == 0)
                    {
                        indices[m_iTotalIndicesBorder++] = (short)(indX + 0 * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indX + 1 + (1 * m_iVertsPerSide));
                        indices[m_iTotalIndicesBorder++] = (short)(indX + 1 + 0 * m_iVertsPerSide);
                    }
                }

                // Side 1 works on the last column; here indX walks down the rows.
                int indY1 = m_iVertsPerSide - 1;

                for (int indX = 0; m_Sides[1].m_iLOD < m_iLOD && indX < m_iVertsPerSide - 1; indX += 2)
                {
                    indices[m_iTotalIndicesBorder++] = (short)(indY1 + indX * m_iVertsPerSide);
                    indices[m_iTotalIndicesBorder++] = (short)(indY1 - 1 + (indX + 1) * m_iVertsPerSide);
                    indices[m_iTotalIndicesBorder++] = (short)(indY1 + (indX + 2) * m_iVertsPerSide);
                    if (indX > 0 && indX < m_iVertsPerSide - 2)
                    {
                        indices[m_iTotalIndicesBorder++] = (short)(indY1 + indX * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indY1 - 1 + (indX - 1) * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indY1 - 1 + indX * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indY1 + indX * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indY1 - 1 + indX * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indY1 - 1 + (indX + 1) * m_iVertsPerSide);
                    }
                }

                for (int indX = 0; m_Sides[1].m_iLOD >= m_iLOD && indX < m_iVertsPerSide - 1; indX++)
                {
                    if (indX < m_iVertsPerSide - 2)
                    {
                        indices[m_iTotalIndicesBorder++] = (short)(indY1 + indX * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indY1 - 1 + (indX + 1) * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indY1 + (indX + 1) * m_iVertsPerSide);
                        if (indX > 0)
                        {
                            indices[m_iTotalIndicesBorder++] = (short)(indY1 + indX * m_iVertsPerSide);
                            indices[m_iTotalIndicesBorder++] = (short)(indY1 - 1 + indX * m_iVertsPerSide);
                            indices[m_iTotalIndicesBorder++] = (short)(indY1 - 1 + (indX + 1) * m_iVertsPerSide);
                        }
                    }

                    // Final corner triangle at the end of the last column.
                    if (indX == m_iVertsPerSide - 2)
                    {
                        indices[m_iTotalIndicesBorder++] = (short)(indY1 + (indX + 1) * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indY1 + indX * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indY1 - 1 + indX * m_iVertsPerSide);
                    }
                }

                // Side 2 works on the last row, following the same pattern as side 0.
                int indY2 = m_iVertsPerSide - 1;
                for (int indX2 = 0; m_Sides[2].m_iLOD < m_iLOD && indX2 < m_iVertsPerSide - 1; indX2 += 2)
                {
                    indices[m_iTotalIndicesBorder++] = (short)(indX2 + indY2 * m_iVertsPerSide);
                    indices[m_iTotalIndicesBorder++] = (short)(indX2 + 2 + indY2 * m_iVertsPerSide);
                    indices[m_iTotalIndicesBorder++] = (short)(indX2 + 1 + (indY2 - 1) * m_iVertsPerSide);
                    if (indX2 > 0 && indX2 < m_iVertsPerSide - 2)
                    {
                        indices[m_iTotalIndicesBorder++] = (short)(indX2 + indY2 * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indX2 + (indY2 - 1) * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indX2 - 1 + (indY2 - 1) * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indX2 + indY2 * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indX2 + 1 + (indY2 - 1) * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indX2 + (indY2 - 1) * m_iVertsPerSide);
                    }
                }

                for (int indX2 = 0; m_Sides[2].m_iLOD >= m_iLOD && indX2 < m_iVertsPerSide - 1; indX2++)
                {
                    if (indX2 < m_iVertsPerSide - 2)
                    {
                        indices[m_iTotalIndicesBorder++] = (short)(indX2 + indY2 * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indX2 + 1 + indY2 * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indX2 + 1 + (indY2 - 1) * m_iVertsPerSide);
                        if (indX2 > 0)
                        {
                            indices[m_iTotalIndicesBorder++] = (short)(indX2 + indY2 * m_iVertsPerSide);
                            indices[m_iTotalIndicesBorder++] = (short)(indX2 + 1 + (indY2 - 1) * m_iVertsPerSide);
                            indices[m_iTotalIndicesBorder++] = (short)(indX2 + (indY2 - 1) * m_iVertsPerSide);
                        }
                    }

                    if (indX2 == m_iVertsPerSide - 2)
                    {
                        indices[m_iTotalIndicesBorder++] = (short)(indX2 + indY2 * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indX2 + 1 + indY2 * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indX2 + (indY2 - 1) * m_iVertsPerSide);
                    }
                }

                // Side 3 works on column 0, following the same pattern as side 1.
                int indY3 = 0;
                for (int indX3 = 0; m_Sides[3].m_iLOD < m_iLOD && indX3 < m_iVertsPerSide - 1; indX3 += 2)
                {
                    indices[m_iTotalIndicesBorder++] = (short)(indY3 + indX3 * m_iVertsPerSide);
                    indices[m_iTotalIndicesBorder++] = (short)(indY3 + (indX3 + 2) * m_iVertsPerSide);
                    indices[m_iTotalIndicesBorder++] = (short)(indY3 + 1 + (indX3 + 1) * m_iVertsPerSide);
                    if (indX3 > 0 && indX3 < m_iVertsPerSide - 2)
                    {
                        indices[m_iTotalIndicesBorder++] = (short)(indY3 + indX3 * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indY3 + 1 + indX3 * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indY3 + 1 + (indX3 - 1) * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indY3 + indX3 * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indY3 + 1 + (indX3 + 1) * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indY3 + 1 + indX3 * m_iVertsPerSide);
                    }
                }

                for (int indX3 = 0; m_Sides[3].m_iLOD >= m_iLOD && indX3 < m_iVertsPerSide - 1; indX3++)
                {
                    if (indX3 > 0)
                    {
                        indices[m_iTotalIndicesBorder++] = (short)(indY3 + indX3 * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indY3 + (indX3 + 1) * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indY3 + 1 + indX3 * m_iVertsPerSide);
                        if (indX3 < m_iVertsPerSide - 2)
                        {
                            indices[m_iTotalIndicesBorder++] = (short)(indY3 + (indX3 + 1) * m_iVertsPerSide);
                            indices[m_iTotalIndicesBorder++] = (short)(indY3 + 1 + (indX3 + 1) * m_iVertsPerSide);
                            indices[m_iTotalIndicesBorder++] = (short)(indY3 + 1 + indX3 * m_iVertsPerSide);
                        }
                    }

                    if (indX3 == 0)
                    {
                        indices[m_iTotalIndicesBorder++] = (short)(indY3 + indX3 * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indY3 + (indX3 + 1) * m_iVertsPerSide);
                        indices[m_iTotalIndicesBorder++] = (short)(indY3 + 1 + (indX3 + 1) * m_iVertsPerSide);
                    }
                }

                // A border buffer is created only if some triangles were emitted; Render checks
                // the same count.
                if (m_iTotalIndicesBorder > 0)
                {
                    m_indexbufferBorder = new IndexBuffer(
                      m_Terrain.m_device, typeof(short), m_iTotalIndicesBorder, ResourceUsage.WriteOnly, ResourceManagementMode.Automatic);
                    m_indexbufferBorder.SetData(indices, 0, m_iTotalIndicesBorder, SetDataOptions.None);
                }
            }

            /// <summary>
            /// Draws the interior strip and then the border list from the same vertex buffer, using
            /// the terrain's shared declaration. CreateResources must have run first.
            /// </summary>
            public void Render()
            {
                GraphicsDevice device = m_Terrain.m_device;

                device.Vertices[0].SetSource(m_vertexbuffer, 0, VertexPositionColorTexture.SizeInBytes);
                device.VertexDeclaration = m_Terrain.m_declaration;

                device.Indices = m_indexbuffer;
                // A strip of n indices forms n - 2 triangles, including the zero-area joins.
                device.DrawIndexedPrimitives(
                    PrimitiveType.TriangleStrip, 
                    0, 
                    0,
                    m_iVertsPerSide * m_iVertsPerSide,
                    0, 
                    m_iTotalIndices - 2);

                if (m_iTotalIndicesBorder > 0)
                {
                    device.Indices = m_indexbufferBorder;
                    // A triangle list uses three indices per triangle.
                    device.DrawIndexedPrimitives(
                        PrimitiveType.TriangleList,
                        0, 
                        0,
                        m_iVertsPerSide * m_iVertsPerSide,
                        0, 
                        m_iTotalIndicesBorder / 3);
                }
            }

            /// <summary>
            /// Returns how many LODs it changed. Both branches only raise an LOD: this patch's when
            /// a neighbour is more than one finer, and the neighbour's when it is more than two
            /// coarser.
            /// </summary>
            public int AdjustLODs()
            {
                int iResult = 0;
                for (int i = 0; i < 4; i++)
                {
                    XNAPatch Side = m_Sides[i];
                    if (Side != null)
                    {
                        int iLODDiff = Side.m_iLOD - m_iLOD;
                        // Example: neighbour at 4 and this patch at 2 raises this patch to 3.
                        if (iLODDiff > 1)
                        {
                            SetLOD(Side.m_iLOD - 1);
                            iResult++;
                        }
                        else if (iLODDiff < -2)
                        {
                            // Example: this patch at 4 and neighbour at 1 (difference -3) raises
                            // the neighbour to 3. A difference of -2 is left to the neighbour's
                            // own call, where it appears as +2.
                            Side.SetLOD(m_iLOD - 1);
                            iResult++;
                        }
                    }
                }

                return iResult;
            }
        }
    }
}
