// Stand-in for UNet's NetworkWriter: real little-endian binary writing into a growing buffer.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking {
	public class NetworkWriter {
		MemoryStream stream = new MemoryStream();

		public NetworkWriter() {
		}

		public byte[] ToArray() {
			return this.stream.ToArray();
		}

		void Raw(byte[] bytes) {
			this.stream.Write(bytes, 0, bytes.Length);
		}

		public void Write(byte value) { this.stream.WriteByte(value); }
		public void Write(sbyte value) { this.stream.WriteByte((byte)value); }
		public void Write(bool value) { this.stream.WriteByte((byte)(value ? 1 : 0)); }
		public void Write(char value) { this.Write((ushort)value); }
		public void Write(short value) { this.Raw(BitConverter.GetBytes(value)); }
		public void Write(ushort value) { this.Raw(BitConverter.GetBytes(value)); }
		public void Write(int value) { this.Raw(BitConverter.GetBytes(value)); }
		public void Write(uint value) { this.Raw(BitConverter.GetBytes(value)); }
		public void Write(long value) { this.Raw(BitConverter.GetBytes(value)); }
		public void Write(ulong value) { this.Raw(BitConverter.GetBytes(value)); }
		public void Write(float value) { this.Raw(BitConverter.GetBytes(value)); }
		public void Write(double value) { this.Raw(BitConverter.GetBytes(value)); }

		// A string is a ushort byte count and its UTF-8 bytes; null is written as empty, as UNet does.
		public void Write(string value) {
			if (value == null) {
				this.Write((ushort)0);
				return;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(value);
			if (bytes.Length >= 32768) {
				throw new IndexOutOfRangeException("Serialize(string) too long: " + bytes.Length);
			}
			this.Write((ushort)bytes.Length);
			this.Raw(bytes);
		}

		public void Write(Vector2 value) { this.Write(value.x); this.Write(value.y); }
		public void Write(Vector3 value) { this.Write(value.x); this.Write(value.y); this.Write(value.z); }
		public void Write(Quaternion value) { this.Write(value.x); this.Write(value.y); this.Write(value.z); this.Write(value.w); }
		public void Write(Color value) { this.Write(value.r); this.Write(value.g); this.Write(value.b); this.Write(value.a); }

		// Length-prefixed (ushort) bytes; null is written as empty.
		public void WriteBytesFull(byte[] buffer) {
			if (buffer == null) {
				this.Write((ushort)0);
				return;
			}
			// Buffers over 65535 bytes are not checked here, so the ushort count wraps; UNet logs
			// an error for them and writes nothing.
			this.Write((ushort)buffer.Length);
			this.Raw(buffer);
		}
	}
}
