/*
 * Live per-rider state with a fixed 18-byte layout. Speed, power and cadence are stored packed
 * through MPConvert. Speed is kept in tenths, so 36.57 becomes 365.7, then 365, and reads back as
 * 36.5. Values out of range read back as NaN.
 */
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    public class RiderRuntimeData : IMPNetSerializable
    {
        /// <summary>
        /// Id 4 + Time 4 + Status 1 + Distance 4 + SpeedInner 2 + PowerInner 2 + CadenceInner 1 =
        /// 18 bytes.
        /// </summary>
        public const int MaxSerializedSize = 18;

        public int Id { get; set; }
        public uint Time { get; set; }
        public RiderStatus Status { get; set; }
        public float Distance { get; set; }

        public ushort SpeedInner { get; set; }

        public float Speed
        {
            // NaN divided by 10 stays NaN, so the marker survives. The largest speed that can be
            // sent is 6553.4.
            get => MPConvert.UShortToFloat(this.SpeedInner) / 10f;
            set => this.SpeedInner = MPConvert.FloatToUShort(value * 10f);
        }

        public ushort PowerInner { get; set; }

        public float Power
        {
            get => MPConvert.UShortToFloat(this.PowerInner);
            // Stored as whole units. Negative values or 65535 and above become the NaN marker.
            set => this.PowerInner = MPConvert.FloatToUShort(value);
        }

        public float Cadence
        {
            get => MPConvert.ByteToFloat(CadenceInner);
            // Accepts 0 to just under 255. A fraction is dropped, and anything else becomes NaN.
            set => CadenceInner = MPConvert.FloatToByte(value);
        }

        public byte CadenceInner { get; set; }

        public void Serialize(NetDataWriter w, uint version)
        {
            w.Put(this.Id);
            w.Put(this.Time);
            w.Put((byte)this.Status);
            w.Put(this.Distance);
            w.Put(this.SpeedInner);
            w.Put(this.PowerInner);
            w.Put(this.CadenceInner);
        }

        public void Deserialize(NetDataReader r, uint version)
        {
            this.Id = r.GetInt();
            this.Time = r.GetUInt();
            this.Status = (RiderStatus)r.GetByte();
            this.Distance = r.GetFloat();
            this.SpeedInner = r.GetUShort();
            this.PowerInner = r.GetUShort();
            this.CadenceInner = r.GetByte();
        }
    }
}
