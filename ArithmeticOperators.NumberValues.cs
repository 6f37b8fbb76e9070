using System;

public partial class ArithmeticOperators
{
    private sealed partial class Int32Value : ValueBase
    {
        /// <summary>
        /// Converts intValue to the requested type. For example, with bIsUnsigned set, -1 becomes
        /// 4294967295 for UInt32, but it throws for Int32 because the checked (uint) step
        /// overflows.
        /// </summary>
        public override object ConvertTo(Type conversionType, bool bIsUnsigned)
        {
            if (conversionType == typeof(IntPtr))
            {
                // A pointer size of 4 means IntPtr holds only 32 bits, so an unsigned read must
                // fit in int. Wrapping the whole expression in checked makes a negative intValue
                // throw at the (uint) step.
                if (IntPtr.Size == 4)
                {
                    if (bIsUnsigned)
                        return new IntPtr(checked((int)(uint)this.intValue));
                    else
                        return new IntPtr(this.intValue);
                }
                // With 64-bit pointers the value is widened to long, so nothing can overflow here.
                // The unsigned path zero-extends, so -1 becomes 4294967295.
                if (bIsUnsigned)
                    return new IntPtr((long)(uint)this.intValue);
                else
                    return new IntPtr((long)this.intValue);
            }
            if (conversionType == typeof(UIntPtr))
            {
                // The unsigned branch reinterprets the bits and cannot throw. The signed branch
                // throws for any negative intValue.
                if (bIsUnsigned)
                    return new UIntPtr((uint)this.intValue);
                else
                    return new UIntPtr(checked((uint)this.intValue));
            }
            switch (Type.GetTypeCode(conversionType))
            {
                // Without the flag the range is -128 to 127. With it, negatives throw at the
                // (uint) step and values above 127 throw at the (sbyte) step, so 200 fails either
                // way.
                case TypeCode.SByte:
                    if (bIsUnsigned)
                        return checked((sbyte)(uint)this.intValue);
                    else
                        return checked((sbyte)this.intValue);
                case TypeCode.Byte:
                    if (bIsUnsigned)
                        return checked((byte)(uint)this.intValue);
                    else
                        return checked((byte)this.intValue);
                case TypeCode.Int16:
                    if (bIsUnsigned)
                        return checked((short)(uint)this.intValue);
                    else
                        return checked((short)this.intValue);
                case TypeCode.UInt16:
                    if (bIsUnsigned)
                        return checked((ushort)(uint)this.intValue);
                    else
                        return checked((ushort)this.intValue);
                // The unsigned path accepts only values from 0 to int.MaxValue, because a negative
                // value overflows the checked (uint) step.
                case TypeCode.Int32:
                    if (bIsUnsigned)
                        return checked((int)(uint)this.intValue);
                    else
                        return this.intValue;
                case TypeCode.UInt32:
                    if (bIsUnsigned)
                        return (uint)this.intValue;
                    else
                        return checked((uint)this.intValue);
                // Widening to long never overflows. The unsigned path zero-extends the 32 bits, so
                // -1 gives 4294967295L, while the signed path gives -1L.
                case TypeCode.Int64:
                    if (bIsUnsigned)
                        return (long)(uint)this.intValue;
                    else
                        return (long)this.intValue;
                case TypeCode.UInt64:
                    if (bIsUnsigned)
                        return (ulong)(uint)this.intValue;
                    else
                        return checked((ulong)this.intValue);
                // Every int and every uint is exactly representable as a double, so this case
                // never loses precision.
                case TypeCode.Double:
                    if (bIsUnsigned)
                        return (double)(uint)this.intValue;
                    else
                        return (double)this.intValue;
            }
            // Type codes not handled above, such as Boolean, Char, Single or Decimal, end here.
            throw new ArgumentException();
        }
    }

    private sealed partial class Int64Value : ValueBase
    {
        /// <summary>
        /// Holds the wrapped signed 64-bit number that every accessor below reads.
        /// </summary>
        private long longValue;

