using System;
using System.Reflection;
using RT = System.IntPtr;

public partial class ArithmeticEvaluator
{
    /// <summary>Subtracts two values, optionally throwing when the result overflows.</summary>
    private unsafe Operand Subtract(Operand e, Operand s, bool checked_, bool un)
    {
        // Only the type codes listed below are handled; any other common code falls through to the
        // throw at the end.
        var tc = CompareTypeCodes(e, s);

        switch (tc)
        {
            case TypeCode.Int32:
            case TypeCode.UInt32: {
                int c;

                if (un)
                {
                    uint a = e.ToUInt32(), b = s.ToUInt32();
                    uint d;

                    // In checked mode, an unsigned subtraction throws OverflowException whenever b
                    // > a, even where the signed result would fit.
                    if (checked_)
                        d = checked(a - b);
                    else
                        d = unchecked(a - b);

                    // This reinterprets the bits without a range check. For example, 1u - 2u
                    // unchecked gives 0xFFFFFFFF, which is stored as -1.
                    c = unchecked((int)d);
                }
                else
                {
                    int a = e.ToInt322(), b = s.ToInt322();

                    if (checked_)
                        c = checked(a - b);
                    else
                        c = unchecked(a - b);
                }

                if (tc == TypeCode.Int32)
                    return new Int32Value(c);

                // For the pointer case, the operand whose own type code differs from tc is the
                // non-pointer one, so the result takes its CLR pointer type from the other
                // operand.
                var pv = e.GetTypeCode() != tc ? (PointerValue)s : (PointerValue)e;
                // The 32-bit difference becomes the address. For example, pointer 0x1000 minus
                // 0x10 gives a pointer to 0x0FF0.
                void* p2 = new RT(c).ToPointer();

                return new PointerValue(Pointer.Box(p2, pv.GetClrType()), pv.GetClrType());
            }

            case TypeCode.Int64:
            case TypeCode.UInt64: {
                long c;

                if (un)
                {
                    ulong a = e.ToUInt64(), b = s.ToUInt64();
                    ulong d;

                    if (checked_)
                        d = checked(a - b);
                    else
                        d = unchecked(a - b);

                    // Same bit reinterpretation as the 32-bit path. For example, 0UL - 1UL becomes
                    // -1L.
                    c = unchecked((long)d);
                }
                else
                {
                    long a = e.ToInt642(), b = s.ToInt642();

                    if (checked_)
                        c = checked(a - b);
                    else
                        c = unchecked(a - b);
                }

                if (tc == TypeCode.Int64)
                    return new Int64Value(c);

                var pv = e.GetTypeCode() != tc ? (PointerValue)s : (PointerValue)e;
                void* p2 = new RT(c).ToPointer();

                return new PointerValue(Pointer.Box(p2, pv.GetClrType()), pv.GetClrType());
            }

            case TypeCode.Single: {
                // With un set, each operand is first taken as unsigned, so a stored -1 converts to
                // a large positive float instead of -1.0.
                var a = (un ? e.ToUnsignedValue() : e).ToSingle();
                var b = (un ? s.ToUnsignedValue() : s).ToSingle();

                return new FloatValue(a - b);
            }

            case TypeCode.Double: {
                var a = (un ? e.ToUnsignedValue() : e).ToDouble();
                var b = (un ? s.ToUnsignedValue() : s).ToDouble();

                return new DoubleValue(a - b);
            }
        }

        // Reached for type combinations with no arithmetic rule here.
        throw new InvalidOperationException();
    }

    /// <summary>Multiplies two values, optionally throwing when the result overflows.</summary>
    private Operand Multiply(Operand e, Operand s, bool checked_, bool un)
    {
        var tc = CompareTypeCodes(e, s);

        switch (tc)
        {
            case TypeCode.Int32: {
                int c;

                if (un)
                {
                    uint a = e.ToUInt32(), b = s.ToUInt32();
                    uint d;

                    // Checked unsigned multiply throws OverflowException when the product exceeds
                    // uint.MaxValue. For example, 0x10000u * 0x10000u.
                    if (checked_)
                        d = checked(a * b);
                    else
                        d = unchecked(a * b);

                    c = unchecked((int)d);
                }
                else
                {
                    int a = e.ToInt322(), b = s.ToInt322();

                    // Signed checked multiply throws outside the int range. Unchecked keeps only
                    // the low 32 bits.
                    if (checked_)
                        c = checked(a * b);
                    else
                        c = unchecked(a * b);
                }

                return new Int32Value(c);
            }

            case TypeCode.Int64: {
                long c;

                if (un)
                {
                    ulong a = e.ToUInt64(), b = s.ToUInt64();
                    ulong d;

                    if (checked_)
                        d = checked(a * b);
                    else
                        d = unchecked(a * b);

                    c = unchecked((long)d);
                }
                else
                {
                    long a = e.ToInt642(), b = s.ToInt642();

                    if (checked_)
                        c = checked(a * b);
                    else
                        c = unchecked(a * b);
                }

                return new Int64Value(c);
            }

            case TypeCode.Single: {
                var a = (un ? e.ToUnsignedValue() : e).ToSingle();
                var b = (un ? s.ToUnsignedValue() : s).ToSingle();

                float c = a * b;

                return new DoubleValue(c);
            }

            case TypeCode.Double: {
                var a = (un ? e.ToUnsignedValue() : e).ToDouble();
                var b = (un ? s.ToUnsignedValue() : s).ToDouble();

                return new DoubleValue(a * b);
            }
        }

        throw new InvalidOperationException();
    }

