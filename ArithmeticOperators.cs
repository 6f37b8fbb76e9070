/*
 * Implements subtraction, multiplication, division and remainder over pairs of IDynamicValue
 * operands. Each method first asks GetOperandTypeCode for a single type code shared by both
 * operands, then switches on it. For the Int32 and Int64 codes, isUnsigned reads both operands as
 * uint or ulong, and the result is stored back in the signed wrapper. For the Single and Double
 * codes, the operands go through Unwrap first when isUnsigned is set. In this file only Subtract
 * accepts the UInt32 and UInt64 codes, which it treats as pointer arithmetic, and any type code a
 * method does not handle ends in InvalidOperationException.
 */
using System;
using System.Reflection;

public partial class ArithmeticOperators
{
    /// <summary>
    /// When checkOverflow is set, integer results are computed in a checked context, so a wrap
    /// throws OverflowException instead of returning a truncated value. Floating paths ignore the
    /// flag.
    /// </summary>
    private unsafe IDynamicValue Subtract(IDynamicValue lhs, IDynamicValue rhs, bool checkOverflow, bool isUnsigned)
    {
        var operandType = GetOperandTypeCode(lhs, rhs);
        switch (operandType)
        {
            case TypeCode.Int32:
                {
                    if (isUnsigned)
                    {
                        var lhsValue = lhs.AsUInt32();
                        var rhsValue = rhs.AsUInt32();

                        // Unsigned example: 1 - 2 unchecked wraps to 0xFFFFFFFF, which is stored
                        // as the int -1. With checkOverflow set, the same operands throw
                        // OverflowException because the true result is below zero.
                        var value = checkOverflow ? checked(lhsValue - rhsValue) : lhsValue - rhsValue;
                        return new Int32Value((int)value);
                    }
                    else
                    {
                        var lhsValue = lhs.AsInt32();
                        var rhsValue = rhs.AsInt32();

                        // Signed example: int.MaxValue - (-1) wraps to int.MinValue unchecked, but
                        // throws when checkOverflow is set.
                        var value = checkOverflow ? checked(lhsValue - rhsValue) : lhsValue - rhsValue;
                        return new Int32Value(value);
                    }
                }
            // In this method the UInt32 code marks pointer arithmetic. The raw operand values are
            // subtracted as 32-bit integers, and the difference becomes the address of a new
            // pointer.
            case TypeCode.UInt32:
                {
                    int offset;
                    if (isUnsigned)
                    {
                        var lhsValue = lhs.AsUInt32();
                        var rhsValue = rhs.AsUInt32();

                        var value = checkOverflow ? checked(lhsValue - rhsValue) : lhsValue - rhsValue;
                        // The unsigned difference is cast back to int so that both branches feed
                        // one offset variable of the same width.
                        offset = (int)value;
                    }
                    else
                    {
                        var lhsValue = lhs.AsInt32();
                        var rhsValue = rhs.AsInt32();

                        offset = checkOverflow ? checked(lhsValue - rhsValue) : lhsValue - rhsValue;
                    }

                    // Whichever operand reports the shared type code is cast to PointerValue. When
                    // lhs matches, lhs is used; otherwise rhs is assumed to be the pointer, and
                    // the cast throws InvalidCastException if it is not one.
                    var pointerValue = lhs.GetTypeCode() != operandType ? (PointerValue)rhs : (PointerValue)lhs;
                    var pointer = new IntPtr(offset).ToPointer();
                    // The result keeps the value type of the pointer operand, so subtraction does
                    // not change the element type the pointer refers to.
                    return new PointerValue(Pointer.Box(pointer, pointerValue.GetValueType()), pointerValue.GetValueType());
                }
            case TypeCode.Int64:
                {
                    if (isUnsigned)
                    {
                        var lhsValue = lhs.AsUInt64();
                        var rhsValue = rhs.AsUInt64();

                        var value = checkOverflow ? checked(lhsValue - rhsValue) : lhsValue - rhsValue;
                        return new Int64Value((long)value);
                    }
                    else
                    {
                        var lhsValue = lhs.AsInt64();
                        var rhsValue = rhs.AsInt64();

                        var value = checkOverflow ? checked(lhsValue - rhsValue) : lhsValue - rhsValue;
                        return new Int64Value(value);
                    }
                }
            // The 64-bit pointer case mirrors the UInt32 one. In a 32-bit process, new
            // IntPtr(long) throws OverflowException if the offset does not fit.
            case TypeCode.UInt64:
                {
                    long offset;
                    if (isUnsigned)
                    {
                        var lhsValue = lhs.AsUInt64();
                        var rhsValue = rhs.AsUInt64();

                        var value = checkOverflow ? checked(lhsValue - rhsValue) : lhsValue - rhsValue;
                        offset = (long)value;
                    }
                    else
                    {
                        var lhsValue = lhs.AsInt64();
                        var rhsValue = rhs.AsInt64();

                        offset = checkOverflow ? checked(lhsValue - rhsValue) : lhsValue - rhsValue;
                    }

                    var pointerValue = lhs.GetTypeCode() != operandType ? (PointerValue)rhs : (PointerValue)lhs;
                    var pointer = new IntPtr(offset).ToPointer();
                    return new PointerValue(Pointer.Box(pointer, pointerValue.GetValueType()), pointerValue.GetValueType());
                }
            case TypeCode.Single:
                {
                    // Floating subtraction never checks for overflow. Results beyond the range of
                    // float become infinity, and isUnsigned only decides whether Unwrap is applied
                    // before conversion.
                    var lhsValue = (isUnsigned ? lhs.Unwrap() : lhs).AsSingle();
                    var rhsValue = (isUnsigned ? rhs.Unwrap() : rhs).AsSingle();

                    var value = lhsValue - rhsValue;
                    return new SingleValue(value);
                }
            case TypeCode.Double:
                {
                    var lhsValue = (isUnsigned ? lhs.Unwrap() : lhs).AsDouble();
                    var rhsValue = (isUnsigned ? rhs.Unwrap() : rhs).AsDouble();

                    var value = lhsValue - rhsValue;
                    return new DoubleValue(value);
                }
        }

        throw new InvalidOperationException();
    }

