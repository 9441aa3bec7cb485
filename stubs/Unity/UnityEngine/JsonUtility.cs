// Stand-in for JsonUtility (Unity engine): reads JSON into an object's serialized fields (public ones and those marked [SerializeField]), as the engine does; a class with no constructor without parameters is made without calling one.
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
                if (element.TryGetProperty(field.Name, out var value))
                    field.SetValue(result, ReadValue(value, field.FieldType, field.IsDefined(typeof(SerializeReference), false)));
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

        /// <summary>Writes the object's serialized fields (public ones and those marked [SerializeField]) as JSON, as the engine does: enums as numbers, arrays and lists as arrays, nested objects inline (those of a [SerializeReference] field with their type, "$type", first).</summary>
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
    }
}
