// Stand-in for JsonUtility (Unity engine): reads JSON into an object's serialized fields (public ones and those marked [SerializeField]), as the engine does; a class with no constructor without parameters is made without calling one, an object a field already holds is read into, and a curve is written and read as its keys and wrap modes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
                return default;

            using var doc = JsonDocument.Parse(json);
            return (T)ReadValue(doc.RootElement, typeof(T));
        }

        /// <summary>
        /// Reads the JSON's fields into an existing object; fields the JSON does not name keep their values.
        /// </summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using var doc = JsonDocument.Parse(json);
            ReadFields(doc.RootElement, objectToOverwrite);
        }

        /// <summary>A class with no constructor without parameters is made without calling one, as the engine does.</summary>
        private static object ReadObject(JsonElement element, Type type)
        {
            object result = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            ReadFields(element, result);
            return result;
        }

        private static void ReadFields(JsonElement element, object result)
        {
            foreach (var field in SerializedFields(result.GetType()))
            {
                if (!element.TryGetProperty(field.Name, out var value))
                    continue;
                bool reference = field.IsDefined(typeof(SerializeReference), false);
                // An object the field holds already (its owner's constructor made it) is read into, as the engine does:
                // what its constructor set and the JSON does not name is kept.
                object current = field.GetValue(result);
                if (value.ValueKind == JsonValueKind.Object && !reference && current != null && current.GetType() == field.FieldType && !field.FieldType.IsValueType && field.FieldType != typeof(AnimationCurve))
                    ReadFields(value, current);
                else
                    field.SetValue(result, ReadValue(value, field.FieldType, reference));
            }
        }

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // A field of an interface type is not serialized unless by reference, as in the engine.
                    if (field.IsDefined(typeof(NonSerializedAttribute), false) || field.IsInitOnly || field.FieldType.IsInterface && !field.IsDefined(typeof(SerializeReference), false))
                        continue;
                    if (field.IsPublic || field.IsDefined(typeof(SerializeField), true))
                        yield return field;
                }
            }
        }

        /// <summary>An object of a [SerializeReference] field is read into the type written with it ("$type"); null when that type is gone.</summary>
        private static object ReadValue(JsonElement element, Type type, bool reference = false)
        {
            if (element.ValueKind == JsonValueKind.Null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(string))
                return element.GetString();
            if (type.IsEnum)
                return Enum.ToObject(type, element.GetInt64());
            if (type.IsPrimitive || type == typeof(decimal))
            {
                if (type == typeof(bool))
                    return element.GetBoolean();
                if (type == typeof(float) || type == typeof(double))
                    return Convert.ChangeType(element.GetDouble(), type);
                return Convert.ChangeType(element.GetDecimal(), type);
            }
            if (type == typeof(AnimationCurve))
                return ReadCurve(element);
            if (type.IsArray)
            {
                var elementType = type.GetElementType();
                var array = Array.CreateInstance(elementType, element.GetArrayLength());
                int i = 0;
                foreach (var item in element.EnumerateArray())
                    array.SetValue(ReadValue(item, elementType, reference), i++);
                return array;
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in element.EnumerateArray())
                    list.Add(ReadValue(item, type.GetGenericArguments()[0], reference));
                return list;
            }

            if (reference && element.TryGetProperty("$type", out var typeName) && (type = Type.GetType(typeName.GetString())) == null)
                return null;
            return ReadObject(element, type);
        }

        /// <summary>Writes the object's serialized fields (public ones and those marked [SerializeField]) as JSON, as the engine does: enums as numbers, arrays and lists as arrays, a curve as its keys and wrap modes, nested objects inline (those of a [SerializeReference] field with their type, "$type", first).</summary>
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
                return "";

            using var stream = new System.IO.MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint }))
                WriteObject(writer, obj);
            return System.Text.Encoding.UTF8.GetString(stream.ToArray());
        }

        private static void WriteObject(Utf8JsonWriter writer, object obj, bool reference = false)
        {
            writer.WriteStartObject();
            if (reference)
                writer.WriteString("$type", obj.GetType().FullName + ", " + obj.GetType().Assembly.GetName().Name);
            foreach (var field in SerializedFields(obj.GetType()))
            {
                writer.WritePropertyName(field.Name);
                WriteValue(writer, field.GetValue(obj), field.FieldType, field.IsDefined(typeof(SerializeReference), false));
            }
            writer.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter writer, object value, Type type, bool reference = false)
        {
            if (type == typeof(string))
                writer.WriteStringValue((string)value ?? "");
            else if (type.IsEnum)
                writer.WriteNumberValue(Convert.ToInt64(value));
            else if (type == typeof(bool))
                writer.WriteBooleanValue((bool)value);
            else if (type == typeof(float))
                writer.WriteNumberValue((float)value);
            else if (type == typeof(double))
                writer.WriteNumberValue((double)value);
            else if (type.IsPrimitive || type == typeof(decimal))
                writer.WriteNumberValue(Convert.ToDecimal(value));
            else if (typeof(IList).IsAssignableFrom(type))
            {
                var elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                writer.WriteStartArray();
                if (value != null)
                    foreach (var item in (IList)value)
                        WriteValue(writer, item, elementType, reference);
                writer.WriteEndArray();
            }
            else if (type == typeof(AnimationCurve))
                WriteCurve(writer, (AnimationCurve)value ?? new AnimationCurve());
            else if (value == null && reference)
                writer.WriteNullValue();
            else if (value == null)
            {
                writer.WriteStartObject();
                writer.WriteEndObject();
            }
            else
                WriteObject(writer, value, reference);
        }

        /// <summary>
        /// A curve as the engine writes one: its keys (time, value, slopes, weighted mode, weights) and its wrap modes
        /// as the engine keeps them (0 ping-pong, 1 loop, 2 clamp). The stand-in's keys are all unweighted (mode 0).
        /// </summary>
        private static void WriteCurve(Utf8JsonWriter writer, AnimationCurve curve)
        {
            writer.WriteStartObject();
            writer.WriteString("serializedVersion", "2");
            writer.WriteStartArray("m_Curve");
            foreach (var key in curve.keys)
            {
                writer.WriteStartObject();
                writer.WriteString("serializedVersion", "3");
                writer.WriteNumber("time", key.time);
                writer.WriteNumber("value", key.value);
                writer.WriteNumber("inSlope", key.inTangent);
                writer.WriteNumber("outSlope", key.outTangent);
                writer.WriteNumber("weightedMode", 0);
                writer.WriteNumber("inWeight", key.inWeight);
                writer.WriteNumber("outWeight", key.outWeight);
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
            writer.WriteNumber("m_PreInfinity", WrapModeIndex(curve.preWrapMode));
            writer.WriteNumber("m_PostInfinity", WrapModeIndex(curve.postWrapMode));
            writer.WriteEndObject();
        }

        private static int WrapModeIndex(WrapMode mode) => mode == WrapMode.PingPong ? 0 : mode == WrapMode.Loop ? 1 : 2;

        private static WrapMode WrapModeOf(JsonElement element, string name) =>
            !element.TryGetProperty(name, out var mode) ? WrapMode.ClampForever : mode.GetInt32() switch { 0 => WrapMode.PingPong, 1 => WrapMode.Loop, _ => WrapMode.ClampForever };

        private static AnimationCurve ReadCurve(JsonElement element)
        {
            var keys = new List<Keyframe>();
            if (element.TryGetProperty("m_Curve", out var curve))
                foreach (var key in curve.EnumerateArray())
                    keys.Add(new Keyframe(Number(key, "time"), Number(key, "value"), Number(key, "inSlope"), Number(key, "outSlope"), Number(key, "inWeight"), Number(key, "outWeight")));
            return new AnimationCurve(keys.ToArray()) { preWrapMode = WrapModeOf(element, "m_PreInfinity"), postWrapMode = WrapModeOf(element, "m_PostInfinity") };
        }

        private static float Number(JsonElement element, string name) => element.TryGetProperty(name, out var value) ? value.GetSingle() : 0f;
    }
}