        public override Type GetValueType()
        {
            return typeof(long);
        }
        public override TypeCode GetTypeCode()
        {
            return TypeCode.Int64;
        }
        /// <summary>
        /// Returns a copy holding the same signed value, like Clone below.
        /// </summary>
        public override BoxedValue ToValueCopy()
        {
            return new Int64Value(this.longValue);
        }
        public override BoxedValue Clone()
        {
            return new Int64Value(this.longValue);
        }
        public override object ToObject()
        {
            return this.longValue;
        }
        public override void SetValue(object value)
        {
            this.longValue = Convert.ToInt64(value);
        }
        public override bool ToBoolean()
        {
            // Any nonzero value, negative included, counts as true.
            return this.longValue != 0L;
        }
        public override char ToChar()
        {
            // The unchecked cast keeps only the low 16 bits, so 65601 (0x10041) becomes 'A'
            // (0x41).
            return (char)this.longValue;
        }
        public override byte ToByte()
        {
            return (byte)this.longValue;
        }
        public override sbyte ToSByte()
        {
            return (sbyte)this.longValue;
        }
        public override short ToInt16()
        {
            return (short)this.longValue;
        }
        public override int ToInt32()
        {
            return (int)this.longValue;
        }
        public override long ToInt64()
        {
            return this.longValue;
        }
        public override ushort ToUInt16()
        {
            return (ushort)this.longValue;
        }
        public override uint ToUInt32()
        {
            return (uint)this.longValue;
        }
        public override ulong ToUInt64()
        {
            return (ulong)this.longValue;
        }
        public override float ToSingle()
        {
            // The implicit long-to-float conversion rounds magnitudes above 2^24 to the nearest
            // representable float.
            return this.longValue;
        }
        public override double ToDouble()
        {
            return this.longValue;
        }
        public override IntPtr ToIntPtr()
        {
            long value;
            // On 32-bit pointers the value is first cut to its low 32 bits and sign-extended back,
            // so 0x100000005 becomes 5 and the IntPtr gets an int-range value.
            if (IntPtr.Size == 4)
                value = (int)this.longValue;
            else
                value = this.longValue;
            return new IntPtr(value);
        }
        public override UIntPtr ToUIntPtr()
        {
            long value;
            // On 32-bit pointers the (uint) cast keeps the low 32 bits and zero-extends them, so
            // -1 becomes 4294967295. On 64-bit the ulong cast reinterprets all 64 bits.
            if (UIntPtr.Size != 4)
                value = this.longValue;
            else
                value = (uint)this.longValue;
            return new UIntPtr((ulong)value);
        }
        /// <summary>
        /// With bIsUnsigned, checked targets reject negative longValue at the (ulong) step. The
        /// unchecked UIntPtr, UInt64 and Double branches read the bits as unsigned instead.
        /// </summary>
        public override object ConvertTo(Type conversionType, bool bIsUnsigned)
        {
            if (conversionType == typeof(IntPtr))
            {
                // The unsigned branch throws for negative values because their ulong form exceeds
                // long.MaxValue. The signed branch passes the value straight to the constructor.
                if (bIsUnsigned)
                    return new IntPtr(checked((long)(ulong)this.longValue));
                else
                    return new IntPtr(this.longValue);
            }
            if (conversionType == typeof(UIntPtr))
            {
                // The unsigned branch reinterprets the bits, so -1 becomes UInt64.MaxValue. The
                // checked branch throws for any negative value.
                if (bIsUnsigned)
                    return new UIntPtr((ulong)this.longValue);
                else
                    return new UIntPtr(checked((ulong)this.longValue));
            }
            switch (Type.GetTypeCode(conversionType))
            {
                case TypeCode.SByte:
                    if (bIsUnsigned)
                        return checked((sbyte)(ulong)this.longValue);
                    else
                        return checked((sbyte)this.longValue);
                case TypeCode.Byte:
                    if (bIsUnsigned)
                        return checked((byte)(ulong)this.longValue);
                    else
                        return checked((byte)this.longValue);
                case TypeCode.Int16:
                    if (bIsUnsigned)
                        return checked((short)(ulong)this.longValue);
                    else
                        return checked((short)this.longValue);
                case TypeCode.UInt16:
                    if (bIsUnsigned)
                        return checked((ushort)(ulong)this.longValue);
                    else
                        return checked((ushort)this.longValue);
                // Signed 3000000000 throws because it exceeds int.MaxValue. A stored -1 throws on
                // the unsigned path and is returned as -1 on the signed path.
                case TypeCode.Int32:
                    if (bIsUnsigned)
                        return checked((int)(ulong)this.longValue);
                    else
                        return checked((int)this.longValue);
                case TypeCode.UInt32:
                    if (bIsUnsigned)
                        return checked((uint)(ulong)this.longValue);
                    else
                        return checked((uint)this.longValue);
                case TypeCode.Int64:
                    if (bIsUnsigned)
                        return checked((long)(ulong)this.longValue);
                    else
                        return this.longValue;
                // The unsigned branch never throws and maps -1 to 18446744073709551615. The signed
                // branch throws for negatives.
                case TypeCode.UInt64:
                    if (bIsUnsigned)
                        return (ulong)this.longValue;
                    else
                        return checked((ulong)this.longValue);
                // A ulong above 2^53 rounds to the nearest double, so a stored -1 read as unsigned
                // gives about 1.8446744073709552E19.
                case TypeCode.Double:
                    if (bIsUnsigned)
                        return (double)(ulong)this.longValue;
                    else
                        return (double)this.longValue;
            }
            throw new ArgumentException();
        }
    }

