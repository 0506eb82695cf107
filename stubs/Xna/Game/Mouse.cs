// Stand-in for XNA 3.1: the mouse in the game window's client area (no extra buttons).
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Input
{
    public enum ButtonState
    {
        Released,
        Pressed
    }

    public struct MouseState
    {
        public int X { get; internal set; }
        public int Y { get; internal set; }
        public ButtonState LeftButton { get; internal set; }
        public ButtonState RightButton { get; internal set; }
        public ButtonState MiddleButton { get; internal set; }
        /// <summary>Wheel moves since the game started, 120 per notch.</summary>
        public int ScrollWheelValue { get; internal set; }
    }

    public static class Mouse
    {
        public static MouseState GetState()
        {
            var game = Game.Current;
            // With no running game this gives zero coordinates with every button released,
            // whatever the real mouse does, unlike XNA, which reads the real mouse.
            if (game == null)
            {
                return new MouseState();
            }
            var p = game.Form.PointToClient(Cursor.Position);
            var b = Control.MouseButtons;
            return new MouseState
            {
                X = p.X,
                Y = p.Y,
                LeftButton = State(b, MouseButtons.Left),
                RightButton = State(b, MouseButtons.Right),
                MiddleButton = State(b, MouseButtons.Middle),
                ScrollWheelValue = game.Wheel
            };
        }

        public static void SetPosition(int x, int y)
        {
            Cursor.Position = Game.Current.Form.PointToScreen(new System.Drawing.Point(x, y));
        }

        private static ButtonState State(MouseButtons buttons, MouseButtons button)
        {
            return (buttons & button) != 0 ? ButtonState.Pressed : ButtonState.Released;
        }
    }
}
