using Microsoft.Xna.Framework;

namespace BoxCollider
{
    /// <summary>An axis-aligned box; the tests include its faces.</summary>
    public class CollisionBox
    {
        public Vector3 min;
        public Vector3 max;

        /// <summary>The cube from min to max on every axis.</summary>
        public CollisionBox(float min, float max)
        {
            this.min = new Vector3(min, min, min);
            this.max = new Vector3(max, max, max);
        }

        public bool PointInside(Vector3 p)
        {
            return p.X >= min.X && p.X <= max.X && p.Y >= min.Y && p.Y <= max.Y && p.Z >= min.Z && p.Z <= max.Z;
        }

        public bool BoxIntersect(CollisionBox other)
        {
            return min.X <= other.max.X && max.X >= other.min.X && min.Y <= other.max.Y && max.Y >= other.min.Y
                && min.Z <= other.max.Z && max.Z >= other.min.Z;
        }
    }
}