    private Operand Divide(Operand e, Operand s, bool un)
    {
        var tc = CompareTypeCodes(e, s);

        switch (tc)
        {
            case TypeCode.Int32: {
                int c;

                if (un)
                {
                    uint a = e.ToUInt32(), b = s.ToUInt32();
                    // A zero divisor throws DivideByZeroException; there is no checked flag for
                    // division.
                    c = unchecked((int)(a / b));
                }
                else
                {
                    int a = e.ToInt322(), b = s.ToInt322();
                    // Besides a zero divisor, int.MinValue / -1 throws OverflowException on .NET,
                    // even outside a checked context.
                    c = a / b;
                }

                return new Int32Value(c);
            }

            case TypeCode.Int64: {
                long c;

                if (un)
                {
                    ulong a = e.ToUInt64(), b = s.ToUInt64();
                    c = unchecked((long)(a / b));
                }
                else
                {
                    long a = e.ToInt642(), b = s.ToInt642();
                    // long.MinValue / -1 likewise throws OverflowException, and zero throws
                    // DivideByZeroException.
                    c = a / b;
                }

                return new Int64Value(c);
            }

            case TypeCode.Single: {
                var a = (un ? e.ToUnsignedValue() : e).ToSingle();
                var b = (un ? s.ToUnsignedValue() : s).ToSingle();

                // Floating-point division never throws. x/0 gives an infinity, and 0/0 gives NaN.
                return new FloatValue(a / b);
            }

            case TypeCode.Double: {
                var a = (un ? e.ToUnsignedValue() : e).ToDouble();
                var b = (un ? s.ToUnsignedValue() : s).ToDouble();

                return new DoubleValue(a / b);
            }
        }

        throw new InvalidOperationException();
    }

    private Operand Remainder(Operand e, Operand s, bool un)
    {
        // The operation type comes from the left operand alone; the right operand is converted to
        // match it.
        var tc = e.GetTypeCode();

        switch (tc)
        {
            case TypeCode.Int32: {
                if (un)
                {
                    uint a = e.ToUInt32(), b = s.ToUInt32();

                    // Unsigned remainder is computed on the bit patterns. For example, 0xFFFFFFFF
                    // % 10 gives 5, not -1.
                    return new Int32Value(unchecked((int)(a % b)));
                }

                int ia = e.ToInt322(), ib = s.ToInt322();

                // As with division, a zero divisor throws, and int.MinValue % -1 throws
                // OverflowException on .NET.
                return new Int32Value(ia % ib);
            }

            case TypeCode.Int64: {
                if (un)
                {
                    ulong a = e.ToUInt64(), b = s.ToUInt64();

                    return new Int64Value(unchecked((long)(a % b)));
                }

                long la = e.ToInt642(), lb = s.ToInt642();

                return new Int64Value(la % lb);
            }
        }

        throw new InvalidOperationException();
    }

    private Operand ExclusiveOr(Operand e, Operand s)
    {
        // XOR works on raw integer bits, so signedness makes no difference and there is no un
        // flag.
        var tc = CompareTypeCodes(e, s);

        switch (tc)
        {
            case TypeCode.Int32: {
                int a = e.ToInt322();
                int b = s.ToInt322();

                return new Int32Value(a ^ b);
            }

            case TypeCode.Int64: {
                long a = e.ToInt642();
                long b = s.ToInt642();

                return new Int64Value(a ^ b);
            }

            case TypeCode.Single: {
                float g = IntPtr.Size == 4 ? float.NaN : 0f;

                return new FloatValue(g);
            }

            case TypeCode.Double: {
                double d = IntPtr.Size == 4 ? double.NaN : 0d;

                return new DoubleValue(d);
            }
        }

        throw new InvalidOperationException();
    }

    /// <summary>The one type code that two operands are combined under.</summary>
    private static TypeCode CompareTypeCodes(Operand e, Operand s)
    {
        TypeCode a = e.GetTypeCode(), b = s.GetTypeCode();

        if (a == TypeCode.Object || b == TypeCode.Object)
            return TypeCode.Object;

        // Int32 < UInt32 < Int64 < UInt64 < Single < Double is TypeCode's own order, so the wider
        // code wins: a pointer (UInt32 or UInt64) with an int stays a pointer.
        return a > b ? a : b;
    }
}
