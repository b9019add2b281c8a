// Stands in for MonoGame's GamePad: the real pad where one is connected, else players one and two
// are built from the keyboard (always connected):
//   Pad                 Player one                     Player two
//   Left stick ^ < v >  Up Left Down Right (arrows)    W A S D
//   Right stick ^ < v > I J K L                        T F G H
//   D-pad ^ < v >       Home Delete End PageDown       NumPad8 NumPad4 NumPad2 NumPad6
//   A B X Y             Enter Backspace U O            Space LeftShift Q E
//   Start, Back         P, Escape                      Tab, ` (OemTilde)
//   LT LB RB RT         7 8 9 0                        1 2 3 4
//   Left, right click   N, M                           Z, X
using System;

namespace Microsoft.Xna.Framework.Input
{
    public static class GamePad
    {
        static readonly Type real = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Input.GamePad");
        static readonly Func<PlayerIndex, GamePadDeadZone, GamePadDeadZone, GamePadState> realGetState =
            real.GetMethod("GetState", new[] { typeof(PlayerIndex), typeof(GamePadDeadZone), typeof(GamePadDeadZone) })
                .CreateDelegate<Func<PlayerIndex, GamePadDeadZone, GamePadDeadZone, GamePadState>>();
        static readonly Func<PlayerIndex, float, float, bool> realSetVibration =
            real.GetMethod("SetVibration", new[] { typeof(PlayerIndex), typeof(float), typeof(float) })
                .CreateDelegate<Func<PlayerIndex, float, float, bool>>();

        // Per player: both sticks (up, left, down, right), then one key for each of these buttons.
        static readonly Buttons[] buttons =
        {
            Buttons.DPadUp, Buttons.DPadLeft, Buttons.DPadDown, Buttons.DPadRight, Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Start,
            Buttons.Back, Buttons.LeftShoulder, Buttons.RightShoulder, Buttons.LeftStick, Buttons.RightStick, Buttons.LeftTrigger, Buttons.RightTrigger
        };
        static readonly Keys[][] keys =
        {
            new[] { Keys.Up, Keys.Left, Keys.Down, Keys.Right, Keys.I, Keys.J, Keys.K, Keys.L, Keys.Home, Keys.Delete, Keys.End, Keys.PageDown,
                Keys.Enter, Keys.Back, Keys.U, Keys.O, Keys.P, Keys.Escape, Keys.D8, Keys.D9, Keys.N, Keys.M, Keys.D7, Keys.D0 },
            new[] { Keys.W, Keys.A, Keys.S, Keys.D, Keys.T, Keys.F, Keys.G, Keys.H, Keys.NumPad8, Keys.NumPad4, Keys.NumPad2, Keys.NumPad6,
                Keys.Space, Keys.LeftShift, Keys.Q, Keys.E, Keys.Tab, Keys.OemTilde, Keys.D2, Keys.D3, Keys.Z, Keys.X, Keys.D1, Keys.D4 },
        };

        public static GamePadState GetState(PlayerIndex playerIndex) => GetState(playerIndex, GamePadDeadZone.IndependentAxes);

        public static GamePadState GetState(PlayerIndex playerIndex, GamePadDeadZone deadZoneMode)
        {
            GamePadState state = realGetState(playerIndex, deadZoneMode, deadZoneMode);
            int p = (int)playerIndex;
            if (state.IsConnected || p > 1)
                return state;
            KeyboardState kb = Keyboard.GetState();
            Keys[] k = keys[p];
            Vector2 Stick(int i)
            {
                var v = new Vector2((kb.IsKeyDown(k[i + 3]) ? 1 : 0) - (kb.IsKeyDown(k[i + 1]) ? 1 : 0), (kb.IsKeyDown(k[i]) ? 1 : 0) - (kb.IsKeyDown(k[i + 2]) ? 1 : 0));
                return v == Vector2.Zero ? v : Vector2.Normalize(v);
            }
            Buttons down = 0;
            for (int i = 0; i < buttons.Length; i++)
                if (kb.IsKeyDown(k[8 + i])) down |= buttons[i];
            return new GamePadState(Stick(0), Stick(4), (down & Buttons.LeftTrigger) != 0 ? 1 : 0, (down & Buttons.RightTrigger) != 0 ? 1 : 0, down);
        }

        public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor) => realSetVibration(playerIndex, leftMotor, rightMotor);
    }
}
