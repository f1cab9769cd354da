/*
 * Wraps single CLR values (strings, 8-, 16-, 32- and 64-bit integers, bools, chars, boxed objects,
 * pointers, value types and arrays) as Operand or StackValue subclasses, so callers can read,
 * replace, clone and convert them through one common set of overrides. Each class keeps one
 * private field: GetValue returns it and SetValue replaces it, mostly through System.Convert.
 * Small integer kinds, bool and char widen to an IntValue through AsObjectValue, while UInt64Value
 * widens to a LongValue. The ToXxx methods use plain casts, so in the default unchecked context
 * out-of-range values are truncated or reinterpreted rather than rejected. Clone wraps the same
 * stored value again, so reference payloads such as arrays and boxed objects end up shared between
 * the copies.
 */
using System;
using System.Reflection;

public partial class Accessors
{
    sealed partial class StringValue : StackValue
    {
        /// <summary>
        /// May hold null; ToBoolean and ToString pass that null straight through rather than
        /// turning it into an empty string.
        /// </summary>
        string StringData;
        public override Type GetClrType()
        {
            return typeof(string);
        }

        public override TypeCode GetTypeCode()
        {
            // Reported as Object, not TypeCode.String, the same code that BoxedValue reports.
            return TypeCode.Object;
        }

        public override Operand Clone()
        {
            return new StringValue(StringData);
        }

        public override object GetValue()
        {
            return StringData;
        }

        public override void SetValue(object value)
        {
            // Null is kept as null because Convert.ToString on a null object returns an empty
            // string, which would make ToBoolean true.
            StringData = value == null ? null : Convert.ToString(value);
        }

        public override bool ToBoolean()
        {
            // Only null counts as false, so an empty string is true.
            return StringData != null;
        }

        public override string ToString()
        {
            return StringData;
        }
    }

    sealed class Int16Value : Operand
    {
        short ShortData;
        public Int16Value(short value)
        {
            ShortData = value;
        }

        public override Type GetClrType()
        {
            return typeof(short);
        }

        public override Operand Clone()
        {
            return new Int16Value(ShortData);
        }

        public override object GetValue()
        {
            return ShortData;
        }

        public override void SetValue(object value)
        {
            // Convert.ToInt16 throws OverflowException for out-of-range input such as 40000, and
            // FormatException for strings that do not parse.
            ShortData = Convert.ToInt16(value);
        }

        public override StackValue AsObjectValue()
        {
            // Sign-extends on the way to int, so a stored -5 becomes IntValue -5.
            return new IntValue(ToInt32());
        }

        public override sbyte ToSByte()
        {
            return (sbyte)ShortData;
        }

        public override byte ToByte()
        {
            return (byte)ShortData;
        }

        public override short ToInt16()
        {
            return ShortData;
        }

        public override ushort ToUInt16()
        {
            // Reinterprets the bits: -1 becomes 65535.
            return (ushort)ShortData;
        }

        public override int ToInt32()
        {
            return ShortData;
        }

        public override uint ToUInt32()
        {
            // The short is sign-extended before the unsigned cast, so -1 becomes 4294967295, not
            // 65535.
            return (uint)ShortData;
        }
    }

    sealed class UInt16Value : Operand
    {
        ushort UShortData;
        public UInt16Value(ushort value)
        {
            UShortData = value;
        }

        public override Type GetClrType()
        {
            return typeof(ushort);
        }

        public override Operand Clone()
        {
            return new UInt16Value(UShortData);
        }

        public override object GetValue()
        {
            return UShortData;
        }

        public override void SetValue(object value)
        {
            UShortData = Convert.ToUInt16(value);
        }

        public override StackValue AsObjectValue()
        {
            return new IntValue(ToInt32());
        }

        public override sbyte ToSByte()
        {
            return (sbyte)UShortData;
        }

        public override byte ToByte()
        {
            return (byte)UShortData;
        }

        public override short ToInt16()
        {
            // Values above 32767 wrap negative: 65535 becomes -1.
            return (short)UShortData;
        }

        public override ushort ToUInt16()
        {
            return UShortData;
        }

        public override int ToInt32()
        {
            // Zero-extends, so 65535 stays 65535.
            return UShortData;
        }

