// Stand-in for XNA Framework 1.0 graphics: a renderer that draws nothing. Resources keep the data
// they are given, and SpriteBatch prints what the game puts on screen (see SpriteBatch).
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public class NoSuitableGraphicsDeviceException : Exception
    {
        public NoSuitableGraphicsDeviceException(string message) : base(message) { }
    }

    [Serializable]
    public struct Color : IEquatable<Color>
    {
        private byte m_r, m_g, m_b, m_a;
        public Color(byte r, byte g, byte b) : this(r, g, b, 255) { }
        public Color(byte r, byte g, byte b, byte a) { m_r = r; m_g = g; m_b = b; m_a = a; }

        public byte R { get { return m_r; } set { m_r = value; } }
        public byte G { get { return m_g; } set { m_g = value; } }
        public byte B { get { return m_b; } set { m_b = value; } }
        public byte A { get { return m_a; } set { m_a = value; } }
        public uint PackedValue { get { return (uint)(m_a << 24 | m_r << 16 | m_g << 8 | m_b); } }

        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color Red { get { return new Color(255, 0, 0); } }
        public static Color Green { get { return new Color(0, 128, 0); } }
        public static Color Yellow { get { return new Color(255, 255, 0); } }
        public static Color YellowGreen { get { return new Color(154, 205, 50); } }
        public static Color GreenYellow { get { return new Color(173, 255, 47); } }
        public static Color Aqua { get { return new Color(0, 255, 255); } }
        public static Color Gray { get { return new Color(128, 128, 128); } }

        public static bool operator ==(Color a, Color b) { return a.PackedValue == b.PackedValue; }
        public static bool operator !=(Color a, Color b) { return !(a == b); }
        public bool Equals(Color other) { return this == other; }
        public override bool Equals(object obj) { return obj is Color && this == (Color)obj; }
        public override int GetHashCode() { return (int)PackedValue; }
        public override string ToString() { return "{R:" + m_r + " G:" + m_g + " B:" + m_b + " A:" + m_a + "}"; }
    }

    public enum SurfaceFormat { Color, Unknown }
    public enum FillMode { Point, WireFrame, Solid }
    public enum PrimitiveType { PointList, LineList, LineStrip, TriangleList, TriangleStrip, TriangleFan }
    public enum ResourceUsage { None, WriteOnly, Dynamic }
    public enum ResourceManagementMode { Automatic, Manual }
    public enum SetDataOptions { None, Discard, NoOverwrite }
    public enum SpriteBlendMode { None, AlphaBlend, Additive }
    public enum SpriteSortMode { Deferred, Immediate, Texture, BackToFront, FrontToBack }
    public enum SaveStateMode { None, SaveState }
    public enum SpriteEffects { None, FlipHorizontally, FlipVertically }
    public enum VertexElementFormat { Vector2, Vector3, Vector4, Color }
    public enum VertexElementUsage { Position, Color, TextureCoordinate, Normal }
    public enum VertexElementMethod { Default }

    public struct Viewport
    {
        public int X, Y, Width, Height;
        public float MinDepth, MaxDepth;
    }

    public struct DisplayMode
    {
        public int Width, Height;
        public SurfaceFormat Format;
    }

    public class RenderState
    {
        public FillMode FillMode = FillMode.Solid;
    }

    public struct VertexElement
    {
        public short Stream, Offset;
        public VertexElementFormat Format;
        public VertexElementMethod Method;
        public VertexElementUsage Usage;
        public byte UsageIndex;
        public VertexElement(short stream, short offset, VertexElementFormat format, VertexElementMethod method, VertexElementUsage usage, byte usageIndex)
        {
            Stream = stream; Offset = offset; Format = format; Method = method; Usage = usage; UsageIndex = usageIndex;
        }
    }

    public struct VertexPositionColorTexture
    {
        public Vector3 Position;
        public Color Color;
        public Vector2 TextureCoordinate;
        public VertexPositionColorTexture(Vector3 position, Color color, Vector2 uv) { Position = position; Color = color; TextureCoordinate = uv; }
        public static int SizeInBytes { get { return 24; } }
        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
            new VertexElement(0, 16, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        };
    }

    public abstract class GraphicsResource : IDisposable
    {
        /// <summary>
        /// Dispose does nothing in this stub, unlike XNA, where it releases the resource the object
        /// holds on the device.
        /// </summary>
        public void Dispose() { }
        public GraphicsDevice GraphicsDevice { get; protected set; }
        /// <summary>The asset a ContentManager loaded this from, or null.</summary>
        public string Name { get; set; }
    }

    public class VertexDeclaration : GraphicsResource
    {
        public VertexElement[] Elements;
        public VertexDeclaration(GraphicsDevice device, VertexElement[] elements) { GraphicsDevice = device; Elements = elements; }
    }

    /// <summary>Holds the data set on it, as the device would.</summary>
    public abstract class DataBuffer : GraphicsResource
    {
        public Array Data;
        public int ElementCount;
        protected DataBuffer(GraphicsDevice device, int elementCount) { GraphicsDevice = device; ElementCount = elementCount; }
        public void SetData<T>(T[] data) where T : struct { Data = (T[])data.Clone(); }
    }

    public class VertexBuffer : DataBuffer
    {
        public VertexBuffer(GraphicsDevice device, Type vertexType, int elementCount, ResourceUsage usage, ResourceManagementMode mode)
            : base(device, elementCount) { }
    }

    public class IndexBuffer : DataBuffer
    {
        public IndexBuffer(GraphicsDevice device, Type indexType, int elementCount, ResourceUsage usage, ResourceManagementMode mode)
            : base(device, elementCount) { }
        public void SetData<T>(T[] data, int startIndex, int elementCount, SetDataOptions options) where T : struct
        {
            T[] copy = new T[elementCount];
            Array.Copy(data, startIndex, copy, 0, elementCount);
            Data = copy;
        }
    }

    public class VertexStream
    {
        public VertexBuffer VertexBuffer { get; private set; }
        public int OffsetInBytes { get; private set; }
        public int VertexStride { get; private set; }
        public void SetSource(VertexBuffer buffer, int offsetInBytes, int vertexStride)
        {
            VertexBuffer = buffer; OffsetInBytes = offsetInBytes; VertexStride = vertexStride;
        }
    }

    public class VertexStreamCollection
    {
        private readonly VertexStream[] m_streams = { new VertexStream(), new VertexStream(), new VertexStream(), new VertexStream() };
        public VertexStream this[int index] { get { return m_streams[index]; } }
    }

    /// <summary>The device draws nothing; it counts the primitives it is asked to draw.</summary>
    public class GraphicsDevice : IDisposable
    {
        public Viewport Viewport;
        public DisplayMode DisplayMode;
        public RenderState RenderState = new RenderState();
        public VertexStreamCollection Vertices = new VertexStreamCollection();
        public VertexDeclaration VertexDeclaration;
        public IndexBuffer Indices;
        public long PrimitivesDrawn;
        private readonly RenderTarget2D[] m_targets = new RenderTarget2D[4];

        public GraphicsDevice(int width, int height)
        {
            Viewport = new Viewport { Width = width, Height = height, MinDepth = 0, MaxDepth = 1 };
            DisplayMode = new DisplayMode { Width = width, Height = height, Format = SurfaceFormat.Color };
        }
        /// <summary>
        /// Clearing does nothing here, unlike XNA, which fills the render target with the color
        /// given.
        /// </summary>
        public void Clear(Color color) { }
        /// <summary>
        /// Nothing is rendered and the arguments other than primitiveCount are ignored; unlike XNA,
        /// the call only adds to PrimitivesDrawn, so a frame that draws two meshes of 12 and 30
        /// triangles leaves the count 42 higher.
        /// </summary>
        public void DrawIndexedPrimitives(PrimitiveType type, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount)
        {
            PrimitivesDrawn += primitiveCount;
        }
        public void DrawPrimitives(PrimitiveType type, int startVertex, int primitiveCount) { PrimitivesDrawn += primitiveCount; }
        public void SetRenderTarget(int index, RenderTarget2D target) { m_targets[index] = target; }
        /// <summary>
        /// Resolving does nothing here, unlike XNA, which copies what was drawn into the target's
        /// texture, so GetTexture never shows what was rendered.
        /// </summary>
        public void ResolveRenderTarget(int index) { }
        public void Dispose() { }
    }

    public class Texture : GraphicsResource { }

    /// <summary>A blank square texture: every texel reads as zero.</summary>
    public class Texture2D : Texture
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public Texture2D(GraphicsDevice device, int width, int height) { GraphicsDevice = device; Width = width; Height = height; }
        /// <summary>
        /// Unlike XNA, which copies the texels out, this fills the whole array with zeros whatever
        /// the texture's contents or size.
        /// </summary>
        public void GetData<T>(T[] data) where T : struct { Array.Clear(data, 0, data.Length); }
    }

    public class RenderTarget2D : GraphicsResource
    {
        private readonly Texture2D m_texture;
        public RenderTarget2D(GraphicsDevice device, int width, int height, int levels, SurfaceFormat format)
        {
            GraphicsDevice = device;
            m_texture = new Texture2D(device, width, height);
        }
        public Texture2D GetTexture() { return m_texture; }
    }

    public class EffectParameter
    {
        public string Name { get; private set; }
        public object Value { get; private set; }
        internal EffectParameter(string name) { Name = name; }
        public void SetValue(Vector4 v) { Value = v; }
        public void SetValue(Matrix v) { Value = v; }
        public void SetValue(Texture v) { Value = v; }
    }

    /// <summary>Any name gives a parameter, made on first use, that keeps the value set on it.</summary>
    public class EffectParameterCollection
    {
        private readonly Dictionary<string, EffectParameter> m_params = new Dictionary<string, EffectParameter>();
        public EffectParameter this[string name]
        {
            // An unknown name makes and stores a new parameter here, unlike XNA, which gives null
            // for a name the effect does not declare.
            get
            {
                EffectParameter p;
                if (!m_params.TryGetValue(name, out p))
                    m_params[name] = p = new EffectParameter(name);
                return p;
            }
        }
    }

    public class EffectPass
    {
        public string Name { get; private set; }
        internal EffectPass(string name) { Name = name; }
        public void Begin() { }
        public void End() { }
    }

    public class EffectTechnique
    {
        public string Name { get; private set; }
        public List<EffectPass> Passes { get; private set; }
        internal EffectTechnique(string name) { Name = name; Passes = new List<EffectPass> { new EffectPass("P0") }; }
    }

    /// <summary>A shader with one technique of one pass; it runs nothing.</summary>
    public class Effect : GraphicsResource
    {
        public EffectParameterCollection Parameters { get; private set; }
        public EffectTechnique CurrentTechnique { get; set; }
        public Effect(GraphicsDevice device)
        {
            GraphicsDevice = device;
            Parameters = new EffectParameterCollection();
            CurrentTechnique = new EffectTechnique("Default");
        }
        public void Begin() { }
        public void End() { }
        public void CommitChanges() { }
    }

    public class ModelMeshPart
    {
        public int BaseVertex, NumVertices, StartIndex, PrimitiveCount, StreamOffset, VertexStride;
        public VertexDeclaration VertexDeclaration;
    }

    public class ModelMesh
    {
        public VertexBuffer VertexBuffer;

        public IndexBuffer IndexBuffer;
        public List<ModelMeshPart> MeshParts = new List<ModelMeshPart>();
    }

    /// <summary>A model with no meshes: there are no model files.</summary>
    public class Model : GraphicsResource
    {
        public List<ModelMesh> Meshes { get; private set; }
        public Model() { Meshes = new List<ModelMesh>(); }
    }

    /// <summary>Measures text at a fixed cell of 8 by 16 pixels a character.</summary>
    public class SpriteFont
    {
        public const int CharWidth = 8;
        public int LineSpacing { get { return 16; } }
        public string Name { get; set; }
        /// <summary>
        /// Unlike XNA, which sums glyph widths from the font, every character counts as 8 pixels
        /// wide and every line as 16 high, so "ab\ncde" measures 24 by 32.
        /// </summary>
        public Vector2 MeasureString(string text)
        {
            int lines = 1, width = 0, longest = 0;
            foreach (char c in text ?? "")
            {
                if (c == '\n') { lines++; width = 0; continue; }
                width++;
                longest = Math.Max(longest, width);
            }
            return new Vector2(longest * CharWidth, lines * LineSpacing);
        }
    }
}
