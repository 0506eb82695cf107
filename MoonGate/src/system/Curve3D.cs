/*
 * Describes a 3D path as three separate one-dimensional curves with the same key times, so a point
 * is the three axes evaluated at one time. Add points, then call SetTangents, then sample
 * GetPointOnCurve; the pre and post loop types decide the result before the first and after the
 * last key.
 */
using Microsoft.Xna.Framework;

namespace MoonGate.system
{
    /// <summary>A 3D path through timed points: one Curve for each axis.</summary>
    class Curve3D
    {
        readonly Curve x = new Curve();
        readonly Curve y = new Curve();
        readonly Curve z = new Curve();

        public Curve3D(CurveLoopType pre, CurveLoopType post)
        {
            foreach (Curve c in new[] { x, y, z })
            {
                c.PreLoop = pre;
                c.PostLoop = post;
            }
        }

        public void AddPoint(Vector3 point, float time)
        {
            // The same time goes into each axis so the three key lists stay aligned.
            x.Keys.Add(new CurveKey(time, point.X));
            y.Keys.Add(new CurveKey(time, point.Y));
            z.Keys.Add(new CurveKey(time, point.Z));
        }

        /// <summary>Smooth tangents for every key, from its neighbours.</summary>
        public void SetTangents()
        {
            // Call after all points are added; keys added later keep their zero tangents.
            x.ComputeTangents(CurveTangent.Smooth);
            y.ComputeTangents(CurveTangent.Smooth);
            z.ComputeTangents(CurveTangent.Smooth);
        }

        public Vector3 GetPointOnCurve(float time)
        {
            return new Vector3(x.Evaluate(time), y.Evaluate(time), z.Evaluate(time));
        }
    }
}