        public override uint ToUInt32()
        {
            return UShortData;
        }
    }

    sealed class BoolValue : Operand
    {
        bool BoolData;
        public BoolValue(bool value)
        {
            BoolData = value;
        }

        public override Type GetClrType()
        {
            return typeof(bool);
        }

        public override Operand Clone()
        {
            return new BoolValue(BoolData);
        }

        public override object GetValue()
        {
            return BoolData;
        }

        public override void SetValue(object value)
        {
            // For strings Convert.ToBoolean accepts only "True" or "False" (any case); for numbers
            // any nonzero value gives true.
            BoolData = Convert.ToBoolean(value);
        }

        public override StackValue AsObjectValue()
        {
            return new IntValue(ToInt32());
        }

        public override int ToInt32()
        {
            // Maps true to 1 and false to 0; the other numeric conversions are not overridden in
            // this class.
            return BoolData ? 1 : 0;
        }
    }

    sealed class CharValue : Operand
    {
        char CharData;
        public CharValue(char value)
        {
            CharData = value;
        }

        public override Type GetClrType()
        {
            return typeof(char);
        }

        public override Operand Clone()
        {
            return new CharValue(CharData);
        }

        public override object GetValue()
        {
            return CharData;
        }

        public override void SetValue(object value)
        {
            // Convert.ToChar throws for integers outside 0 to 65535 and for strings whose length
            // is not exactly one.
            CharData = Convert.ToChar(value);
        }

        public override StackValue AsObjectValue()
        {
            return new IntValue(ToInt32());
        }

        public override sbyte ToSByte()
        {
            return (sbyte)CharData;
        }

        public override byte ToByte()
        {
            return (byte)CharData;
        }

        public override short ToInt16()
        {
            return (short)CharData;
        }

        public override ushort ToUInt16()
        {
            return CharData;
        }

        public override int ToInt32()
        {
            return CharData;
        }

        public override uint ToUInt32()
        {
            return CharData;
        }
    }

    sealed partial class ByteValue : Operand
    {
        byte ByteData;
        public override Type GetClrType()
        {
            return typeof(byte);
        }

        public override Operand Clone()
        {
            return new ByteValue(ByteData);
        }

        public override object GetValue()
        {
            return ByteData;
        }

        public override void SetValue(object value)
        {
            ByteData = Convert.ToByte(value);
        }

        public override StackValue AsObjectValue()
        {
            return new IntValue(ToInt32());
        }

        public override sbyte ToSByte()
        {
            // Bytes above 127 wrap negative: 200 becomes -56.
            return (sbyte)ByteData;
        }

        public override byte ToByte()
        {
            return ByteData;
        }

        public override short ToInt16()
        {
            // Zero-extends, so every wider result lies between 0 and 255.
            return ByteData;
        }

        public override ushort ToUInt16()
        {
            return ByteData;
        }

        public override int ToInt32()
        {
            return ByteData;
        }

        public override uint ToUInt32()
        {
            return ByteData;
        }
    }

    sealed class SByteValue : Operand
    {
        sbyte SByteData;
        public SByteValue(sbyte value)
        {
            SByteData = value;
        }

        public override Type GetClrType()
        {
            return typeof(sbyte);
        }

        public override Operand Clone()
        {
            return new SByteValue(SByteData);
        }

        public override object GetValue()
        {
            return SByteData;
        }

        public override void SetValue(object value)
        {
            // Convert.ToSByte throws OverflowException for input outside -128 to 127.
            SByteData = Convert.ToSByte(value);
        }

        public override StackValue AsObjectValue()
        {
            return new IntValue(ToInt32());
        }

        public override sbyte ToSByte()
        {
            return SByteData;
        }

        public override byte ToByte()
        {
            // Reinterprets the bits: -1 becomes 255.
            return (byte)SByteData;
        }

        public override short ToInt16()
        {
            return SByteData;
        }

        public override ushort ToUInt16()
        {
            // The sbyte is sign-extended first, so -1 becomes 65535, and in ToUInt32 it becomes
            // 4294967295.
            return (ushort)SByteData;
        }

        public override int ToInt32()
        {
            return SByteData;
        }

        public override uint ToUInt32()
        {
            return (uint)SByteData;
        }
    }

