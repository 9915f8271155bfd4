/*
 * Asks for the results of one split, identified by a short index that is the message's only field.
 */
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    public class SplitResultsRequestMesage : IMPNetSerializable
    {
        public short Index { get; set; }

        public void Serialize(NetDataWriter w, uint version)
        {
            w.Put(this.Index);
        }

        public void Deserialize(NetDataReader r, uint version)
        {
            this.Index = r.GetShort();
        }
    }
}
