/*
 * Three-byte RGB colour written as R, G, B. The properties are get-only, so a value can only be
 * filled by a constructor. Reading therefore goes through the reader constructor, and the
 * interface Deserialize throws.
 */
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    public struct MPColor : IMPNetSerializable
    {
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public MPColor(byte r, byte g, byte b)
        {
            this.R = r;
            this.G = g;
            this.B = b;
        }

        public MPColor(NetDataReader r, uint version)
        {
            this.R = r.GetByte();
            this.G = r.GetByte();
            this.B = r.GetByte();
        }

        public void Serialize(NetDataWriter w, uint version)
        {
            w.Put(this.R);
            w.Put(this.G);
            w.Put(this.B);
        }

        void IMPNetSerializable.Deserialize(NetDataReader r, uint version) =>
            throw new System.InvalidOperationException("use ctor to deserialize struct");
    }
}