    sealed partial class UInt32Value : Operand
    {
        uint UIntData;
        public override Type GetClrType()
        {
            return typeof(uint);
        }

        public override Operand Clone()
        {
            return new UInt32Value(UIntData);
        }

        public override object GetValue()
        {
            return UIntData;
        }

        public override void SetValue(object value)
        {
            UIntData = Convert.ToUInt32(value);
        }

        public override StackValue AsObjectValue()
        {
            // Goes through ToInt32, so values above int.MaxValue turn negative: 4294967295 is
            // pushed as IntValue -1.
            return new IntValue(ToInt32());
        }

        public override sbyte ToSByte()
        {
            // Keeps only the low byte: 0x1FF becomes -1.
            return (sbyte)UIntData;
        }

        public override byte ToByte()
        {
            return (byte)UIntData;
        }

        public override short ToInt16()
        {
            return (short)UIntData;
        }

        public override ushort ToUInt16()
        {
            // Keeps the low 16 bits: 0x12345 becomes 0x2345.
            return (ushort)UIntData;
        }

        public override int ToInt32()
        {
            return (int)UIntData;
        }

        public override uint ToUInt32()
        {
            return UIntData;
        }
    }

    sealed partial class UInt64Value : Operand
    {
        ulong ULongData;
        public override Type GetClrType()
        {
            return typeof(ulong);
        }

        public override Operand Clone()
        {
            return new UInt64Value(ULongData);
        }

        public override object GetValue()
        {
            return ULongData;
        }

        public override void SetValue(object value)
        {
            ULongData = Convert.ToUInt64(value);
        }

        public override StackValue AsObjectValue()
        {
            // Reinterprets through ToInt64, so ulong.MaxValue becomes LongValue -1.
            return new LongValue(ToInt64());
        }

        public override sbyte ToSByte()
        {
            return (sbyte)ULongData;
        }

        public override byte ToByte()
        {
            return (byte)ULongData;
        }

        public override short ToInt16()
        {
            return (short)ULongData;
        }

        public override ushort ToUInt16()
        {
            return (ushort)ULongData;
        }

        public override int ToInt32()
        {
            // Keeps the low 32 bits: 0x1_0000_0005 becomes 5.
            return (int)ULongData;
        }

        public override uint ToUInt32()
        {
            return (uint)ULongData;
        }

        public override long ToInt64()
        {
            return (long)ULongData;
        }

        public override ulong ToUInt64()
        {
            return ULongData;
        }
    }

    /// <summary>
    /// Holds any object, including null, and reports Object as its type code whatever the runtime
    /// type of the payload is.
    /// </summary>
    sealed class BoxedValue : StackValue
    {
        object ObjectData;
        public BoxedValue(object value)
        {
            ObjectData = value;
        }

        public override Type GetClrType()
        {
            return typeof(object);
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Object;
        }

        public override Operand Clone()
        {
            // The new wrapper refers to the same object; a boxed struct is shared, not duplicated.
            return new BoxedValue(ObjectData);
        }

        public override object GetValue()
        {
            return ObjectData;
        }

        public override void SetValue(object value)
        {
            ObjectData = value;
        }

        public override bool ToBoolean()
        {
            return ObjectData != null;
        }
    }

    sealed partial class PointerValue : StackValue
    {
        /// <summary>
        /// Payload is the boxed pointer object itself, PayloadType is kept alongside it, and
        /// InnerValue holds the same address as an IntValue or LongValue, which does the numeric
        /// work.
        /// </summary>
        object Payload;
        Type PayloadType;
        Operand InnerValue;
        /// <summary>
        /// Turns a boxed System.Reflection.Pointer into its numeric address; Pointer.Unbox expects
        /// exactly that boxed form, and null maps to address zero.
        /// </summary>
        static unsafe Operand WrapPointer(object value)
        {
            nint pointer;
            if (value != null)
                pointer = new IntPtr(Pointer.Unbox(value));
            else
                pointer = IntPtr.Zero;

            // The width follows the process: 4-byte pointers give an IntValue and anything else
            // gives a LongValue, matching GetTypeCode.
            if (IntPtr.Size == 4)
                return new IntValue(pointer.ToInt32());
            return new LongValue(pointer.ToInt64());
        }

