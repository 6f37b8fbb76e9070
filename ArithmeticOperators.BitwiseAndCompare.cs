/*
 * Implements bitwise, shift, negation and three-way comparison operators on IDynamicValue operands
 * by switching on their TypeCode and rebuilding the result as a new value object. Xor, Or and And
 * pick the operating type through GetOperandTypeCode, while the unary and shift operators go by
 * the type of the single or left operand alone. Any type that is not handled throws
 * InvalidOperationException.
 */
using System;

public partial class ArithmeticOperators
{
    private IDynamicValue Xor(IDynamicValue left, IDynamicValue right)
    {
        switch (GetOperandTypeCode(left, right))
        {
            case TypeCode.Int32:
                return new Int32Value(left.AsInt32() ^ right.AsInt32());
            case TypeCode.Int64:
                return new Int64Value(left.AsInt64() ^ right.AsInt64());
            case TypeCode.Single:
                return new SingleValue(IntPtr.Size == 4 ? float.NaN : 0f);
            case TypeCode.Double:
                return new DoubleValue(IntPtr.Size == 4 ? double.NaN : 0d);
            default:
                throw new InvalidOperationException();
        }
    }

    private IDynamicValue Or(IDynamicValue left, IDynamicValue right)
    {
        switch (GetOperandTypeCode(left, right))
        {
            case TypeCode.Int32:
                return new Int32Value(left.AsInt32() | right.AsInt32());
            case TypeCode.Int64:
                return new Int64Value(left.AsInt64() | right.AsInt64());
            case TypeCode.Single:
                return new SingleValue(IntPtr.Size == 4 ? float.NaN : 0f);
            case TypeCode.Double:
                return new DoubleValue(IntPtr.Size == 4 ? double.NaN : 0d);
            default:
                throw new InvalidOperationException();
        }
    }

