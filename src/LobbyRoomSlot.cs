/*
 * Tracks one lobby slot: whether it is open or occupied, the NetGamer and gamertag in it, a ready
 * flag, and its tank color. Colors are handled as indices into Game1.tankColors. changeTankColor
 * walks that array cyclically, skipping any index held by another occupied slot in
 * NetworkMgr.slots. releaseSlot returns the slot to its empty state and clears its color's
 * Game1.colorsBeingUsed flag.
 */
using System;

using Microsoft.Xna.Framework;

namespace RoboCritters
{
    public class LobbyRoomSlot
    {
        private LobbyRoomSlotState lobbyRoomSlotState;
        public bool ready;
        private Color tankColor;
        public String gamertag;
        private NetGamer gamer;

        public LobbyRoomSlotState LobbyRoomSlotState { get { return lobbyRoomSlotState; } set { lobbyRoomSlotState = value; } }
        public Color TankColor { get { return tankColor; } set { tankColor = value; } }
        public NetGamer Gamer { get { return gamer; } set { gamer = value; } }

        public LobbyRoomSlot()
        {
            // New slots and released slots take the last color in Game1.tankColors.
            tankColor = Game1.tankColors[Game1.tankColors.Length - 1];
            gamertag = "";
        }

        /// <summary>
        /// Only when hostActioned is true does the slot move to the next free color, starting from
        /// its current one. Otherwise TankColor is left unchanged. A null gamer throws before any
        /// state changes.
        /// </summary>
        public void assignPlayerToSlot(NetGamer gamer, bool hostActioned)
        {
            if (gamer == null)
            {
                throw new Exception("Error: Gamer must not be null here");
            }
            LobbyRoomSlotState = RoboCritters.LobbyRoomSlotState.OCCUPIED;
            if (hostActioned)
            {
                changeTankColor(true);
            }
            Gamer = gamer;
            gamertag = gamer.GamerName;
        }

        public void releaseSlot()
        {
            // This must run before tankColor is reset, since it finds the flag to clear by
            // matching the current color.
            releaseColor();
            tankColor = Game1.tankColors[Game1.tankColors.Length - 1];
            gamertag = "";
            Gamer = null;
            LobbyRoomSlotState = RoboCritters.LobbyRoomSlotState.OPEN;
        }

        /// <summary>
        /// Steps one index, wraps at either end, then keeps stepping while the index is taken.
        /// Example: with four colors, current index 3 and forward, the step gives 4, which wraps to
        /// 0. If an occupied slot holds index 0, it moves on to 1.
        /// </summary>
        public void changeTankColor(bool forward)
        {
            int colPos = colorPosInColorArray(tankColor);
            if (forward)
            {
                colPos++;
            }
            if (!forward)
            {
                colPos--;
            }
            if (colPos == Game1.tankColors.Length)
            {
                colPos = 0;
            }
            if (colPos == -1)
            {
                colPos = Game1.tankColors.Length - 1;
            }
            while (!SlotColourAvailable(this, colPos))
            {
                if (forward)
                {
                    colPos++;
                }
                if (!forward)
                {
                    colPos--;
                }
                if (colPos == Game1.tankColors.Length)
                {
                    colPos = 0;
                }
                if (colPos == -1)
                {
                    colPos = Game1.tankColors.Length - 1;
                }
            }
            TankColor = Game1.tankColors[colPos];
        }

        /// <summary>
        /// Skips curSlot itself and every slot that is not OCCUPIED, so the colors of open slots
        /// never block a choice.
        /// </summary>
        public static bool SlotColourAvailable(LobbyRoomSlot curSlot, int colPos)
        {
            foreach (LobbyRoomSlot slot in NetworkMgr.slots)
            {
                if (slot == curSlot)
                {
                    continue;
                }
                int sColPos = colorPosInColorArray(slot.TankColor);
                if (slot.LobbyRoomSlotState == LobbyRoomSlotState.OCCUPIED)
                {
                    if (colPos == sColPos)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Matches by Color equality and returns -1 when the color is not in the array.
        /// </summary>
        private static int colorPosInColorArray(Color color)
        {
            int colPos = 0;
            bool foundColor = false;
            for (; colPos < Game1.tankColors.Length; colPos++)
            {
                if (color == Game1.tankColors[colPos])
                {
                    foundColor = true;
                    break;
                }
            }
            if (!foundColor)
            {
                return -1;
            }
            return colPos;
        }

        /// <summary>
        /// Clears every colorsBeingUsed entry whose color equals tankColor.
        /// </summary>
        private void releaseColor()
        {
            for (int i = 0; i < Game1.tankColors.Length; i++)
            {
                if (tankColor.Equals(Game1.tankColors[i]))
                {
                    Game1.colorsBeingUsed[i] = false;
                }
            }
        }

        private int getTankColorPos()
        {
            int colPos = 0;
            bool found = false;
            for (; colPos < Game1.tankColors.Length; colPos++)
            {
                if (tankColor == Game1.tankColors[colPos])
                {
                    found = true;
                    break;
                }
            }
            if (found)
            {
                return colPos;
            }
            return -1;
        }
    }
}