        public override Type GetClrType()
        {
            return typeof(object);
        }

        public Type GetPayloadType()
        {
            return PayloadType;
        }

        public override TypeCode GetTypeCode()
        {
            // Reports UInt64 in 64-bit processes and UInt32 in 32-bit ones, although the address
            // is stored in a signed wrapper.
            if (IntPtr.Size != 4)
                return TypeCode.UInt64;

            return TypeCode.UInt32;
        }

        public override Operand Clone()
        {
            return new PointerValue(Payload, PayloadType);
        }

        public override object GetValue()
        {
            return Payload;
        }

        public override void SetValue(object value)
        {
            // Payload and InnerValue are updated together so the numeric conversions follow the
            // new address; PayloadType is left unchanged here.
            Payload = value;
            InnerValue = WrapPointer(value);
        }

        public override bool ToBoolean()
        {
            // Tests the payload reference rather than the address, so it is false only when the
            // payload is null.
            return Payload != null;
        }

        public override sbyte ToSByte()
        {
            // Every numeric conversion, including ConvertTo below, is forwarded to InnerValue, so
            // results match the signed IntValue or LongValue holding the address.
            return InnerValue.ToSByte();
        }

        public override short ToInt16()
        {
            return InnerValue.ToInt16();
        }

        public override int ToInt32()
        {
            return InnerValue.ToInt32();
        }

        public override long ToInt64()
        {
            return InnerValue.ToInt64();
        }

        public override byte ToByte()
        {
            return InnerValue.ToByte();
        }

        public override ushort ToUInt16()
        {
            return InnerValue.ToUInt16();
        }

        public override uint ToUInt32()
        {
            return InnerValue.ToUInt32();
        }

        public override ulong ToUInt64()
        {
            return InnerValue.ToUInt64();
        }

        public override float ToSingle()
        {
            return InnerValue.ToSingle();
        }

        public override double ToDouble()
        {
            return InnerValue.ToDouble();
        }

        public override nint ToIntPtr()
        {
            return InnerValue.ToIntPtr();
        }

        public override nuint ToUIntPtr()
        {
            return InnerValue.ToUIntPtr();
        }

        public override object ConvertTo(Type type, bool isUnsigned)
        {
            return InnerValue.ConvertTo(type, isUnsigned);
        }
    }

    sealed partial class HandleValue : StackValue
    {
        object ValueTypeData;
        public override Type GetClrType()
        {
            // Reports the ValueType base class rather than the runtime type of the stored struct.
            return typeof(ValueType);
        }

        public override Operand Clone()
        {
            return new HandleValue(ValueTypeData);
        }

        public override object GetValue()
        {
            return ValueTypeData;
        }

        public override void SetValue(object value)
        {
            // Accepts null or any boxed value type; a reference-type value throws
            // ArgumentException and leaves the old data in place.
            if (value != null && !(value is ValueType))
                throw new ArgumentException();

            ValueTypeData = value;
        }
    }

    sealed class ArrayValue : StackValue
    {
        Array ArrayData;
        public ArrayValue(Array value)
        {
            ArrayData = value;
        }

        public override Type GetClrType()
        {
            return typeof(Array);
        }

        public override Operand Clone()
        {
            return new ArrayValue(ArrayData);
        }

        public override object GetValue()
        {
            return ArrayData;
        }

        public override void SetValue(object value)
        {
            // A non-null value that is not an Array throws InvalidCastException; null is stored
            // and makes ToBoolean false.
            ArrayData = (Array)value;
        }

        public override bool ToBoolean()
        {
            return ArrayData != null;
        }
    }

    /// <summary>
    /// Abstract base for the accessor operands, such as ListItemValue below.
    /// </summary>
    abstract class Accessor : StackValue
    {
        public override bool IsNullValue()
        {
            // Every accessor reports IsNullValue as true unless a subclass overrides it.
            return true;
        }

        protected Accessor()
        {
        }
    }

    sealed partial class ListItemValue : Accessor
    {
        Operand InnerValue;
        public override Type GetClrType()
        {
            // Reports the type of the wrapped operand, so the result depends on what InnerValue
            // holds at the time of the call.
            return InnerValue.GetClrType();
        }
    }
}
