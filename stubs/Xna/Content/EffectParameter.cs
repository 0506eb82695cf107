// Stand-in for XNA 3.1: a parameter keeps the last value set (no shader reads it).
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
        public void SetValue(Vector3 value) { this.value = value; }
        public void SetValue(float value) { this.value = value; }
        public void SetValue(Texture value) { this.value = value; }
    }
}
