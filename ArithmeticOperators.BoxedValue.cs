/*
 * Implements IDynamicValue for plain numbers. BoxedValue routes GetValue, HasValue and each As*
 * read to abstract ToObject and To* members, so a concrete value only supplies conversions from
 * the one field it holds. Int32Value answers every To* with an unchecked C# cast: narrowing keeps
 * the low bits, and unsigned targets reinterpret the sign. DoubleValue's ConvertTo instead
 * converts in a checked context and throws OverflowException when a value is out of range.
 * Int64Value, SingleValue, PointerValueReader and Chunk only get constructors here, which store
 * their arguments.
 */
using System;

public partial class ArithmeticOperators
{
    /// <summary>
    /// A number value; it meets IDynamicValue by forwarding each As* read to its To* member.
    /// </summary>
    private abstract class BoxedValue : IDynamicValue
    {
        public abstract Type GetValueType();
        public abstract TypeCode GetTypeCode();
        /// <summary>
        /// Typed as BoxedValue so code inside this hierarchy keeps the concrete base; the explicit
        /// IDynamicValue.Clone below forwards here, so interface callers still reach the subclass
        /// override.
        /// </summary>
        public abstract BoxedValue Clone();
        public abstract object ToObject();
        public abstract void SetValue(object value);
        public abstract bool ToBoolean();
        public abstract char ToChar();
        public abstract sbyte ToSByte();
        public abstract byte ToByte();
        public abstract short ToInt16();
        public abstract ushort ToUInt16();
        public abstract int ToInt32();
        public abstract uint ToUInt32();
        public abstract long ToInt64();
        public abstract ulong ToUInt64();
        public abstract float ToSingle();
        public abstract double ToDouble();
        public abstract IntPtr ToIntPtr();
        public abstract UIntPtr ToUIntPtr();
        /// <summary>
        /// Defaults to Clone; for Int32Value that is a new instance holding the same int, so a
        /// later SetValue on either one does not reach the other.
        /// </summary>
        public virtual BoxedValue ToValueCopy()
        {
            return this.Clone();
        }
        public abstract object ConvertTo(Type conversionType, bool bIsUnsigned);
        IDynamicValue IDynamicValue.Clone()
        {
            return this.Clone();
        }
        /// <summary>
        /// A BoxedValue holds its number directly, so it is its own unwrapped value.
        /// </summary>
        public IDynamicValue Unwrap()
        {
            return this;
        }
        public object GetValue()
        {
            return this.ToObject();
        }
        /// <summary>
        /// Int32Value's ToObject always boxes its int, so for it this is never false.
        /// </summary>
        public bool HasValue()
        {
            return this.ToObject() != null;
        }
        public sbyte AsSByte()
        {
            return this.ToSByte();
        }
        public byte AsByte()
        {
            return this.ToByte();
        }
        public short AsInt16()
        {
            return this.ToInt16();
        }
        public ushort AsUInt16()
        {
            return this.ToUInt16();
        }
        public char AsChar()
        {
            return this.ToChar();
        }
        public int AsInt32()
        {
            return this.ToInt32();
        }
        public uint AsUInt32()
        {
            return this.ToUInt32();
        }
        public long AsInt64()
        {
            return this.ToInt64();
        }
        public ulong AsUInt64()
        {
            return this.ToUInt64();
        }
        public float AsSingle()
        {
            return this.ToSingle();
        }
        public double AsDouble()
        {
            return this.ToDouble();
        }
        public IntPtr AsNativeInt()
        {
            return this.ToIntPtr();
        }
        public UIntPtr AsNativeUInt()
        {
            return this.ToUIntPtr();
        }
        /// <summary>
        /// Goes through ToIntPtr, so the pointer carries whatever sign extension that member
        /// applies.
        /// </summary>
        public unsafe void* AsPointer()
        {
            return this.ToIntPtr().ToPointer();
        }
    }

    private abstract class ValueBase : BoxedValue
    {
    }

    private sealed partial class Int32Value
    {
        /// <summary>
        /// The only state; every To* result below is derived from it.
        /// </summary>
        private int intValue;

