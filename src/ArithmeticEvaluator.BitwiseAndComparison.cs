/*
 * Implements the evaluator's bitwise, negation, shift and three-way comparison operations on
 * Operand values. Each method reads the operands' TypeCode, converts them to the matching CLR
 * numeric type, computes the result and wraps it in a new Int32Value, Int64Value, FloatValue or
 * DoubleValue. Any type code a method does not handle raises InvalidOperationException.
 */
using System;

public partial class ArithmeticEvaluator
{
    private Operand BitwiseOr(Operand left, Operand right)
    {
        // The operand type chosen by CompareTypeCodes picks the width. Floating operands are not
        // combined bitwise: the result is NaN when IntPtr.Size is 4 and zero otherwise.
        switch (CompareTypeCodes(left, right))
        {
            case TypeCode.Int32:
                return new Int32Value(left.ToInt32() | right.ToInt32());
            case TypeCode.Int64:
                return new Int64Value(left.ToInt64() | right.ToInt64());
            case TypeCode.Single:
                return new FloatValue(IntPtr.Size != 4 ? 0f : float.NaN);
            case TypeCode.Double:
                return new DoubleValue(IntPtr.Size != 4 ? 0d : double.NaN);
            default:
                throw new InvalidOperationException();
        }
    }

    private Operand BitwiseAnd(Operand left, Operand right)
    {
        switch (CompareTypeCodes(left, right))
        {
            case TypeCode.Int32:
                return new Int32Value(left.ToInt32() & right.ToInt32());
            case TypeCode.Int64:
                return new Int64Value(left.ToInt64() & right.ToInt64());
            case TypeCode.Single:
                return new FloatValue(IntPtr.Size != 4 ? 0f : float.NaN);
            case TypeCode.Double:
                return new DoubleValue(IntPtr.Size != 4 ? 0d : double.NaN);
            default:
                throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// Returns -1, 0 or 1. Precision ranks Double, then Single, then Int64, then Int32, so an Int32
    /// compared with a Double is compared as double. If neither operand has one of these types,
    /// defaultResult is clamped to its sign and returned, so 7 becomes 1.
    /// </summary>
    private int CompareTo(Operand left, Operand right, bool isUnsigned, int defaultResult)
    {
        int result = defaultResult;
        TypeCode leftType = left.GetTypeCode();
        TypeCode rightType = right.GetTypeCode();

        // Object operands are ordered only by reference identity and null: the same reference
        // gives 0, a non-null right gives -1, and a null right gives 1.
        if (leftType == TypeCode.Object || rightType == TypeCode.Object)
        {
            object leftValue = left.GetValue();
            object rightValue = right.GetValue();
            if (leftValue == rightValue)
            {
                return 0;
            }

            if (rightValue != null)
            {
                return -1;
            }

            return 1;
        }

        if (leftType == TypeCode.Double || rightType == TypeCode.Double)
        {
            result = left.ToDouble().CompareTo(right.ToDouble());
        }
        else if (leftType == TypeCode.Single || rightType == TypeCode.Single)
        {
            result = left.ToSingle().CompareTo(right.ToSingle());
        }
        else if (leftType == TypeCode.Int64 || rightType == TypeCode.Int64)
        {
            // With isUnsigned the bits are compared as ulong. Signed -1 then compares above 1,
            // because it becomes 18446744073709551615.
            if (isUnsigned)
            {
                result = left.ToUInt64().CompareTo(right.ToUInt64());
            }
            else
            {
                result = left.ToInt64().CompareTo(right.ToInt64());
            }
        }
        else if (leftType == TypeCode.Int32 || rightType == TypeCode.Int32)
        {
            if (isUnsigned)
            {
                // As uint, Int32 -1 becomes 4294967295, so -1 compared with 1 gives 1 instead of
                // -1.
                result = left.ToUInt32().CompareTo(right.ToUInt32());
            }
            else
            {
                result = left.ToInt32().CompareTo(right.ToInt32());
            }
        }

        // CompareTo on numeric types may return any negative or positive int. This normalization
        // keeps callers to exactly -1, 0 or 1.
        if (result < 0)
        {
            result = -1;
        }
        else if (result > 0)
        {
            result = 1;
        }

        return result;
    }

    /// <summary>
    /// Only integer types support complement. For example, ~5 is -6.
    /// </summary>
    private Operand BitwiseNot(Operand value)
    {
        TypeCode typeCode = value.GetTypeCode();
        if (typeCode == TypeCode.Int32)
        {
            return new Int32Value(~value.ToInt32());
        }

        if (typeCode == TypeCode.Int64)
        {
            return new Int64Value(~value.ToInt64());
        }

        throw new InvalidOperationException();
    }

    private Operand Negate(Operand value)
    {
        switch (value.GetTypeCode())
        {
            case TypeCode.Int32:
                return new Int32Value(-value.ToInt32());
            case TypeCode.Int64:
                return new Int64Value(-value.ToInt64());
            case TypeCode.Single:
                return new FloatValue(-value.ToSingle());
            case TypeCode.Double:
                return new DoubleValue(-value.ToDouble());
            default:
                throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// The shift count is masked to the operand width, so shifting an Int32 by 33 shifts it by 1.
    /// </summary>
    private Operand ShiftRight(Operand value, Operand shift, bool isUnsigned)
    {
        TypeCode typeCode = value.GetTypeCode();
        if (typeCode == TypeCode.Int32)
        {
            if (isUnsigned)
            {
                // Unsigned shift reinterprets the bits as uint, so zeros fill from the left. For
                // example, -8 becomes 4294967288, which shifts right by 1 to 2147483644. The
                // result is cast back to int.
                uint unsignedValue = value.ToUInt32();
                int count = shift.ToInt32() & 31;
                return new Int32Value((int)(unsignedValue >> count));
            }

            // Signed shift copies the sign bit, so -8 >> 1 gives -4.
            int signedValue = value.ToInt32();
            int signedCount = shift.ToInt32() & 31;
            return new Int32Value(signedValue >> signedCount);
        }

        if (typeCode == TypeCode.Int64)
        {
            if (isUnsigned)
            {
                ulong unsignedValue = value.ToUInt64();
                int count = shift.ToInt32() & 63;
                return new Int64Value((long)(unsignedValue >> count));
            }

            long signedValue = value.ToInt64();
            int signedCount = shift.ToInt32() & 63;
            return new Int64Value(signedValue >> signedCount);
        }

        throw new InvalidOperationException();
    }

    /// <summary>
    /// Bits shifted past the top are discarded. The mask of 31 or 63 keeps a count of 64 from
    /// shifting an Int64 by 64 and turns it into a shift of 0.
    /// </summary>
    private Operand ShiftLeft(Operand value, Operand shift)
    {
        TypeCode typeCode = value.GetTypeCode();
        if (typeCode == TypeCode.Int32)
        {
            int intValue = value.ToInt32();
            int count = shift.ToInt32() & 31;
            return new Int32Value(intValue << count);
        }

        if (typeCode == TypeCode.Int64)
        {
            long longValue = value.ToInt64();
            int count = shift.ToInt32() & 63;
            return new Int64Value(longValue << count);
        }

        throw new InvalidOperationException();
    }
}
