/*
 * Evaluates one IL arithmetic, bitwise, shift, comparison or conversion instruction on boxed CLR
 * values by wrapping each value in an Operand, promoting it, and dispatching on the opcode's name.
 * Evaluate is the entry point: CreateOperand picks a wrapper by runtime type, and most binary
 * helpers then call CompareTypeCodes to choose one type code for both sides before computing in
 * int, long, float or double with C# checked or unchecked arithmetic. Arithmetic results come back
 * unwrapped through GetValue, comparisons as the int 1 or 0, and conversions from the Operand's
 * own methods. Opcode names and type codes that no switch here covers end in
 * InvalidOperationException.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

public partial class ArithmeticEvaluator
{
    /// <summary>
    /// Runs one IL arithmetic, comparison or conversion instruction on its operands and returns
    /// the value that it pushes.
    /// </summary>
    public object Evaluate(OpCode opCode, params object[] operands)
    {
        // Each operand is loaded as IL loads it: made into its value kind, then promoted to its
        // stack kind.
        var values = new StackValue[operands.Length];

        // Every operand is converted, even for unary instructions, but the cases read only
        // values[0] and, for binary ones, values[1]: a binary opcode given fewer than two operands
        // throws IndexOutOfRangeException, and extra operands are ignored.
        for (int i = 0; i < operands.Length; i++)
            values[i] = CreateOperand(operands[i]).Promote();

        // The .ovf forms check for overflow, and the .un forms read their operands as unsigned.
        var ovf = opCode.Name.Contains(".ovf");
        // Both flags come from the name alone, so "sub.ovf.un" sets both and "cgt.un" or
        // "conv.r.un" sets un too; the comparison cases and conv.r.un pass fixed arguments
        // instead, and the conv.ovf cases read only un.
        var un = opCode.Name.EndsWith(".un");

        switch (opCode.Name)
        {
            // All three subtraction forms share one call, with ovf and un carrying the difference
            // between them.
            case "sub":
            case "sub.ovf":
            case "sub.ovf.un":
                return Subtract(values[0], values[1], ovf, un).GetValue();
            case "mul":
            case "mul.ovf":
            case "mul.ovf.un":
                return Multiply(values[0], values[1], ovf, un).GetValue();
            case "div":
            case "div.un":
                // Division takes no overflow flag; an integer divisor of zero throws
                // DivideByZeroException from the C# operator inside Divide.
                return Divide(values[0], values[1], un).GetValue();
            case "rem":
            case "rem.un":
                return Remainder(values[0], values[1], un).GetValue();
            case "and":
                return BitwiseAnd(values[0], values[1]).GetValue();
            case "or":
                return BitwiseOr(values[0], values[1]).GetValue();
            case "xor":
                return ExclusiveOr(values[0], values[1]).GetValue();
            case "not":
                return BitwiseNot(values[0]).GetValue();
            case "neg":
                return Negate(values[0]).GetValue();
            case "shl":
                return ShiftLeft(values[0], values[1]).GetValue();
            case "shr":
            case "shr.un":
                return ShiftRight(values[0], values[1], un).GetValue();

            // The last argument answers only for operands that no type branch of CompareTo takes:
            // it makes ceq, cgt and clt false, and cgt.un and clt.un true.
            case "ceq":
                // The result is the int 1 or 0, as IL's compare instructions push it, not a bool.
                return CompareTo(values[0], values[1], false, 1) == 0 ? 1 : 0;
            case "cgt":
                return CompareTo(values[0], values[1], false, 0) > 0 ? 1 : 0;
            case "cgt.un":
                return CompareTo(values[0], values[1], true, 1) > 0 ? 1 : 0;
            case "clt":
                return CompareTo(values[0], values[1], false, 0) < 0 ? 1 : 0;
            case "clt.un":
                return CompareTo(values[0], values[1], true, -1) < 0 ? 1 : 0;

            // The plain conversions call the Operand's own target methods and pass no overflow or
            // unsigned argument.
            case "conv.i1":
                return values[0].ToSByte();
            case "conv.u1":
                return values[0].ToByte();
            case "conv.i2":
                return values[0].ToInt16();
            case "conv.u2":
                return values[0].ToUInt16();
            case "conv.i4":
                return values[0].ToInt32();
            case "conv.u4":
                return values[0].ToUInt32();
            case "conv.i8":
                return values[0].ToInt64();
            case "conv.u8":
                // conv.u8 and conv.u go through ToUnsignedValue before widening, while the signed
                // widenings above call their target method directly.
                return values[0].ToUnsignedValue().ToUInt64();
            case "conv.r4":
                return values[0].ToSingle();
            case "conv.r8":
                return values[0].ToDouble();
            case "conv.i":
                return values[0].ToIntPtr();
            case "conv.u":
                return values[0].ToUnsignedValue().ToUIntPtr();
            case "conv.r.un":
                // conv.r.un passes true directly and goes through the same ConvertTo call that the
                // checked conversions below use.
                return values[0].ConvertTo(typeof(double), true);
            // Each checked conversion shares one case with its .un form; the only thing that
            // differs in the ConvertTo call is un.
            case "conv.ovf.i1":
            case "conv.ovf.i1.un":
                return values[0].ConvertTo(typeof(sbyte), un);
            case "conv.ovf.u1":
            case "conv.ovf.u1.un":
                return values[0].ConvertTo(typeof(byte), un);
            case "conv.ovf.i2":
            case "conv.ovf.i2.un":
                return values[0].ConvertTo(typeof(short), un);
            case "conv.ovf.u2":
            case "conv.ovf.u2.un":
                return values[0].ConvertTo(typeof(ushort), un);
            case "conv.ovf.i4":
            case "conv.ovf.i4.un":
                return values[0].ConvertTo(typeof(int), un);
            case "conv.ovf.u4":
            case "conv.ovf.u4.un":
                return values[0].ConvertTo(typeof(uint), un);
            case "conv.ovf.i8":
            case "conv.ovf.i8.un":
                return values[0].ConvertTo(typeof(long), un);
            case "conv.ovf.u8":
            case "conv.ovf.u8.un":
                return values[0].ConvertTo(typeof(ulong), un);
            case "conv.ovf.i":
            case "conv.ovf.i.un":
                return values[0].ConvertTo(typeof(IntPtr), un);
            case "conv.ovf.u":
            case "conv.ovf.u.un":
                return values[0].ConvertTo(typeof(UIntPtr), un);
        }

        // Reached for instructions with no rule here, add among them.
        throw new InvalidOperationException();
    }

    /// <summary>Makes an operand into its value kind.</summary>
    private static unsafe Operand CreateOperand(object value)
    {
        // Case order matters: a boxed enum and every boxed primitive here is also a ValueType, so
        // they must come before the ValueType case or they would all become StructValue. A null
        // operand matches no type pattern and falls to the default, giving an ObjectValue around
        // null.
        switch (value)
        {
            case Enum e:
                return new EnumValue(e);
            case int i:
                return new Int32Value(i);
            case long l:
                return new Int64Value(l);
            case float f:
                return new FloatValue(f);
            case double d:
                return new DoubleValue(d);
            case short i16:
                return new Int16Value(i16);
            case ushort u16:
                return new UInt16Value(u16);
            case bool b:
                return new BoolValue(b);
            case char c:
                return new CharValue(c);
            case byte u8:
                return new ByteValue(u8);
            case sbyte i8:
                return new SByteValue(i8);
            case uint u32:
                return new UInt32Value(u32);
            case ulong u64:
                return new UInt64Value(u64);
            case string text:
                return new StringValue(text);
            case IntPtr p:
                return new IntPtrValue(p);
            case UIntPtr up:
                return new NativeUIntValue(up);
            case Array a:
                return new ArrayValue(a);
            case Pointer _:
                // A boxed pointer doesn't tell its own type.
                return new PointerValue(value, typeof(void*));
            // Reflection objects for both methods and constructors derive from MethodBase, so
            // either becomes a MethodRef.
            case MethodBase m:
                return new MethodRef(m);
            // Reached by value types not matched above, such as decimal or DateTime.
            case ValueType _:
                return new StructValue(value);
            default:
                return new ObjectValue(value);
        }
    }

    /// <summary>Subtracts two values, optionally throwing when the result overflows.</summary>
    private unsafe Operand Subtract(Operand left, Operand right, bool checkOverflow, bool isUnsigned)
    {
        // tc is the wider of the two codes, so an int minus a pointer computes in the pointer's
        // width; UInt32 and UInt64 share the Int32 and Int64 arithmetic and differ only in how the
        // result is wrapped.
        var tc = CompareTypeCodes(left, right);

        switch (tc)
        {
            case TypeCode.Int32:
            case TypeCode.UInt32: {
                int c;

                if (isUnsigned)
                {
                    uint a = left.ToUInt32(), b = right.ToUInt32();
                    uint d;

                    // Example: a = 1, b = 2; checked throws OverflowException, while unchecked
                    // wraps to 0xFFFFFFFF, which the cast below turns into -1.
                    if (checkOverflow)
                        d = checked(a - b);
                    else
                        d = unchecked(a - b);

                    c = unchecked((int)d);
                }
                else
                {
                    int a = left.ToInt32(), b = right.ToInt32();

                    if (checkOverflow)
                        c = checked(a - b);
                    else
                        c = unchecked(a - b);
                }

                if (tc == TypeCode.Int32)
                    return new Int32Value(c);

                // With a UInt32 code, the operand carrying that code is the pointer: if left's
                // code differs from tc, right must be it, and when both match, left is used. Its
                // CLR type is reused so the difference is boxed as the same pointer type.
                var pv = left.GetTypeCode() != tc ? (PointerValue)right : (PointerValue)left;
                // The 32-bit difference becomes an address through IntPtr, which sign-extends it
                // in a 64-bit process.
                void* p2 = new IntPtr(c).ToPointer();

                return new PointerValue(Pointer.Box(p2, pv.GetClrType()), pv.GetClrType());
            }

            case TypeCode.Int64:
            case TypeCode.UInt64: {
                long c;

                if (isUnsigned)
                {
                    ulong a = left.ToUInt64(), b = right.ToUInt64();
                    ulong d;

                    if (checkOverflow)
                        d = checked(a - b);
                    else
                        d = unchecked(a - b);

                    // Same steps as the 32-bit branch on long and ulong; the unchecked cast keeps
                    // the bits, so ulong 0xFFFFFFFFFFFFFFFF comes back as -1L.
                    c = unchecked((long)d);
                }
                else
                {
                    long a = left.ToInt64(), b = right.ToInt64();

                    if (checkOverflow)
                        c = checked(a - b);
                    else
                        c = unchecked(a - b);
                }

                if (tc == TypeCode.Int64)
                    return new Int64Value(c);

                var pv = left.GetTypeCode() != tc ? (PointerValue)right : (PointerValue)left;
                void* p2 = new IntPtr(c).ToPointer();

                return new PointerValue(Pointer.Box(p2, pv.GetClrType()), pv.GetClrType());
            }

            case TypeCode.Single: {
                // With isUnsigned set, each operand is first taken as unsigned, so a stored -1
                // converts to a large positive float instead of -1.0.
                var a = (isUnsigned ? left.ToUnsignedValue() : left).ToSingle();
                var b = (isUnsigned ? right.ToUnsignedValue() : right).ToSingle();

                return new FloatValue(a - b);
            }

            case TypeCode.Double: {
                var a = (isUnsigned ? left.ToUnsignedValue() : left).ToDouble();
                var b = (isUnsigned ? right.ToUnsignedValue() : right).ToDouble();

                return new DoubleValue(a - b);
            }
        }

        throw new InvalidOperationException();
    }

    /// <summary>Multiplies two values, optionally throwing when the result overflows.</summary>
    private Operand Multiply(Operand left, Operand right, bool checkOverflow, bool isUnsigned)
    {
        // Only Int32 and Int64 have integer branches here, so a UInt32 or UInt64 code, which
        // Subtract does accept, reaches the throw.
        var tc = CompareTypeCodes(left, right);

        switch (tc)
        {
            case TypeCode.Int32: {
                int c;

                if (isUnsigned)
                {
                    uint a = left.ToUInt32(), b = right.ToUInt32();
                    uint d;

                    // Example: 65536 * 65536 as uint is 2^32; checked throws OverflowException,
                    // unchecked wraps to 0.
                    if (checkOverflow)
                        d = checked(a * b);
                    else
                        d = unchecked(a * b);

                    c = unchecked((int)d);
                }
                else
                {
                    int a = left.ToInt32(), b = right.ToInt32();

                    // Example: int.MaxValue * 2 unchecked wraps to -2; checked throws
                    // OverflowException.
                    if (checkOverflow)
                        c = checked(a * b);
                    else
                        c = unchecked(a * b);
                }

                return new Int32Value(c);
            }

            case TypeCode.Int64: {
                long c;

                if (isUnsigned)
                {
                    ulong a = left.ToUInt64(), b = right.ToUInt64();
                    ulong d;

                    if (checkOverflow)
                        d = checked(a * b);
                    else
                        d = unchecked(a * b);

                    c = unchecked((long)d);
                }
                else
                {
                    long a = left.ToInt64(), b = right.ToInt64();

                    if (checkOverflow)
                        c = checked(a * b);
                    else
                        c = unchecked(a * b);
                }

                return new Int64Value(c);
            }

            case TypeCode.Single: {
                // checkOverflow is not read for floats: C# float arithmetic yields infinity
                // instead of throwing, and isUnsigned only changes how each operand is read.
                var a = (isUnsigned ? left.ToUnsignedValue() : left).ToSingle();
                var b = (isUnsigned ? right.ToUnsignedValue() : right).ToSingle();

                return new FloatValue(a * b);
            }

            case TypeCode.Double: {
                var a = (isUnsigned ? left.ToUnsignedValue() : left).ToDouble();
                var b = (isUnsigned ? right.ToUnsignedValue() : right).ToDouble();

                return new DoubleValue(a * b);
            }
        }

        throw new InvalidOperationException();
    }

    private Operand Divide(Operand left, Operand right, bool isUnsigned)
    {
        var tc = CompareTypeCodes(left, right);

        switch (tc)
        {
            case TypeCode.Int32: {
                int c;

                if (isUnsigned)
                {
                    uint a = left.ToUInt32(), b = right.ToUInt32();
                    // Example: 0xFFFFFFFF / 2 as uint is 0x7FFFFFFF, so the unsigned form gives
                    // 2147483647 where a signed -1 / 2 gives 0.
                    c = unchecked((int)(a / b));
                }
                else
                {
                    int a = left.ToInt32(), b = right.ToInt32();
                    // C# integer division truncates toward zero, so -7 / 2 is -3, not -4.
                    c = a / b;
                }

                return new Int32Value(c);
            }

            case TypeCode.Int64: {
                long c;

                if (isUnsigned)
                {
                    ulong a = left.ToUInt64(), b = right.ToUInt64();
                    c = unchecked((long)(a / b));
                }
                else
                {
                    long a = left.ToInt64(), b = right.ToInt64();
                    c = a / b;
                }

                return new Int64Value(c);
            }

            case TypeCode.Single: {
                var a = (isUnsigned ? left.ToUnsignedValue() : left).ToSingle();
                var b = (isUnsigned ? right.ToUnsignedValue() : right).ToSingle();

                // A float divisor of zero gives infinity or NaN instead of throwing.
                return new FloatValue(a / b);
            }

            case TypeCode.Double: {
                var a = (isUnsigned ? left.ToUnsignedValue() : left).ToDouble();
                var b = (isUnsigned ? right.ToUnsignedValue() : right).ToDouble();

                return new DoubleValue(a / b);
            }
        }

        throw new InvalidOperationException();
    }

    private Operand Remainder(Operand left, Operand right, bool isUnsigned)
    {
        // The kind comes from the left operand alone, not from CompareTypeCodes, so the right
        // operand is read at the left's width; only Int32 and Int64 have branches, and float or
        // double operands reach the throw.
        var tc = left.GetTypeCode();

        switch (tc)
        {
            case TypeCode.Int32: {
                if (isUnsigned)
                {
                    uint a = left.ToUInt32(), b = right.ToUInt32();

                    // Example: 0xFFFFFFFF % 10 as uint is 5, where a signed -1 % 10 is -1.
                    return new Int32Value(unchecked((int)(a % b)));
                }

                int ia = left.ToInt32(), ib = right.ToInt32();

                // The sign follows the dividend: -7 % 2 is -1 and 7 % -2 is 1; a zero divisor
                // throws DivideByZeroException.
                return new Int32Value(ia % ib);
            }

            case TypeCode.Int64: {
                if (isUnsigned)
                {
                    ulong a = left.ToUInt64(), b = right.ToUInt64();

                    return new Int64Value(unchecked((long)(a % b)));
                }

                long la = left.ToInt64(), lb = right.ToInt64();

                return new Int64Value(la % lb);
            }
        }

        throw new InvalidOperationException();
    }

    private Operand ExclusiveOr(Operand left, Operand right)
    {
        // XOR works on raw integer bits, so signedness makes no difference and there is no
        // isUnsigned flag.
        var tc = CompareTypeCodes(left, right);

        switch (tc)
        {
            case TypeCode.Int32: {
                // Example: 12 ^ 10 is 0b1100 ^ 0b1010 = 0b0110, which is 6.
                int a = left.ToInt32();
                int b = right.ToInt32();

                return new Int32Value(a ^ b);
            }

            case TypeCode.Int64: {
                long a = left.ToInt64();
                long b = right.ToInt64();

                return new Int64Value(a ^ b);
            }

            case TypeCode.Single: {
                return new FloatValue(IntPtr.Size == 4 ? float.NaN : 0f);
            }

            case TypeCode.Double: {
                return new DoubleValue(IntPtr.Size == 4 ? double.NaN : 0d);
            }
        }

        throw new InvalidOperationException();
    }

    /// <summary>The one type code that two operands are combined under.</summary>
    private static TypeCode CompareTypeCodes(Operand left, Operand right)
    {
        // Example: Int32 paired with Double gives Double, so an int and a double are subtracted,
        // multiplied or divided as doubles.
        TypeCode a = left.GetTypeCode(), b = right.GetTypeCode();

        // Object is tested first because its numeric code is lower than every numeric code, so
        // taking the larger code would drop it; none of the callers here has an Object case, so
        // such a pair reaches their throw.
        if (a == TypeCode.Object || b == TypeCode.Object)
            return TypeCode.Object;

        // Int32 < UInt32 < Int64 < UInt64 < Single < Double is TypeCode's own order, so the wider
        // code wins: a pointer (UInt32 or UInt64) with an int stays a pointer.
        return a > b ? a : b;
    }
}
