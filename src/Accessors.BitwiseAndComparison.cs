/*
 * Evaluates bitwise, negation, shift and comparison operations on Operand values, choosing the
 * arithmetic width from the operands' type codes and wrapping each result in a new IntValue,
 * LongValue, FloatValue or DoubleValue. The binary bitwise operations get one shared type from
 * CompareTypeCodes. The unary and shift operations switch on the type of the first operand alone.
 * Compare returns a sign of -1, 0 or 1, and keeps the caller's fallback when no numeric rule
 * applies.
 */
using System;

public partial class Accessors
{
    Operand BitwiseOr(Operand X, Operand Y) {
        Operand R = null;
        // The switch uses the single type code that CompareTypeCodes picks for the pair, so both
        // operands are read at that width; any other code, such as Object, throws.
        switch (CompareTypeCodes(X, Y))
        {
            case TypeCode.Int32:
                {
                    var A = X.ToInt32();
                    var B = Y.ToInt32();
                    R = new IntValue(A | B);
                }
                break;
            case TypeCode.Int64:
                {
                    var A = X.ToInt64();
                    var B = Y.ToInt64();
                    R = new LongValue(A | B);
                }
                break;
            case TypeCode.Single:
                {
                    var A = 0f;
                    if (IntPtr.Size == 4) {
                        A = float.NaN;
                    }
                    R = new FloatValue(A);
                }
                break;
            case TypeCode.Double:
                {
                    var A = 0d;
                    if (IntPtr.Size == 4) {
                        A = double.NaN;
                    }
                    R = new DoubleValue(A);
                }
                break;
            default:
                throw new InvalidOperationException();
        }
        return R;
    }

    Operand BitwiseAnd(Operand X, Operand Y) {
        Operand R = null;
        // Integer cases mirror BitwiseOr; for example 12 & 10 gives 8 as an IntValue.
        switch (CompareTypeCodes(X, Y))
        {
            case TypeCode.Int32:
                {
                    var A = X.ToInt32();
                    var B = Y.ToInt32();
                    R = new IntValue(A & B);
                }
                break;
            case TypeCode.Int64:
                {
                    var A = X.ToInt64();
                    var B = Y.ToInt64();
                    R = new LongValue(A & B);
                }
                break;
            case TypeCode.Single:
                {
                    var A = 0f;
                    if (IntPtr.Size == 4) {
                        A = float.NaN;
                    }
                    R = new FloatValue(A);
                }
                break;
            case TypeCode.Double:
                {
                    var A = 0d;
                    if (IntPtr.Size == 4) {
                        A = double.NaN;
                    }
                    R = new DoubleValue(A);
                }
                break;
            default:
                throw new InvalidOperationException();
        }
        return R;
    }

    /// <summary>
    /// The first matching branch wins, so Double outranks Single, then Int64, then Int32. For
    /// example, an Int32 paired with a Double is compared as two doubles. If no branch assigns R,
    /// for instance with two Boolean operands, the fallback is used.
    /// </summary>
    int Compare(Operand X, Operand Y, bool isUnsigned, int fallback) {
        var R = fallback;
        var TX = X.GetTypeCode();
        var TY = Y.GetTypeCode();
        // With an Object operand, the only results decided here are equality and null ordering.
        // Null sorts below any non-null value. Two unequal non-null values fall through to the
        // fallback.
        if (TX == TypeCode.Object || TY == TypeCode.Object)
        {
            var A = X.GetValue();
            var B = Y.GetValue();
            if (A == B)
                return 0;
            if (B == null)
                return 1;
            if (A == null)
                return -1;
        }
        else if (TX == TypeCode.Double || TY == TypeCode.Double)
        {
            var A = X.ToDouble();
            var B = Y.ToDouble();
            // double.CompareTo orders NaN below every other value and equal to NaN, so a NaN
            // operand still yields a definite sign.
            R = A.CompareTo(B);
        }
        else if (TX == TypeCode.Single || TY == TypeCode.Single)
        {
            var A = X.ToSingle();
            var B = Y.ToSingle();
            R = A.CompareTo(B);
        }
        else if (TX == TypeCode.Int64 || TY == TypeCode.Int64)
        {
            // Reading as unsigned makes negative values sort high: -1 becomes 18446744073709551615
            // and compares greater than 1.
            if (isUnsigned) {
                var A = X.ToUInt64();
                var B = Y.ToUInt64();
                R = A.CompareTo(B);
            } else {
                var A = X.ToInt64();
                var B = Y.ToInt64();
                R = A.CompareTo(B);
            }
        }
        else if (TX == TypeCode.Int32 || TY == TypeCode.Int32)
        {
            if (isUnsigned) {
                var A = X.ToUInt32();
                var B = Y.ToUInt32();
                R = A.CompareTo(B);
            } else {
                var A = X.ToInt32();
                var B = Y.ToInt32();
                R = A.CompareTo(B);
            }
        }
        // CompareTo and the fallback may be any int, so the result is clamped to a sign; a
        // fallback of 5 becomes 1 and -7 becomes -1.
        if (R < 0)
            R = -1;
        else if (R > 0)
            R = 1;
        return R;
    }

