/*
 * Emulates single IL instructions on boxed CLR values. Execute reads checked and unsigned
 * behaviour from the opcode's name, wraps each stack operand into an IDynamicValue with Wrap, and
 * then either hands the operands to an operator method such as Subtract or Compare, narrows or
 * widens them through ReadAs, or builds an accessor for an address. Loads and stores go through
 * the address helper, which turns a plain number into a PointerAccessor at that address. Converted
 * results pass back through Wrap, so they take the IL stack's widened form: a byte comes back as
 * an Int32Value.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

public partial class ArithmeticOperators
{
    /// <summary>
    /// Applies one IL instruction and returns the value it leaves on the stack, or null for a
    /// store. The operands are the inline operand first where the instruction has one (a
    /// FieldInfo, MethodBase or Type), then the stack values in push order.
    /// </summary>
    public IDynamicValue Execute(OpCode opCode, params object[] operands)
    {
        var name = opCode.Name;
        // conv.ovf.u1.un sets both flags, sub.ovf only checkOverflow, and div.un and conv.r.un
        // only isUnsigned.
        var checkOverflow = name.Contains(".ovf");
        var isUnsigned = name.EndsWith(".un");
        // Skips the inline operand when there is one: for ldelema, operands is (element Type,
        // array, index), so stack(1) is operands[2].
        var first = opCode.OperandType == OperandType.InlineNone ? 0 : 1;
        // Wraps afresh on each call. Raw operands, such as an array or the object that owns a
        // field, are read from operands directly, because Wrap has no case for them and throws.
        Func<int, IDynamicValue> stack = index => Wrap(operands[first + index]);
        // Accessors are addresses as they are; a native int or pointer reads memory at its value.
        Func<IDynamicValue, Type, IDynamicValue> address = (value, type) =>
            value is AccessorBase ? value : new PointerAccessor(value.AsNativeInt(), type ?? value.GetValueType());
        // The text after the first dot, which ReadAs matches: ldind.i4 gives i4, conv.u gives u
        // and stind.ref gives ref. Only the cases whose names contain a single dot use it.
        var suffix = name.Substring(name.IndexOf('.') + 1);
        switch (name)
        {
            case "sub": case "sub.ovf": case "sub.ovf.un":
                return Subtract(stack(0), stack(1), checkOverflow, isUnsigned);
            case "mul": case "mul.ovf": case "mul.ovf.un":
                return Multiply(stack(0), stack(1), checkOverflow, isUnsigned);
            case "div": case "div.un":
                return Divide(stack(0), stack(1), isUnsigned);
            case "rem": case "rem.un":
                return Remainder(stack(0), stack(1), isUnsigned);
            case "and":
                return And(stack(0), stack(1));
            case "or":
                return Or(stack(0), stack(1));
            case "xor":
                return Xor(stack(0), stack(1));
            case "not":
                return BitwiseNot(stack(0));
            case "neg":
                return Negate(stack(0));
            case "shl":
                return ShiftLeft(stack(0), stack(1));
            case "shr": case "shr.un":
                return ShiftRight(stack(0), stack(1), isUnsigned);
            // Operands of no comparable type leave defaultResult, which each test answers with 0.
            case "ceq":
                // Worked through: ceq's default 1 fails 1 == 0, while cgt's and clt's default 0
                // fails both 0 > 0 and 0 < 0.
                return new Int32Value(Compare(stack(0), stack(1), isUnsigned, 1) == 0 ? 1 : 0);
            case "cgt": case "cgt.un":
                return new Int32Value(Compare(stack(0), stack(1), isUnsigned, 0) > 0 ? 1 : 0);
            case "clt": case "clt.un":
                return new Int32Value(Compare(stack(0), stack(1), isUnsigned, 0) < 0 ? 1 : 0);
            // These narrow through ReadAs, then Wrap widens the result back. conv.i1 on 200 reads
            // (sbyte)-56 and pushes Int32Value(-56). conv.u4 on uint.MaxValue, held as
            // Int32Value(-1), reads 4294967295u, which Wrap turns back into -1.
            case "conv.i1": case "conv.u1": case "conv.i2": case "conv.u2": case "conv.i4": case "conv.u4":
            case "conv.i8": case "conv.u8": case "conv.r4": case "conv.r8": case "conv.i": case "conv.u":
                return Wrap(ReadAs(stack(0), suffix));
            // The checked forms leave the range check to the value's own ConvertTo, passing
            // isUnsigned for the .un forms.
            case "conv.ovf.i1": case "conv.ovf.i1.un":
                return Wrap(stack(0).ConvertTo(typeof(sbyte), isUnsigned));
            case "conv.ovf.u1": case "conv.ovf.u1.un":
                return Wrap(stack(0).ConvertTo(typeof(byte), isUnsigned));
            case "conv.ovf.i2": case "conv.ovf.i2.un":
                return Wrap(stack(0).ConvertTo(typeof(short), isUnsigned));
            case "conv.ovf.u2": case "conv.ovf.u2.un":
                return Wrap(stack(0).ConvertTo(typeof(ushort), isUnsigned));
            case "conv.ovf.i4": case "conv.ovf.i4.un":
                return Wrap(stack(0).ConvertTo(typeof(int), isUnsigned));
            case "conv.ovf.u4": case "conv.ovf.u4.un":
                return Wrap(stack(0).ConvertTo(typeof(uint), isUnsigned));
            case "conv.ovf.i8": case "conv.ovf.i8.un":
                return Wrap(stack(0).ConvertTo(typeof(long), isUnsigned));
            case "conv.ovf.u8": case "conv.ovf.u8.un":
                return Wrap(stack(0).ConvertTo(typeof(ulong), isUnsigned));
            case "conv.ovf.i": case "conv.ovf.i.un":
                return Wrap(stack(0).ConvertTo(typeof(IntPtr), isUnsigned));
            case "conv.ovf.u": case "conv.ovf.u.un":
                return Wrap(stack(0).ConvertTo(typeof(UIntPtr), isUnsigned));
            case "conv.r.un":
                return Wrap(stack(0).ConvertTo(typeof(double), true));
            // The inline operand is the FieldInfo; the owning object is passed unwrapped.
            case "ldflda":
                return new FieldAccessor((FieldInfo)operands[0], operands[1]);
            case "ldsflda":
                return new FieldAccessor((FieldInfo)operands[0], null);
            case "ldelema":
                return new ArrayElementAccessor((Array)operands[1], stack(1).AsInt32());
            case "ldftn":
                return new MethodBaseAccessor((MethodBase)operands[0]);
            case "ldind.i1": case "ldind.u1": case "ldind.i2": case "ldind.u2": case "ldind.i4": case "ldind.u4":
            case "ldind.i8": case "ldind.r4": case "ldind.r8": case "ldind.i": case "ldind.ref":
                // A null type lets a plain number become a PointerAccessor typed by that number's
                // own GetValueType.
                return Wrap(ReadAs(address(stack(0), null), suffix));
            case "stind.i1": case "stind.i2": case "stind.i4": case "stind.i8":
            case "stind.r4": case "stind.r8": case "stind.i": case "stind.ref":
                // The value is narrowed to the instruction's width with ReadAs before it is
                // stored, so stind.i2 with -2 hands SetValue a boxed short -2. Null is returned
                // because a store pushes nothing.
                address(stack(0), null).SetValue(ReadAs(stack(1), suffix));
                return null;
            case "ldobj":
                // The inline Type, not the stack value's own type, gives the type of a
                // PointerAccessor built from a plain number.
                return Wrap(address(stack(0), (Type)operands[0]).GetValue());
            case "stobj":
                // Stores the source's GetValue as it is, with no ReadAs narrowing as in stind.
                address(stack(0), (Type)operands[0]).SetValue(stack(1).GetValue());
                return null;
        }

        // Any name the switch does not list, add among them, ends here.
        throw new InvalidOperationException();
    }

    /// <summary>
    /// Reads a value through its As* member of the type that an instruction's suffix names (i1,
    /// u1, ..., r8, i, u), boxed as that type; ref reads GetValue.
    /// </summary>
    private object ReadAs(IDynamicValue value, string suffix)
    {
        // The boxed type chosen here decides Wrap's case afterwards: u2 returns a ushort, which
        // Wrap widens to an Int32Value.
        switch (suffix)
        {
            case "i1": return value.AsSByte();
            case "u1": return value.AsByte();
            case "i2": return value.AsInt16();
            case "u2": return value.AsUInt16();
            case "i4": return value.AsInt32();
            case "u4": return value.AsUInt32();
            case "i8": return value.AsInt64();
            case "u8": return value.AsUInt64();
            case "r4": return value.AsSingle();
            case "r8": return value.AsDouble();
            case "i": return value.AsNativeInt();
            case "u": return value.AsNativeUInt();
            // ref, or any suffix not listed, reads the value as it is.
            default: return value.GetValue();
        }
    }

    /// <summary>
    /// Holds a CLR object the way the IL stack holds it; a value that is already an IDynamicValue
    /// is taken as it is.
    /// </summary>
    private IDynamicValue Wrap(object value)
    {
        switch (value)
        {
            // Checked first, so an operand that is already wrapped, such as an accessor from an
            // earlier Execute, comes back as the same instance.
            case IDynamicValue dynamicValue:
                return dynamicValue;
            // Convert.ToInt32 maps true to 1 and a char to its code, widening every small type as
            // the IL stack does.
            case bool _: case char _: case sbyte _: case byte _: case short _: case ushort _: case int _:
                return new Int32Value(Convert.ToInt32(value));
            // An unchecked reinterpretation: uint.MaxValue becomes -1, and a ulong above
            // long.MaxValue becomes negative in the same way below.
            case uint uintValue:
                return new Int32Value((int)uintValue);
            case long longValue:
                return new Int64Value(longValue);
            case ulong ulongValue:
                return new Int64Value((long)ulongValue);
            case float floatValue:
                return new SingleValue(floatValue);
            case double doubleValue:
                return new DoubleValue(doubleValue);
            case IntPtr intPtr:
                return new NativeIntAccessor(intPtr);
            case UIntPtr uintPtr:
                return new NativeUIntAccessor(uintPtr);
            case Enum enumValue:
                return new EnumAccessor(enumValue);
            // GetValueType reports void* whatever pointer type was boxed, byte* included.
            case Pointer pointer:
                return new PointerValue(pointer, typeof(void*));
            case MethodBase method:
                return new MethodBaseAccessor(method);
        }
        // Reached by null, strings, arrays and any other object that matches no case.
        throw new InvalidOperationException();
    }
}
