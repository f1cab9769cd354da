/*
 * Supplies the operand wrappers an arithmetic evaluator works with: narrow signed and unsigned
 * integers, object, pointer, struct, array and method references, native-sized integers and enums,
 * plus operands that read and write through a field, an array slot or another operand. Each
 * wrapper keeps its raw value for GetValue and SetValue and answers the typed conversions its base
 * declares. Integer-like wrappers either promote to, or hold, a signed Int32Value or Int64Value,
 * picked by width and, for native-sized values, by IntPtr.Size. Wrappers that cache such an inner
 * operand rebuild it in every SetValue, so the raw value and the inner operand stay in step.
 */
using System.Reflection;
public partial class ArithmeticEvaluator
{
    private sealed partial class SByteValue : Operand
    {
        /// <summary>
        /// Widens to a 32-bit operand through ToInt32, which sign-extends, so -1 promotes to
        /// Int32Value(-1).
        /// </summary>
        public override StackValue Promote() {
            return new Int32Value(ToInt32());
        }

        public override sbyte ToSByte() { return sByteValue; }

        /// <summary>
        /// In the default unchecked context this keeps the bit pattern rather than the value: -1
        /// becomes 255. The ushort and uint conversions below do the same, giving 65535 and
        /// 4294967295.
        /// </summary>
        public override byte ToByte() {
            return (byte) sByteValue;
        }

        public override short ToInt16() {
            return sByteValue;
        }

        public override ushort ToUInt16() {
            return (ushort) sByteValue;
        }

        public override int ToInt32() {
            return sByteValue;
        }

        public override uint ToUInt32() {
            return (uint) sByteValue;
        }
    }

    private sealed partial class UInt32Value : Operand
    {
        /// <summary>
        /// The raw unsigned value. Every conversion below derives from this field.
        /// </summary>
        private uint uint32Value;
        public UInt32Value(uint value) {
            uint32Value = value;
        }

        public override System.Type GetClrType() { return typeof(uint); }

        public override Operand Clone() {
            return new UInt32Value(uint32Value);
        }

        public override object GetValue() {
            return uint32Value;
        }

        /// <summary>
        /// Convert.ToUInt32 rounds fractional input and throws OverflowException for negative or
        /// too-large input, so SetValue(3.7) stores 4 and SetValue(-1) fails.
        /// </summary>
        public override void SetValue(object value) {
            uint32Value = System.Convert.ToUInt32(value);
        }

        /// <summary>
        /// Promotes to a signed 32-bit operand by reinterpreting the bits through ToInt32, so
        /// 4294967295 becomes Int32Value(-1).
        /// </summary>
        public override StackValue Promote() {
            return new Int32Value(ToInt32());
        }

        /// <summary>
        /// The narrowing casts keep only the low bits: 0x1_0000_0105 gives 5 as sbyte and byte, and
        /// 261 as short and ushort.
        /// </summary>
        public override sbyte ToSByte() {
            return (sbyte) uint32Value;
        }

        public override byte ToByte() {
            return (byte) uint32Value;
        }

        public override short ToInt16() {
            return (short) uint32Value;
        }

        public override ushort ToUInt16() {
            return (ushort) uint32Value;
        }

        public override int ToInt32() {
            return (int) uint32Value;
        }

        public override uint ToUInt32() { return uint32Value; }
    }

    private sealed partial class UInt64Value : Operand
    {
        private ulong uint64Value;
        public UInt64Value(ulong value) {
            uint64Value = value;
        }

        public override System.Type GetClrType() { return typeof(ulong); }

        public override Operand Clone() {
            return new UInt64Value(uint64Value);
        }

        public override object GetValue() {
            return uint64Value;
        }

        public override void SetValue(object value) {
            uint64Value = System.Convert.ToUInt64(value);
        }

        /// <summary>
        /// Promotes to a signed 64-bit operand through ToInt64, so ulong.MaxValue becomes
        /// Int64Value(-1) with the same bits.
        /// </summary>
        public override StackValue Promote() {
            return new Int64Value(ToInt64());
        }

        public override sbyte ToSByte() {
            return (sbyte) uint64Value;
        }

