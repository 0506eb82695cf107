// Stand-in for XNA 3.1: Curve and its keys, with XNA's Hermite evaluation. Only the Constant and
// Linear loop types are followed (the others act as Constant).
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework
{
    public enum CurveLoopType
    {
        Constant,
        Cycle,
        CycleOffset,
        Oscillate,
        Linear
    }

    public enum CurveTangent
    {
        Flat,
        Linear,
        Smooth
    }

    public enum CurveContinuity
    {
        Smooth,
        Step
    }

    /// <summary>Tangents are in value per segment, as in XNA.</summary>
    public class CurveKey
    {
        public CurveKey(float position, float value)
        {
            Position = position;
            Value = value;
        }

        public float Position { get; private set; }
        public float Value { get; set; }
        public float TangentIn { get; set; }
        public float TangentOut { get; set; }
        public CurveContinuity Continuity { get; set; }
    }

    /// <summary>Keys kept in order of position.</summary>
    public class CurveKeyCollection
    {
        readonly List<CurveKey> keys = new List<CurveKey>();

        public int Count { get { return keys.Count; } }
        public CurveKey this[int index] { get { return keys[index]; } }

        public void Add(CurveKey key)
        {
            int i = keys.Count;
            while (i > 0 && keys[i - 1].Position > key.Position)
                i--;
            keys.Insert(i, key);
        }

        public void Clear() { keys.Clear(); }
    }

    public class Curve
    {
        public Curve()
        {
            Keys = new CurveKeyCollection();
        }

        public CurveKeyCollection Keys { get; private set; }
        public CurveLoopType PreLoop { get; set; }
        public CurveLoopType PostLoop { get; set; }

        public void ComputeTangents(CurveTangent type)
        {
            for (int i = 0; i < Keys.Count; i++)
            {
                CurveKey k = Keys[i], prev = Keys[Math.Max(i - 1, 0)], next = Keys[Math.Min(i + 1, Keys.Count - 1)];
                float span = next.Position - prev.Position;
                if (type == CurveTangent.Flat)
                {
                    k.TangentIn = k.TangentOut = 0;
                }
                else if (type == CurveTangent.Linear)
                {
                    k.TangentIn = k.Value - prev.Value;
                    k.TangentOut = next.Value - k.Value;
                }
                else
                {
                    float dv = span < 1e-6f ? 0 : (next.Value - prev.Value) / span;
                    k.TangentIn = dv * (k.Position - prev.Position);
                    k.TangentOut = dv * (next.Position - k.Position);
                }
            }
        }

        public float Evaluate(float position)
        {
            int n = Keys.Count;
            if (n == 0)
                return 0;
            CurveKey first = Keys[0], last = Keys[n - 1];
            if (n == 1)
                return first.Value;
            if (position < first.Position)
                return PreLoop == CurveLoopType.Linear
                    ? first.Value - first.TangentIn * (first.Position - position) / (Keys[1].Position - first.Position)
                    : first.Value;
            if (position > last.Position)
                return PostLoop == CurveLoopType.Linear
                    ? last.Value + last.TangentOut * (position - last.Position) / (last.Position - Keys[n - 2].Position)
                    : last.Value;
            int i = 1;
            while (i < n - 1 && Keys[i].Position < position)
                i++;
            CurveKey a = Keys[i - 1], b = Keys[i];
            if (a.Continuity == CurveContinuity.Step)
                return position >= b.Position ? b.Value : a.Value;
            float len = b.Position - a.Position;
            float t = len == 0 ? 0 : (position - a.Position) / len, t2 = t * t, t3 = t2 * t;
            return a.Value * (2 * t3 - 3 * t2 + 1) + b.Value * (-2 * t3 + 3 * t2)
                + a.TangentOut * (t3 - 2 * t2 + t) + b.TangentIn * (t3 - t2);
        }
    }
}
