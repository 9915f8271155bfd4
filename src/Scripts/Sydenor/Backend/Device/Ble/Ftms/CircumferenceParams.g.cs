using System;
using Sydenor.Backend.Device.Ble.Characteristic;
using PeldaRia.Utils;
using FtmsHelper = Sydenor.Backend.Device.Ble.Ftms.ControlPointValue;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    public class CircumferenceParams : BaseParams
    {
        public double Circumference { get; }
        
        public CircumferenceParams(double circumference)
        {
            this.Circumference  = circumference;
        }

        public CircumferenceParams(byte[] data) : base(data, 2)
        {
            this.Circumference = (double) BitConvertHelper.ToUInt16(data, 0) / 10.00;
        }

        public override int GetHashCode()
        {
            return Circumference.GetHashCode();
        }

        protected override byte[] GenerateBytes()
        {
            var stream = new Backend.Utils.IO.MemoryStreamWriter();
            stream.Write((ushort) Math.Round(this.Circumference * 10.00));
            return stream.GetBytes();
        }
    }
    
    public static class CircumferenceParamsExtension
    {
        public static String ToLogString(this CircumferenceParams param)
        {
            return $"{param.GetType()} [circumference: {param.Circumference}]";
        }
    }
}
