/*
 * Event data carrying the NetGamer that joined, fixed at construction.
 */
using System;

namespace RoboCritters
{
    public class EventArgs_GamerJoined : EventArgs
    {
        public NetGamer Gamer { get; }

        public EventArgs_GamerJoined(NetGamer aGamer)
        {
            Gamer = aGamer;
        }
    }
}
