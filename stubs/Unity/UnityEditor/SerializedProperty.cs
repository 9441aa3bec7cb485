// Stand-in for UnityEditor.SerializedProperty (editor API): one serialized field (or array element) of an object, reached by its path; reading and writing go to the real field, through any structs that hold it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public class SerializedProperty
    {
        readonly SerializedObject m_Object;
        SerializedProperty m_Parent;
        internal FieldInfo m_Field;
        internal int m_Index;
        internal Type m_Type;
        Kind m_Kind;

        /// <summary>An array shows as the array property, holding an "Array" property, which holds "size" and the elements.</summary>
        enum Kind
        {
            Field,
            Element,
            Array,
            Size,
        }

        SerializedProperty(SerializedObject obj, SerializedProperty parent, FieldInfo field, int index, Type type)
        {
            m_Object = obj;
            m_Parent = parent;
            m_Field = field;
            m_Index = index;
            m_Type = type;
            m_Kind = index >= 0 ? Kind.Element : Kind.Field;
        }

        SerializedProperty(SerializedProperty list, Kind kind)
        {
            m_Object = list.m_Object;
            m_Parent = list;
            m_Field = list.m_Field;
            m_Index = -1;
            m_Type = kind == Kind.Size ? typeof(int) : list.m_Type;
            m_Kind = kind;
        }

        /// <summary>
        /// Moves to the next property in order: into the children first when enterChildren, else to the next
        /// sibling or the next property after the parent; false (and unmoved) when there is none.
        /// </summary>
        public bool Next(bool enterChildren)
        {
            SerializedProperty next = null;
            if (enterChildren)
                foreach (SerializedProperty child in Walk(this))
                {
                    next = child;
                    break;
                }
            for (SerializedProperty at = this; next == null && at != null; at = at.WalkParent())
            {
                bool found = false;
                foreach (SerializedProperty sibling in Walk(at.WalkParent()))
                {
                    if (found)
                    {
                        next = sibling;
                        break;
                    }
                    found = sibling.propertyPath == at.propertyPath;
                }
            }
            if (next == null) return false;
            m_Parent = next.m_Parent;
            m_Field = next.m_Field;
            m_Index = next.m_Index;
            m_Type = next.m_Type;
            m_Kind = next.m_Kind;
            return true;
        }

        /// <summary>A property at the same place, which moves on its own.</summary>
        public SerializedProperty Copy() => (SerializedProperty)MemberwiseClone();

        SerializedProperty WalkParent() => m_Kind switch
        {
            Kind.Field => m_Parent,
            Kind.Array => m_Parent,
            _ => new SerializedProperty(m_Parent, Kind.Array),
        };

        IEnumerable<SerializedProperty> Walk(SerializedProperty parent)
        {
            if (parent == null) return Children(m_Object, null, false);
            if (parent.m_Kind == Kind.Array)
            {
                SerializedProperty list = parent.m_Parent;
                var children = new List<SerializedProperty> { new SerializedProperty(list, Kind.Size) };
                for (int i = 0; i < list.arraySize; i++)
                    children.Add(list.GetArrayElementAtIndex(i));
                return children;
            }
            if (parent.m_Kind == Kind.Size) return Array.Empty<SerializedProperty>();
            if (parent.isArray) return new[] { new SerializedProperty(parent, Kind.Array) };
            return Children(m_Object, parent, false);
        }

        public SerializedObject serializedObject => m_Object;

        public string name => m_Kind switch
        {
            Kind.Element => $"data[{m_Index}]",
            Kind.Array => "Array",
            Kind.Size => "size",
            _ => m_Field.Name,
        };

        public string displayName => m_Kind switch
        {
            Kind.Element => "Element " + m_Index,
            Kind.Field => Nicify(m_Field.Name),
            _ => Nicify(name),
        };

        public string propertyPath => m_Kind switch
        {
            Kind.Element => m_Parent.propertyPath + ".Array." + name,
            Kind.Size => m_Parent.propertyPath + ".Array.size",
            _ => m_Parent == null ? name : m_Parent.propertyPath + "." + name,
        };

        public bool isExpanded
        {
            get => m_Object.m_Expanded.Contains(propertyPath);
            set
            {
                if (value) m_Object.m_Expanded.Add(propertyPath);
                else m_Object.m_Expanded.Remove(propertyPath);
            }
        }

        public bool isArray => m_Kind != Kind.Array && m_Kind != Kind.Size && ElementType(m_Type) != null;

        /// <summary>
        /// This is read-only here, while setting arraySize in Unity resizes the array or list.
        /// </summary>
        public int arraySize => (Value as IList)?.Count ?? 0;

        public SerializedProperty GetArrayElementAtIndex(int index) => new SerializedProperty(m_Object, this, m_Field, index, ElementType(m_Type));

        public SerializedProperty FindPropertyRelative(string relativePropertyPath) => Find(m_Object, this, relativePropertyPath);

        public long longValue
        {
            get => Value switch
            {
                null => 0,
                Enum e => Convert.ToInt64(e),
                ulong u => unchecked((long)u),
                var v => Convert.ToInt64(v),
            };
            set => Value = m_Type.IsEnum ? Enum.ToObject(m_Type, value) : Narrow(value, m_Type);
        }

        public int intValue
        {
            get => unchecked((int)longValue);
            set => longValue = value;
        }

        public float floatValue
        {
            get => Convert.ToSingle(Value);
            set => Value = m_Type == typeof(double) ? (object)(double)value : value;
        }

        public bool boolValue
        {
            get => (bool)Value;
            set => Value = value;
        }

        public string stringValue
        {
            get => (string)Value;
            set => Value = value;
        }

        public Object objectReferenceValue
        {
            get => Value as Object;
            set => Value = value;
        }

        /// <summary>The field's value, read from the object; setting it writes the field and every struct on the way back to the object.</summary>
        internal object Value
        {
            get => m_Kind switch
            {
                Kind.Array => m_Parent.Value,
                Kind.Size => m_Parent.arraySize,
                _ => m_Parent == null ? m_Field.GetValue(m_Object.targetObject) : Read(m_Parent.Value),
            };
            // Every write goes straight into the target's field, and m_Modified only marks the
            // object, while in Unity an edit reaches the object only when ApplyModifiedProperties
            // is called.
            set
            {
                if (m_Parent == null)
                {
                    m_Field.SetValue(m_Object.targetObject, value);
                }
                else
                {
                    object holder = m_Parent.Value;
                    Write(holder, value);
                    // A struct holder is a boxed copy: put it back where it came from.
                    if (holder != null && holder.GetType().IsValueType)
                        m_Parent.Value = holder;
                }
                m_Object.m_Modified = true;
            }
        }

        object Read(object holder)
        {
            if (holder == null) return null;
            return m_Index >= 0 ? ((IList)holder)[m_Index] : m_Field.GetValue(holder);
        }

        void Write(object holder, object value)
        {
            if (m_Index >= 0) ((IList)holder)[m_Index] = value;
            else m_Field.SetValue(holder, value);
        }

        static object Narrow(long value, Type type) => Type.GetTypeCode(type) switch
        {
            TypeCode.SByte => (object)unchecked((sbyte)value),
            TypeCode.Byte => unchecked((byte)value),
            TypeCode.Int16 => unchecked((short)value),
            TypeCode.UInt16 => unchecked((ushort)value),
            TypeCode.Int32 => unchecked((int)value),
            TypeCode.UInt32 => unchecked((uint)value),
            TypeCode.UInt64 => unchecked((ulong)value),
            _ => value,
        };

        /// <summary>Follows a path of field names, with "Array.data[i]" for array elements; null where no serialized field is.</summary>
        internal static SerializedProperty Find(SerializedObject obj, SerializedProperty from, string path)
        {
            SerializedProperty current = from;
            string[] parts = path.Split('.');
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i];
                if (part == "Array" && current != null && current.isArray && i + 1 < parts.Length && parts[i + 1].StartsWith("data["))
                {
                    string index = parts[++i];
                    current = current.GetArrayElementAtIndex(int.Parse(index.Substring(5, index.Length - 6)));
                    continue;
                }
                SerializedProperty next = null;
                foreach (SerializedProperty child in Children(obj, current, false))
                    if (child.m_Field.Name == part)
                        next = child;
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        /// <summary>The serialized fields inside a property (or of the object itself), base class fields first; none inside an object reference.</summary>
        internal static IEnumerable<SerializedProperty> Children(SerializedObject obj, SerializedProperty parent, bool visibleOnly)
        {
            Type type = parent == null ? obj.targetObject.GetType() : parent.m_Type;
            if (parent != null && (typeof(Object).IsAssignableFrom(type) || !IsSerializable(type) || ElementType(type) != null || IsPlain(type)))
                yield break;
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && !IsEngineBase(t); t = t.BaseType)
                chain.Insert(0, t);
            foreach (Type t in chain)
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(field)) continue;
                    if (visibleOnly && field.IsDefined(typeof(HideInInspector), false)) continue;
                    yield return new SerializedProperty(obj, parent, field, -1, field.FieldType);
                }
        }

        static bool IsEngineBase(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);

        static bool IsSerialized(FieldInfo field)
        {
            if (field.IsStatic || field.IsInitOnly || field.IsNotSerialized) return false;
            // [SerializeReference] is not looked at, so a field of interface type never becomes a
            // property here, though Unity serializes such a field by reference when it is so
            // marked.
            if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false)) return false;
            Type type = ElementType(field.FieldType) ?? field.FieldType;
            return IsSerializable(type);
        }

        static bool IsSerializable(Type type)
        {
            if (IsPlain(type) || typeof(Object).IsAssignableFrom(type)) return true;
            if (type.IsGenericType && type.GetGenericTypeDefinition() != typeof(List<>)) return false;
            return type.IsSerializable || (type.IsValueType && type.Namespace != null && type.Namespace.StartsWith("UnityEngine"));
        }

        static bool IsPlain(Type type) => type.IsPrimitive || type.IsEnum || type == typeof(string);

        static Type ElementType(Type type)
        {
            if (type.IsArray) return type.GetElementType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return type.GetGenericArguments()[0];
            return null;
        }

        /// <summary>The inspector's label for a field name: "m_fontSize" and "_fontSize" show as "Font Size".</summary>
        static string Nicify(string fieldName)
        {
            // Only an m_ prefix or leading underscores are dropped, so "kSpeed" gives "K Speed"
            // here, while Unity's nicified name drops a k before a capital and shows "Speed".
            string n = fieldName.StartsWith("m_") ? fieldName.Substring(2) : fieldName.TrimStart('_');
            var sb = new StringBuilder();
            for (int i = 0; i < n.Length; i++)
            {
                if (i > 0 && char.IsUpper(n[i]) && !char.IsUpper(n[i - 1])) sb.Append(' ');
                sb.Append(i == 0 ? char.ToUpperInvariant(n[i]) : n[i]);
            }
            return sb.ToString();
        }
    }
}
