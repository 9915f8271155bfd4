/*
 * Admin reply message holding an array of strings. It is written with the writer's PutArray and
 * read with GetStringArray.
 */
using LiteNetLib.Utils;

namespace MPCommon.Messages.Admin
{
    public class AdminMessageResponse : IMPNetSerializable
    {
        public string[] Response { get; set; }

        public void Serialize(NetDataWriter w, uint version)
        {
            w.PutArray(this.Response);
        }

        public void Deserialize(NetDataReader r, uint version)
        {
            this.Response = r.GetStringArray();
        }
    }
}