        public Int32Value(int value)
        {
            this.intValue = value;
        }
        public override Type GetValueType()
        {
            return typeof(int);
        }
        public override TypeCode GetTypeCode()
        {
            return TypeCode.Int32;
        }
        public override BoxedValue Clone()
        {
            return new Int32Value(this.intValue);
        }
        public override object ToObject()
        {
            return this.intValue;
        }
        /// <summary>
        /// Convert.ToInt32 throws OverflowException outside int's range, gives 0 for null and
        /// rounds a fractional number to the nearest even integer (2.5 gives 2), unlike the
        /// truncating casts below.
        /// </summary>
        public override void SetValue(object value)
        {
            this.intValue = Convert.ToInt32(value);
        }
        /// <summary>
        /// Any nonzero value is true, -1 included.
        /// </summary>
        public override bool ToBoolean()
        {
            return this.intValue != 0;
        }
        public override char ToChar()
        {
            return (char)this.intValue;
        }
        public override byte ToByte()
        {
            return (byte)this.intValue;
        }
        /// <summary>
        /// 200 gives -56, the value conv.i1 pushes for 200.
        /// </summary>
        public override sbyte ToSByte()
        {
            return (sbyte)this.intValue;
        }
        public override short ToInt16()
        {
            return (short)this.intValue;
        }
        public override int ToInt32()
        {
            return this.intValue;
        }
        public override long ToInt64()
        {
            return this.intValue;
        }
        public override ushort ToUInt16()
        {
            return (ushort)this.intValue;
        }
        public override uint ToUInt32()
        {
            return (uint)this.intValue;
        }
        /// <summary>
        /// Sign-extends: -1 becomes 18446744073709551615, whereas ToUInt32 gives 4294967295.
        /// </summary>
        public override ulong ToUInt64()
        {
            return (ulong)this.intValue;
        }
        public override float ToSingle()
        {
            return this.intValue;
        }
        public override double ToDouble()
        {
            return this.intValue;
        }
        /// <summary>
        /// new IntPtr(int) sign-extends, so -2 stays -2 at either pointer size.
        /// </summary>
        public override IntPtr ToIntPtr()
        {
            return new IntPtr(this.intValue);
        }
        /// <summary>
        /// The uint cast comes first, so a negative int is zero-extended: -1 gives 4294967295 even
        /// in an 8-byte process, unlike ToIntPtr.
        /// </summary>
        public override UIntPtr ToUIntPtr()
        {
            return new UIntPtr((uint)this.intValue);
        }
    }

    private sealed partial class Int64Value
    {
        public Int64Value(long value)
        {
            this.longValue = value;
        }
    }

    private sealed partial class SingleValue
    {
        public SingleValue(float value)
        {
            this.singleValue = value;
        }
    }

    private sealed partial class DoubleValue
    {
        public DoubleValue(double value)
        {
            this.doubleValue = value;
        }
        /// <summary>
        /// Every cast runs in a checked context, so a value outside the target's range, or NaN,
        /// throws OverflowException. A fraction is truncated toward zero first, so 5.9 to byte
        /// gives 5. IntPtr goes through long and UIntPtr through ulong before the constructor.
        /// </summary>
        public override object ConvertTo(Type conversionType, bool bIsUnsigned)
        {
            if (conversionType == typeof(IntPtr))
                return new IntPtr(checked((long)this.doubleValue));
            if (conversionType == typeof(UIntPtr))
                return new UIntPtr(checked((ulong)this.doubleValue));
            switch (Type.GetTypeCode(conversionType))
            {
                case TypeCode.SByte:
                    // The checked context covers both casts. An unsigned source must first fit
                    // uint, and that uint must then fit sbyte: 200.0 passes the first step and
                    // fails the second, while -1.0 fails the first.
                    if (bIsUnsigned)
                        return checked((sbyte)(uint)this.doubleValue);
                    else
                        return checked((sbyte)this.doubleValue);
                case TypeCode.Byte:
                    return checked((byte)this.doubleValue);
                case TypeCode.Int16:
                    // The same two-step check as SByte, against short's range.
                    if (bIsUnsigned)
                        return checked((short)(uint)this.doubleValue);
                    else
                        return checked((short)this.doubleValue);
                case TypeCode.UInt16:
                    return checked((ushort)this.doubleValue);
                case TypeCode.Int32:
                    return checked((int)this.doubleValue);
                case TypeCode.UInt32:
                    return checked((uint)this.doubleValue);
                case TypeCode.UInt64:
                    return checked((ulong)this.doubleValue);
            }
            // Reached by any target type the switch does not list.
            throw new ArgumentException();
        }
    }

    /// <summary>
    /// Declares one read per primitive width; where and how a subclass reads is left to it.
    /// </summary>
    private abstract class ValueReader
    {
        public abstract byte ReadByte();
        public abstract double ReadDouble();
        public abstract float ReadSingle();
        public abstract uint ReadUInt32();
        public abstract ulong ReadUInt64();
        public abstract ushort ReadUInt16();
        public abstract char ReadChar();
        public abstract IntPtr ReadIntPtr();
        public abstract UIntPtr ReadUIntPtr();
    }

    private sealed partial class PointerValueReader
    {
        private IntPtr address;

        public PointerValueReader(IntPtr address)
        {
            this.address = address;
        }
    }

    private sealed partial class Chunk
    {
        public Chunk(byte kind, int offset, int length)
        {
            this.kind = kind;
            this.offset = offset;
            this.length = length;
        }
    }
}