    private sealed partial class SingleValue : ValueBase
    {
        /// <summary>
        /// Holds the wrapped single-precision number that every accessor below reads.
        /// </summary>
        private float singleValue;

        public override Type GetValueType()
        {
            return typeof(float);
        }
        public override TypeCode GetTypeCode()
        {
            return TypeCode.Single;
        }
        public override BoxedValue Clone()
        {
            return new SingleValue(this.singleValue);
        }
        public override object ToObject()
        {
            return this.singleValue;
        }
        public override void SetValue(object value)
        {
            this.singleValue = Convert.ToSingle(value);
        }
        public override bool ToBoolean()
        {
            return Convert.ToBoolean(this.singleValue);
        }
        public override sbyte ToSByte()
        {
            return (sbyte)this.singleValue;
        }
        public override short ToInt16()
        {
            return (short)this.singleValue;
        }
        public override int ToInt32()
        {
            // Casting float to an integer truncates toward zero, so -2.7f becomes -2 and 2.7f
            // becomes 2.
            return (int)this.singleValue;
        }
        public override long ToInt64()
        {
            return (long)this.singleValue;
        }
        public override char ToChar()
        {
            // Going through ushort first truncates the fraction and the high bits, so 65.9f
            // becomes 'A'.
            return (char)(ushort)this.singleValue;
        }
        public override byte ToByte()
        {
            return (byte)this.singleValue;
        }
        public override ushort ToUInt16()
        {
            return (ushort)this.singleValue;
        }
        public override uint ToUInt32()
        {
            return (uint)this.singleValue;
        }
        public override ulong ToUInt64()
        {
            return (ulong)this.singleValue;
        }
        public override float ToSingle()
        {
            return this.singleValue;
        }
        public override double ToDouble()
        {
            return this.singleValue;
        }
        public override IntPtr ToIntPtr()
        {
            long value;
            if (IntPtr.Size != 4)
                value = (long)this.singleValue;
            else
                value = (int)this.singleValue;
            return new IntPtr(value);
        }
        public override UIntPtr ToUIntPtr()
        {
            ulong value;
            // The width is chosen from IntPtr.Size, which matches UIntPtr.Size, so the value is
            // cut to uint on 32-bit pointers.
            if (IntPtr.Size != 4)
                value = (ulong)this.singleValue;
            else
                value = (uint)this.singleValue;
            return new UIntPtr(value);
        }
        /// <summary>
        /// Here bIsUnsigned changes only the SByte and Int16 cases. Int64, Double and Single
        /// targets fall through to the ArgumentException.
        /// </summary>
        public override object ConvertTo(Type conversionType, bool bIsUnsigned)
        {
            if (conversionType == typeof(IntPtr))
                return new IntPtr(checked((long)this.singleValue));
            // Values of -1 or below throw, while values between -1 and 0 truncate to zero and
            // pass.
            if (conversionType == typeof(UIntPtr))
                return new UIntPtr(checked((ulong)this.singleValue));
            switch (Type.GetTypeCode(conversionType))
            {
                // With the flag, the checked (uint) step first rejects values of -1 or below, so
                // -1.5f throws while -0.5f becomes 0.
                case TypeCode.SByte:
                    if (bIsUnsigned)
                        return checked((sbyte)(uint)this.singleValue);
                    else
                        return checked((sbyte)this.singleValue);
                case TypeCode.Byte:
                    return checked((byte)this.singleValue);
                case TypeCode.Int16:
                    if (bIsUnsigned)
                        return checked((short)(uint)this.singleValue);
                    else
                        return checked((short)this.singleValue);
                case TypeCode.UInt16:
                    return checked((ushort)this.singleValue);
                case TypeCode.Int32:
                    return checked((int)this.singleValue);
                case TypeCode.UInt32:
                    return checked((uint)this.singleValue);
                case TypeCode.UInt64:
                    return checked((ulong)this.singleValue);
            }
            throw new ArgumentException();
        }
    }

