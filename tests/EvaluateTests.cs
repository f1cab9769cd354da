/*
 * Checks, through xUnit facts, what ArithmeticEvaluator.Evaluate returns for one IL opcode and its
 * boxed operands. Each expected value is compared as object, so a case passes only when both the
 * value and its boxed type match. That pins down the kind each result lands on: int, long, float,
 * double, native int or a narrow converted type. Other facts expect exact exception types for
 * overflow, integer division by zero, operand kinds with no rule, and conversions the evaluator
 * refuses.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using Xunit;

public class EvaluateTests
{
    /// <summary>
    /// Its underlying type is uint, with all 32 bits set, so its raw value does not fit an int; the
    /// Ceq case below expects it to match -1.
    /// </summary>
    private enum Wide : uint { Max = 0xFFFFFFFF }

    /// <summary>
    /// xUnit builds a new class instance for each fact, so every fact gets its own evaluator.
    /// </summary>
    private readonly ArithmeticEvaluator evaluator = new ArithmeticEvaluator();

    /// <summary>
    /// The method is unsafe only so it can build a void* to box as a pointer operand.
    /// </summary>
    [Fact]
    public unsafe void SubtractsValuesAndPointers()
    {
        Assert.Equal<object>(-3, evaluator.Evaluate(OpCodes.Sub, 7, 10));
        Assert.Equal<object>(-1L, evaluator.Evaluate(OpCodes.Sub, 1L, 2L));
        Assert.Equal<object>(1.5, evaluator.Evaluate(OpCodes.Sub, 2.0, 0.5));

        // A boxed pointer at 0x1000 minus the int 0x10 is expected to unbox as a pointer at 0x1000
        // - 0x10 = 0x0FF0.
        var pointer = evaluator.Evaluate(OpCodes.Sub, Pointer.Box((void*)0x1000, typeof(void*)), 0x10);

        Assert.Equal(0x0FF0, (long)Pointer.Unbox(pointer));
    }

    [Fact]
    public void Multiplies()
    {
        Assert.Equal<object>(42, evaluator.Evaluate(OpCodes.Mul, 6, 7));
        // 2^20 * 2^20 = 2^40 exceeds the int range, so this passes only if long operands stay
        // 64-bit.
        Assert.Equal<object>(1L << 40, evaluator.Evaluate(OpCodes.Mul, 1L << 20, 1L << 20));
        Assert.Equal<object>(6.0, evaluator.Evaluate(OpCodes.Mul, 1.5, 4.0));
        Assert.Equal<object>(6f, evaluator.Evaluate(OpCodes.Mul, 1.5f, 4f));
    }

    [Fact]
    public void DividesAndTakesRemainders()
    {
        // Signed division truncates toward zero: -7 / 2 is -3, not -4, and the remainder -1 takes
        // the dividend's sign.
        Assert.Equal<object>(-3, evaluator.Evaluate(OpCodes.Div, -7, 2));
        Assert.Equal<object>(3.5, evaluator.Evaluate(OpCodes.Div, 7.0, 2.0));
        Assert.Equal<object>(-1, evaluator.Evaluate(OpCodes.Rem, -7, 2));
        Assert.Equal<object>(1L, evaluator.Evaluate(OpCodes.Rem, 7L, 3L));
        // The unsigned remainder works on the bit pattern: 0xFFFFFFFF % 10 is 5.
        Assert.Equal<object>(5, evaluator.Evaluate(OpCodes.Rem_Un, -1, 10));
    }

    [Fact]
    public void CombinesBits()
    {
        Assert.Equal<object>(0b1000, evaluator.Evaluate(OpCodes.And, 0b1100, 0b1010));
        Assert.Equal<object>(0b1110L, evaluator.Evaluate(OpCodes.Or, 0b1100L, 0b1010L));
        Assert.Equal<object>(0b0110, evaluator.Evaluate(OpCodes.Xor, 0b1100, 0b1010));
    }

    [Fact]
    public void NotsAndNegates()
    {
        Assert.Equal<object>(-1, evaluator.Evaluate(OpCodes.Not, 0));
        Assert.Equal<object>(-6L, evaluator.Evaluate(OpCodes.Not, 5L));
        Assert.Equal<object>(-5, evaluator.Evaluate(OpCodes.Neg, 5));
        Assert.Equal<object>(-2.5f, evaluator.Evaluate(OpCodes.Neg, 2.5f));
        // Negating int.MinValue wraps back to itself.
        Assert.Equal<object>(int.MinValue, evaluator.Evaluate(OpCodes.Neg, int.MinValue));
    }

    [Fact]
    public void Shifts()
    {
        Assert.Equal<object>(8, evaluator.Evaluate(OpCodes.Shl, 1, 3));
        Assert.Equal<object>(-4, evaluator.Evaluate(OpCodes.Shr, -8, 1));
        Assert.Equal<object>(1L << 40, evaluator.Evaluate(OpCodes.Shl, 1L, 40));
        // An arithmetic right shift copies the sign bit, so -1 shifted by 63 stays -1.
        Assert.Equal<object>(-1L, evaluator.Evaluate(OpCodes.Shr, -1L, 63));
    }

    [Fact]
    public void Compares()
    {
        Assert.Equal<object>(1, evaluator.Evaluate(OpCodes.Ceq, 3, 3));
        Assert.Equal<object>(0, evaluator.Evaluate(OpCodes.Ceq, 3, 4));
        Assert.Equal<object>(1, evaluator.Evaluate(OpCodes.Cgt, 2L, 1L));
        Assert.Equal<object>(0, evaluator.Evaluate(OpCodes.Cgt, 1, 2));
        Assert.Equal<object>(1, evaluator.Evaluate(OpCodes.Clt, 1.5f, 2.5f));
        // A mixed pair compares as the wider kind: 1 against 1.5 compares as doubles.
        Assert.Equal<object>(1, evaluator.Evaluate(OpCodes.Clt, 1, 1.5));
    }

    [Fact]
    public void ConvertsWithoutChecks()
    {
        // Unchecked narrowing keeps the low bits: 200 is 0xC8, read as sbyte -56; 70000 is
        // 0x11170, whose low 16 bits 0x1170 are 4464; 5000000000 keeps 0x2A05F200, which is
        // 705032704.
        Assert.Equal<object>((sbyte)-56, evaluator.Evaluate(OpCodes.Conv_I1, 200));
        Assert.Equal<object>((byte)255, evaluator.Evaluate(OpCodes.Conv_U1, -1));
        Assert.Equal<object>((short)4464, evaluator.Evaluate(OpCodes.Conv_I2, 70000));
        Assert.Equal<object>((ushort)65535, evaluator.Evaluate(OpCodes.Conv_U2, -1));
        Assert.Equal<object>(705032704, evaluator.Evaluate(OpCodes.Conv_I4, 5000000000L));
        Assert.Equal<object>(uint.MaxValue, evaluator.Evaluate(OpCodes.Conv_U4, -1));
        // Converting a floating value to an integer truncates toward zero, so -3.9 becomes -3.
        Assert.Equal<object>(-3L, evaluator.Evaluate(OpCodes.Conv_I8, -3.9));
        Assert.Equal<object>(ulong.MaxValue, evaluator.Evaluate(OpCodes.Conv_U8, -1L));
        // A long -1 keeps all 64 bits, but an int -1 is zero-extended, giving 4294967295 rather
        // than ulong.MaxValue.
        Assert.Equal<object>(4294967295UL, evaluator.Evaluate(OpCodes.Conv_U8, -1));
        Assert.Equal<object>(3f, evaluator.Evaluate(OpCodes.Conv_R4, 3));
        Assert.Equal<object>(2.5, evaluator.Evaluate(OpCodes.Conv_R8, 2.5f));
        // The native-size conversions are expected to box their results as IntPtr and UIntPtr.
        Assert.Equal<object>((IntPtr)7, evaluator.Evaluate(OpCodes.Conv_I, 7L));
        Assert.Equal<object>((UIntPtr)7, evaluator.Evaluate(OpCodes.Conv_U, 7));
    }

    [Fact]
    public void ConvertsWithOverflowChecks()
    {
        Assert.Equal<object>((byte)200, evaluator.Evaluate(OpCodes.Conv_Ovf_U1, 200));
        Assert.Equal<object>((short)-5, evaluator.Evaluate(OpCodes.Conv_Ovf_I2, -5L));
        // Checked conversions from floating values still truncate in range: 3.7 gives 3 and 2.5f
        // gives 2.
        Assert.Equal<object>(3, evaluator.Evaluate(OpCodes.Conv_Ovf_I4, 3.7));
        Assert.Equal<object>(2L, evaluator.Evaluate(OpCodes.Conv_Ovf_I8, 2.5f));
        Assert.Equal<object>((IntPtr)(-1), evaluator.Evaluate(OpCodes.Conv_Ovf_I, -1));
        Assert.Equal<object>(5UL, evaluator.Evaluate(OpCodes.Conv_Ovf_U8, 5));
        // The .un forms read the operand as unsigned: -1 is 4294967295.
        Assert.Equal<object>(4294967295L, evaluator.Evaluate(OpCodes.Conv_Ovf_I8_Un, -1));
        Assert.Equal<object>(ulong.MaxValue, evaluator.Evaluate(OpCodes.Conv_Ovf_U8_Un, -1L));
        Assert.Equal<object>(4294967295UL, evaluator.Evaluate(OpCodes.Conv_Ovf_U8_Un, -1));
        // Conv_R_Un reads the int -1 as 4294967295 and returns it as a double.
        Assert.Equal<object>(4294967295.0, evaluator.Evaluate(OpCodes.Conv_R_Un, -1));
    }

    [Fact]
    public void TakesOperandsOfEveryKind()
    {
        // Small integers, bools and chars are promoted to int, as IL loads them.
        Assert.Equal<object>(-201, evaluator.Evaluate(OpCodes.Sub, (short)-1, (byte)200));
        Assert.Equal<object>(2, evaluator.Evaluate(OpCodes.Sub, 'C', 'A'));
        Assert.Equal<object>(1, evaluator.Evaluate(OpCodes.Sub, true, (sbyte)0));
        // A ushort is zero-extended, so 65535 stays 65535 instead of becoming -1.
        Assert.Equal<object>(65535, evaluator.Evaluate(OpCodes.Sub, (ushort)65535, 0));
        // uint and ulong keep their bits on the signed stack kinds.
        Assert.Equal<object>(-1, evaluator.Evaluate(OpCodes.Sub, uint.MaxValue, 0));
        Assert.Equal<object>(-1L, evaluator.Evaluate(OpCodes.Sub, ulong.MaxValue, 0L));
        // A uint enum of 0xFFFFFFFF acts as -1.
        Assert.Equal<object>(1, evaluator.Evaluate(OpCodes.Ceq, Wide.Max, -1));
        // Native-size integers are accepted as operands: IntPtr 7 narrows to int 7 and UIntPtr 7
        // widens to ulong 7.
        Assert.Equal<object>(7, evaluator.Evaluate(OpCodes.Conv_I4, (IntPtr)7));
        Assert.Equal<object>(7UL, evaluator.Evaluate(OpCodes.Conv_U8, (UIntPtr)7));
        // A string against null compares as greater.
        Assert.Equal<object>(1, evaluator.Evaluate(OpCodes.Cgt_Un, "text", null));

        var method = typeof(EvaluateTests).GetMethod(nameof(TakesOperandsOfEveryKind));

        // A MethodInfo operand under Conv_I is expected to give the function pointer from the
        // method's handle.
        Assert.Equal<object>(method.MethodHandle.GetFunctionPointer(), evaluator.Evaluate(OpCodes.Conv_I, method));
    }

    [Fact]
    public void OverflowChecksThrow()
    {
        // As unsigned values, 1 - 2 falls below zero; int.MaxValue * 2 exceeds the signed range;
        // 0x10000 * 0x10000 is 2^32, just past the uint range.
        Assert.Throws<OverflowException>(() => evaluator.Evaluate(OpCodes.Sub_Ovf_Un, 1, 2));
        Assert.Throws<OverflowException>(() => evaluator.Evaluate(OpCodes.Mul_Ovf, int.MaxValue, 2));
        Assert.Throws<OverflowException>(() => evaluator.Evaluate(OpCodes.Mul_Ovf_Un, 0x10000, 0x10000));
        Assert.Throws<OverflowException>(() => evaluator.Evaluate(OpCodes.Conv_Ovf_I1, 200));
        Assert.Throws<OverflowException>(() => evaluator.Evaluate(OpCodes.Conv_Ovf_U4, -1));
        // Read as unsigned, -1 is 4294967295, which is too large for an int, so the .un check
        // throws.
        Assert.Throws<OverflowException>(() => evaluator.Evaluate(OpCodes.Conv_Ovf_I4_Un, -1));
        // NaN has no integer value, so the checked conversion throws instead of truncating.
        Assert.Throws<OverflowException>(() => evaluator.Evaluate(OpCodes.Conv_Ovf_I8, float.NaN));
        // Without the unsigned check the same operands wrap.
        Assert.Equal<object>(-1, evaluator.Evaluate(OpCodes.Sub_Ovf, 1, 2));
    }

    [Fact]
    public void ZeroDivisorThrowsForIntegersOnly()
    {
        Assert.Throws<DivideByZeroException>(() => evaluator.Evaluate(OpCodes.Div, 1, 0));
        Assert.Throws<DivideByZeroException>(() => evaluator.Evaluate(OpCodes.Div_Un, 1L, 0L));
        Assert.Throws<DivideByZeroException>(() => evaluator.Evaluate(OpCodes.Rem, 1, 0));
        // Floating division by zero returns an infinity signed like the dividend instead of
        // throwing.
        Assert.Equal<object>(double.PositiveInfinity, evaluator.Evaluate(OpCodes.Div, 1.0, 0.0));
        Assert.Equal<object>(float.NegativeInfinity, evaluator.Evaluate(OpCodes.Div, -1f, 0f));
    }

    [Fact]
    public void UnsignedFormsReadTheBitsAsUnsigned()
    {
        // -1 read as 0xFFFFFFFF and halved gives 0x7FFFFFFF, which is int.MaxValue.
        Assert.Equal<object>(int.MaxValue, evaluator.Evaluate(OpCodes.Div_Un, -1, 2));
        Assert.Equal<object>(1, evaluator.Evaluate(OpCodes.Cgt_Un, -1, 1));
        Assert.Equal<object>(1, evaluator.Evaluate(OpCodes.Clt_Un, 1L, -1L));
        // A logical right shift fills with zeros: int.MinValue, 0x80000000, becomes 0x40000000.
        Assert.Equal<object>(0x40000000, evaluator.Evaluate(OpCodes.Shr_Un, int.MinValue, 1));
        Assert.Equal<object>(long.MaxValue, evaluator.Evaluate(OpCodes.Shr_Un, -1L, 1));
        // An unsigned float subtraction reads a stored -1 as 4294967295.
        Assert.Equal<object>(4294967295.0 - 1.0, evaluator.Evaluate(OpCodes.Sub_Ovf_Un, -1, 1.0));
    }

    [Fact]
    public void ShiftCountsAreMasked()
    {
        // The count is masked to the operand width: 33 & 31 and 65 & 63 are both 1, and 63 & 31 is
        // 31, so int.MinValue shifted right by 31 gives -1.
        Assert.Equal<object>(2, evaluator.Evaluate(OpCodes.Shl, 1, 33));
        Assert.Equal<object>(2L, evaluator.Evaluate(OpCodes.Shl, 1L, 65));
        Assert.Equal<object>(-1, evaluator.Evaluate(OpCodes.Shr, int.MinValue, 31 + 32));
    }

    [Fact]
    public void FloatBitwiseOperationsDependOnBitness()
    {
        // The expected result follows the process's pointer size: NaN when IntPtr.Size is 4, zero
        // otherwise.
        Assert.Equal<object>(IntPtr.Size == 4 ? float.NaN : 0f, evaluator.Evaluate(OpCodes.And, 1f, 3f));
        Assert.Equal<object>(IntPtr.Size == 4 ? double.NaN : 0d, evaluator.Evaluate(OpCodes.Or, 1.0, 3.0));
        Assert.Equal<object>(IntPtr.Size == 4 ? double.NaN : 0d, evaluator.Evaluate(OpCodes.Xor, 1.0, 3.0));
    }

    [Fact]
    public void ObjectsCompareByReference()
    {
        var text = "text";
        // The copy has the same characters but is a separate instance, so Ceq reports 0 against it
        // and 1 only against the same reference.
        var copy = new string(text.ToCharArray());

        Assert.Equal<object>(1, evaluator.Evaluate(OpCodes.Ceq, text, text));
        Assert.Equal<object>(0, evaluator.Evaluate(OpCodes.Ceq, text, copy));
        // Two null references count as equal.
        Assert.Equal<object>(1, evaluator.Evaluate(OpCodes.Ceq, null, null));
        Assert.Equal<object>(1, evaluator.Evaluate(OpCodes.Clt, new object(), new object()));
    }

    [Fact]
    public void WhatHasNoRuleThrowsInvalidOperation()
    {
        // None of these has a rule: Not on a double, Rem on two doubles, a string against an int,
        // and even Add on two ints.
        Assert.Throws<InvalidOperationException>(() => evaluator.Evaluate(OpCodes.Not, 1.0));
        Assert.Throws<InvalidOperationException>(() => evaluator.Evaluate(OpCodes.Rem, 1.0, 2.0));
        Assert.Throws<InvalidOperationException>(() => evaluator.Evaluate(OpCodes.Sub, "a", 1));
        Assert.Throws<InvalidOperationException>(() => evaluator.Evaluate(OpCodes.Add, 1, 2));
    }

    [Fact]
    public void ConvertToRejectsTargetsItDoesNotTake()
    {
        // These conversion cases are expected to fail with ArgumentException, not the
        // InvalidOperationException used for opcodes without a rule.
        Assert.Throws<ArgumentException>(() => evaluator.Evaluate(OpCodes.Conv_R_Un, 1f));
        Assert.Throws<ArgumentException>(() => evaluator.Evaluate(OpCodes.Conv_Ovf_I4, "text"));
    }
}