    /// <summary>
    /// Multiply follows the same dispatch as Subtract but has no pointer cases, so UInt32 and
    /// UInt64 codes reach the final throw.
    /// </summary>
    private IDynamicValue Multiply(IDynamicValue lhs, IDynamicValue rhs, bool checkOverflow, bool isUnsigned)
    {
        var operandType = GetOperandTypeCode(lhs, rhs);
        switch (operandType)
        {
            case TypeCode.Int32:
                {
                    if (isUnsigned)
                    {
                        var lhsValue = lhs.AsUInt32();
                        var rhsValue = rhs.AsUInt32();

                        // The low 32 bits of a product are the same for signed and unsigned reads,
                        // so isUnsigned matters only under checkOverflow. For example, -1 times 2
                        // read as uint is 0xFFFFFFFF * 2, which throws, while the signed product
                        // -2 does not.
                        var value = checkOverflow ? checked(lhsValue * rhsValue) : lhsValue * rhsValue;
                        return new Int32Value((int)value);
                    }
                    else
                    {
                        var lhsValue = lhs.AsInt32();
                        var rhsValue = rhs.AsInt32();

                        var value = checkOverflow ? checked(lhsValue * rhsValue) : lhsValue * rhsValue;
                        return new Int32Value(value);
                    }
                }
            case TypeCode.Int64:
                {
                    if (isUnsigned)
                    {
                        var lhsValue = lhs.AsUInt64();
                        var rhsValue = rhs.AsUInt64();

                        var value = checkOverflow ? checked(lhsValue * rhsValue) : lhsValue * rhsValue;
                        return new Int64Value((long)value);
                    }
                    else
                    {
                        var lhsValue = lhs.AsInt64();
                        var rhsValue = rhs.AsInt64();

                        var value = checkOverflow ? checked(lhsValue * rhsValue) : lhsValue * rhsValue;
                        return new Int64Value(value);
                    }
                }
            case TypeCode.Single:
                {
                    var lhsValue = (isUnsigned ? lhs.Unwrap() : lhs).AsSingle();
                    var rhsValue = (isUnsigned ? rhs.Unwrap() : rhs).AsSingle();

                    var value = lhsValue * rhsValue;
                    return new SingleValue(value);
                }
            case TypeCode.Double:
                {
                    var lhsValue = (isUnsigned ? lhs.Unwrap() : lhs).AsDouble();
                    var rhsValue = (isUnsigned ? rhs.Unwrap() : rhs).AsDouble();

                    var value = lhsValue * rhsValue;
                    return new DoubleValue(value);
                }
        }

        throw new InvalidOperationException();
    }

