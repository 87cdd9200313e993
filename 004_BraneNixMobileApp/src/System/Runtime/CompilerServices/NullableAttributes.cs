/*
 * Defines two internal attributes that store nullability data as raw bytes, with warnings disabled
 * for the file. NullableAttribute keeps an array of flags, and NullableContextAttribute keeps one
 * flag. Both allow one use per target and are not inherited.
 */
using System;

#pragma warning disable
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(
    AttributeTargets.Class |
    AttributeTargets.Event |
    AttributeTargets.Field |
    AttributeTargets.GenericParameter |
    AttributeTargets.Parameter |
    AttributeTargets.Property |
    AttributeTargets.ReturnValue,
    AllowMultiple = false,
    Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        // Attribute instances require public ctors with parameters corresponding to attribute parameters.
        public NullableAttribute(byte d)
        {
            // A single byte is wrapped in a one-element array, so both constructors expose
            // NullableFlags the same way.
            NullableFlags = new byte[] { d };
        }

        public NullableAttribute(byte[] d)
        {
            // The caller's array reference is stored as given, without a copy.
            NullableFlags = d;
        }
    }

    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Delegate |
        AttributeTargets.Interface |
        AttributeTargets.Method |
        AttributeTargets.Struct,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed partial class NullableContextAttribute : Attribute
    {
        public readonly byte Flag;

        // Attribute instances require public ctors with parameters corresponding to attribute parameters.
        public NullableContextAttribute(byte d)
        {
            Flag = d;
        }
    }
}
