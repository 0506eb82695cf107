// Stand-in for XNA 3.1: a parameter keeps the last value set; an unset value reads as zero/null.
namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class EffectParameter
    {
        object value;

        internal EffectParameter(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public void SetValue(Matrix value) { this.value = value; }
        public void SetValue(Matrix[] value) { this.value = value; }
        public void SetValue(Vector2 value) { this.value = value; }
        public void SetValue(Vector3 value) { this.value = value; }
        public void SetValue(Vector4 value) { this.value = value; }
        public void SetValue(float value) { this.value = value; }
        public void SetValue(int value) { this.value = value; }
        public void SetValue(bool value) { this.value = value; }
        public void SetValue(Texture value) { this.value = value; }

        public Matrix GetValueMatrix() { return Get<Matrix>(); }
        public Vector3 GetValueVector3() { return Get<Vector3>(); }
        public Vector4 GetValueVector4() { return Get<Vector4>(); }
        public float GetValueSingle() { return Get<float>(); }
        public bool GetValueBoolean() { return Get<bool>(); }
        public int GetValueInt32() { return Get<int>(); }
        public Texture2D GetValueTexture2D() { return Get<Texture2D>(); }

        T Get<T>()
        {
            return value is T v ? v : default(T);
        }
    }
}