        public override byte ToByte() {
            return (byte) uint64Value;
        }

        public override short ToInt16() {
            return (short) uint64Value;
        }

        public override ushort ToUInt16() { return (ushort) uint64Value; }

        /// <summary>
        /// Truncates to the low 32 bits: 0x1_0000_0005 gives 5.
        /// </summary>
        public override int ToInt32() {
            return (int) uint64Value;
        }

        public override uint ToUInt32() {
            return (uint) uint64Value;
        }

        public override long ToInt64() {
            return (long) uint64Value;
        }

        public override ulong ToUInt64() {
            return uint64Value;
        }
    }

    /// <summary>
    /// Holds any reference without looking inside it. The type code is Object whatever the held
    /// value is.
    /// </summary>
    private sealed class ObjectValue : StackValue
    {
        private object objectValue;
        public ObjectValue(object value) {
            objectValue = value;
        }

        public override System.Type GetClrType() { return typeof(object); }

        public override System.TypeCode GetTypeCode() { return System.TypeCode.Object; }

        public override Operand Clone() { return new ObjectValue(objectValue); }

        public override object GetValue() {
            return objectValue;
        }

        public override void SetValue(object value) {
            objectValue = value;
        }

        /// <summary>
        /// Truth here is only whether a reference is held, so an object holding a zero or an empty
        /// string still counts as true.
        /// </summary>
        public override bool ToBoolean() {
            return objectValue != null;
        }
    }

    private sealed partial class PointerValue : StackValue
    {
        /// <summary>
        /// The boxed pointer as it was given. GetValue returns it unchanged, and innerValue is
        /// derived from it.
        /// </summary>
        private object boxedValue;
        private System.Type valueType;
        /// <summary>
        /// A signed integer view of the pointer address. Every numeric conversion below forwards to
        /// it.
        /// </summary>
        private Operand innerValue;
        /// <summary>
        /// valueType is assigned first, then SetValue fills boxedValue and innerValue together.
        /// SetValue does not read valueType.
        /// </summary>
        public PointerValue(object value, System.Type type) {
            valueType = type;
            SetValue(value);
        }

        /// <summary>
        /// A null box maps to address zero. Any other value goes through Pointer.Unbox, which
        /// throws ArgumentException when the value is not a boxed pointer. The address is stored as
        /// Int32Value on 4-byte platforms and as Int64Value otherwise.
        /// </summary>
        private static unsafe Operand FromObject(object value) {
            System.IntPtr pointer = value == null ? System.IntPtr.Zero : new System.IntPtr(System.Reflection.Pointer.Unbox(value));
            if(System.IntPtr.Size == 4) {
                return new Int32Value(pointer.ToInt32());
            }
            return new Int64Value(pointer.ToInt64());
        }

        public override System.Type GetClrType() {
            return valueType;
        }

        /// <summary>
        /// Reports an unsigned code sized to the platform, while the numeric conversions use the
        /// signed inner operand.
        /// </summary>
        public override System.TypeCode GetTypeCode() {
            if(System.IntPtr.Size != 4) return System.TypeCode.UInt64;
            return System.TypeCode.UInt32;
        }

        /// <summary>
        /// Rebuilds from the same boxed pointer, so the clone points at the same address.
        /// </summary>
        public override Operand Clone() {
            return new PointerValue(boxedValue, valueType);
        }

        public override object GetValue() {
            return boxedValue;
        }

        /// <summary>
        /// Both fields change together here. Assigning boxedValue alone would leave the conversions
        /// reading the old address.
        /// </summary>
        public override void SetValue(object value) {
            boxedValue = value;
            innerValue = FromObject(value);
        }

        /// <summary>
        /// Tests the box rather than the address, so a boxed pointer with address zero still counts
        /// as true.
        /// </summary>
        public override bool ToBoolean() {
            return boxedValue != null;
        }

        public override sbyte ToSByte() {
            return innerValue.ToSByte();
        }

        public override short ToInt16() {
            return innerValue.ToInt16();
        }

        public override int ToInt32() {
            return innerValue.ToInt32();
        }

