/*
 * Wraps runtime values as operands for an evaluator modelled on the IL evaluation stack, each
 * subclass holding one primitive or a string in a mutable field. The Int32, Int64, Float, Double
 * and String wrappers derive from StackValue and return themselves from Promote, while the Int16,
 * UInt16, Bool, Char and Byte wrappers promote by building an Int32Value. Each wrapper offers two
 * conversion styles: the ToXxx methods wrap or truncate the way unchecked C# casts do, and
 * ConvertTo performs checked narrowing, with an isUnsigned flag that first reads the source
 * through an unsigned type. Any conversion a wrapper does not override falls back to
 * System.Convert on the boxed value, which rounds and throws instead of wrapping.
 */
using System;

public partial class ArithmeticEvaluator {
  /// <summary>
  /// The base conversions box the value through GetValue and call System.Convert, which throws
  /// OverflowException when out of range and rounds to nearest even, so a fallback ToInt32 on 3.5
  /// gives 4 where the cast overrides below give 3.
  /// </summary>
  private abstract class Operand {
    public abstract Type GetClrType();
    /// <summary>
    /// Derived from the CLR type unless a subclass overrides it; StringValue overrides it to report
    /// TypeCode.Object rather than TypeCode.String.
    /// </summary>
    public virtual TypeCode GetTypeCode(){
      return Type.GetTypeCode(GetClrType());
    }
    /// <summary>
    /// Clone builds a new wrapper around the same value, so a later SetValue on the copy leaves the
    /// original untouched.
    /// </summary>
    public abstract Operand Clone();
    public abstract object GetValue();
    public abstract void SetValue(object value);
    /// <summary>
    /// The stack kind that IL loads this value as.
    /// </summary>
    public abstract StackValue Promote();
    /// <summary>
    /// Returns the same instance by default; among the wrappers here, only Int32Value and
    /// Int64Value return a new unsigned wrapper.
    /// </summary>
    public virtual Operand ToUnsignedValue(){
      return this;
    }
    /// <summary>
    /// The value-type wrappers always box a non-null value, so this can be true only when a
    /// wrapper's GetValue returns a null reference, as StringValue can.
    /// </summary>
    public virtual bool IsNull(){
      return GetValue()==null;
    }
    public virtual bool ToBoolean(){
      return Convert.ToBoolean(GetValue());
    }
    public virtual char ToChar(){
      return Convert.ToChar(GetValue());
    }
    public virtual sbyte ToSByte(){
      return Convert.ToSByte(GetValue());
    }
    public virtual byte ToByte(){
      return Convert.ToByte(GetValue());
    }
    public virtual short ToInt16(){
      return Convert.ToInt16(GetValue());
    }
    public virtual ushort ToUInt16(){
      return Convert.ToUInt16(GetValue());
    }
    public virtual int ToInt32(){
      return Convert.ToInt32(GetValue());
    }
    public virtual uint ToUInt32(){
      return Convert.ToUInt32(GetValue());
    }
    public virtual long ToInt64(){
      return Convert.ToInt64(GetValue());
    }
    public virtual ulong ToUInt64(){
      return Convert.ToUInt64(GetValue());
    }
    public virtual float ToSingle(){
      return Convert.ToSingle(GetValue());
    }
    public virtual double ToDouble(){
      return Convert.ToDouble(GetValue());
    }
    /// <summary>
    /// Widens through ToInt64, so on a 4-byte IntPtr platform the IntPtr(long) constructor throws
    /// OverflowException for values outside the int range.
    /// </summary>
    public virtual IntPtr ToIntPtr(){
      return new IntPtr(ToInt64());
    }
    /// <summary>
    /// Same pattern through ToUInt64; on a 4-byte platform the constructor throws for values above
    /// uint.MaxValue.
    /// </summary>
    public virtual UIntPtr ToUIntPtr(){
      return new UIntPtr(ToUInt64());
    }
    /// <summary>
    /// The pointer carries the same bits as the IntPtr produced above, so it inherits that method's
    /// overflow behaviour.
    /// </summary>
    public virtual unsafe void* ToPointer(){
      return ToIntPtr().ToPointer();
    }
    /// <summary>
    /// Only wrappers that override ConvertTo support checked conversion; isUnsigned asks that the
    /// source be read as its unsigned counterpart before narrowing.
    /// </summary>
    public virtual object ConvertTo(Type type,bool isUnsigned){
      throw new ArgumentException();
    }
  }
  /// <summary>
  /// Promote on a stack kind is identity and returns this instance, so callers that mutate the
  /// promoted value also mutate the original.
  /// </summary>
  private abstract class StackValue : Operand {
    public override StackValue Promote(){
      return this;
    }
  }
  private sealed partial class Int32Value : StackValue {
    private int intValue;
    public Int32Value(int value){
      intValue=value;
    }
    public override Type GetClrType(){
      return typeof(int);
    }
    public override Operand ToUnsignedValue(){
      // Reinterprets the bits, so -1 becomes uint.MaxValue.
      return new UInt32Value((uint)intValue);
    }
    public override Operand Clone(){
      return new Int32Value(intValue);
    }
    public override object GetValue(){
      return intValue;
    }
    public override void SetValue(object value){
      intValue=Convert.ToInt32(value);
    }
    /// <summary>
    /// Any nonzero value is true, matching how IL branches test an int32.
    /// </summary>
    public override bool ToBoolean(){
      return intValue!=0;
    }
    /// <summary>
    /// These casts keep the low bits: 65601 becomes char 65, 'A', and ToByte of 300 gives 44.
    /// </summary>
    public override char ToChar(){
      return(char)intValue;
    }
    public override byte ToByte(){
      return(byte)intValue;
    }
    public override sbyte ToSByte(){
      return(sbyte)intValue;
    }
    public override short ToInt16(){
      return(short)intValue;
    }
    public override int ToInt32(){
      return intValue;
    }
    public override long ToInt64(){
      return intValue;
    }
    public override ushort ToUInt16(){
      return(ushort)intValue;
    }
    public override uint ToUInt32(){
      return(uint)intValue;
    }
    public override ulong ToUInt64(){
      // Sign-extends before reinterpreting, so -1 becomes ulong.MaxValue, while ToUInt32 of -1
      // gives uint.MaxValue.
      return(ulong)intValue;
    }
    public override float ToSingle(){
      return intValue;
    }
    public override double ToDouble(){
      return intValue;
    }
    public override IntPtr ToIntPtr(){
      return new IntPtr(intValue);
    }
    /// <summary>
    /// On 4-byte platforms the bits are reinterpreted as uint; on 8-byte platforms -1 sign-extends
    /// to all 64 bits set.
    /// </summary>
    public override UIntPtr ToUIntPtr(){
      if(UIntPtr.Size==4)
        return new UIntPtr((uint)intValue);
      return new UIntPtr((ulong)intValue);
    }
    /// <summary>
    /// With isUnsigned, the value is cast to uint first; inside checked(...) that inner cast is
    /// checked too, so a negative intValue throws OverflowException in those branches, while the
    /// bare (uint) casts reinterpret the bits. Example with -1: UInt32 with isUnsigned gives
    /// 4294967295, UInt32 without it throws, and SByte with isUnsigned throws at the uint step.
    /// </summary>
    public override object ConvertTo(Type type,bool isUnsigned){
      if(type==typeof(IntPtr)){
        if(IntPtr.Size==4)
          return new IntPtr(isUnsigned?checked((int)(uint)intValue):intValue);
        // On 8-byte platforms the unsigned path zero-extends, so -1 yields 4294967295 rather than
        // -1.
        return new IntPtr(isUnsigned?(long)(uint)intValue:intValue);
      }
      if(type==typeof(UIntPtr))
        return new UIntPtr(isUnsigned?(uint)intValue:checked((uint)intValue));
      switch(Type.GetTypeCode(type)){
       case TypeCode.SByte:
        return isUnsigned?checked((sbyte)(uint)intValue):checked((sbyte)intValue);
       case TypeCode.Byte:
        return isUnsigned?checked((byte)(uint)intValue):checked((byte)intValue);
       case TypeCode.Int16:
        return isUnsigned?checked((short)(uint)intValue):checked((short)intValue);
       case TypeCode.UInt16:
        return isUnsigned?checked((ushort)(uint)intValue):checked((ushort)intValue);
       case TypeCode.Int32:
        return isUnsigned?checked((int)(uint)intValue):intValue;
       case TypeCode.UInt32:
        return isUnsigned?(uint)intValue:checked((uint)intValue);
       case TypeCode.Int64:
        return isUnsigned?(long)(uint)intValue:intValue;
       case TypeCode.UInt64:
        return isUnsigned?(ulong)(uint)intValue:checked((ulong)intValue);
       case TypeCode.Double:
        // With isUnsigned, -1 becomes 4294967295.0; Single, Boolean, Char and other type codes
        // fall through to the throw.
        return isUnsigned?(double)(uint)intValue:intValue;
      }
      throw new ArgumentException();
    }
  }
  private sealed partial class Int64Value : StackValue {
    private long longValue;
    public Int64Value(long value){
      longValue=value;
    }
    public override Type GetClrType(){
      return typeof(long);
    }
    /// <summary>
    /// Returns the code directly rather than deriving it from GetClrType.
    /// </summary>
    public override TypeCode GetTypeCode(){
      return TypeCode.Int64;
    }
    public override Operand ToUnsignedValue(){
      return new UInt64Value((ulong)longValue);
    }
    public override Operand Clone(){
      return new Int64Value(longValue);
    }
    public override object GetValue(){
      return longValue;
    }
    public override void SetValue(object value){
      longValue=Convert.ToInt64(value);
    }
    public override bool ToBoolean(){
      return longValue!=0;
    }
    public override char ToChar(){
      return(char)longValue;
    }
    public override byte ToByte(){
      return(byte)longValue;
    }
    public override sbyte ToSByte(){
      return(sbyte)longValue;
    }
    public override short ToInt16(){
      return(short)longValue;
    }
    public override int ToInt32(){
      return(int)longValue;
    }
    public override long ToInt64(){
      return longValue;
    }
    public override ushort ToUInt16(){
      return(ushort)longValue;
    }
    public override uint ToUInt32(){
      return(uint)longValue;
    }
    public override ulong ToUInt64(){
      return(ulong)longValue;
    }
    public override float ToSingle(){
      return longValue;
    }
    public override double ToDouble(){
      return longValue;
    }
    public override IntPtr ToIntPtr(){
      // On 4-byte platforms only the low 32 bits survive, so 0x100000005 becomes 5.
      if(IntPtr.Size==4)
        return new IntPtr((int)longValue);
      return new IntPtr(longValue);
    }
    public override UIntPtr ToUIntPtr(){
      if(UIntPtr.Size==4)
        return new UIntPtr((uint)longValue);
      return new UIntPtr((ulong)longValue);
    }
    /// <summary>
    /// Mirrors the Int32Value version with ulong as the unsigned reading; the (ulong) step inside
    /// checked(...) throws for negative longValue, while the bare casts in the UIntPtr, UInt64 and
    /// Double branches reinterpret the bits.
    /// </summary>
    public override object ConvertTo(System.Type targetType, bool asUnsigned) {
      if (targetType == typeof(System.IntPtr)) {
        long value;
        if (asUnsigned) {
          // Both casts run checked, so negatives throw and non-negative values pass through
          // unchanged; new IntPtr(long) can still throw on 4-byte platforms.
          value = checked((long)(ulong)this.longValue);
        }
        else {
          value = this.longValue;
        }
        return new System.IntPtr(value);
      }
      if (targetType == typeof(System.UIntPtr)) {
        ulong value;
        if (asUnsigned) {
          value = (ulong)this.longValue;
        }
        else {
          // The signed path rejects negatives; the unsigned path above turns -1 into
          // ulong.MaxValue.
          value = checked((ulong)this.longValue);
        }
        return new System.UIntPtr(value);
      }
      switch (System.Type.GetTypeCode(targetType)) {
        case System.TypeCode.SByte:
          if (asUnsigned) {
            return checked((sbyte)(ulong)this.longValue);
          }
          return checked((sbyte)this.longValue);
        case System.TypeCode.Byte:
          if (asUnsigned) {
            return checked((byte)(ulong)this.longValue);
          }
          return checked((byte)this.longValue);
        case System.TypeCode.Int16:
          if (asUnsigned) {
            return checked((short)(ulong)this.longValue);
          }
          return checked((short)this.longValue);
        case System.TypeCode.UInt16:
          if (asUnsigned) {
            // The intermediate here is uint rather than ulong; because both casts are checked,
            // only values from 0 to 65535 succeed.
            return checked((ushort)(uint)this.longValue);
          }
          return checked((ushort)this.longValue);
        case System.TypeCode.Int32:
          if (asUnsigned) {
            return checked((int)(ulong)this.longValue);
          }
          return checked((int)this.longValue);
        case System.TypeCode.UInt32:
          if (asUnsigned) {
            return checked((uint)(ulong)this.longValue);
          }
          return checked((uint)this.longValue);
        case System.TypeCode.Int64:
          if (asUnsigned) {
            return checked((long)(ulong)this.longValue);
          }
          return this.longValue;
        case System.TypeCode.UInt64:
          if (asUnsigned) {
            return (ulong)this.longValue;
          }
          return checked((ulong)this.longValue);
        case System.TypeCode.Double:
          if (asUnsigned) {
            // Unchecked reinterpretation, so -1 becomes about 1.8446744073709552E19.
            return (double)(ulong)this.longValue;
          }
          return (double)this.longValue;
      }
      throw new System.ArgumentException();
    }
  }
  /// <summary>
  /// Wraps an IL float stack value; integer casts truncate toward zero, so 65.9f becomes 65.
  /// </summary>
  private sealed class FloatValue : StackValue {
    private float floatValue;
    public FloatValue(float value){
      floatValue=value;
    }
    public override Type GetClrType(){
      return typeof(float);
    }
    public override TypeCode GetTypeCode(){
      return TypeCode.Single;
    }
    public override Operand Clone(){
      return new FloatValue(floatValue);
    }
    public override object GetValue(){
      return floatValue;
    }
    public override void SetValue(object value){
      floatValue=Convert.ToSingle(value);
    }
    public override bool ToBoolean(){
      // Convert.ToBoolean compares against zero, so NaN counts as true.
      return Convert.ToBoolean(floatValue);
    }
    public override sbyte ToSByte(){
      return(sbyte)floatValue;
    }
    public override short ToInt16(){
      return(short)floatValue;
    }
    public override int ToInt32(){
      return(int)floatValue;
    }
    public override long ToInt64(){
      return(long)floatValue;
    }
    public override char ToChar(){
      // Goes through ushort because there is no direct float-to-char path; 65.9f yields 'A'.
      return(char)(ushort)floatValue;
    }
    public override byte ToByte(){
      return(byte)floatValue;
    }
    public override ushort ToUInt16(){
      return(ushort)floatValue;
    }
    public override uint ToUInt32(){
      return(uint)floatValue;
    }
    public override ulong ToUInt64(){
      return(ulong)floatValue;
    }
    public override float ToSingle(){
      return floatValue;
    }
    public override double ToDouble(){
      return floatValue;
    }
    public override IntPtr ToIntPtr(){
      if(IntPtr.Size==4)
        return new IntPtr((int)floatValue);
      return new IntPtr((long)floatValue);
    }
    public override UIntPtr ToUIntPtr(){
      // Checks IntPtr.Size rather than UIntPtr.Size; both report the same pointer width.
      if(IntPtr.Size==4)
        return new UIntPtr((uint)floatValue);
      return new UIntPtr((ulong)floatValue);
    }
    /// <summary>
    /// Every branch is checked, so NaN, infinities and out-of-range values throw OverflowException
    /// after truncation toward zero. asUnsigned matters only for SByte and Int16, where the checked
    /// uint step rejects any value that truncates to a negative number: -1.5f with asUnsigned
    /// throws, and without it gives -1.
    /// </summary>
    public override object ConvertTo(System.Type targetType, bool asUnsigned) {
      if (targetType == typeof(System.IntPtr)) {
        // Truncates into a long before building the IntPtr, so fractional parts are dropped and
        // the constructor can still throw on 4-byte platforms.
        return new System.IntPtr(checked((long)this.floatValue));
      }
      if (targetType == typeof(System.UIntPtr)) {
        return new System.UIntPtr(checked((ulong)this.floatValue));
      }
      switch (System.Type.GetTypeCode(targetType)) {
        case System.TypeCode.SByte:
          if (asUnsigned) {
            return checked((sbyte)(uint)this.floatValue);
          }
          return checked((sbyte)this.floatValue);
        case System.TypeCode.Byte:
          return checked((byte)this.floatValue);
        case System.TypeCode.Int16:
          if (asUnsigned) {
            return checked((short)(uint)this.floatValue);
          }
          return checked((short)this.floatValue);
        case System.TypeCode.UInt16:
          return checked((ushort)this.floatValue);
        case System.TypeCode.Int32:
          return checked((int)this.floatValue);
        case System.TypeCode.UInt32:
          return checked((uint)this.floatValue);
        case System.TypeCode.Int64:
          return checked((long)this.floatValue);
        case System.TypeCode.UInt64:
          return checked((ulong)this.floatValue);
      }
      // Single, Double and all non-numeric targets reach this throw.
      throw new System.ArgumentException();
    }
  }
  /// <summary>
  /// Same conversion rules as FloatValue, except ConvertTo also accepts Double, returning the value
  /// unchanged.
  /// </summary>
  private sealed class DoubleValue : StackValue {
    private double doubleValue;
    public DoubleValue(double value){
      doubleValue=value;
    }
    public override Type GetClrType(){
      return typeof(double);
    }
    public override TypeCode GetTypeCode(){
      return TypeCode.Double;
    }
    public override Operand Clone(){
      return new DoubleValue(doubleValue);
    }
    public override object GetValue(){
      return doubleValue;
    }
    public override void SetValue(object value){
      doubleValue=Convert.ToDouble(value);
    }
    public override bool ToBoolean(){
      return Convert.ToBoolean(doubleValue);
    }
    public override sbyte ToSByte(){
      return(sbyte)doubleValue;
    }
    public override short ToInt16(){
      return(short)doubleValue;
    }
    public override int ToInt32(){
      return(int)doubleValue;
    }
    public override long ToInt64(){
      return(long)doubleValue;
    }
    public override char ToChar(){
      return(char)(ushort)doubleValue;
    }
    public override byte ToByte(){
      return(byte)doubleValue;
    }
    public override ushort ToUInt16(){
      return(ushort)doubleValue;
    }
    public override uint ToUInt32(){
      return(uint)doubleValue;
    }
    public override ulong ToUInt64(){
      return(ulong)doubleValue;
    }
    public override float ToSingle(){
      // Rounds to the nearest float; magnitudes beyond float range become infinity instead of
      // throwing.
      return(float)doubleValue;
    }
    public override double ToDouble(){
      return doubleValue;
    }
    public override IntPtr ToIntPtr(){
      if(IntPtr.Size==4)
        return new IntPtr((int)doubleValue);
      return new IntPtr((long)doubleValue);
    }
    public override UIntPtr ToUIntPtr(){
      if(IntPtr.Size==4)
        return new UIntPtr((uint)doubleValue);
      return new UIntPtr((ulong)doubleValue);
    }
    public override object ConvertTo(Type type, bool isUnsigned)
    {
      // typeof(nint) is the same runtime type as IntPtr, so this matches the IntPtr checks in the
      // other wrappers.
      if (type == typeof(nint))
        return new IntPtr(checked((long)doubleValue));
      if (type == typeof(nuint))
        return new UIntPtr(checked((ulong)doubleValue));

      switch (Type.GetTypeCode(type))
      {
        case TypeCode.SByte:
          if (isUnsigned)
            return checked((sbyte)(uint)doubleValue);
          return checked((sbyte)doubleValue);
        case TypeCode.Byte:
          return checked((byte)doubleValue);
        case TypeCode.Int16:
          if (isUnsigned)
            return checked((short)(uint)doubleValue);
          return checked((short)doubleValue);
        case TypeCode.UInt16:
          return checked((ushort)doubleValue);
        case TypeCode.Int32:
          return checked((int)doubleValue);
        case TypeCode.UInt32:
          return checked((uint)doubleValue);
        case TypeCode.Int64:
          return checked((long)doubleValue);
        case TypeCode.UInt64:
          return checked((ulong)doubleValue);
        case TypeCode.Double:
          return doubleValue;
      }

      throw new ArgumentException();
    }
  }
  /// <summary>
  /// Holds a string reference as a stack value; every numeric conversion falls back to
  /// System.Convert on it, so an Int32 conversion of "42" parses to 42.
  /// </summary>
  private sealed class StringValue : StackValue {
    private string stringValue;
    public StringValue(string value){
      stringValue=value;
    }
    public override Type GetClrType(){
      return typeof(string);
    }
    public override TypeCode GetTypeCode(){
      // Reported as Object, so code switching on the type code cannot tell a string from any other
      // reference.
      return TypeCode.Object;
    }
    public override Operand Clone(){
      return new StringValue(stringValue);
    }
    public override object GetValue(){
      return stringValue;
    }
    public override void SetValue(object value){
      // Null is stored as null directly instead of being passed through Convert.ToString.
      stringValue=value==null?null:Convert.ToString(value);
    }
    public override bool ToBoolean(){
      // True for any non-null reference, whatever its contents.
      return stringValue!=null;
    }
    /// <summary>
    /// Returns the wrapped reference itself, which may be null.
    /// </summary>
    public override string ToString(){
      return stringValue;
    }
  }
  /// <summary>
  /// Not a stack kind; Promote sign-extends into an Int32Value, so -2 stays -2. Int64, floating and
  /// pointer conversions fall back to System.Convert.
  /// </summary>
  private sealed class Int16Value : Operand {
    private short shortValue;
    public Int16Value(short value){
      shortValue=value;
    }
    public override Type GetClrType(){
      return typeof(short);
    }
    public override Operand Clone(){
      return new Int16Value(shortValue);
    }
    public override object GetValue(){
      return shortValue;
    }
    public override void SetValue(object value){
      shortValue=Convert.ToInt16(value);
    }
    public override StackValue Promote(){
      return new Int32Value(ToInt32());
    }
    public override sbyte ToSByte(){
      return(sbyte)shortValue;
    }
    public override byte ToByte(){
      return(byte)shortValue;
    }
    public override short ToInt16(){
      return shortValue;
    }
    public override ushort ToUInt16(){
      // Wraps: -1 gives 65535 here and 4294967295 from ToUInt32 below, since the cast
      // sign-extends.
      return(ushort)shortValue;
    }
    public override int ToInt32(){
      return shortValue;
    }
    public override uint ToUInt32(){
      return(uint)shortValue;
    }
  }
  private sealed class UInt16Value : Operand {
    private ushort ushortValue;
    public UInt16Value(ushort value){
      ushortValue=value;
    }
    public override Type GetClrType(){
      return typeof(ushort);
    }
    public override Operand Clone(){
      return new UInt16Value(ushortValue);
    }
    public override object GetValue(){
      return ushortValue;
    }
    public override void SetValue(object value){
      ushortValue=Convert.ToUInt16(value);
    }
    /// <summary>
    /// Zero-extends, so 65535 promotes to 65535, not -1.
    /// </summary>
    public override StackValue Promote(){
      return new Int32Value(ToInt32());
    }
    public override sbyte ToSByte(){
      return(sbyte)ushortValue;
    }
    public override byte ToByte(){
      return(byte)ushortValue;
    }
    public override short ToInt16(){
      return(short)ushortValue;
    }
    public override ushort ToUInt16(){
      return ushortValue;
    }
    public override int ToInt32(){
      return ushortValue;
    }
    public override uint ToUInt32(){
      return ushortValue;
    }
  }
  private sealed partial class BoolValue : Operand {
    /// <summary>
    /// Promote and ToInt32 map true to 1 and false to 0; every other conversion uses System.Convert
    /// on the boxed bool.
    /// </summary>
    private bool boolValue;
    public BoolValue(bool value){
      boolValue=value;
    }
    public override Type GetClrType(){
      return typeof(bool);
    }
    public override Operand Clone(){
      return new BoolValue(boolValue);
    }
    public override object GetValue(){
      return boolValue;
    }
    public override void SetValue(object value){
      boolValue=Convert.ToBoolean(value);
    }
    public override StackValue Promote(){
      return new Int32Value(ToInt32());
    }
    public override int ToInt32(){
      if(!boolValue)return 0;
      return 1;
    }
  }
  private sealed partial class CharValue : Operand {
    private char charValue;
    public CharValue(char value){
      charValue=value;
    }
    public override Type GetClrType(){
      return typeof(char);
    }
    public override Operand Clone(){
      return new CharValue(charValue);
    }
    public override object GetValue(){
      return charValue;
    }
    public override void SetValue(object value){
      charValue=Convert.ToChar(value);
    }
    public override StackValue Promote(){
      return new Int32Value(ToInt32());
    }
    public override sbyte ToSByte(){
      // Wraps code units above 127, so 'é' (233) becomes -23.
      return(sbyte)charValue;
    }
    public override byte ToByte(){
      return(byte)charValue;
    }
    public override short ToInt16(){
      return(short)charValue;
    }
    public override ushort ToUInt16(){
      return charValue;
    }
    public override int ToInt32(){
      return charValue;
    }
    public override uint ToUInt32(){
      return charValue;
    }
  }
  private sealed partial class ByteValue : Operand {
    private byte byteValue;
    public ByteValue(byte value){
      byteValue=value;
    }
    public override Type GetClrType(){
      return typeof(byte);
    }
    public override Operand Clone(){
      return new ByteValue(byteValue);
    }
    public override object GetValue(){
      return byteValue;
    }
    public override void SetValue(object value){
      byteValue=Convert.ToByte(value);
    }
    /// <summary>
    /// Zero-extends; ToSByte below wraps, so 200 becomes -56.
    /// </summary>
    public override StackValue Promote(){
      return new Int32Value(ToInt32());
    }
    public override sbyte ToSByte(){
      return(sbyte)byteValue;
    }
    public override byte ToByte(){
      return byteValue;
    }
    public override short ToInt16(){
      return byteValue;
    }
    public override ushort ToUInt16(){
      return byteValue;
    }
    public override int ToInt32(){
      return byteValue;
    }
    public override uint ToUInt32(){
      return byteValue;
    }
  }
  private sealed partial class SByteValue : Operand {
    /// <summary>
    /// No conversions are overridden in this class body, so they all go through System.Convert on
    /// the boxed sbyte, which throws where the other wrappers wrap: converting -1 to byte raises
    /// OverflowException instead of giving 255.
    /// </summary>
    private sbyte sByteValue;
    public SByteValue(sbyte value){
      sByteValue=value;
    }
    public override Type GetClrType(){
      return typeof(sbyte);
    }
    public override Operand Clone(){
      return new SByteValue(sByteValue);
    }
    public override object GetValue(){
      return sByteValue;
    }
    public override void SetValue(object value){
      sByteValue=Convert.ToSByte(value);
    }
  }
}
