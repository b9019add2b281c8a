/*
 * Input keeps the current and previous gamepad state for four player slots, so that callers can
 * tell a held button from a fresh press. getStates polls all four pads into GpadStates.
 * setPrevStates copies that poll into PrevGpadStates, and isPressedOnce compares the two arrays.
 * The lookup helpers map a PlayerIndex or a tank's slot to a stored state, and they return a
 * default state when the index is -1. A keyboard-and-mouse mapping builds a synthetic gamepad
 * state whose layout depends on whether gameplay is running.
 */
using System;
using Microsoft.Xna.Framework;
using RoboCritters;
using Microsoft.Xna.Framework.Input;

namespace RoboCritters
{
    static class Input
    {
        /// <summary>
        /// Both arrays are indexed by PlayerIndex cast to int, from 0 to 3.
        /// </summary>
        public static GamePadState[] GpadStates = new GamePadState[4];
        public static GamePadState[] PrevGpadStates = new GamePadState[4]; 
	    /// <summary>
	    /// With None, stick values come back raw, and the framework applies no dead-zone filtering.
	    /// </summary>
	    public const GamePadDeadZone deadZoneType = GamePadDeadZone.None;

        public static void getStates()
        {
            for (int i = 0; i < 4; i++)
            {
                GpadStates[i] = GamePad.GetState((PlayerIndex)i, deadZoneType);
                if (i == 0)
                {
                    bool THIS_IS_JUST_TO_SET_CONTROLS_AND_READ_INPUT_AGAIN = GpadStates[i].IsConnected;
                }
            }
        }

        /// <summary>
        /// During gameplay, keys drive movement and actions, and the mouse aims. Outside gameplay,
        /// the arrow keys act as a half-deflected left stick.
        /// </summary>
        static GamePadState makeGamepadStateFromKeyboard()
        {
            KeyboardState keyboardState = Keyboard.GetState();
            MouseState mouseState = Mouse.GetState();
            Buttons buttons = new Buttons();
            Vector2 leftStick = new Vector2();
            Vector2 rightStick = new Vector2();
            float rightTrigger = 0;
            float leftTrigger = 0;

            if (Game1.gameState == GameState.game)
            {
                if (keyboardState.IsKeyDown(Keys.Escape)) buttons = buttons | Buttons.Back;
                if (keyboardState.IsKeyDown(Keys.Space)) buttons = buttons | Buttons.B;
                if (keyboardState.IsKeyDown(Keys.C)) buttons = buttons | Buttons.DPadLeft;
                if (keyboardState.IsKeyDown(Keys.X)) buttons = buttons | Buttons.DPadRight;
                if (keyboardState.IsKeyDown(Keys.Z)) buttons = buttons | Buttons.Y;
                if (keyboardState.IsKeyDown(Keys.A)) leftStick.X = -1;
                // S pushes the left stick to +1 on Y. W is sent as DPadUp rather than as a stick
                // direction.
                if (keyboardState.IsKeyDown(Keys.S)) leftStick.Y = 1;
                if (keyboardState.IsKeyDown(Keys.D)) leftStick.X = 1;
                if (keyboardState.IsKeyDown(Keys.W)) buttons = buttons | Buttons.DPadUp;
                Vector2 mousePos = new Vector2(mouseState.X, mouseState.Y);
                Vector2 tankPos = Game1.tanks[0].position;
                // Aim is the unit direction from the first tank to the cursor. Y is negated
                // because screen Y grows downward. Example: a cursor 30 right of and 40 below the
                // tank gives (0.6, 0.8), which is sent as (0.6, -0.8).
                Vector2 relativePos = mousePos - tankPos;
                relativePos.Normalize();
                rightStick = new Vector2(relativePos.X, -relativePos.Y);
                if(mouseState.LeftButton == ButtonState.Pressed) rightTrigger = 1;
                if(mouseState.RightButton == ButtonState.Pressed) leftTrigger = 1;
                if (keyboardState.IsKeyDown(Keys.E)) buttons = buttons | Buttons.X;
                if (keyboardState.IsKeyDown(Keys.LeftControl)) buttons = buttons | Buttons.RightThumbstickLeft;
                if (keyboardState.IsKeyDown(Keys.Q)) { buttons = buttons | Buttons.RightThumbstickLeft; buttons = buttons | Buttons.LeftThumbstickRight; }
            }
            else
            {
                // With opposite keys held, the later check wins, so Down overrides Up and Left
                // overrides Right.
                if (keyboardState.IsKeyDown(Keys.Up)) leftStick.Y = 0.5f;
                if (keyboardState.IsKeyDown(Keys.Down)) leftStick.Y = -0.5f;
                if (keyboardState.IsKeyDown(Keys.Right)) leftStick.X = 0.5f;
                if (keyboardState.IsKeyDown(Keys.Left)) leftStick.X = -0.5f;
                if (keyboardState.IsKeyDown(Keys.A)) buttons = buttons | Buttons.DPadLeft;
                if (keyboardState.IsKeyDown(Keys.B)) buttons = buttons | Buttons.DPadRight;
                if (keyboardState.IsKeyDown(Keys.Y)) buttons = buttons | Buttons.Y;
                if (keyboardState.IsKeyDown(Keys.X)) buttons = buttons | Buttons.X;
                if (keyboardState.IsKeyDown(Keys.Enter)) buttons = buttons | Buttons.DPadLeft;
                if (keyboardState.IsKeyDown(Keys.Space)) buttons = buttons | Buttons.Back;
            }

            return new GamePadState(leftStick, rightStick, rightTrigger, leftTrigger, buttons);
        }

