/*
 * Computes the results of bitwise, shift, negation and comparison operators on one or two
 * BoxedValue operands, returning a new boxed value of the matching width. Each fold method picks a
 * branch from a type code, reads the operands through the matching To* conversion, and throws
 * InvalidOperationException for type codes it does not handle. CompareOperands instead reduces its
 * operands to -1, 0 or 1.
 */
using System;

public partial class ArithmeticOperators
{
    private BoxedValue FoldBitwiseOr(BoxedValue left, BoxedValue right)
    {
        switch (GetOperandTypeCode(left, right))
        {
            case TypeCode.Int32:
                return new Int32Value(left.ToInt32() | right.ToInt32());
            case TypeCode.Int64:
                return new Int64Value(left.ToInt64() | right.ToInt64());
            case TypeCode.Single:
                // Float operands are not combined bit by bit: the result ignores both values and
                // is NaN in a 32-bit process (IntPtr.Size of 4) and zero otherwise.
                return new SingleValue(IntPtr.Size == 4 ? float.NaN : 0f);
            case TypeCode.Double:
                return new DoubleValue(IntPtr.Size == 4 ? double.NaN : 0d);
            default:
                throw new InvalidOperationException();
        }
    }

    private BoxedValue FoldBitwiseAnd(BoxedValue left, BoxedValue right)
    {
        switch (GetOperandTypeCode(left, right))
        {
            case TypeCode.Int32:
                return new Int32Value(left.ToInt32() & right.ToInt32());
            case TypeCode.Int64:
                return new Int64Value(left.ToInt64() & right.ToInt64());
            case TypeCode.Single:
                return new SingleValue(IntPtr.Size == 4 ? float.NaN : 0f);
            case TypeCode.Double:
                return new DoubleValue(IntPtr.Size == 4 ? double.NaN : 0d);
            default:
                throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// The fallback is used only when no operand is Object, Double, Single, Int64 or Int32, and
    /// even then only its sign is returned, so a fallback of 5 yields 1.
    /// </summary>
    private int CompareOperands(BoxedValue left, BoxedValue right, bool isUnsigned, int fallback)
    {
        TypeCode leftType = left.GetTypeCode();
        TypeCode rightType = right.GetTypeCode();
        int result = fallback;

        // Only reference equality counts here. Identical references or two nulls give 0; otherwise
        // a non-null right gives -1 and a null right gives 1, so two distinct objects always
        // compare as less.
        if (leftType == TypeCode.Object || rightType == TypeCode.Object)
        {
            object leftObject = left.ToObject();
            object rightObject = right.ToObject();
            if (leftObject == rightObject)
            {
                return 0;
            }
            return rightObject != null ? -1 : 1;
        }

        // The widest type present decides the comparison, checked in the order Double, Single,
        // Int64, Int32. Double's CompareTo ranks NaN below every number and equal to NaN.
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
            // With isUnsigned set, the comparison goes through ToUInt64 or ToUInt32 instead of the
            // signed readers.
            result = isUnsigned
                ? left.ToUInt64().CompareTo(right.ToUInt64())
                : left.ToInt64().CompareTo(right.ToInt64());
        }
        else if (leftType == TypeCode.Int32 || rightType == TypeCode.Int32)
        {
            result = isUnsigned
                ? left.ToUInt32().CompareTo(right.ToUInt32())
                : left.ToInt32().CompareTo(right.ToInt32());
        }

        if (result < 0)
        {
            return -1;
        }
        if (result > 0)
        {
            return 1;
        }
        return result;
    }

    private BoxedValue FoldBitwiseNot(BoxedValue value)
    {
        TypeCode typeCode = value.GetTypeCode();
        if (typeCode == TypeCode.Int32)
        {
            // Two's-complement complement, so ~5 gives -6.
            return new Int32Value(~value.ToInt32());
        }
        if (typeCode == TypeCode.Int64)
        {
            return new Int64Value(~value.ToInt64());
        }
        // Single and Double are rejected here, unlike the binary bitwise folds, which return a
        // float result.
        throw new InvalidOperationException();
    }

    private BoxedValue FoldNegate(BoxedValue value)
    {
        // Negation keeps the operand's own type code rather than a shared type from
        // GetOperandTypeCode.
        switch (value.GetTypeCode())
        {
            case TypeCode.Int32:
                return new Int32Value(-value.ToInt32());
            case TypeCode.Int64:
                return new Int64Value(-value.ToInt64());
            case TypeCode.Single:
                return new SingleValue(-value.ToSingle());
            case TypeCode.Double:
                return new DoubleValue(-value.ToDouble());
            default:
                throw new InvalidOperationException();
        }
    }

    private BoxedValue FoldShiftRight(BoxedValue value, BoxedValue shift, bool isUnsigned)
    {
        TypeCode typeCode = value.GetTypeCode();
        if (typeCode == TypeCode.Int32)
        {
            if (isUnsigned)
            {
                uint unsignedValue = value.ToUInt32();
                // The count is masked to five bits, so a shift of 33 acts as 1. The unsigned path
                // fills with zeros: bits 0xFFFFFFF8 shifted by 1 become 0x7FFFFFFC, while the
                // signed path turns -8 into -4.
                return new Int32Value((int)(unsignedValue >> (shift.ToInt32() & 31)));
            }
            int signedValue = value.ToInt32();
            return new Int32Value(signedValue >> (shift.ToInt32() & 31));
        }
        if (typeCode == TypeCode.Int64)
        {
            if (isUnsigned)
            {
                ulong unsignedValue = value.ToUInt64();
                // For 64-bit values the mask is 63, so a shift of 64 leaves the value unchanged.
                return new Int64Value((long)(unsignedValue >> (shift.ToInt32() & 63)));
            }
            long signedValue = value.ToInt64();
            return new Int64Value(signedValue >> (shift.ToInt32() & 63));
        }
        throw new InvalidOperationException();
    }

    private BoxedValue FoldShiftLeft(BoxedValue value, BoxedValue shift)
    {
        TypeCode typeCode = value.GetTypeCode();
        if (typeCode == TypeCode.Int32)
        {
            int intValue = value.ToInt32();
            // Bits shifted past the top are dropped, so 0x40000000 shifted left by 1 gives
            // int.MinValue.
            return new Int32Value(intValue << (shift.ToInt32() & 31));
        }
        if (typeCode == TypeCode.Int64)
        {
            long longValue = value.ToInt64();
            return new Int64Value(longValue << (shift.ToInt32() & 63));
        }
        throw new InvalidOperationException();
    }
}
