using System;

public partial class ArithmeticOperators
{
    private IDynamicValue Xor(IDynamicValue left, IDynamicValue right)
    {
        switch (bi(left, right))
        {
            case TypeCode.Int32:
                return new Int32Value(left.F7A0C531() ^ right.F7A0C531());
            case TypeCode.Int64:
                return new Int64Value(left.C076FD00() ^ right.C076FD00());
            case TypeCode.Single:
                // Float operands never combine bitwise: a 32-bit process gets NaN and a 64-bit
                // process gets 0, so results differ by process bitness.
                return new FloatValue(IntPtr.Size == 4 ? float.NaN : 0f);
            case TypeCode.Double:
                return new DoubleValue(IntPtr.Size == 4 ? double.NaN : 0d);
            default:
                throw new InvalidOperationException();
        }
    }

    private IDynamicValue Or(IDynamicValue left, IDynamicValue right)
    {
        switch (bi(left, right))
        {
            case TypeCode.Int32:
                return new Int32Value(left.F7A0C531() | right.F7A0C531());
            case TypeCode.Int64:
                return new Int64Value(left.C076FD00() | right.C076FD00());
            case TypeCode.Single:
                // Same bitness rule as Xor: NaN when pointers are 4 bytes, otherwise 0.
                return new FloatValue(IntPtr.Size == 4 ? float.NaN : 0f);
            case TypeCode.Double:
                return new DoubleValue(IntPtr.Size == 4 ? double.NaN : 0d);
            default:
                throw new InvalidOperationException();
        }
    }

    private IDynamicValue And(IDynamicValue left, IDynamicValue right)
    {
        switch (bi(left, right))
        {
            case TypeCode.Int32:
                return new Int32Value(left.F7A0C531() & right.F7A0C531());
            case TypeCode.Int64:
                return new Int64Value(left.C076FD00() & right.C076FD00());
            case TypeCode.Single:
                // Same bitness rule as Xor: NaN when pointers are 4 bytes, otherwise 0.
                return new FloatValue(IntPtr.Size == 4 ? float.NaN : 0f);
            case TypeCode.Double:
                return new DoubleValue(IntPtr.Size == 4 ? double.NaN : 0d);
            default:
                throw new InvalidOperationException();
        }
    }

    private int Compare(IDynamicValue left, IDynamicValue right, bool isUnsigned, int defaultResult)
    {
        TypeCode leftType = left.__n39b2c6b310321ba8f0a39d85();
        TypeCode rightType = right.__n39b2c6b310321ba8f0a39d85();

        // If either side is an object, the two objects are compared by reference. Any non-null
        // right value yields -1 whatever the left holds, and only a null right with a non-null
        // left yields 1.
        if (leftType == TypeCode.Object || rightType == TypeCode.Object)
        {
            object leftValue = left.__n6a0b7410c43bfe877eb0a382();
            object rightValue = right.__n6a0b7410c43bfe877eb0a382();
            if (leftValue == rightValue)
                return 0;
            if (rightValue != null)
                return -1;
            return 1;
        }

        // defaultResult survives only when neither operand is a double, single, Int64 or Int32.
        int result = defaultResult;
        // The widest type present decides the comparison: double, then single, then Int64, then
        // Int32.
        if (leftType == TypeCode.Double || rightType == TypeCode.Double)
        {
            result = left.__n40a5dc348de082b655039c7d().CompareTo(right.__n40a5dc348de082b655039c7d());
        }
        else if (leftType == TypeCode.Single || rightType == TypeCode.Single)
        {
            result = left.AF5F0AE8().CompareTo(right.AF5F0AE8());
        }
        else if (leftType == TypeCode.Int64 || rightType == TypeCode.Int64)
        {
            // With isUnsigned, -1 reads as the maximum unsigned value, so it ranks above 1 instead
            // of below.
            if (!isUnsigned)
                result = left.C076FD00().CompareTo(right.C076FD00());
            else
                result = left.__nc69c4fa1e6a8d667a59baecc().CompareTo(right.__nc69c4fa1e6a8d667a59baecc());
        }
        else if (leftType == TypeCode.Int32 || rightType == TypeCode.Int32)
        {
            if (!isUnsigned)
                result = left.F7A0C531().CompareTo(right.F7A0C531());
            else
                result = left.__nb718e0f2aca3da34bdd6b55e().CompareTo(right.__nb718e0f2aca3da34bdd6b55e());
        }

        // Clamps to -1, 0 or 1 so callers can test exact values rather than only the sign.
        if (result < 0)
            result = -1;
        else if (result > 0)
            result = 1;
        return result;
    }

