/*
 * Event data carrying the NetworkSessionEndReason for a session's end, set once in the constructor
 * and read-only afterward.
 */
using System;
using Microsoft.Xna.Framework.Net;

namespace RoboCritters
{
    public class EventArgs_SessionEnded : EventArgs
    {
        public NetworkSessionEndReason EndReason { get; }

        public EventArgs_SessionEnded(NetworkSessionEndReason aEndReason)
        {
            EndReason = aEndReason;
        }
    }
}
