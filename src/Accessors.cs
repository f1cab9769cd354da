/*
 * Implements subtraction, multiplication, division, remainder and exclusive-or on Operand values,
 * each returning a new IntValue, LongValue, FloatValue, DoubleValue or PointerValue. Four of the
 * five methods first ask CompareTypeCodes for a common type code of the two operands and switch on
 * it, while Remainder switches on the left operand's code alone. The isUnsigned flag makes integer
 * cases read unsigned values and floating cases unwrap each operand before conversion. Where
 * present, checkOverflow selects checked arithmetic. Any type code without a case ends in
 * InvalidOperationException.
 */
using System;

public partial class Accessors
{
    /// <summary>
    /// Marked unsafe because the UInt32 and UInt64 cases turn the computed difference into a raw
    /// pointer. Unsigned reading matters mainly under checkOverflow: checked(a - b) throws
    /// OverflowException whenever b exceeds a, while unchecked subtraction wraps, e.g. 3 - 5 as
    /// uint gives 4294967294, whose bits are int -2.
    /// </summary>
    private unsafe Operand Subtract(Operand left, Operand right, bool checkOverflow, bool isUnsigned)
    {
        var t = CompareTypeCodes(left, right);
        switch (t)
        {
            case TypeCode.Int32:
            {
                int x;
                if (isUnsigned)
                {
                    var a = left.ToUInt32();
                    var b = right.ToUInt32();
                    x = (int)(checkOverflow ? checked(a - b) : a - b);
                }
                else
                {
                    var a = left.ToInt32();
                    var b = right.ToInt32();
                    // Signed checked subtraction throws OverflowException only when the true
                    // difference leaves int range, e.g. int.MinValue - 1.
                    x = checkOverflow ? checked(a - b) : a - b;
                }

                return new IntValue(x);
            }
            // A UInt32 common code is handled as pointer arithmetic: the difference is computed as
            // a 32-bit integer and then boxed as a pointer holding that address.
            case TypeCode.UInt32:
            {
                int x;
                if (isUnsigned)
                {
                    var a = left.ToUInt32();
                    var b = right.ToUInt32();
                    x = (int)(checkOverflow ? checked(a - b) : a - b);
                }
                else
                {
                    var a = left.ToInt32();
                    var b = right.ToInt32();
                    x = checkOverflow ? checked(a - b) : a - b;
                }

                // Picks the operand whose own code equals the common code and reuses its payload
                // type; when both match, left wins.
                var p = (PointerValue)(left.GetTypeCode() == t ? left : right);
                return new PointerValue(System.Reflection.Pointer.Box(new IntPtr(x).ToPointer(), p.GetPayloadType()),
                    p.GetPayloadType());
            }
            case TypeCode.Int64:
            {
                long x;
                if (isUnsigned)
                {
                    var a = left.ToUInt64();
                    var b = right.ToUInt64();
                    x = (long)(checkOverflow ? checked(a - b) : a - b);
                }
                else
                {
                    var a = left.ToInt64();
                    var b = right.ToInt64();
                    x = checkOverflow ? checked(a - b) : a - b;
                }

                return new LongValue(x);
            }
            // Same pointer path with 64-bit arithmetic; new IntPtr(long) throws OverflowException
            // in a 32-bit process when the value does not fit.
            case TypeCode.UInt64:
            {
                long x;
                if (isUnsigned)
                {
                    var a = left.ToUInt64();
                    var b = right.ToUInt64();
                    x = (long)(checkOverflow ? checked(a - b) : a - b);
                }
                else
                {
                    var a = left.ToInt64();
                    var b = right.ToInt64();
                    x = checkOverflow ? checked(a - b) : a - b;
                }

                var p = (PointerValue)(left.GetTypeCode() == t ? left : right);
                return new PointerValue(System.Reflection.Pointer.Box(new IntPtr(x).ToPointer(), p.GetPayloadType()),
                    p.GetPayloadType());
            }
            // For floating types isUnsigned does not change the arithmetic; it only makes each
            // operand be unwrapped before conversion. No overflow check applies and results follow
            // IEEE rules.
            case TypeCode.Single:
            {
                var x = (isUnsigned ? left.Unwrap() : left).ToSingle();
                var y = (isUnsigned ? right.Unwrap() : right).ToSingle();
                return new FloatValue(x - y);
            }
            case TypeCode.Double:
            {
                var x = (isUnsigned ? left.Unwrap() : left).ToDouble();
                var y = (isUnsigned ? right.Unwrap() : right).ToDouble();
                return new DoubleValue(x - y);
            }
        }

        throw new InvalidOperationException();
    }