    private sealed partial class DoubleValue : ValueBase
    {
        /// <summary>
        /// Holds the wrapped double-precision number that every accessor below reads.
        /// </summary>
        private double doubleValue;

        public override Type GetValueType()
        {
            return typeof(double);
        }
        public override TypeCode GetTypeCode()
        {
            return TypeCode.Double;
        }
        public override BoxedValue Clone()
        {
            return new DoubleValue(this.doubleValue);
        }
        public override object ToObject()
        {
            return this.doubleValue;
        }
        public override void SetValue(object value)
        {
            // The unboxing cast accepts only a boxed double, so a boxed int throws
            // InvalidCastException, unlike the Convert calls in the sibling classes.
            this.doubleValue = (double)value;
        }
        public override bool ToBoolean()
        {
            // Convert.ToBoolean yields true for any nonzero value.
            return Convert.ToBoolean(this.doubleValue);
        }
        public override sbyte ToSByte()
        {
            return (sbyte)this.doubleValue;
        }
        public override short ToInt16()
        {
            return (short)this.doubleValue;
        }
        public override int ToInt32()
        {
            return (int)this.doubleValue;
        }
        public override long ToInt64()
        {
            return (long)this.doubleValue;
        }
        public override char ToChar()
        {
            // The fraction is truncated, then the low 16 bits of the ushort become the char, so
            // 65.9 gives 'A'.
            return (char)(ushort)this.doubleValue;
        }
        public override byte ToByte()
        {
            return (byte)this.doubleValue;
        }
        public override ushort ToUInt16()
        {
            return (ushort)this.doubleValue;
        }
        public override uint ToUInt32()
        {
            return (uint)this.doubleValue;
        }
        public override ulong ToUInt64()
        {
            return (ulong)this.doubleValue;
        }
        public override float ToSingle()
        {
            // Narrowing rounds to the nearest float, and magnitudes beyond float range become
            // infinity.
            return (float)this.doubleValue;
        }
        public override double ToDouble()
        {
            return this.doubleValue;
        }
        public override IntPtr ToIntPtr()
        {
            long value;
            // On 64-bit pointers the value goes through long, and on 32-bit through int. Both are
            // unchecked, so out-of-range inputs do not throw here.
            if (IntPtr.Size != 4)
                value = (long)this.doubleValue;
            else
                value = (int)this.doubleValue;
            return new IntPtr(value);
        }
        public override UIntPtr ToUIntPtr()
        {
            ulong value;
            // On 32-bit pointers the value is truncated through uint before widening to ulong, and
            // on 64-bit it converts straight to ulong.
            if (IntPtr.Size == 4)
                value = (uint)this.doubleValue;
            else
                value = (ulong)this.doubleValue;
            return new UIntPtr(value);
        }
    }
}