    Operand BitwiseNot(Operand X) {
        Operand R = null;
        // Only integer types have a complement; a Single or Double operand throws.
        switch (X.GetTypeCode())
        {
            case TypeCode.Int32:
                R = new IntValue(~X.ToInt32());
                break;
            case TypeCode.Int64:
                R = new LongValue(~X.ToInt64());
                break;
            default:
                throw new InvalidOperationException();
        }
        return R;
    }

    /// <summary>
    /// Unlike the bitwise operations, negation keeps floating types, and the result keeps the
    /// operand's width.
    /// </summary>
    Operand Negate(Operand X) {
        Operand R = null;
        switch (X.GetTypeCode())
        {
            case TypeCode.Int32:
                R = new IntValue(-X.ToInt32());
                break;
            case TypeCode.Int64:
                R = new LongValue(-X.ToInt64());
                break;
            case TypeCode.Single:
                R = new FloatValue(-X.ToSingle());
                break;
            case TypeCode.Double:
                R = new DoubleValue(-X.ToDouble());
                break;
            default:
                throw new InvalidOperationException();
        }
        return R;
    }

    /// <summary>
    /// The result width follows X alone, and the shift count is always read as Int32 regardless of
    /// Y's type.
    /// </summary>
    Operand ShiftRight(Operand X, Operand Y, bool isUnsigned) {
        Operand R = null;
        switch (X.GetTypeCode())
        {
            case TypeCode.Int32:
                {
                    if (isUnsigned) {
                        // The unsigned path shifts in zeros before casting back. For example, -8
                        // shifted right by 1 gives 2147483644 here, while the signed path keeps
                        // the sign and gives -4.
                        var A = X.ToUInt32();
                        var B = Y.ToInt32();
                        // The count is masked to its low five bits, so a shift by 33 acts as a
                        // shift by 1.
                        R = new IntValue((int)(A >> (B & (32 - 1))));
                    } else {
                        var A = X.ToInt32();
                        var B = Y.ToInt32();
                        R = new IntValue(A >> (B & (32 - 1)));
                    }
                }
                break;
            case TypeCode.Int64:
                {
                    if (isUnsigned) {
                        var A = X.ToUInt64();
                        var B = Y.ToInt32();
                        // Longs mask the count to six bits, so a shift by 65 acts as a shift by 1.
                        R = new LongValue((long)(A >> (B & (64 - 1))));
                    } else {
                        var A = X.ToInt64();
                        var B = Y.ToInt32();
                        R = new LongValue(A >> (B & (64 - 1)));
                    }
                }
                break;
            default:
                throw new InvalidOperationException();
        }
        return R;
    }

    /// <summary>
    /// No unsigned flag is taken because a left shift produces the same bits for signed and
    /// unsigned values.
    /// </summary>
    Operand ShiftLeft(Operand X, Operand Y) {
        Operand R = null;
        switch (X.GetTypeCode())
        {
            case TypeCode.Int32:
                {
                    var A = X.ToInt32();
                    var B = Y.ToInt32();
                    R = new IntValue(A << (B & (32 - 1)));
                }
                break;
            case TypeCode.Int64:
                {
                    var A = X.ToInt64();
                    var B = Y.ToInt32();
                    // As in ShiftRight, the count is masked to 0–63, so shifting a long by 64
                    // leaves it unchanged.
                    R = new LongValue(A << (B & (64 - 1)));
                }
                break;
            default:
                throw new InvalidOperationException();
        }
        return R;
    }
}