    /// <summary>
    /// Divide has no overflow flag. Integer division by zero throws DivideByZeroException, and
    /// signed MinValue divided by -1 throws OverflowException.
    /// </summary>
    private IDynamicValue Divide(IDynamicValue lhs, IDynamicValue rhs, bool isUnsigned)
    {
        var operandType = GetOperandTypeCode(lhs, rhs);
        switch (operandType)
        {
            case TypeCode.Int32:
                {
                    if (isUnsigned)
                    {
                        var lhsValue = lhs.AsUInt32();
                        var rhsValue = rhs.AsUInt32();

                        // Reading the operands as unsigned changes the quotient. For example, -1
                        // divided by 2 as uint is 0xFFFFFFFF / 2 = 2147483647, whereas the signed
                        // path gives 0.
                        var value = lhsValue / rhsValue;
                        return new Int32Value((int)value);
                    }
                    else
                    {
                        var lhsValue = lhs.AsInt32();
                        var rhsValue = rhs.AsInt32();

                        // Signed integer division truncates toward zero, so -7 / 2 gives -3, not
                        // -4.
                        var value = lhsValue / rhsValue;
                        return new Int32Value(value);
                    }
                }
            case TypeCode.Int64:
                {
                    if (isUnsigned)
                    {
                        var lhsValue = lhs.AsUInt64();
                        var rhsValue = rhs.AsUInt64();

                        var value = lhsValue / rhsValue;
                        return new Int64Value((long)value);
                    }
                    else
                    {
                        var lhsValue = lhs.AsInt64();
                        var rhsValue = rhs.AsInt64();

                        var value = lhsValue / rhsValue;
                        return new Int64Value(value);
                    }
                }
            case TypeCode.Single:
                {
                    var lhsValue = (isUnsigned ? lhs.Unwrap() : lhs).AsSingle();
                    var rhsValue = (isUnsigned ? rhs.Unwrap() : rhs).AsSingle();

                    // Floating division by zero does not throw. It yields positive or negative
                    // infinity, or NaN when both operands are zero.
                    var value = lhsValue / rhsValue;
                    return new SingleValue(value);
                }
            case TypeCode.Double:
                {
                    var lhsValue = (isUnsigned ? lhs.Unwrap() : lhs).AsDouble();
                    var rhsValue = (isUnsigned ? rhs.Unwrap() : rhs).AsDouble();

                    var value = lhsValue / rhsValue;
                    return new DoubleValue(value);
                }
        }

        throw new InvalidOperationException();
    }

    private IDynamicValue Remainder(IDynamicValue lhs, IDynamicValue rhs, bool isUnsigned)
    {
        // Only integer types are supported; floating or pointer operands throw
        // InvalidOperationException.
        var operandType = GetOperandTypeCode(lhs, rhs);
        switch (operandType)
        {
            case TypeCode.Int32:
                {
                    if (isUnsigned)
                    {
                        var lhsValue = lhs.AsUInt32();
                        var rhsValue = rhs.AsUInt32();

                        // Unsigned example: -7 read as uint is 4294967289, and 4294967289 % 3 is
                        // 0, whereas the signed path gives -1.
                        uint value = lhsValue % rhsValue;
                        return new Int32Value((int)value);
                    }
                    else
                    {
                        var lhsValue = lhs.AsInt32();
                        var rhsValue = rhs.AsInt32();

                        // The signed remainder takes the sign of the dividend, so -7 % 3 is -1 and
                        // 7 % -3 is 1. A zero divisor throws DivideByZeroException.
                        int value = lhsValue % rhsValue;
                        return new Int32Value(value);
                    }
                }
            case TypeCode.Int64:
                {
                    if (isUnsigned)
                    {
                        var lhsValue = lhs.AsUInt64();
                        var rhsValue = rhs.AsUInt64();

                        var value = lhsValue % rhsValue;
                        return new Int64Value((long)value);
                    }
                    else
                    {
                        var lhsValue = lhs.AsInt64();
                        var rhsValue = rhs.AsInt64();

                        var value = lhsValue % rhsValue;
                        return new Int64Value(value);
                    }
                }
        }

        // Reached for any type code without a case above, including Single, Double and the pointer
        // codes.
        throw new InvalidOperationException();
    }
}
