// Stand-in for XNA Framework 1.0: vector, point and rectangle math, written from the project's calls.
using System;
using SN = System.Numerics;

namespace Microsoft.Xna.Framework
{
    public static class MathHelper
    {
        public const float Pi = (float)Math.PI;
        public const float PiOver2 = (float)(Math.PI / 2);
        /// <summary>
        /// XNA's MathHelper has no PiOver3; this stub adds it, so code that uses it builds only
        /// against the stub.
        /// </summary>
        public const float PiOver3 = (float)(Math.PI / 3);
        public static float Clamp(float value, float min, float max) { return value < min ? min : (value > max ? max : value); }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * t; }
    }

    [Serializable]
    public struct Vector2 : IEquatable<Vector2>
    {
        public float X, Y;
        public Vector2(float x, float y) { X = x; Y = y; }
        public static Vector2 Zero { get { return new Vector2(); } }
        public float LengthSquared() { return X * X + Y * Y; }
        public float Length() { return (float)Math.Sqrt(LengthSquared()); }
        /// <summary>
        /// A zero-length vector is left unchanged here, whereas XNA divides by the length without a
        /// check and gives NaN components.
        /// </summary>
        public void Normalize() { float l = Length(); if (l > 0) { X /= l; Y /= l; } }
        public static float DistanceSquared(Vector2 a, Vector2 b) { return (a - b).LengthSquared(); }
        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
        public static Vector2 operator -(Vector2 a) { return new Vector2(-a.X, -a.Y); }
        public static Vector2 operator *(Vector2 a, float f) { return new Vector2(a.X * f, a.Y * f); }
        public static Vector2 operator *(float f, Vector2 a) { return a * f; }
        public static Vector2 operator /(Vector2 a, float f) { return new Vector2(a.X / f, a.Y / f); }
        public static bool operator ==(Vector2 a, Vector2 b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
        public bool Equals(Vector2 other) { return this == other; }
        public override bool Equals(object obj) { return obj is Vector2 && this == (Vector2)obj; }
        public override int GetHashCode() { return HashCode.Combine(X, Y); }
        public override string ToString() { return "{X:" + X + " Y:" + Y + "}"; }
    }

    [Serializable]
    public struct Vector3 : IEquatable<Vector3>
    {
        public float X, Y, Z;
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
        public Vector3(float value) { X = Y = Z = value; }

        internal Vector3(SN.Vector3 v) { X = v.X; Y = v.Y; Z = v.Z; }
        internal SN.Vector3 Num { get { return new SN.Vector3(X, Y, Z); } }

        public static Vector3 Zero { get { return new Vector3(); } }
        public static Vector3 UnitX { get { return new Vector3(1, 0, 0); } }
        public static Vector3 UnitY { get { return new Vector3(0, 1, 0); } }
        public static Vector3 UnitZ { get { return new Vector3(0, 0, 1); } }
        public static Vector3 Down { get { return new Vector3(0, -1, 0); } }

        public float LengthSquared() { return X * X + Y * Y + Z * Z; }
        public float Length() { return (float)Math.Sqrt(LengthSquared()); }
        public void Normalize() { this = Normalize(this); }
        /// <summary>
        /// As in Vector2, a zero-length vector comes back unchanged here, where XNA's
        /// Vector3.Normalize gives NaN components.
        /// </summary>
        public static Vector3 Normalize(Vector3 v) { float l = v.Length(); return l > 0 ? v / l : v; }

        public static float Dot(Vector3 a, Vector3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
        public static void Dot(ref Vector3 a, ref Vector3 b, out float result) { result = Dot(a, b); }
        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }
        public static void Cross(ref Vector3 a, ref Vector3 b, out Vector3 result) { result = Cross(a, b); }
        public static float DistanceSquared(Vector3 a, Vector3 b) { return (a - b).LengthSquared(); }
        public static float Distance(Vector3 a, Vector3 b) { return (a - b).Length(); }
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }
        public static Vector3 SmoothStep(Vector3 a, Vector3 b, float t)
        {
            t = MathHelper.Clamp(t, 0f, 1f);
            return Lerp(a, b, t * t * (3f - 2f * t));
        }
        public static Vector3 Transform(Vector3 v, Matrix m) { return new Vector3(SN.Vector3.Transform(v.Num, m.Num)); }
        public static Vector3 Transform(Vector3 v, Quaternion q) { return new Vector3(SN.Vector3.Transform(v.Num, q.Num)); }
        public static void Transform(ref Vector3 v, ref Quaternion q, out Vector3 result) { result = Transform(v, q); }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.X, -a.Y, -a.Z); }
        public static Vector3 operator *(Vector3 a, float f) { return new Vector3(a.X * f, a.Y * f, a.Z * f); }
        public static Vector3 operator *(float f, Vector3 a) { return a * f; }
        public static Vector3 operator /(Vector3 a, float f) { return new Vector3(a.X / f, a.Y / f, a.Z / f); }
        public static bool operator ==(Vector3 a, Vector3 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
        public bool Equals(Vector3 other) { return this == other; }
        public override bool Equals(object obj) { return obj is Vector3 && this == (Vector3)obj; }
        public override int GetHashCode() { return HashCode.Combine(X, Y, Z); }
        public override string ToString() { return "{X:" + X + " Y:" + Y + " Z:" + Z + "}"; }
    }

    [Serializable]
    public struct Vector4 : IEquatable<Vector4>
    {
        public float X, Y, Z, W;
        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
        public Vector4(float value) { X = Y = Z = W = value; }
        public static bool operator ==(Vector4 a, Vector4 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W; }
        public static bool operator !=(Vector4 a, Vector4 b) { return !(a == b); }
        public bool Equals(Vector4 other) { return this == other; }
        public override bool Equals(object obj) { return obj is Vector4 && this == (Vector4)obj; }
        public override int GetHashCode() { return HashCode.Combine(X, Y, Z, W); }
        public override string ToString() { return "{X:" + X + " Y:" + Y + " Z:" + Z + " W:" + W + "}"; }
    }

    [Serializable]
    public struct Point : IEquatable<Point>
    {
        public int X, Y;
        public Point(int x, int y) { X = x; Y = y; }
        public static bool operator ==(Point a, Point b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Point a, Point b) { return !(a == b); }
        public bool Equals(Point other) { return this == other; }
        public override bool Equals(object obj) { return obj is Point && this == (Point)obj; }
        public override int GetHashCode() { return HashCode.Combine(X, Y); }
        public override string ToString() { return "{X:" + X + " Y:" + Y + "}"; }
    }

    [Serializable]
    public struct Rectangle : IEquatable<Rectangle>
    {
        public int X, Y, Width, Height;
        public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }
        public int Left { get { return X; } }
        public int Right { get { return X + Width; } }
        public int Top { get { return Y; } }
        public int Bottom { get { return Y + Height; } }
        public bool Contains(int x, int y) { return x >= X && x < X + Width && y >= Y && y < Y + Height; }
        public bool Contains(Point p) { return Contains(p.X, p.Y); }
        public static bool operator ==(Rectangle a, Rectangle b) { return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height; }
        public static bool operator !=(Rectangle a, Rectangle b) { return !(a == b); }
        public bool Equals(Rectangle other) { return this == other; }
        public override bool Equals(object obj) { return obj is Rectangle && this == (Rectangle)obj; }
        public override int GetHashCode() { return HashCode.Combine(X, Y, Width, Height); }
        public override string ToString() { return "{X:" + X + " Y:" + Y + " Width:" + Width + " Height:" + Height + "}"; }
    }
}
