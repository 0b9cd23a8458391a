// Stand-in for UNet's NetworkReader: reads what NetworkWriter wrote, byte for byte.
using System;
using System.Text;

namespace UnityEngine.Networking {
	public class NetworkReader {
		byte[] buffer;
		int position;

		public NetworkReader(byte[] buffer) {
			this.buffer = buffer ?? new byte[0];
		}

		byte[] Take(int count) {
			if (count < 0 || this.position + count > this.buffer.Length) {
				throw new IndexOutOfRangeException("NetworkReader: reading " + count + " bytes at " + this.position + " beyond length " + this.buffer.Length);
			}
			byte[] result = new byte[count];
			Array.Copy(this.buffer, this.position, result, 0, count);
			this.position += count;
			return result;
		}

		public byte ReadByte() { return this.Take(1)[0]; }
		public sbyte ReadSByte() { return (sbyte)this.ReadByte(); }
		public bool ReadBoolean() { return this.ReadByte() != 0; }
		public char ReadChar() { return (char)this.ReadUInt16(); }
		/// <summary>
		/// BitConverter uses the machine's byte order, while UNet assembles these values from
		/// little-endian bytes by hand, so the two agree only on little-endian machines.
		/// </summary>
		public short ReadInt16() { return BitConverter.ToInt16(this.Take(2), 0); }
		public ushort ReadUInt16() { return BitConverter.ToUInt16(this.Take(2), 0); }
		public int ReadInt32() { return BitConverter.ToInt32(this.Take(4), 0); }
		public uint ReadUInt32() { return BitConverter.ToUInt32(this.Take(4), 0); }
		public long ReadInt64() { return BitConverter.ToInt64(this.Take(8), 0); }
		public ulong ReadUInt64() { return BitConverter.ToUInt64(this.Take(8), 0); }
		public float ReadSingle() { return BitConverter.ToSingle(this.Take(4), 0); }
		public double ReadDouble() { return BitConverter.ToDouble(this.Take(8), 0); }

		public string ReadString() {
			ushort count = this.ReadUInt16();
			if (count == 0) {
				return "";
			}
			return Encoding.UTF8.GetString(this.Take(count));
		}

		public Vector2 ReadVector2() { return new Vector2(this.ReadSingle(), this.ReadSingle()); }
		public Vector3 ReadVector3() { return new Vector3(this.ReadSingle(), this.ReadSingle(), this.ReadSingle()); }
		public Quaternion ReadQuaternion() { return new Quaternion(this.ReadSingle(), this.ReadSingle(), this.ReadSingle(), this.ReadSingle()); }
		public Color ReadColor() { return new Color(this.ReadSingle(), this.ReadSingle(), this.ReadSingle(), this.ReadSingle()); }

		public byte[] ReadBytesAndSize() {
			ushort count = this.ReadUInt16();
			if (count == 0) {
				return new byte[0];
			}
			return this.Take(count);
		}
	}
}
