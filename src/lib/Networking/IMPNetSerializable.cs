using LiteNetLib.Utils;

namespace MPCommon
{
    // A message (or part of one) that writes itself to the race server's packets and reads itself back.
    // Deserialize must read the fields in the order Serialize wrote them; version is the protocol version.
    public interface IMPNetSerializable
    {
        void Serialize(NetDataWriter w, uint version);

        void Deserialize(NetDataReader r, uint version);
    }
}
