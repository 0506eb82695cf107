// Stand-in for XNA 3.1: Plane, Ray, BoundingBox, BoundingSphere, BoundingFrustum, ContainmentType
// (the tests the game calls).
using System;

namespace Microsoft.Xna.Framework
{
    public enum ContainmentType
    {
        Disjoint,
        Contains,
        Intersects
    }

    public struct Plane
    {
        public Vector3 Normal;
        public float D;

        public Plane(Vector3 normal, float d)
        {
            Normal = normal;
            D = d;
        }

        public Plane(float a, float b, float c, float d) : this(new Vector3(a, b, c), d) { }

        public float DotCoordinate(Vector3 p) { return Vector3.Dot(Normal, p) + D; }
    }

    public struct Ray
    {
        public Vector3 Position;
        public Vector3 Direction;

        public Ray(Vector3 position, Vector3 direction)
        {
            Position = position;
            Direction = direction;
        }

        /// <summary>Distance along the ray to the box (0 from inside), or null.</summary>
        public float? Intersects(BoundingBox box)
        {
            float near = 0, far = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float p = Get(Position, i), d = Get(Direction, i), min = Get(box.Min, i), max = Get(box.Max, i);
                if (Math.Abs(d) < 1e-9f)
                {
                    if (p < min || p > max)
                        return null;
                    continue;
                }
                float t1 = (min - p) / d, t2 = (max - p) / d;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (near > far)
                    return null;
            }
            return near;
        }

        public float? Intersects(BoundingSphere sphere)
        {
            Vector3 off = sphere.Center - Position;
            float c = off.LengthSquared() - sphere.Radius * sphere.Radius;
            if (c <= 0)
                return 0;
            float a = Direction.LengthSquared(), b = Vector3.Dot(off, Direction);
            float disc = b * b - a * c;
            if (b < 0 || disc < 0)
                return null;
            return (b - (float)Math.Sqrt(disc)) / a;
        }

        public float? Intersects(Plane plane)
        {
            float den = Vector3.Dot(plane.Normal, Direction);
            if (Math.Abs(den) < 1e-9f)
                return null;
            float t = -plane.DotCoordinate(Position) / den;
            return t < 0 ? (float?)null : t;
        }

        static float Get(Vector3 v, int i) { return i == 0 ? v.X : i == 1 ? v.Y : v.Z; }
    }

    public struct BoundingBox
    {
        public Vector3 Min;
        public Vector3 Max;

        public BoundingBox(Vector3 min, Vector3 max)
        {
            Min = min;
            Max = max;
        }

        public float? Intersects(Ray ray) { return ray.Intersects(this); }
    }

    public struct BoundingSphere
    {
        public Vector3 Center;
        public float Radius;

        public BoundingSphere(Vector3 center, float radius)
        {
            Center = center;
            Radius = radius;
        }
    }

    /// <summary>The six planes of a view * projection matrix, normals pointing out.</summary>
    public class BoundingFrustum
    {
        readonly Plane[] planes;

        public BoundingFrustum(Matrix m)
        {
            // The planes are left unnormalized, whereas XNA scales each one to a unit normal; the
            // Contains tests here use only the sign of DotCoordinate, so they give the same
            // answers either way.
            planes = new[]
            {
                new Plane(-m.M13, -m.M23, -m.M33, -m.M43),
                new Plane(m.M13 - m.M14, m.M23 - m.M24, m.M33 - m.M34, m.M43 - m.M44),
                new Plane(-m.M14 - m.M11, -m.M24 - m.M21, -m.M34 - m.M31, -m.M44 - m.M41),
                new Plane(m.M11 - m.M14, m.M21 - m.M24, m.M31 - m.M34, m.M41 - m.M44),
                new Plane(m.M12 - m.M14, m.M22 - m.M24, m.M32 - m.M34, m.M42 - m.M44),
                new Plane(-m.M14 - m.M12, -m.M24 - m.M22, -m.M34 - m.M32, -m.M44 - m.M42)
            };
        }

        public ContainmentType Contains(Vector3 point)
        {
            foreach (Plane p in planes)
                if (p.DotCoordinate(point) > 0)
                    return ContainmentType.Disjoint;
            return ContainmentType.Contains;
        }

        public ContainmentType Contains(BoundingBox box)
        {
            var result = ContainmentType.Contains;
            foreach (Plane p in planes)
            {
                // The corners nearest to and farthest out along the plane's normal.
                Vector3 inner = new Vector3(p.Normal.X >= 0 ? box.Min.X : box.Max.X,
                    p.Normal.Y >= 0 ? box.Min.Y : box.Max.Y, p.Normal.Z >= 0 ? box.Min.Z : box.Max.Z);
                Vector3 outer = box.Min + box.Max - inner;
                if (p.DotCoordinate(inner) > 0)
                    return ContainmentType.Disjoint;
                if (p.DotCoordinate(outer) > 0)
                    result = ContainmentType.Intersects;
            }
            return result;
        }
    }
}
