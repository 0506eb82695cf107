// Stand-in for XNA 3.1: Matrix (row vectors, right-handed; a * b applies a first). Builders hand
// their work to System.Numerics.Matrix4x4, which has the same layout and conventions.
using N = System.Numerics;

namespace Microsoft.Xna.Framework
{
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        Matrix(N.Matrix4x4 m)
        {
            M11 = m.M11; M12 = m.M12; M13 = m.M13; M14 = m.M14;
            M21 = m.M21; M22 = m.M22; M23 = m.M23; M24 = m.M24;
            M31 = m.M31; M32 = m.M32; M33 = m.M33; M34 = m.M34;
            M41 = m.M41; M42 = m.M42; M43 = m.M43; M44 = m.M44;
        }

        N.Matrix4x4 Num
        {
            get { return new N.Matrix4x4(M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44); }
        }

        static N.Vector3 Num3(Vector3 v) { return new N.Vector3(v.X, v.Y, v.Z); }

        public static Matrix Identity { get { return new Matrix(N.Matrix4x4.Identity); } }

        public Vector3 Right { get { return new Vector3(M11, M12, M13); } set { M11 = value.X; M12 = value.Y; M13 = value.Z; } }
        public Vector3 Left { get { return -Right; } set { Right = -value; } }
        public Vector3 Up { get { return new Vector3(M21, M22, M23); } set { M21 = value.X; M22 = value.Y; M23 = value.Z; } }
        public Vector3 Down { get { return -Up; } set { Up = -value; } }
        public Vector3 Backward { get { return new Vector3(M31, M32, M33); } set { M31 = value.X; M32 = value.Y; M33 = value.Z; } }
        public Vector3 Forward { get { return -Backward; } set { Backward = -value; } }
        public Vector3 Translation { get { return new Vector3(M41, M42, M43); } set { M41 = value.X; M42 = value.Y; M43 = value.Z; } }

        public static Matrix CreateTranslation(Vector3 p) { return new Matrix(N.Matrix4x4.CreateTranslation(Num3(p))); }
        public static Matrix CreateScale(Vector3 s) { return new Matrix(N.Matrix4x4.CreateScale(Num3(s))); }
        public static Matrix CreateRotationX(float a) { return new Matrix(N.Matrix4x4.CreateRotationX(a)); }
        public static Matrix CreateRotationY(float a) { return new Matrix(N.Matrix4x4.CreateRotationY(a)); }
        public static Matrix CreateRotationZ(float a) { return new Matrix(N.Matrix4x4.CreateRotationZ(a)); }
        public static Matrix CreateFromAxisAngle(Vector3 axis, float a) { return new Matrix(N.Matrix4x4.CreateFromAxisAngle(Num3(axis), a)); }

        public static Matrix CreateFromQuaternion(Quaternion q)
        {
            return new Matrix(N.Matrix4x4.CreateFromQuaternion(new N.Quaternion(q.X, q.Y, q.Z, q.W)));
        }

        public static Matrix CreateLookAt(Vector3 eye, Vector3 target, Vector3 up)
        {
            return new Matrix(N.Matrix4x4.CreateLookAt(Num3(eye), Num3(target), Num3(up)));
        }

        public static Matrix CreatePerspectiveFieldOfView(float fov, float aspect, float near, float far)
        {
            return new Matrix(N.Matrix4x4.CreatePerspectiveFieldOfView(fov, aspect, near, far));
        }

        /// <summary>A singular matrix gives NaNs, as in XNA.</summary>
        public static Matrix Invert(Matrix m)
        {
            N.Matrix4x4 r;
            N.Matrix4x4.Invert(m.Num, out r);
            return new Matrix(r);
        }

        public static Matrix operator *(Matrix a, Matrix b) { return new Matrix(a.Num * b.Num); }
    }
}
