/*
 * Extends BinaryWriter and BinaryReader with matching write and read helpers for counted
 * collections, dictionaries, Unity vector and bounds types, Guid, DateTime and nullable values.
 * Every collection starts with a UInt16 count, followed by elements written through a
 * caller-supplied delegate. The reading delegates must consume exactly what the writing delegates
 * produced, in the same order. Overloads taking Action<T> or Func<T> expect the delegate to use
 * its own captured writer or reader. The nullable helpers put a bool flag before the payload, and
 * there are two flag conventions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

namespace Bounce.IO
{
	public static class BinaryIOExtensionMethods
	{



		/// <summary>
		/// The count is narrowed to UInt16 before anything is written, so 65536 or more elements
		/// throw OverflowException and nothing is written. For 3 elements, the two bytes 03 00 are
		/// written, then each element.
		/// </summary>
		public static void Write<T>(this BinaryWriter writer, IReadOnlyList<T> elems, Action<BinaryWriter, T> serializeMethod)
		{
			var n = Convert.ToUInt16(elems.Count);
			writer.Write(n);
			for(int i = 0; i < n; i++)
			{
				serializeMethod(writer, elems[i]);
			}
		}
		/// <summary>
		/// Same layout as the overload above. serializeMethod receives only the element, so it must
		/// write to this same writer itself, or the count and the elements end up in different
		/// streams.
		/// </summary>
		public static void Write<T>(this BinaryWriter writer, IReadOnlyList<T> elems, Action<T> serializeMethod)
		{
			var n = Convert.ToUInt16(elems.Count);
			writer.Write(n);
			for(int i = 0; i < n; i++)
			{
				serializeMethod(elems[i]);
			}
		}
		/// <summary>
		/// Writes only the dictionary's values, in enumeration order. It pairs with the
		/// ReadDictionary overload that rebuilds each key from its value.
		/// </summary>
		public static void Write<K, V>(this BinaryWriter writer, Dictionary<K, V>.ValueCollection elems, Action<V> serializeMethod)
		{
			var n = Convert.ToUInt16(elems.Count);
			writer.Write(n);

			foreach(var elem in elems)
			{
				serializeMethod(elem);
			}
		}

		/// <summary>
		/// The layout is the same as a list, so ReadList or ReadArray with the key deserializer
		/// reads it back.
		/// </summary>
		public static void Write<K, V>(this BinaryWriter writer, Dictionary<K, V>.KeyCollection elems, Action<K> serializeMethod)
		{
			var n = Convert.ToUInt16(elems.Count);
			writer.Write(n);

			foreach(var elem in elems)
			{
				serializeMethod(elem);
			}
		}
		public static void Write<K, V>(this BinaryWriter writer, Dictionary<K, V>.ValueCollection elems, Action<BinaryWriter, V> serializeMethod)
		{
			var n = Convert.ToUInt16(elems.Count);
			writer.Write(n);

			foreach(var elem in elems)
			{
				serializeMethod(writer, elem);
			}
		}

		public static void Write<K, V>(this BinaryWriter writer, Dictionary<K, V>.KeyCollection elems, Action<BinaryWriter, K> serializeMethod)
		{
			var n = Convert.ToUInt16(elems.Count);
			writer.Write(n);

			foreach(var elem in elems)
			{
				serializeMethod(writer, elem);
			}
		}


		/// <summary>
		/// Each entry is written value first, then key. The ReadDictionary overloads read in that
		/// same order, so swapping the order on either side breaks the round trip.
		/// </summary>
		public static void Write<K, V>(this BinaryWriter writer, Dictionary<K, V> dict, Action<BinaryWriter, K> keySerializeMethod, Action<BinaryWriter, V> valueSerializeMethod, bool writeEmptyOnNull = false)
		{

			// Only with writeEmptyOnNull does a null dict become a zero count; otherwise dict must
			// be non-null.
			if(dict == null && writeEmptyOnNull)
			{
				writer.Write((UInt16)0);
				return;
			}

			var n = Convert.ToUInt16(dict.Count);
			writer.Write(n);

			foreach(var kv in dict)
			{
				valueSerializeMethod(writer, kv.Value);
				keySerializeMethod(writer, kv.Key);
			}
		}
		/// <summary>
		/// Both delegates must write to this same writer themselves, and the value still comes
		/// before the key.
		/// </summary>
		public static void Write<K, V>(this BinaryWriter writer, Dictionary<K, V> dict, Action<K> keySerializeMethod, Action<V> valueSerializeMethod, bool writeEmptyOnNull = false)
		{

			if(dict == null && writeEmptyOnNull)
			{
				writer.Write((UInt16)0);
				return;
			}

			var n = Convert.ToUInt16(dict.Count);
			writer.Write(n);

			foreach(var kv in dict)
			{
				valueSerializeMethod(kv.Value);
				keySerializeMethod(kv.Key);
			}
		}

		/// <summary>
		/// Entries are stored with the indexer, so a repeated key keeps the last value read, and
		/// the result can hold fewer than n entries.
		/// </summary>
		public static Dictionary<K, V> ReadDictionary<K, V>(this BinaryReader br, Func<BinaryReader, K> keyDeserializeMethod, Func<BinaryReader, V> valueDeserializeMethod)
		{
			var n = br.ReadUInt16();
			var ret = new Dictionary<K, V>(n);

			for(int i = 0; i < n; i++)
			{
				var v = valueDeserializeMethod(br);
				var k = keyDeserializeMethod(br);

				ret[k] = v;
			}

			return ret;
		}
		/// <summary>
		/// The delegates read from the reader they capture, and must consume value then key as the
		/// matching Write produced them.
		/// </summary>
		public static Dictionary<K, V> ReadDictionary<K, V>(this BinaryReader br, Func<K> keyDeserializeMethod, Func<V> valueDeserializeMethod)
		{
			var n = br.ReadUInt16();
			var ret = new Dictionary<K, V>(n);

			for(int i = 0; i < n; i++)
			{
				var v = valueDeserializeMethod();
				var k = keyDeserializeMethod();

				ret[k] = v;
			}

			return ret;
		}

		/// <summary>
		/// Reads values only and derives each key from its value, matching the ValueCollection
		/// writers. As with the other readers, a repeated derived key keeps the last value.
		/// </summary>
		public static Dictionary<K, V> ReadDictionary<K, V>(this BinaryReader br, Func<BinaryReader, V> valueDeserializeMethod, Func<V, K> keyReconstructionMethod)
		{
			var n = br.ReadUInt16();
			var ret = new Dictionary<K, V>(n);

			for(int i = 0; i < n; i++)
			{
				var v = valueDeserializeMethod(br);
				var k = keyReconstructionMethod(v);

				ret[k] = v;
			}

			return ret;
		}

		/// <summary>
		/// The count read becomes the list's capacity. List&lt;T&gt; built with a capacity reports
		/// exactly that Capacity, so the loop runs count times, and a count of 0 yields an empty
		/// list.
		/// </summary>
		public static List<T> ReadList<T>(this BinaryReader br, Func<BinaryReader, T> deserializeMethod)
		{
			var ret = new List<T>(br.ReadUInt16());

			var n = ret.Capacity;
			for(int i = 0; i < n; i++)
			{
				ret.Add(deserializeMethod(br));
			}

			return ret;
		}



		/// <summary>
		/// The stream must be positioned at a count written by a collection Write; otherwise
		/// whatever two bytes are there become the count.
		/// </summary>
		public static T[] ReadArray<T>(this BinaryReader br, Func<BinaryReader, T> deserializeMethod)
		{
			var n = br.ReadUInt16();
			var ret = new T[n];

			for(int i = 0; i < n; i++)
			{
				ret[i] = deserializeMethod(br);
			}

			return ret;
		}

		/// <summary>
		/// Same as the ReadList above, except that the delegate must read from this same reader
		/// itself.
		/// </summary>
		public static List<T> ReadList<T>(this BinaryReader br, Func<T> deserializeMethod)
		{
			var ret = new List<T>(br.ReadUInt16());

			var n = ret.Capacity;
			for(int i = 0; i < n; i++)
			{
				ret.Add(deserializeMethod());
			}

			return ret;
		}

		public static T[] ReadArray<T>(this BinaryReader br, Func<T> deserializeMethod)
		{
			var n = br.ReadUInt16();
			var ret = new T[n];

			for(int i = 0; i < n; i++)
			{
				ret[i] = deserializeMethod();
			}

			return ret;
		}


		/// <summary>
		/// Guid.ToByteArray gives 16 bytes with no length prefix, which is why ReadGuid reads a
		/// fixed 16.
		/// </summary>
		public static void Write(this BinaryWriter writer, Guid data)
		{
			writer.Write(data.ToByteArray());
		}

		public static Guid ReadGuid(this BinaryReader reader)
		{
			// If fewer than 16 bytes remain, ReadBytes returns a shorter array and the Guid
			// constructor throws.
			return new Guid(reader.ReadBytes(16));
		}

		/// <summary>
		/// Components are written as 4-byte floats in x, y, z, w order, so Vector2 takes 8 bytes,
		/// Vector3 takes 12 and Vector4 takes 16. The Read methods below read them in the same
		/// order.
		/// </summary>
		public static void Write(this BinaryWriter writer, Vector2 data)
		{
			writer.Write(data.x);
			writer.Write(data.y);
		}
		public static void Write(this BinaryWriter writer, Vector3 data)
		{
			writer.Write(data.x);
			writer.Write(data.y);
			writer.Write(data.z);
		}
		public static void Write(this BinaryWriter writer, Vector4 data)
		{
			writer.Write(data.x);
			writer.Write(data.y);
			writer.Write(data.z);
			writer.Write(data.w);
		}

		public static Vector2 ReadVector2(this BinaryReader reader)
		{
			return new Vector2(
				reader.ReadSingle(),
				reader.ReadSingle()
			);
		}

		public static Vector3 ReadVector3(this BinaryReader reader)
		{
			return new Vector3(
				reader.ReadSingle(),
				reader.ReadSingle(),
				reader.ReadSingle()
			);
		}

		public static Vector4 ReadVector4(this BinaryReader reader)
		{
			return new Vector4(
				reader.ReadSingle(),
				reader.ReadSingle(),
				reader.ReadSingle(),
				reader.ReadSingle()
			);
		}

		/// <summary>
		/// Stored as raw x, y, z, w, and no normalisation happens on either side.
		/// </summary>
		public static void Write(this BinaryWriter writer, Quaternion data)
		{
			writer.Write(data.x);
			writer.Write(data.y);
			writer.Write(data.z);
			writer.Write(data.w);
		}

		public static Quaternion ReadQuaternion(this BinaryReader reader)
		{
			return new Quaternion(
				reader.ReadSingle(),
				reader.ReadSingle(),
				reader.ReadSingle(),
				reader.ReadSingle()
			);
		}

		/// <summary>
		/// Writes center then size, 24 bytes in all; ReadBounds must read them in that order.
		/// </summary>
		public static void Write(this BinaryWriter writer, Bounds data)
		{
			writer.Write(data.center);
			writer.Write(data.size);
		}

		public static Bounds ReadBounds(this BinaryReader reader)
		{
			var center = reader.ReadVector3();
			var size = reader.ReadVector3();
			return new Bounds(center, size);
		}

		/// <summary>
		/// Stored as a length-prefixed round-trip ("o") string, which keeps the full ticks and the
		/// DateTime Kind.
		/// </summary>
		public static void Write(this BinaryWriter writer, DateTime data)
		{
			writer.Write(data.ToString("o"));
		}

		public static DateTime ReadDateTime(this BinaryReader reader)
		{
			var str = reader.ReadString();
			// RoundtripKind restores the Kind encoded by the "o" format. Any text that fails to
			// parse raises an exception quoting the string.
			var gotit = DateTime.TryParse(str, null, System.Globalization.DateTimeStyles.RoundtripKind, out var dt);
			if(gotit)
			{
				return dt;
			}

			throw new Exception("ReadDateTime: Failed to parse >" + str + "<");
		}



		#region Nullable

		/// <summary>
		/// Reference-type convention: the flag is true when item is null, and nothing follows it.
		/// ReadNullable and ReadNullableValue read this same flag.
		/// </summary>
		public static void WriteNullable<T>(this BinaryWriter writer, Action<BinaryWriter, T> serializer, T item) where T : class
		{
			var isNull = item == null;
			writer.Write(isNull);

			if(isNull)
				return;

			serializer(writer, item);
		}

		/// <summary>
		/// The struct overloads keep the same convention, where true means no value.
		/// </summary>
		public static void WriteNullable<T>(this BinaryWriter writer, Action<BinaryWriter, T> serializer, T? item) where T : struct
		{
			var isNull = !item.HasValue;
			writer.Write(isNull);

			if(isNull)
				return;

			serializer(writer, item.Value);
		}

		public static void WriteNullable<T>(this BinaryWriter writer, Action<T> serializer, T item) where T : class
		{
			var isNull = item == null;
			writer.Write(isNull);

			if(isNull)
				return;

			serializer(item);
		}

		public static void WriteNullable<T>(this BinaryWriter writer, Action<T> serializer, T? item) where T : struct
		{
			var isNull = !item.HasValue;
			writer.Write(isNull);

			if(isNull)
				return;

			serializer(item.Value);
		}

		/// <summary>
		/// Reads the flag written by the WriteNullable overloads above; a false flag hands the
		/// reader to deserializer for the payload.
		/// </summary>
		public static T ReadNullable<T>(this BinaryReader reader, Func<BinaryReader, T> deserializer) where T : class
		{
			var isNull = reader.ReadBoolean();
			if(isNull)
				return null;

			return deserializer(reader);
		}

		public static T? ReadNullableValue<T>(this BinaryReader reader, Func<BinaryReader, T> deserializer) where T : struct
		{
			var isNull = reader.ReadBoolean();
			if(isNull)
				return null;

			return deserializer(reader);
		}

		public static T ReadNullable<T>(this BinaryReader reader, Func<T> deserializer) where T : class
		{
			var isNull = reader.ReadBoolean();
			if(isNull)
				return null;

			return deserializer();
		}

		public static T? ReadNullableValue<T>(this BinaryReader reader, Func<T> deserializer) where T : struct
		{
			var isNull = reader.ReadBoolean();
			if(isNull)
				return null;

			return deserializer();
		}

		/// <summary>
		/// Strings use the null-flag convention, and ReadNullableString pairs with this method.
		/// </summary>
		public static void WriteNullable(this BinaryWriter writer, string data)
		{
			var isNull = data == null;
			writer.Write(isNull);

			if(isNull)
				return;

			writer.Write(data);
		}

		public static string ReadNullableString(this BinaryReader reader)
		{
			var isNull = reader.ReadBoolean();
			if(isNull)
				return null;
			return reader.ReadString();
		}

		/// <summary>
		/// Here a true flag means a value follows. This matches the primitive WriteNullable
		/// overloads further down, which write HasValue, and is the opposite of the reference-type
		/// flag above.
		/// </summary>
		public static float? ReadNullableSingle(this BinaryReader reader)
		{
			float? o = null;
			var isNull = reader.ReadBoolean();
			if(isNull)
				o = reader.ReadSingle();
			return o;
		}

		public static double? ReadNullableDouble(this BinaryReader reader)
		{
			double? o = null;
			var isNull = reader.ReadBoolean();
			if(isNull)
				o = reader.ReadDouble();
			return o;
		}

		public static sbyte? ReadNullableSByte(this BinaryReader reader)
		{
			sbyte? o = null;
			var isNull = reader.ReadBoolean();
			if(isNull)
				o = reader.ReadSByte();
			return o;
		}

		public static long? ReadNullableInt64(this BinaryReader reader)
		{
			long? o = null;
			var isNull = reader.ReadBoolean();
			if(isNull)
				o = reader.ReadInt64();
			return o;
		}

		public static int? ReadNullableInt32(this BinaryReader reader)
		{
			int? o = null;
			var isNull = reader.ReadBoolean();
			if(isNull)
				o = reader.ReadInt32();
			return o;
		}

		public static short? ReadNullableInt16(this BinaryReader reader)
		{
			short? o = null;
			var isNull = reader.ReadBoolean();
			if(isNull)
				o = reader.ReadInt16();
			return o;
		}

		public static ulong? ReadNullableUInt64(this BinaryReader reader)
		{
			ulong? o = null;
			var isNull = reader.ReadBoolean();
			if(isNull)
				o = reader.ReadUInt64();
			return o;
		}

		public static uint? ReadNullableUInt32(this BinaryReader reader)
		{
			uint? o = null;
			var isNull = reader.ReadBoolean();
			if(isNull)
				o = reader.ReadUInt32();
			return o;
		}

		public static ushort? ReadNullableUInt16(this BinaryReader reader)
		{
			ushort? o = null;
			var isNull = reader.ReadBoolean();
			if(isNull)
				o = reader.ReadUInt16();
			return o;
		}

		public static decimal? ReadNullableDecimal(this BinaryReader reader)
		{
			decimal? o = null;
			var isNull = reader.ReadBoolean();
			if(isNull)
				o = reader.ReadDecimal();
			return o;
		}

		public static byte? ReadNullableByte(this BinaryReader reader)
		{
			byte? o = null;
			var isNull = reader.ReadBoolean();
			if(isNull)
				o = reader.ReadByte();
			return o;
		}

		public static bool? ReadNullableBool(this BinaryReader reader)
		{
			bool? o = null;
			var isNull = reader.ReadBoolean();
			if(isNull)
				o = reader.ReadBoolean();
			return o;
		}

		/// <summary>
		/// Reads the flag, then, when it is true, the round-trip string through ReadDateTime, so a
		/// bad string still throws.
		/// </summary>
		public static DateTime? ReadNullableDateTime(this BinaryReader reader)
		{
			DateTime? o = null;
			var isNull = reader.ReadBoolean();
			if(isNull)
				o = reader.ReadDateTime();
			return o;
		}

		/// <summary>
		/// Writes HasValue first, then the value only when present. For example, 2.5f takes 1 + 4
		/// bytes and null takes 1 byte.
		/// </summary>
		public static void WriteNullable(this BinaryWriter writer, float? value)
		{
			var hasValue = value.HasValue;
			writer.Write(hasValue);
			if(hasValue)
				writer.Write(value.Value);
		}

		public static void WriteNullable(this BinaryWriter writer, double? value)
		{
			var hasValue = value.HasValue;
			writer.Write(hasValue);
			if(hasValue)
				writer.Write(value.Value);
		}

		public static void WriteNullable(this BinaryWriter writer, sbyte? value)
		{
			var hasValue = value.HasValue;
			writer.Write(hasValue);
			if(hasValue)
				writer.Write(value.Value);
		}

		public static void WriteNullable(this BinaryWriter writer, long? value)
		{
			var hasValue = value.HasValue;
			writer.Write(hasValue);
			if(hasValue)
				writer.Write(value.Value);
		}

		public static void WriteNullable(this BinaryWriter writer, int? value)
		{
			var hasValue = value.HasValue;
			writer.Write(hasValue);
			if(hasValue)
				writer.Write(value.Value);
		}

		public static void WriteNullable(this BinaryWriter writer, short? value)
		{
			var hasValue = value.HasValue;
			writer.Write(hasValue);
			if(hasValue)
				writer.Write(value.Value);
		}

		public static void WriteNullable(this BinaryWriter writer, ulong? value)
		{
			var hasValue = value.HasValue;
			writer.Write(hasValue);
			if(hasValue)
				writer.Write(value.Value);
		}

		public static void WriteNullable(this BinaryWriter writer, uint? value)
		{
			var hasValue = value.HasValue;
			writer.Write(hasValue);
			if(hasValue)
				writer.Write(value.Value);
		}

		public static void WriteNullable(this BinaryWriter writer, ushort? value)
		{
			var hasValue = value.HasValue;
			writer.Write(hasValue);
			if(hasValue)
				writer.Write(value.Value);
		}

		public static void WriteNullable(this BinaryWriter writer, decimal? value)
		{
			var hasValue = value.HasValue;
			writer.Write(hasValue);
			if(hasValue)
				writer.Write(value.Value);
		}

		public static void WriteNullable(this BinaryWriter writer, byte? value)
		{
			var hasValue = value.HasValue;
			writer.Write(hasValue);
			if(hasValue)
				writer.Write(value.Value);
		}

		public static void WriteNullable(this BinaryWriter writer, bool? value)
		{
			var hasValue = value.HasValue;
			writer.Write(hasValue);
			if(hasValue)
				writer.Write(value.Value);
		}

		/// <summary>
		/// The payload goes through the DateTime Write above, so it is a length-prefixed string,
		/// not a fixed-size field.
		/// </summary>
		public static void WriteNullable(this BinaryWriter writer, DateTime? value)
		{
			var hasValue = value.HasValue;
			writer.Write(hasValue);
			if(hasValue)
				writer.Write(value.Value);
		}

		#endregion
	}
}
