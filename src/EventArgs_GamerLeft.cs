/*
 * Event data carrying the NetGamer that left, fixed at construction.
 */
using System;

namespace RoboCritters
{
    public class EventArgs_GamerLeft : EventArgs
    {
        public NetGamer Gamer { get; }

        public EventArgs_GamerLeft(NetGamer aGamer)
        {
            Gamer = aGamer;
        }
    }
}
