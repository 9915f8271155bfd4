/*
 * An immutable message that carries the NTP offset, published when server time synchronization
 * succeeds.
 */
using System;

namespace Sydenor.Backend.OnlineRace
{
    public class ServerTimeSynchronizedMessage
    {
        public TimeSpan Offset { get; }

        public ServerTimeSynchronizedMessage(TimeSpan offset)
        {
            Offset = offset;
        }
    }
}