        public override long ToInt64() {
            return innerValue.ToInt64();
        }

        public override byte ToByte() { return innerValue.ToByte(); }

        public override ushort ToUInt16() {
            return innerValue.ToUInt16();
        }

        public override uint ToUInt32() {
            return innerValue.ToUInt32();
        }

        public override ulong ToUInt64() {
            return innerValue.ToUInt64();
        }

        public override float ToSingle() {
            return innerValue.ToSingle();
        }

        public override double ToDouble() {
            return innerValue.ToDouble();
        }

        public override System.IntPtr ToIntPtr() { return innerValue.ToIntPtr(); }

        public override System.UIntPtr ToUIntPtr() {
            return innerValue.ToUIntPtr();
        }

        public override unsafe void* ToPointer() {
            // Goes through innerValue like the other conversions, so a null boxedValue gives a null
            // pointer.
            return innerValue.ToPointer();
        }

        public override object ConvertTo(System.Type type, bool isUnsigned) {
            return innerValue.ConvertTo(type, isUnsigned);
        }
    }

    private sealed partial class StructValue : StackValue
    {
        /// <summary>
        /// Stored as given. The value-type check runs only in SetValue, not in the constructor.
        /// </summary>
        private object structValue;
        public StructValue(object value) {
            structValue = value;
        }

        /// <summary>
        /// Reports System.ValueType rather than the runtime type of the held struct.
        /// </summary>
        public override System.Type GetClrType() { return typeof(System.ValueType); }

        public override Operand Clone() {
            return new StructValue(structValue);
        }

        public override object GetValue() {
            return structValue;
        }

        /// <summary>
        /// Null is allowed, and any reference-type object is rejected with ArgumentException.
        /// </summary>
        public override void SetValue(object value) {
            if(value != null && !(value is System.ValueType)) {
                throw new System.ArgumentException();
            }
            structValue = value;
        }
    }

    private sealed partial class ArrayValue : StackValue
    {
        private System.Array arrayValue;
        public ArrayValue(System.Array value) {
            arrayValue = value;
        }

        public override System.Type GetClrType() { return typeof(System.Array); }

        public override Operand Clone() { return new ArrayValue(arrayValue); }

        public override object GetValue() {
            return arrayValue;
        }

        /// <summary>
        /// The cast lets null through and throws InvalidCastException for anything that is not an
        /// array.
        /// </summary>
        public override void SetValue(object value) {
            arrayValue = (System.Array) value;
        }

        public override bool ToBoolean() {
            return arrayValue != null;
        }
    }

    /// <summary>
    /// The base for operands that read and write through another location. IsNull answers true for
    /// every subclass that does not override it, and none of the shown subclasses do.
    /// </summary>
    private abstract class BaseValue : StackValue
    {
        public override bool IsNull() { return true; }
    }

    private sealed partial class ValueWrapper : BaseValue
    {
        /// <summary>
        /// The operand that all reads and writes go to. Clone shares it rather than copying it.
        /// </summary>
        private Operand wrapped;
        public ValueWrapper(Operand value) {
            wrapped = value;
        }

        public override System.Type GetClrType() {
            return wrapped.GetClrType();
        }

        /// <summary>
        /// The clone wraps the same operand, so SetValue on either copy changes both.
        /// </summary>
        public override Operand Clone() {
            return new ValueWrapper(wrapped);
        }

        public override object GetValue() {
            return wrapped.GetValue();
        }

        public override void SetValue(object value) {
            wrapped.SetValue(value);
        }

        /// <summary>
        /// Tests whether an operand is wrapped at all, not the wrapped value.
        /// </summary>
        public override bool ToBoolean() {
            return wrapped != null;
        }
    }

    private sealed partial class BinaryOperand : BaseValue
    {
        /// <summary>
        /// first is the operand that is read. second only receives copies on writes.
        /// </summary>
        private Operand first;
        private Operand second;
        public BinaryOperand(Operand left, Operand right) {
            first = left;
            second = right;
        }

        public override System.Type GetClrType() {
            return first.GetClrType();
        }

        public override Operand Clone() {
            return new BinaryOperand(first, second);
        }

