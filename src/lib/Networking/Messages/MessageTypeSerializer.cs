/*
 * Writes and reads the message type as a 16-bit short, matching SerializedSize of 2 bytes.
 */
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    public static class MessageTypeSerializer
    {
        public const int SerializedSize = 2;

        public static void Put(NetDataWriter w, MessageType msg) => w.Put((short) msg);
        public static MessageType Get(NetDataReader r) => (MessageType) r.GetShort();
    }
}
