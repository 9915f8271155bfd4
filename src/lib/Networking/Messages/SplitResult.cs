/*
 * One rider's time for a split, written as an int rider id then a uint time, 8 bytes in all.
 */
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    public class SplitResult : IMPNetSerializable
    {
        public int RiderId { get; set; }
        public uint Time { get; set; }

        public void Serialize(NetDataWriter w, uint version)
        {
            w.Put(this.RiderId);
            w.Put(this.Time);
        }

        public void Deserialize(NetDataReader r, uint version)
        {
            this.RiderId = r.GetInt();
            this.Time = r.GetUInt();
        }
    }
}
