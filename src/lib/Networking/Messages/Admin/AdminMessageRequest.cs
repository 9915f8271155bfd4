/*
 * Admin command message holding one string. The string is written as is and read back with a
 * length limit of 10240.
 */
using LiteNetLib.Utils;

namespace MPCommon.Messages.Admin
{
    public class AdminMessageRequest : IMPNetSerializable
    {
        public string Cmd { get; set; }

        public void Serialize(NetDataWriter w, uint version)
        {
            w.Put(this.Cmd);
        }

        public void Deserialize(NetDataReader r, uint version)
        {
            this.Cmd = r.GetString(10240);
        }
    }
}
