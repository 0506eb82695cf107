// Stand-in for XNA 3.1: the keys pressed in the game thread's windows (the game window, the editor window).
using System;
using System.Linq;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>XNA's values: the Windows virtual-key codes.</summary>
    public enum Keys
    {
        Back = 8,
        Enter = 13,
        Escape = 27,
        Space = 32,
        Up = 38,
        D0 = 48, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        NumPad0 = 96, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
        LeftShift = 160,
        RightShift = 161,
        LeftControl = 162,
        LeftAlt = 164,
        OemTilde = 192
    }

    public struct KeyboardState
    {
        private readonly Keys[] keys;

        public KeyboardState(params Keys[] keys)
        {
            this.keys = keys;
        }

        public bool IsKeyDown(Keys key)
        {
            return keys != null && Array.IndexOf(keys, key) >= 0;
        }

        public bool IsKeyUp(Keys key)
        {
            return !IsKeyDown(key);
        }
    }

    public static class Keyboard
    {
        public static KeyboardState GetState()
        {
            var game = Game.Current;
            // With no running game no key reads as down here, unlike XNA, which reads the real
            // keyboard.
            if (game == null)
            {
                return new KeyboardState();
            }
            lock (game.PressedKeys)
            {
                return new KeyboardState(game.PressedKeys.ToArray());
            }
        }

        public static KeyboardState GetState(PlayerIndex playerIndex)
        {
            return GetState();
        }
    }
}
