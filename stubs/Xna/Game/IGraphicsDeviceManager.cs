// Stand-in for XNA 3.1: the part of the graphics device manager that Game.Run uses.
namespace Microsoft.Xna.Framework
{
    public interface IGraphicsDeviceManager
    {
        bool BeginDraw();
        void CreateDevice();
        void EndDraw();
    }
}