    /// <summary>
    /// Unlike Subtract this has no pointer cases, so UInt32 and UInt64 common codes fall through to
    /// the exception.
    /// </summary>
    private Operand Multiply(Operand left, Operand right, bool checkOverflow, bool isUnsigned)
    {
        var t = CompareTypeCodes(left, right);
        switch (t)
        {
            case TypeCode.Single:
            {
                float x, y;
                x = (isUnsigned ? left.Unwrap() : left).ToSingle();
                y = (isUnsigned ? right.Unwrap() : right).ToSingle();
                return new FloatValue(x * y);
            }
            case TypeCode.Double:
            {
                double x, y;
                x = (isUnsigned ? left.Unwrap() : left).ToDouble();
                y = (isUnsigned ? right.Unwrap() : right).ToDouble();
                return new DoubleValue(x * y);
            }
            case TypeCode.Int32:
            {
                int r;
                if (isUnsigned)
                {
                    uint x, y;
                    x = left.ToUInt32();
                    y = right.ToUInt32();
                    // The unsigned product wraps modulo 2^32 unless checked, e.g. 65536 * 65536
                    // gives 0 unchecked but throws OverflowException when checked.
                    r = (int)(checkOverflow ? checked(x * y) : x * y);
                }
                else
                {
                    int x, y;
                    x = left.ToInt32();
                    y = right.ToInt32();
                    r = checkOverflow ? checked(x * y) : x * y;
                }

                return new IntValue(r);
            }
            // Same pattern at 64 bits; the unsigned branch wraps modulo 2^64 when unchecked.
            case TypeCode.Int64:
            {
                long r;
                if (isUnsigned)
                {
                    ulong x, y;
                    x = left.ToUInt64();
                    y = right.ToUInt64();
                    r = (long)(checkOverflow ? checked(x * y) : x * y);
                }
                else
                {
                    long x, y;
                    x = left.ToInt64();
                    y = right.ToInt64();
                    r = checkOverflow ? checked(x * y) : x * y;
                }

                return new LongValue(r);
            }
        }

        throw new System.InvalidOperationException();
    }

    /// <summary>
    /// Takes no overflow flag. Integer division by zero throws DivideByZeroException, while
    /// floating division by zero yields infinity or NaN. Signed integer quotients truncate toward
    /// zero, e.g. -7 / 2 gives -3. UInt32 and UInt64 common codes have no case here and throw.
    /// </summary>
    private Operand Divide(Operand left, Operand right, bool isUnsigned)
    {
        var t = CompareTypeCodes(left, right);
        switch (t)
        {
            case TypeCode.Single:
            {
                var x = (isUnsigned ? left.Unwrap() : left).ToSingle();
                var y = (isUnsigned ? right.Unwrap() : right).ToSingle();
                return new FloatValue(x / y);
            }
            case TypeCode.Double:
            {
                var x = (isUnsigned ? left.Unwrap() : left).ToDouble();
                var y = (isUnsigned ? right.Unwrap() : right).ToDouble();
                return new DoubleValue(x / y);
            }
            case TypeCode.Int32:
            {
                if (isUnsigned)
                {
                    var x = left.ToUInt32();
                    var y = right.ToUInt32();
                    // The unsigned quotient is computed on uint values and only then cast back to
                    // int, so the division itself never sees a negative operand.
                    return new IntValue((int)(x / y));
                }
                else
                {
                    var x = left.ToInt32();
                    var y = right.ToInt32();
                    return new IntValue(x / y);
                }
            }
            case TypeCode.Int64:
            {
                if (isUnsigned)
                {
                    var x = left.ToUInt64();
                    var y = right.ToUInt64();
                    return new LongValue((long)(x / y));
                }
                else
                {
                    var x = left.ToInt64();
                    var y = right.ToInt64();
                    return new LongValue(x / y);
                }
            }
        }

        throw new InvalidOperationException();
    }

    /// <summary>
    /// Dispatches on the left operand's type code only, so the right operand is converted to the
    /// left's width. Floating and pointer codes are not handled and reach the exception. A zero
    /// divisor throws DivideByZeroException, and a signed remainder takes the sign of the dividend,
    /// e.g. -7 % 3 gives -1.
    /// </summary>
    private Operand Remainder(Operand left, Operand right, bool isUnsigned)
    {
        switch (left.GetTypeCode())
        {
            case TypeCode.Int32:
                if (isUnsigned)
                {
                    var x = left.ToUInt32();
                    var y = right.ToUInt32();
                    return new IntValue((int)(x % y));
                }
                else
                {
                    var x = left.ToInt32();
                    var y = right.ToInt32();
                    return new IntValue(x % y);
                }
            case TypeCode.Int64:
                if (isUnsigned)
                {
                    var x = left.ToUInt64();
                    var y = right.ToUInt64();
                    return new LongValue((long)(x % y));
                }
                else
                {
                    var x = left.ToInt64();
                    var y = right.ToInt64();
                    return new LongValue(x % y);
                }
        }

        throw new InvalidOperationException();
    }

    /// <summary>
    /// Integer cases XOR the operands converted to the common width. Floating cases read neither
    /// operand: they return NaN when IntPtr.Size is 4, as in a 32-bit process, and zero otherwise.
    /// </summary>
    private Operand BitwiseXor(Operand left, Operand right)
    {
        var t = CompareTypeCodes(left, right);
        switch (t)
        {
            case TypeCode.Int64:
                return new LongValue(left.ToInt64() ^ right.ToInt64());
            case TypeCode.Single:
                return new FloatValue(System.IntPtr.Size == 4 ? float.NaN : 0f);
            case TypeCode.Double:
                return new DoubleValue(System.IntPtr.Size == 4 ? double.NaN : 0d);
            case TypeCode.Int32:
                return new IntValue(left.ToInt32() ^ right.ToInt32());
        }

        throw new InvalidOperationException();
    }
}