        /// <summary>
        /// Call this after the frame's isPressedOnce checks and before the next getStates. If it
        /// ran right after getStates, both arrays would match and no press would register.
        /// </summary>
        public static void setPrevStates()
        {
            for (int temp = 0; temp < 4; temp++)
            {
                Input.PrevGpadStates[temp] = Input.GpadStates[temp];
            }
        }

        /// <summary>
        /// Both arrays are cleared to default states. A button already held at the next poll
        /// therefore counts as a new press in isPressedOnce.
        /// </summary>
        public static void resetStates()
        {
            for(int temp = 0; temp < 4; temp++)
            {
                Input.GpadStates[temp] = new GamePadState();
            }
            for(int temp = 0; temp < 4; temp++)
            {
                Input.PrevGpadStates[temp] = new GamePadState();
            }
        }

        public static GamePadState getGpadState(PlayerIndex index)
        {
            // A slot of -1 or above 3 yields a default state, with no buttons down and the sticks
            // centered.
            if ((int)index == -1 || (int)index > 3)
            {
                return new GamePadState();
            }
            return Input.GpadStates[(int)index];
        }

        public static GamePadState getPrevGpadState(PlayerIndex index)
        {
            if ((int)index == -1)
            {
                return new GamePadState();
            }
            return Input.PrevGpadStates[(int)index];
        }

        /// <summary>
        /// This returns true only on the frame a button goes from up to down. While the button is
        /// held, it returns false once setPrevStates has copied the down state.
        /// </summary>
        public static bool isPressedOnce(PlayerIndex index, Buttons button)
        {
            int playerIndex = (int)index;
            if (Input.GpadStates[playerIndex].IsButtonDown(button) && Input.PrevGpadStates[playerIndex].IsButtonUp(button))
            {
                return true;
            }
            return false;
        }

        public static GamePadState getGpadStateFromTankPos(int tankpos)
        {
            // The length check runs first, so the tanks array is never read past its end. A tank
            // whose playerIndex is -1 gets a state with no input.
            if (Game1.tanks.Length <= tankpos || (int)Game1.tanks[tankpos].playerIndex == -1)
            {
                return new GamePadState();
            }
            return Input.GpadStates[(int)Game1.tanks[tankpos].playerIndex];
        }

        public static GamePadState getPrevGpadStateFromTankPos(int tankpos)
        {
            if (Game1.tanks.Length <= tankpos || (int)Game1.tanks[tankpos].playerIndex == -1)
            {
                return new GamePadState();
            }
            return Input.PrevGpadStates[(int)Game1.tanks[tankpos].playerIndex];
        }

        public static void setGamePadVibration(PlayerIndex playerIndex, float leftStr, float rightStr)
        {
            int index = (int)playerIndex;
            // Vibration is sent only for slots 0 to 3. Any other index is ignored.
            if (index != -1 && index <= 3)
            {
                GamePad.SetVibration(playerIndex, leftStr, rightStr);
            }
        }
    }
}
