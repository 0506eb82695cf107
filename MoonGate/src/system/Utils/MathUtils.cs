using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MoonGate.system.Utils
{
    /// <summary>Small math helpers shared by units, weapons, input and rendering.</summary>
    static class MathUtils
    {
        static readonly Random random = new Random();

        /// <summary>The world-space ray under the mouse, from the near plane towards the far one.</summary>
        public static Ray CalculateCursorRay(GraphicsDevice device, Matrix projection, Matrix view, Vector2 mouse)
        {
            Vector3 near = device.Viewport.Unproject(new Vector3(mouse.X, mouse.Y, 0), projection, view, Matrix.Identity);
            Vector3 far = device.Viewport.Unproject(new Vector3(mouse.X, mouse.Y, 1), projection, view, Matrix.Identity);
            return new Ray(near, Vector3.Normalize(far - near));
        }

        /// <summary>
        /// Turns current toward target the short way round by at most speed * elapsed, landing on
        /// target once it is within reach. target is left as it is.
        /// </summary>
        public static void Turn(ref double current, ref double target, float speed, float elapsed)
        {
            double diff = WrapAngle(target - current), step = speed * elapsed;
            if (Math.Abs(diff) <= step)
                current = target;
            else
                current += Math.Sign(diff) * step;
        }

        /// <summary>The same angle in [-π, π].</summary>
        public static double WrapAngle(double angle)
        {
            return Math.IEEERemainder(angle, 2 * Math.PI);
        }

        public static Vector2 Linear(Vector2 a, Vector2 b, float t)
        {
            return a + (b - a) * t;
        }

        public static float Linear(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        /// <summary>Turns by yaw about Y, then tilts the model's up onto the given (terrain) normal.</summary>
        public static Matrix CreateOrientation(float yaw, Vector3 up)
        {
            Matrix rotation = Matrix.CreateRotationY(yaw);
            up.Normalize();
            Vector3 axis = Vector3.Cross(Vector3.Up, up);
            float sin = axis.Length();
            // Also true for a NaN normal, which keeps the plain rotation.
            if (!(sin > 1e-5f))
                return rotation;
            return rotation * Matrix.CreateFromAxisAngle(axis / sin, (float)Math.Atan2(sin, up.Y));
        }

        /// <summary>A random integer in [min, max).</summary>
        public static int RandomNumber(int min, int max)
        {
            return random.Next(min, max);
        }

        /// <summary>Reorders two corners so a is the minimum and b the maximum on both axes.</summary>
        public static void SafeSquare(ref Vector2 a, ref Vector2 b)
        {
            Vector2 min = Vector2.Min(a, b);
            b = Vector2.Max(a, b);
            a = min;
        }
    }
}
