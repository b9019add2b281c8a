/*
 * Event data holding a byte array and a machine-id string, both stored as given by the constructor
 * and read-only afterward.
 */
using System;

namespace RoboCritters
{
    public class EventArgs_DataPacketReceived : EventArgs
    {
        public string NetEnvMachineId { get; }
        public byte[] packetData { get; }

        public EventArgs_DataPacketReceived(string NetEnvMachineId, byte[] packetData)
        {
            this.NetEnvMachineId = NetEnvMachineId;
            this.packetData = packetData;
        }
    }
}
