// Stand-in for UNet's MessageBase: by default writes/reads the public instance fields in declaration order, as the UNet weaver would generate.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Networking {
	public abstract class MessageBase {
		static readonly Dictionary<Type, FieldInfo[]> fieldsByType = new Dictionary<Type, FieldInfo[]>();

		public virtual void Deserialize(NetworkReader reader) {
			foreach (FieldInfo field in Fields(this.GetType())) {
				field.SetValue(this, ReadValue(reader, field.FieldType));
			}
		}

		public virtual void Serialize(NetworkWriter writer) {
			foreach (FieldInfo field in Fields(this.GetType())) {
				WriteValue(writer, field.FieldType, field.GetValue(this));
			}
		}

		static FieldInfo[] Fields(Type type) {
			lock (fieldsByType) {
				FieldInfo[] fields;
				if (!fieldsByType.TryGetValue(type, out fields)) {
					fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance)
						.Where(f => !f.IsInitOnly)
						.OrderBy(f => BaseDepth(f.DeclaringType)).ThenBy(f => f.MetadataToken)
						.ToArray();
					fieldsByType[type] = fields;
				}
				return fields;
			}
		}

		static int BaseDepth(Type type) {
			int depth = 0;
			for (Type t = type.BaseType; t != null; t = t.BaseType) {
				depth++;
			}
			return depth;
		}

		static void WriteValue(NetworkWriter writer, Type type, object value) {
			if (type.IsEnum) { writer.Write(Convert.ToInt32(value)); return; }
			if (type == typeof(int)) { writer.Write((int)value); return; }
			if (type == typeof(uint)) { writer.Write((uint)value); return; }
			if (type == typeof(short)) { writer.Write((short)value); return; }
			if (type == typeof(ushort)) { writer.Write((ushort)value); return; }
			if (type == typeof(byte)) { writer.Write((byte)value); return; }
			if (type == typeof(sbyte)) { writer.Write((sbyte)value); return; }
			if (type == typeof(long)) { writer.Write((long)value); return; }
			if (type == typeof(ulong)) { writer.Write((ulong)value); return; }
			if (type == typeof(float)) { writer.Write((float)value); return; }
			if (type == typeof(double)) { writer.Write((double)value); return; }
			if (type == typeof(bool)) { writer.Write((bool)value); return; }
			if (type == typeof(char)) { writer.Write((char)value); return; }
			if (type == typeof(string)) { writer.Write((string)value); return; }
			if (type == typeof(Vector2)) { writer.Write((Vector2)value); return; }
			if (type == typeof(Vector3)) { writer.Write((Vector3)value); return; }
			if (type == typeof(Quaternion)) { writer.Write((Quaternion)value); return; }
			if (type == typeof(Color)) { writer.Write((Color)value); return; }
			if (type == typeof(byte[])) { writer.WriteBytesFull((byte[])value); return; }
			if (type.IsArray) {
				// ushort count, then the elements; a null array goes as empty, as the weaver's writers do.
				Array array = (Array)value;
				if (array == null) {
					writer.Write((ushort)0);
					return;
				}
				writer.Write((ushort)array.Length);
				Type elementType = type.GetElementType();
				for (int i = 0; i < array.Length; i++) {
					WriteValue(writer, elementType, array.GetValue(i));
				}
				return;
			}
			if (typeof(MessageBase).IsAssignableFrom(type)) {
				((MessageBase)value).Serialize(writer);
				return;
			}
			// An unsupported field type throws here only when a message is sent, whereas the UNet
			// weaver rejects such a field when it processes the build.
			throw new NotSupportedException("MessageBase: cannot serialize a field of type " + type);
		}

		static object ReadValue(NetworkReader reader, Type type) {
			if (type.IsEnum) { return Enum.ToObject(type, reader.ReadInt32()); }
			if (type == typeof(int)) { return reader.ReadInt32(); }
			if (type == typeof(uint)) { return reader.ReadUInt32(); }
			if (type == typeof(short)) { return reader.ReadInt16(); }
			if (type == typeof(ushort)) { return reader.ReadUInt16(); }
			if (type == typeof(byte)) { return reader.ReadByte(); }
			if (type == typeof(sbyte)) { return reader.ReadSByte(); }
			if (type == typeof(long)) { return reader.ReadInt64(); }
			if (type == typeof(ulong)) { return reader.ReadUInt64(); }
			if (type == typeof(float)) { return reader.ReadSingle(); }
			if (type == typeof(double)) { return reader.ReadDouble(); }
			if (type == typeof(bool)) { return reader.ReadBoolean(); }
			if (type == typeof(char)) { return reader.ReadChar(); }
			if (type == typeof(string)) { return reader.ReadString(); }
			if (type == typeof(Vector2)) { return reader.ReadVector2(); }
			if (type == typeof(Vector3)) { return reader.ReadVector3(); }
			if (type == typeof(Quaternion)) { return reader.ReadQuaternion(); }
			if (type == typeof(Color)) { return reader.ReadColor(); }
			if (type == typeof(byte[])) { return reader.ReadBytesAndSize(); }
			if (type.IsArray) {
				Type elementType = type.GetElementType();
				int count = reader.ReadUInt16();
				Array array = Array.CreateInstance(elementType, count);
				for (int i = 0; i < count; i++) {
					array.SetValue(ReadValue(reader, elementType), i);
				}
				return array;
			}
			if (typeof(MessageBase).IsAssignableFrom(type)) {
				MessageBase msg = (MessageBase)Activator.CreateInstance(type);
				msg.Deserialize(reader);
				return msg;
			}
			throw new NotSupportedException("MessageBase: cannot deserialize a field of type " + type);
		}
	}
}