        public override object GetValue() {
            return first.GetValue();
        }

        /// <summary>
        /// Writes first, then reads first back and copies that to second, so second gets the value
        /// after first's own conversion. With first a UInt32Value, SetValue(3.7) stores 4 in first
        /// and then 4u in second. Copying before writing would leave second with the old value.
        /// </summary>
        public override void SetValue(object value) {
            first.SetValue(value);
            second.SetValue(first.GetValue());
        }

        /// <summary>
        /// Like ValueWrapper, this tests whether first exists rather than its value.
        /// </summary>
        public override bool ToBoolean() {
            return first != null;
        }
    }

    private sealed class FieldValue : BaseValue
    {
        private System.Reflection.FieldInfo fieldInfo;
        /// <summary>
        /// The object whose field is accessed. Through reflection it is null for a static field.
        /// </summary>
        private object target;
        public FieldValue(System.Reflection.FieldInfo field, object owner) {
            fieldInfo = field;
            target = owner;
        }

        public override System.Type GetClrType() {
            return fieldInfo.FieldType;
        }

        public override Operand Clone() {
            return new FieldValue(fieldInfo, target);
        }

        /// <summary>
        /// Reads the field live on every call, so changes made elsewhere are seen.
        /// </summary>
        public override object GetValue() {
            return fieldInfo.GetValue(target);
        }

        public override void SetValue(object value) {
            fieldInfo.SetValue(target, value);
        }
    }

    private sealed partial class ArrayElementRef : BaseValue
    {
        /// <summary>
        /// The shared array and index. Reads and writes reach the caller's array, not a copy.
        /// </summary>
        private System.Array array;
        private int index;
        public ArrayElementRef(System.Array owner, int position) {
            array = owner;
            index = position;
        }

        /// <summary>
        /// Uses the element type of the array's runtime type, so an int[] reports int whatever
        /// value the slot holds.
        /// </summary>
        public override System.Type GetClrType() {
            return array.GetType().GetElementType();
        }

        public override Operand Clone() {
            return new ArrayElementRef(array, index);
        }

        /// <summary>
        /// Array.GetValue(int) works only on one-dimensional arrays and throws when the index is
        /// out of range.
        /// </summary>
        public override object GetValue() {
            return array.GetValue(index);
        }

        public override void SetValue(object value) {
            // Array.SetValue throws InvalidCastException when the value does not fit the element
            // type.
            array.SetValue(value, index);
        }
    }

    private sealed partial class MethodRef : StackValue
    {
        private System.Reflection.MethodBase method;
        public MethodRef(System.Reflection.MethodBase value) {
            method = value;
        }

        public override System.Type GetClrType() { return typeof(System.Reflection.MethodBase); }

        public override Operand Clone() {
            return new MethodRef(method);
        }

        public override object GetValue() {
            return method;
        }

        public override void SetValue(object value) {
            method = (System.Reflection.MethodBase) value;
        }

        public override bool ToBoolean() {
            return method != null;
        }

        /// <summary>
        /// Asks the runtime for the method's native entry point, so the method is prepared before
        /// its address is returned.
        /// </summary>
        public override System.IntPtr ToIntPtr() {
            return method.MethodHandle.GetFunctionPointer();
        }
    }

    private sealed class IntPtrValue : StackValue
    {
        private System.IntPtr pointer;
        /// <summary>
        /// A signed view sized to the platform, which most conversions forward to.
        /// </summary>
        private Operand inner;
        public IntPtrValue(System.IntPtr value) {
            pointer = value;
            inner = FromIntPtr(pointer);
        }

        /// <summary>
        /// Picks Int32Value on 4-byte platforms and Int64Value otherwise, matching the width of
        /// IntPtr.
        /// </summary>
        private static Operand FromIntPtr(System.IntPtr value) {
            if(System.IntPtr.Size == 4) {
                return new Int32Value(value.ToInt32());
            }
            return new Int64Value(value.ToInt64());
        }

        public override System.Type GetClrType() { return typeof(System.IntPtr); }