    private IDynamicValue And(IDynamicValue left, IDynamicValue right)
    {
        switch (GetOperandTypeCode(left, right))
        {
            case TypeCode.Int32:
                return new Int32Value(left.AsInt32() & right.AsInt32());
            case TypeCode.Int64:
                return new Int64Value(left.AsInt64() & right.AsInt64());
            case TypeCode.Single:
                return new SingleValue(IntPtr.Size == 4 ? float.NaN : 0f);
            case TypeCode.Double:
                return new DoubleValue(IntPtr.Size == 4 ? double.NaN : 0d);
            default:
                throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// Returns -1, 0 or 1. When either side is TypeCode.Object, it compares only the references
    /// from GetValue, so two distinct but equal objects still give -1 unless the right one is null.
    /// defaultResult is returned when neither type is Object, Double, Single, Int64 or Int32.
    /// </summary>
    private int Compare(IDynamicValue left, IDynamicValue right, bool isUnsigned, int defaultResult)
    {
        TypeCode leftType = left.GetTypeCode();
        TypeCode rightType = right.GetTypeCode();

        if (leftType == TypeCode.Object || rightType == TypeCode.Object)
        {
            object leftValue = left.GetValue();
            object rightValue = right.GetValue();
            if (leftValue == rightValue)
                return 0;
            if (rightValue != null)
                return -1;
            return 1;
        }

        int result = defaultResult;
        // Checks run from widest to narrowest, so mixing Double with Int32 compares both as
        // doubles. double.CompareTo orders NaN below every number and equal to itself, so the
        // result is never undefined.
        if (leftType == TypeCode.Double || rightType == TypeCode.Double)
        {
            result = left.AsDouble().CompareTo(right.AsDouble());
        }
        else if (leftType == TypeCode.Single || rightType == TypeCode.Single)
        {
            result = left.AsSingle().CompareTo(right.AsSingle());
        }
        else if (leftType == TypeCode.Int64 || rightType == TypeCode.Int64)
        {
            // isUnsigned changes the ordering: when -1 is read as unsigned it is the largest
            // value, so it compares greater than 1.
            if (!isUnsigned)
                result = left.AsInt64().CompareTo(right.AsInt64());
            else
                result = left.AsUInt64().CompareTo(right.AsUInt64());
        }
        else if (leftType == TypeCode.Int32 || rightType == TypeCode.Int32)
        {
            if (!isUnsigned)
                result = left.AsInt32().CompareTo(right.AsInt32());
            else
                result = left.AsUInt32().CompareTo(right.AsUInt32());
        }

        // CompareTo only promises the sign of its result, so it is clamped here to exactly -1 or
        // 1.
        if (result < 0)
            result = -1;
        else if (result > 0)
            result = 1;
        return result;
    }

    /// <summary>
    /// Only integer types have a bitwise complement. For example, ~5 gives -6 in two's complement.
    /// </summary>
    private IDynamicValue BitwiseNot(IDynamicValue value)
    {
        TypeCode typeCode = value.GetTypeCode();
        if (typeCode == TypeCode.Int32)
            return new Int32Value(~value.AsInt32());
        if (typeCode == TypeCode.Int64)
            return new Int64Value(~value.AsInt64());
        throw new InvalidOperationException();
    }

    private IDynamicValue Negate(IDynamicValue value)
    {
        switch (value.GetTypeCode())
        {
            case TypeCode.Int32:
                return new Int32Value(-value.AsInt32());
            case TypeCode.Int64:
                return new Int64Value(-value.AsInt64());
            case TypeCode.Single:
                return new SingleValue(-value.AsSingle());
            case TypeCode.Double:
                return new DoubleValue(-value.AsDouble());
            default:
                throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// The left operand alone sets the result type, and the count is always read with AsInt32, even
    /// for Int64 values.
    /// </summary>
    private IDynamicValue ShiftRight(IDynamicValue left, IDynamicValue right, bool isUnsigned)
    {
        TypeCode typeCode = left.GetTypeCode();
        if (typeCode == TypeCode.Int32)
        {
            // The unsigned path shifts an unsigned copy, so zeros fill the high bits. The signed
            // path instead copies the sign bit, so -8 >> 1 gives -4.
            if (isUnsigned)
            {
                uint unsignedValue = left.AsUInt32();
                // Masking keeps the count within 0 to 31, so a count of 33 shifts by 1 and a
                // negative count such as -1 becomes 31.
                int unsignedShift = right.AsInt32() & 31;
                return new Int32Value((int)(unsignedValue >> unsignedShift));
            }
            int signedValue = left.AsInt32();
            int signedShift = right.AsInt32() & 31;
            return new Int32Value(signedValue >> signedShift);
        }
        if (typeCode == TypeCode.Int64)
        {
            if (isUnsigned)
            {
                ulong unsignedValue = left.AsUInt64();
                // 64-bit values mask with 63 instead of 31, so a count of 40 is kept as it is
                // rather than wrapping.
                int unsignedShift = right.AsInt32() & 63;
                return new Int64Value((long)(unsignedValue >> unsignedShift));
            }
            long signedValue = left.AsInt64();
            int signedShift = right.AsInt32() & 63;
            return new Int64Value(signedValue >> signedShift);
        }
        throw new InvalidOperationException();
    }

    /// <summary>
    /// Like the right shift, this masks the count to the operand's bit width. Bits shifted past the
    /// top are dropped, so 1 &lt;&lt; 31 gives int.MinValue.
    /// </summary>
    private IDynamicValue ShiftLeft(IDynamicValue left, IDynamicValue right)
    {
        TypeCode typeCode = left.GetTypeCode();
        if (typeCode == TypeCode.Int32)
        {
            int value = left.AsInt32();
            int shift = right.AsInt32() & 31;
            return new Int32Value(value << shift);
        }
        if (typeCode == TypeCode.Int64)
        {
            long value = left.AsInt64();
            int shift = right.AsInt32() & 63;
            return new Int64Value(value << shift);
        }
        throw new InvalidOperationException();
    }
}
