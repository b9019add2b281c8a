/*
 * Pairs a received message with the gamer it came from. NetGamer queues these and hands them out.
 */
namespace RoboCritters
{
    public class NetMessageWrap
    {

        public NetGamer sentFrom { get; }
        public NetIncomingMessage netIncomingMsg { get; }

        public NetMessageWrap(NetGamer pSentFrom, NetIncomingMessage pNetIncomingMsg)
        {
            this.sentFrom = pSentFrom;
            this.netIncomingMsg = pNetIncomingMsg;
        }
    }
}