        /// <summary>
        /// The type code comes from the inner operand, so it follows the platform width.
        /// </summary>
        public override System.TypeCode GetTypeCode() {
            return inner.GetTypeCode();
        }

        public override Operand Clone() {
            return new IntPtrValue(pointer);
        }

        public override object GetValue() {
            return pointer;
        }

        /// <summary>
        /// Unboxing needs an exact boxed IntPtr, so a boxed int throws InvalidCastException. inner
        /// is rebuilt next so the conversions follow the new pointer.
        /// </summary>
        public override void SetValue(object value) {
            pointer = (System.IntPtr) value;
            inner = FromIntPtr(pointer);
        }

        public override bool ToBoolean() { return pointer != System.IntPtr.Zero; }

        public override sbyte ToSByte() { return inner.ToSByte(); }

        public override short ToInt16() {
            return inner.ToInt16();
        }

        public override int ToInt32() {
            return inner.ToInt32();
        }

        public override long ToInt64() {
            return inner.ToInt64();
        }

        public override byte ToByte() {
            return inner.ToByte();
        }

        public override ushort ToUInt16() {
            return inner.ToUInt16();
        }

        public override uint ToUInt32() {
            return inner.ToUInt32();
        }

        public override ulong ToUInt64() {
            return inner.ToUInt64();
        }

        public override float ToSingle() { return inner.ToSingle(); }

        public override double ToDouble() { return inner.ToDouble(); }

        /// <summary>
        /// Returns the stored pointer directly rather than going through inner.
        /// </summary>
        public override System.IntPtr ToIntPtr() {
            return pointer;
        }

        public override System.UIntPtr ToUIntPtr() {
            return inner.ToUIntPtr();
        }

        public override unsafe void* ToPointer() {
            return pointer.ToPointer();
        }

        public override object ConvertTo(System.Type type, bool isUnsigned) {
            return inner.ConvertTo(type, isUnsigned);
        }
    }

    private sealed class NativeUIntValue : StackValue
    {
        /// <summary>
        /// The raw unsigned native value. inner holds the same bits as a signed number.
        /// </summary>
        private System.UIntPtr unsignedPointer;
        private Operand inner;
        public NativeUIntValue(System.UIntPtr value) {
            unsignedPointer = value;
            inner = FromUIntPtr(unsignedPointer);
        }

        /// <summary>
        /// Reinterprets the unsigned bits as signed: 4294967295 on a 4-byte platform becomes
        /// Int32Value(-1), and UIntPtr holding ulong.MaxValue on an 8-byte platform becomes
        /// Int64Value(-1).
        /// </summary>
        private static Operand FromUIntPtr(System.UIntPtr value) {
            if(System.IntPtr.Size == 4) {
                return new Int32Value((int) value.ToUInt32());
            }
            return new Int64Value((long) value.ToUInt64());
        }

        public override System.Type GetClrType() {
            return typeof(System.UIntPtr);
        }

        public override System.TypeCode GetTypeCode() {
            return inner.GetTypeCode();
        }

        public override Operand Clone() {
            return new NativeUIntValue(unsignedPointer);
        }

        public override object GetValue() {
            return unsignedPointer;
        }

        /// <summary>
        /// Unboxing needs an exact boxed UIntPtr. inner is rebuilt so the conversions match the new
        /// value.
        /// </summary>
        public override void SetValue(object value) {
            unsignedPointer = (System.UIntPtr) value;
            inner = FromUIntPtr(unsignedPointer);
        }

        public override bool ToBoolean() {
            return unsignedPointer != System.UIntPtr.Zero;
        }

        public override sbyte ToSByte() {
            return inner.ToSByte();
        }

        public override short ToInt16() {
            return inner.ToInt16();
        }

        public override int ToInt32() { return inner.ToInt32(); }

        public override long ToInt64() {
            return inner.ToInt64();
        }

        public override byte ToByte() {
            return inner.ToByte();
        }

        public override ushort ToUInt16() {
            return inner.ToUInt16();
        }

        public override uint ToUInt32() {
            return inner.ToUInt32();
        }

        public override ulong ToUInt64() { return inner.ToUInt64(); }

