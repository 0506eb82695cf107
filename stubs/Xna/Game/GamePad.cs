// Stand-in for XNA 3.1: no game pad is connected (all released, sticks and triggers at zero).
namespace Microsoft.Xna.Framework.Input
{
    public enum Buttons
    {
        Back = 32,
        A = 4096,
        B = 8192,
        Y = 32768
    }

    public struct GamePadButtons
    {
        public ButtonState A { get; }
        public ButtonState B { get; }
    }

    public struct GamePadTriggers
    {
        public float Left { get; }
        public float Right { get; }
    }

    public struct GamePadThumbSticks
    {
        public Vector2 Left { get; }
        public Vector2 Right { get; }
    }

    public struct GamePadState
    {
        public bool IsConnected { get; }
        public GamePadButtons Buttons { get; }
        public GamePadTriggers Triggers { get; }
        public GamePadThumbSticks ThumbSticks { get; }

        public bool IsButtonDown(Buttons button)
        {
            return false;
        }

        public bool IsButtonUp(Buttons button)
        {
            return true;
        }
    }

    public static class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            // Always a disconnected pad, even with one plugged in, unlike XNA.
            return new GamePadState();
        }
    }
}
