// Stand-in for XNA Framework 1.0: matrices and quaternions (row vectors, right-handed), computed with System.Numerics.
using System;
using SN = System.Numerics;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Matrix : IEquatable<Matrix>
    {
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        public Matrix(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24,
            float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14; M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34; M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }
        internal Matrix(SN.Matrix4x4 m)
            : this(m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24,
                   m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44) { }
        internal SN.Matrix4x4 Num
        {
            get
            {
                return new SN.Matrix4x4(M11, M12, M13, M14, M21, M22, M23, M24,
                    M31, M32, M33, M34, M41, M42, M43, M44);
            }
        }

        public static Matrix Identity { get { return new Matrix(SN.Matrix4x4.Identity); } }

        public static Matrix CreateTranslation(Vector3 v) { return new Matrix(SN.Matrix4x4.CreateTranslation(v.Num)); }
        public static Matrix CreateScale(Vector3 v) { return new Matrix(SN.Matrix4x4.CreateScale(v.Num)); }
        public static Matrix CreateFromQuaternion(Quaternion q) { return new Matrix(SN.Matrix4x4.CreateFromQuaternion(q.Num)); }
        public static Matrix CreatePerspectiveFieldOfView(float fov, float aspect, float near, float far)
        {
            return new Matrix(SN.Matrix4x4.CreatePerspectiveFieldOfView(fov, aspect, near, far));
        }
        public static Matrix Invert(Matrix m)
        {
            SN.Matrix4x4 r;
            SN.Matrix4x4.Invert(m.Num, out r);
            return new Matrix(r);
        }
        public static Matrix Multiply(Matrix a, Matrix b) { return new Matrix(a.Num * b.Num); }
        public static void Multiply(ref Matrix a, ref Matrix b, out Matrix result) { result = Multiply(a, b); }
        public static Matrix operator *(Matrix a, Matrix b) { return Multiply(a, b); }
        public static bool operator ==(Matrix a, Matrix b) { return a.Num == b.Num; }
        public static bool operator !=(Matrix a, Matrix b) { return !(a == b); }
        public bool Equals(Matrix other) { return this == other; }
        public override bool Equals(object obj) { return obj is Matrix && this == (Matrix)obj; }
        public override int GetHashCode() { return Num.GetHashCode(); }
    }

    [Serializable]
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float X, Y, Z, W;
        public Quaternion(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
        internal Quaternion(SN.Quaternion q) { X = q.X; Y = q.Y; Z = q.Z; W = q.W; }
        internal SN.Quaternion Num { get { return new SN.Quaternion(X, Y, Z, W); } }

        public static Quaternion Identity { get { return new Quaternion(0, 0, 0, 1); } }
        public static Quaternion Normalize(Quaternion q) { return new Quaternion(SN.Quaternion.Normalize(q.Num)); }
        public static Quaternion CreateFromAxisAngle(Vector3 axis, float angle)
        {
            return new Quaternion(SN.Quaternion.CreateFromAxisAngle(axis.Num, angle));
        }
        public static void CreateFromAxisAngle(ref Vector3 axis, float angle, out Quaternion result)
        {
            result = CreateFromAxisAngle(axis, angle);
        }
        public static Quaternion CreateFromYawPitchRoll(float yaw, float pitch, float roll)
        {
            return new Quaternion(SN.Quaternion.CreateFromYawPitchRoll(yaw, pitch, roll));
        }
        public static Quaternion CreateFromRotationMatrix(Matrix m)
        {
            return new Quaternion(SN.Quaternion.CreateFromRotationMatrix(m.Num));
        }
        public static void CreateFromRotationMatrix(ref Matrix m, out Quaternion result) { result = CreateFromRotationMatrix(m); }
        public static Quaternion Multiply(Quaternion a, Quaternion b) { return new Quaternion(a.Num * b.Num); }
        public static Quaternion operator *(Quaternion a, Quaternion b) { return Multiply(a, b); }
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) { return new Quaternion(SN.Quaternion.Slerp(a.Num, b.Num, t)); }
        public static bool operator ==(Quaternion a, Quaternion b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W; }
        public static bool operator !=(Quaternion a, Quaternion b) { return !(a == b); }
        public bool Equals(Quaternion other) { return this == other; }
        public override bool Equals(object obj) { return obj is Quaternion && this == (Quaternion)obj; }
        public override int GetHashCode() { return HashCode.Combine(X, Y, Z, W); }
        public override string ToString() { return "{X:" + X + " Y:" + Y + " Z:" + Z + " W:" + W + "}"; }
    }
}