        public override float ToSingle() {
            return inner.ToSingle();
        }

        public override double ToDouble() {
            return inner.ToDouble();
        }

        public override System.IntPtr ToIntPtr() {
            return inner.ToIntPtr();
        }

        /// <summary>
        /// Returns the stored value directly, not a round trip through the signed inner operand.
        /// </summary>
        public override System.UIntPtr ToUIntPtr() {
            return unsignedPointer;
        }

        public override unsafe void* ToPointer() {
            return unsignedPointer.ToPointer();
        }

        public override object ConvertTo(System.Type type, bool isUnsigned) {
            return inner.ConvertTo(type, isUnsigned);
        }
    }

    private sealed partial class EnumValue : StackValue
    {
        private System.Enum enumValue;
        /// <summary>
        /// The integer view of the enum, chosen from its underlying type. Most conversions and the
        /// type code come from it.
        /// </summary>
        private Operand inner;
        public EnumValue(System.Enum value) {
            enumValue = value;
            inner = FromEnum(enumValue);
        }

        /// <summary>
        /// Enum.GetTypeCode gives the underlying type. Types up to 32 bits become Int32Value:
        /// unsigned ones keep their bits, so a uint enum of 0xFFFFFFFF becomes -1, and signed ones
        /// are sign-extended. The 64-bit types become Int64Value, with UInt64 reinterpreted the
        /// same way. Any other underlying code throws InvalidOperationException.
        /// </summary>
        private static Operand FromEnum(System.Enum value) {
            switch(value.GetTypeCode()) {
            case System.TypeCode.Byte:
            case System.TypeCode.UInt16:
            case System.TypeCode.UInt32:
                return new Int32Value((int) System.Convert.ToUInt32(value));
            case System.TypeCode.SByte:
            case System.TypeCode.Int16:
            case System.TypeCode.Int32:
                return new Int32Value(System.Convert.ToInt32(value));
            case System.TypeCode.UInt64:
                return new Int64Value((long) System.Convert.ToUInt64(value));
            case System.TypeCode.Int64:
                return new Int64Value(System.Convert.ToInt64(value));
            default:
                throw new System.InvalidOperationException();
            }
        }

        public override Operand ToUnsignedValue() { return inner.ToUnsignedValue(); }

        /// <summary>
        /// Reports the concrete enum type, while GetTypeCode reports the inner integer's code.
        /// </summary>
        public override System.Type GetClrType() {
            return enumValue.GetType();
        }

        public override System.TypeCode GetTypeCode() {
            return inner.GetTypeCode();
        }

        public override Operand Clone() {
            return new EnumValue(enumValue);
        }

        public override object GetValue() { return enumValue; }

        /// <summary>
        /// The cast throws InvalidCastException for a value that is not an enum. inner is then
        /// rebuilt, which may take a different branch if the new enum has another underlying type.
        /// </summary>
        public override void SetValue(object value) {
            enumValue = (System.Enum) value;
            inner = FromEnum(enumValue);
        }

        public override bool ToBoolean() {
            return inner.ToBoolean();
        }

        public override sbyte ToSByte() {
            return inner.ToSByte();
        }

        public override short ToInt16() {
            return inner.ToInt16();
        }

        public override int ToInt32() {
            return inner.ToInt32();
        }

        public override long ToInt64() {
            return inner.ToInt64();
        }

        public override byte ToByte() {
            return inner.ToByte();
        }

        public override ushort ToUInt16() {
            return inner.ToUInt16();
        }

        public override uint ToUInt32() {
            return inner.ToUInt32();
        }

        public override ulong ToUInt64() {
            return inner.ToUInt64();
        }

        public override float ToSingle() {
            return inner.ToSingle();
        }

        public override double ToDouble() {
            return inner.ToDouble();
        }

        public override System.IntPtr ToIntPtr() {
            return inner.ToIntPtr();
        }

        public override System.UIntPtr ToUIntPtr() {
            return inner.ToUIntPtr();
        }

        public override object ConvertTo(System.Type type, bool isUnsigned) {
            return inner.ConvertTo(type, isUnsigned);
        }
    }
}