    private IDynamicValue BitwiseNot(IDynamicValue value)
    {
        TypeCode typeCode = value.__n39b2c6b310321ba8f0a39d85();
        if (typeCode == TypeCode.Int32)
            return new Int32Value(~value.F7A0C531());
        if (typeCode == TypeCode.Int64)
            return new Int64Value(~value.C076FD00());
        throw new InvalidOperationException();
    }

    private IDynamicValue Negate(IDynamicValue value)
    {
        switch (value.__n39b2c6b310321ba8f0a39d85())
        {
            case TypeCode.Int32:
                // int.MinValue negates to itself in the default unchecked context; the same
                // applies to long.MinValue.
                return new Int32Value(-value.F7A0C531());
            case TypeCode.Int64:
                return new Int64Value(-value.C076FD00());
            case TypeCode.Single:
                return new FloatValue(-value.AF5F0AE8());
            case TypeCode.Double:
                return new DoubleValue(-value.__n40a5dc348de082b655039c7d());
            default:
                throw new InvalidOperationException();
        }
    }

    private IDynamicValue ShiftRight(IDynamicValue left, IDynamicValue right, bool isUnsigned)
    {
        TypeCode typeCode = left.__n39b2c6b310321ba8f0a39d85();
        if (typeCode == TypeCode.Int32)
        {
            // The unsigned path shifts in zeros from the top, so -8 >> 1 gives 0x7FFFFFFC instead
            // of -4.
            if (isUnsigned)
            {
                uint unsignedValue = left.__nb718e0f2aca3da34bdd6b55e();
                // Only the low 5 bits of the count are used, so a count of 33 shifts by 1 and -1
                // shifts by 31.
                int unsignedShift = right.F7A0C531() & 31;
                return new Int32Value((int)(unsignedValue >> unsignedShift));
            }
            int signedValue = left.F7A0C531();
            int signedShift = right.F7A0C531() & 31;
            return new Int32Value(signedValue >> signedShift);
        }
        if (typeCode == TypeCode.Int64)
        {
            if (isUnsigned)
            {
                ulong unsignedValue = left.__nc69c4fa1e6a8d667a59baecc();
                // For 64-bit values only the low 6 bits of the count are used, so 65 shifts by 1.
                // The count is always read as a 32-bit value.
                int unsignedShift = right.F7A0C531() & 63;
                return new Int64Value((long)(unsignedValue >> unsignedShift));
            }
            long signedValue = left.C076FD00();
            int signedShift = right.F7A0C531() & 63;
            return new Int64Value(signedValue >> signedShift);
        }
        throw new InvalidOperationException();
    }

    private IDynamicValue ShiftLeft(IDynamicValue left, IDynamicValue right)
    {
        TypeCode typeCode = left.__n39b2c6b310321ba8f0a39d85();
        if (typeCode == TypeCode.Int32)
        {
            int value = left.F7A0C531();
            // Bits shifted past bit 31 are lost and the sign can flip: 1 << 31 is int.MinValue.
            int shift = right.F7A0C531() & 31;
            return new Int32Value(value << shift);
        }
        if (typeCode == TypeCode.Int64)
        {
            long value = left.C076FD00();
            // The count is masked to 0..63, so 64 leaves the value unchanged.
            int shift = right.F7A0C531() & 63;
            return new Int64Value(value << shift);
        }
        throw new InvalidOperationException();
    }
}
