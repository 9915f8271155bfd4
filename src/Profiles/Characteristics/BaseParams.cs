/*
 * Base for parameter objects that are compared by their byte encoding. Two instances are equal
 * when they have the same runtime type and identical ByteData, and the hash mixes the type hash
 * with each byte. ByteData is either set by the size-checked constructor or produced by
 * GenerateBytes on first read and then cached.
 */
using System;
using System.Linq;
using Sydenor.Backend.Device.Ble.Extension;

namespace Sydenor.Backend.Device.Ble.Characteristic
{
	public abstract class BaseParams : IEquatable<BaseParams>
	{
		private byte[] byteData;

		protected BaseParams()
		{
		}

		protected BaseParams(IDeviceEnvironment deviceEnvironment)
		{
			// Only validates the argument; nothing is stored.
			if (deviceEnvironment == null)
			{
				throw new ArgumentNullException(nameof(deviceEnvironment), "Device environment parameter can not be null");
			}
		}

		protected BaseParams(byte[] data, int requiredSize)
		{
			CheckAndSetByteData(data, requiredSize);
		}

		public byte[] ByteData
		{
			// The first read caches GenerateBytes' result, so later changes to subclass state do
			// not change the bytes used for equality and hashing.
			get { return byteData ?? (byteData = GenerateBytes()); }
			
			private set { byteData = value; }
		}

		protected abstract byte[] GenerateBytes();

		public bool Equals(BaseParams other)
		{
			return GetType() == other?.GetType() && other.ByteData.SequenceEqual(ByteData);
		}

		public override bool Equals(object other)
		{
			return Equals(other as BaseParams);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int hash = GetType().GetHashCode();
				byte[] bytes = ByteData;
				if (bytes != null)
				{
					foreach (byte b in bytes)
					{
						hash = hash * 31 + b;
					}
				}

				return hash;
			}
		}

		private void CheckAndSetByteData(byte[] data, int requiredSize)
		{
			if (data == null || data.Length != requiredSize)
			{
				throw new ArgumentException($"{nameof(data)} must be {requiredSize} bytes long");
			}

			ByteData = data;
		}

		public static bool operator ==(BaseParams p1, BaseParams p2)
		{
			if (ReferenceEquals(p1, p2))
			{
				return true;
			}

			if ((object) p1 == null || (object) p2 == null)
			{
				return false;
			}

			return p1.Equals(p2);
		}

		public static bool operator !=(BaseParams p1, BaseParams p2)
		{
			return !(p1 == p2);
		}
	}
}
