using System;
using System.Threading.Tasks;

namespace RoboCritters
{
    public static class ActionExtensions
    {
        /// <summary>
        /// Runs the action on a pool thread once the delay has passed; the caller goes on at once.
        /// </summary>
        public static Task DelayFor(this Action action, TimeSpan delay)
        {
            return Task.Delay(delay).ContinueWith(t => action());
        }
    }
}
