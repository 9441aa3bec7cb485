/*
 * Wraps an unmanaged enum in a readonly struct that converts implicitly both ways and compares
 * through the enum's default equality comparer. It implements IEquatable, which a plain enum does
 * not, so it can meet the reader and writer's IEquatable key constraints.
 */
using System;
using System.Collections.Generic;

//
// Used to turn an enum in a type that can be safely serialized
//
public readonly struct EquatableEnum<T> : IEquatable<EquatableEnum<T>>, IEquatable<T> where T : unmanaged, Enum
{
    private readonly T          _value;

    private static readonly EqualityComparer<T>          _comparer= EqualityComparer<T>.Default;

    public EquatableEnum(T val) { _value= val; }

    public static implicit operator T                 (EquatableEnum<T> src) { return src._value; }
    public static implicit operator EquatableEnum<T>  (T src)                { return new EquatableEnum<T>(src); }

    public bool Equals(EquatableEnum<T> other) { return _comparer.Equals(_value, other._value); }
    public bool Equals(T other) { return _comparer.Equals(_value, other); }
}
