// Stand-in for XNA Framework 1.0: planes, rays and bounding volumes, written from the project's calls.
using System;

namespace Microsoft.Xna.Framework
{
    public enum ContainmentType { Disjoint, Contains, Intersects }
    public enum PlaneIntersectionType { Front, Back, Intersecting }

    [Serializable]
    public struct Plane
    {
        public Vector3 Normal;
        public float D;
        public Plane(float a, float b, float c, float d) { Normal = new Vector3(a, b, c); D = d; }
        /// <summary>The normal is (b - a) x (c - a), normalized; the three points lie on the plane.</summary>
        public Plane(Vector3 a, Vector3 b, Vector3 c)
        {
            Normal = Vector3.Normalize(Vector3.Cross(b - a, c - a));
            D = -Vector3.Dot(Normal, a);
        }
        public float DotCoordinate(Vector3 v) { return Vector3.Dot(Normal, v) + D; }
        public void Normalize()
        {
            float l = Normal.Length();
            if (l > 0) { Normal /= l; D /= l; }
        }
    }

    [Serializable]
    public struct Ray
    {
        public Vector3 Position;
        public Vector3 Direction;
        public Ray(Vector3 position, Vector3 direction) { Position = position; Direction = direction; }

        /// <summary>Distance along the direction to where the ray enters the sphere, 0 when it starts inside.</summary>
        public float? Intersects(BoundingSphere sphere)
        {
            Vector3 toCenter = sphere.Center - Position;
            float r2 = sphere.Radius * sphere.Radius;
            float dist2 = toCenter.LengthSquared();
            if (dist2 <= r2) return 0f;
            float dirLen2 = Direction.LengthSquared();
            if (dirLen2 == 0f) return null;
            float along = Vector3.Dot(toCenter, Direction) / dirLen2;
            if (along < 0f) return null;
            Vector3 closest = Position + Direction * along;
            float miss2 = Vector3.DistanceSquared(closest, sphere.Center);
            if (miss2 > r2) return null;
            float back = (float)Math.Sqrt((r2 - miss2) / dirLen2);
            return along - back;
        }
    }

    [Serializable]
    public struct BoundingSphere
    {
        public Vector3 Center;
        public float Radius;
        public BoundingSphere(Vector3 center, float radius) { Center = center; Radius = radius; }

        public PlaneIntersectionType Intersects(Plane plane)
        {
            float dist = plane.DotCoordinate(Center);
            if (dist > Radius) return PlaneIntersectionType.Front;
            if (dist < -Radius) return PlaneIntersectionType.Back;
            return PlaneIntersectionType.Intersecting;
        }
        public bool Intersects(BoundingSphere other)
        {
            float r = Radius + other.Radius;
            return Vector3.DistanceSquared(Center, other.Center) <= r * r;
        }
        public float? Intersects(Ray ray) { return ray.Intersects(this); }
        public ContainmentType Contains(Vector3 point)
        {
            float d2 = Vector3.DistanceSquared(point, Center);
            float r2 = Radius * Radius;
            if (d2 < r2) return ContainmentType.Contains;
            if (d2 == r2) return ContainmentType.Intersects;
            return ContainmentType.Disjoint;
        }
    }

    [Serializable]
    public struct BoundingBox
    {
        public Vector3 Min, Max;
        public BoundingBox(Vector3 min, Vector3 max) { Min = min; Max = max; }

        public PlaneIntersectionType Intersects(Plane plane)
        {
            // The corner furthest along the normal and the one furthest against it.
            Vector3 far = new Vector3(plane.Normal.X >= 0 ? Max.X : Min.X, plane.Normal.Y >= 0 ? Max.Y : Min.Y, plane.Normal.Z >= 0 ? Max.Z : Min.Z);
            Vector3 near = new Vector3(plane.Normal.X >= 0 ? Min.X : Max.X, plane.Normal.Y >= 0 ? Min.Y : Max.Y, plane.Normal.Z >= 0 ? Min.Z : Max.Z);
            if (plane.DotCoordinate(near) > 0) return PlaneIntersectionType.Front;
            if (plane.DotCoordinate(far) < 0) return PlaneIntersectionType.Back;
            return PlaneIntersectionType.Intersecting;
        }
    }

    /// <summary>The six planes of a view-projection matrix, their normals pointing out of the volume.</summary>
    public class BoundingFrustum
    {
        private readonly Plane[] m_planes = new Plane[6];
        private Matrix m_matrix;

        public BoundingFrustum(Matrix viewProjection)
        {
            Matrix = viewProjection;
        }

        public Matrix Matrix
        {
            get { return m_matrix; }
            set
            {
                m_matrix = value;
                Matrix m = value;
                m_planes[0] = new Plane(-m.M13, -m.M23, -m.M33, -m.M43);                                        // near
                m_planes[1] = new Plane(m.M13 - m.M14, m.M23 - m.M24, m.M33 - m.M34, m.M43 - m.M44);            // far
                m_planes[2] = new Plane(-m.M14 - m.M11, -m.M24 - m.M21, -m.M34 - m.M31, -m.M44 - m.M41);        // left
                m_planes[3] = new Plane(m.M11 - m.M14, m.M21 - m.M24, m.M31 - m.M34, m.M41 - m.M44);            // right
                m_planes[4] = new Plane(m.M12 - m.M14, m.M22 - m.M24, m.M32 - m.M34, m.M42 - m.M44);            // top
                m_planes[5] = new Plane(-m.M14 - m.M12, -m.M24 - m.M22, -m.M34 - m.M32, -m.M44 - m.M42);        // bottom
                for (int i = 0; i < 6; i++) m_planes[i].Normalize();
            }
        }

        public ContainmentType Contains(BoundingBox box)
        {
            bool inside = true;
            foreach (Plane p in m_planes)
            {
                PlaneIntersectionType t = box.Intersects(p);
                if (t == PlaneIntersectionType.Front) return ContainmentType.Disjoint;
                if (t == PlaneIntersectionType.Intersecting) inside = false;
            }
            return inside ? ContainmentType.Contains : ContainmentType.Intersects;
        }
    }
}
