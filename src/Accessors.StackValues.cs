public partial class Accessors {
	private sealed partial class IntValue : Accessors.StackValue {
		/// <summary>
		/// Converts the stored 32-bit value to the requested type. When asUnsigned is set, the bits
		/// are first read as a uint, so -1 becomes 4294967295 instead of -1. Checked casts throw
		/// OverflowException when the result does not fit. Any target not handled below falls
		/// through to the ArgumentException.
		/// </summary>
		public override object ConvertTo(System.Type targetType, bool asUnsigned) {
			if (targetType == typeof(System.IntPtr)) {
				if (System.IntPtr.Size == 4) {
					int value;
					if (asUnsigned) {
						// In a 32-bit process, reading the bits as unsigned and then casting back
						// to int throws for every negative intValue. For example, -1 becomes
						// 4294967295, which exceeds int.MaxValue.
						value = checked((int)(uint)this.intValue);
					}
					else {
						value = this.intValue;
					}
					return new System.IntPtr(value);
				}
				// In a 64-bit process, the unsigned branch zero-extends (-1 gives 4294967295) and
				// the signed branch sign-extends (-1 stays -1).
				long longValue;
				if (asUnsigned) {
					longValue = (uint)this.intValue;
				}
				else {
					longValue = this.intValue;
				}
				return new System.IntPtr(longValue);
			}
			if (targetType == typeof(System.UIntPtr)) {
				uint value;
				if (asUnsigned) {
					value = (uint)this.intValue;
				}
				else {
					// The signed path is checked, so a negative intValue throws OverflowException.
					// The unsigned path keeps the bits, so -1 gives 4294967295.
					value = checked((uint)this.intValue);
				}
				return new System.UIntPtr(value);
			}
			// Remaining targets are chosen by TypeCode. Types without a case here, such as Single,
			// Boolean or Char, reach the throw at the end.
			switch (System.Type.GetTypeCode(targetType)) {
				case System.TypeCode.SByte:
					if (asUnsigned) {
						// With asUnsigned, -1 turns into 4294967295 and overflows. Without it, -1
						// converts to sbyte directly.
						return checked((sbyte)(uint)this.intValue);
					}
					return checked((sbyte)this.intValue);
				case System.TypeCode.Byte:
					if (asUnsigned) {
						return checked((byte)(uint)this.intValue);
					}
					return checked((byte)this.intValue);
				case System.TypeCode.Int16:
					if (asUnsigned) {
						return checked((short)(uint)this.intValue);
					}
					return checked((short)this.intValue);
				case System.TypeCode.UInt16:
					if (asUnsigned) {
						return checked((ushort)(uint)this.intValue);
					}
					return checked((ushort)this.intValue);
				case System.TypeCode.Int32:
					if (asUnsigned) {
						return checked((int)(uint)this.intValue);
					}
					// A signed Int32 target needs no conversion, so the value is returned as
					// stored.
					return this.intValue;
				case System.TypeCode.UInt32:
					if (asUnsigned) {
						return (uint)this.intValue;
					}
					return checked((uint)this.intValue);
				case System.TypeCode.Int64:
					if (asUnsigned) {
						// The unsigned read zero-extends and the signed read sign-extends: -1
						// gives 4294967295 here and -1 below.
						return (long)(uint)this.intValue;
					}
					return (long)this.intValue;
				case System.TypeCode.UInt64:
					if (asUnsigned) {
						return (ulong)(uint)this.intValue;
					}
					return checked((ulong)this.intValue);
				case System.TypeCode.Double:
					if (asUnsigned) {
						return (double)(uint)this.intValue;
					}
					return (double)this.intValue;
			}
			throw new System.ArgumentException();
		}
	}
	private sealed partial class LongValue : Accessors.StackValue {
		private long longValue;
		public override System.Type GetClrType() {
			return typeof(long);
		}
		public override System.TypeCode GetTypeCode() {
			return System.TypeCode.Int64;
		}
		public override Accessors.Operand Unwrap() {
			// Unwrap keeps the same 64 bits but presents them as unsigned, so -1 becomes
			// 18446744073709551615.
			return new Accessors.UInt64Value((ulong)this.longValue);
		}
		public override Accessors.Operand Clone() {
			return new Accessors.LongValue(this.longValue);
		}
		public override object GetValue() {
			return this.longValue;
		}
		public override void SetValue(object obj) {
			// Convert.ToInt64 throws when obj cannot be converted or its value is out of range.
			this.longValue = System.Convert.ToInt64(obj);
		}
		public override bool ToBoolean() {
			return this.longValue != 0L;
		}
		public override char ToChar() {
			// These narrowing casts are unchecked and keep only the low bits. For example, 256
			// gives byte 0 and 65536 gives char 0.
			return (char)this.longValue;
		}
		public override byte ToByte() {
			return (byte)this.longValue;
		}
		public override sbyte ToSByte() {
			return (sbyte)this.longValue;
		}
		public override short ToInt16() {
			return (short)this.longValue;
		}
		public override int ToInt32() {
			return (int)this.longValue;
		}
		public override long ToInt64() {
			return this.longValue;
		}
		public override ushort ToUInt16() {
			return (ushort)this.longValue;
		}
		public override uint ToUInt32() {
			return (uint)this.longValue;
		}
		public override ulong ToUInt64() {
			return (ulong)this.longValue;
		}
		public override float ToSingle() {
			// A long converts to float implicitly, but large values lose precision because float
			// has a 24-bit mantissa.
			return this.longValue;
		}
		public override double ToDouble() {
			return this.longValue;
		}
		public override System.IntPtr ToIntPtr() {
			long value;
			// IntPtr holds only 32 bits in a 32-bit process, so the value is cut to its low 32
			// bits and sign-extended. For example, 4294967296 becomes 0.
			if (System.IntPtr.Size != 4) {
				value = this.longValue;
			}
			else {
				value = (int)this.longValue;
			}
			return new System.IntPtr(value);
		}
		public override System.UIntPtr ToUIntPtr() {
			long value;
			if (System.UIntPtr.Size != 4) {
				value = this.longValue;
			}
			else {
				// In a 32-bit process, the low 32 bits are kept and zero-extended, so -1 gives
				// 4294967295. In a 64-bit process, -1 gives 18446744073709551615 through the ulong
				// cast.
				value = (uint)this.longValue;
			}
			return new System.UIntPtr((ulong)value);
		}
	}
	private sealed partial class FloatValue : Accessors.StackValue {
		private float floatValue;
		public override System.Type GetClrType() {
			return typeof(float);
		}
		public override System.TypeCode GetTypeCode() {
			return System.TypeCode.Single;
		}
		public override Accessors.Operand Clone() {
			return new Accessors.FloatValue(this.floatValue);
		}
		public override object GetValue() {
			return this.floatValue;
		}
		public override void SetValue(object obj) {
			this.floatValue = System.Convert.ToSingle(obj);
		}
		public override bool ToBoolean() {
			// Convert.ToBoolean returns false only for zero; any other value, NaN included, gives
			// true.
			return System.Convert.ToBoolean(this.floatValue);
		}
		public override sbyte ToSByte() {
			return (sbyte)this.floatValue;
		}
		public override short ToInt16() {
			return (short)this.floatValue;
		}
		public override int ToInt32() {
			return (int)this.floatValue;
		}
		public override long ToInt64() {
			return (long)this.floatValue;
		}
		public override char ToChar() {
			// The value goes through ushort first, because char takes its 16-bit numeric form.
			// Fractions are dropped, so 65.9 gives 'A'.
			return (char)(ushort)this.floatValue;
		}
		public override byte ToByte() {
			return (byte)this.floatValue;
		}
		public override ushort ToUInt16() {
			return (ushort)this.floatValue;
		}
		public override uint ToUInt32() {
			return (uint)this.floatValue;
		}
		public override ulong ToUInt64() {
			return (ulong)this.floatValue;
		}
		public override float ToSingle() {
			return this.floatValue;
		}
		public override double ToDouble() {
			return this.floatValue;
		}
		public override System.IntPtr ToIntPtr() {
			long value;
			if (System.IntPtr.Size != 4) {
				// The float-to-integer cast truncates toward zero, so 3.7 gives 3 and -3.7 gives
				// -3. A 32-bit process narrows to int.
				value = (long)this.floatValue;
			}
			else {
				value = (int)this.floatValue;
			}
			return new System.IntPtr(value);
		}
		public override System.UIntPtr ToUIntPtr() {
			ulong value;
			if (System.IntPtr.Size != 4) {
				// Casting a negative float to ulong or uint does not give its two's-complement
				// bits the way casting a negative integer does.
				value = (ulong)this.floatValue;
			}
			else {
				value = (uint)this.floatValue;
			}
			return new System.UIntPtr(value);
		}
	}
	private sealed partial class DoubleValue : Accessors.StackValue {
		/// <summary>
		/// This field holds the double for this stack entry; every getter and converter in this
		/// class reads from it.
		/// </summary>
		private double DoubleData;
		public override System.Type GetClrType() {
			return typeof(double);
		}
		public override System.TypeCode GetTypeCode() {
			return System.TypeCode.Double;
		}
		public override Accessors.Operand Clone() {
			return new Accessors.DoubleValue(this.DoubleData);
		}
		public override object GetValue() {
			return this.DoubleData;
		}
		public override void SetValue(object obj) {
			this.DoubleData = System.Convert.ToDouble(obj);
		}
		public override bool ToBoolean() {
			// Any nonzero value, including NaN, converts to true.
			return System.Convert.ToBoolean(this.DoubleData);
		}
		public override sbyte ToSByte() {
			return (sbyte)this.DoubleData;
		}
		public override short ToInt16() {
			return (short)this.DoubleData;
		}
		public override int ToInt32() {
			return (int)this.DoubleData;
		}
		public override long ToInt64() {
			return (long)this.DoubleData;
		}
		public override char ToChar() {
			return (char)(ushort)this.DoubleData;
		}
		public override byte ToByte() {
			return (byte)this.DoubleData;
		}
		public override ushort ToUInt16() {
			return (ushort)this.DoubleData;
		}
		public override uint ToUInt32() {
			return (uint)this.DoubleData;
		}
		public override ulong ToUInt64() {
			return (ulong)this.DoubleData;
		}
		public override float ToSingle() {
			// Narrowing to float rounds to the nearest float, and values beyond float's range
			// become infinity.
			return (float)this.DoubleData;
		}
		public override double ToDouble() {
			return this.DoubleData;
		}
		public override System.IntPtr ToIntPtr() {
			long value;
			if (System.IntPtr.Size != 4) {
				// As in FloatValue, the value is truncated toward zero. Pointer width decides
				// whether it goes through long or int.
				value = (long)this.DoubleData;
			}
			else {
				value = (int)this.DoubleData;
			}
			return new System.IntPtr(value);
		}
		public override System.UIntPtr ToUIntPtr() {
			ulong value;
			if (System.IntPtr.Size != 4) {
				value = (ulong)this.DoubleData;
			}
			else {
				value = (uint)this.DoubleData;
			}
			return new System.UIntPtr(value);
		}
	}
}
