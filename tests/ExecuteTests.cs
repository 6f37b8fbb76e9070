/*
 * xUnit tests that drive ArithmeticOperators.Execute with boxed operands and check the values it
 * pushes. They cover checked and unsigned arithmetic, bitwise operations, shift counts,
 * comparisons, conversions, and loads and stores through field, array, native-int and unmanaged
 * addresses. Run unwraps results with GetValue, so stores, which return null, are issued through
 * Execute directly. Unmanaged memory comes from Marshal.AllocHGlobal and is freed in finally
 * blocks. Some expectations depend on IntPtr.Size.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using Xunit;

public class ExecuteTests
{
    public struct Point
    {
        public int X;
        public int Y;
    }

    /// <summary>
    /// MemoryThroughANativeInt copies this into 8 bytes and expects X in the low four and Y in the
    /// high four.
    /// </summary>
    public static Point Origin = new Point { X = 3, Y = 4 };

    /// <summary>
    /// Stays null; its address is the operand compared against a method in the ordering test.
    /// </summary>
    public static object Nothing;

    public int Field;

    private readonly ArithmeticOperators operators = new ArithmeticOperators();

    private object Run(OpCode opCode, params object[] operands)
    {
        return this.operators.Execute(opCode, operands).GetValue();
    }

    [Fact]
    public void ArithmeticWithOverflowAndUnsignedForms()
    {
        Assert.Equal(2, this.Run(OpCodes.Sub, 7, 5));
        Assert.Throws<OverflowException>(() => this.Run(OpCodes.Sub_Ovf, int.MinValue, 1));
        // 65536 * 65536 is 2^32, one past uint's range.
        Assert.Throws<OverflowException>(() => this.Run(OpCodes.Mul_Ovf_Un, 65536, 65536));
        Assert.Equal(2.5, this.Run(OpCodes.Mul, 1.25, 2));
        // -1 read as unsigned is 4294967295, and halved it gives 2147483647.
        Assert.Equal(int.MaxValue, this.Run(OpCodes.Div_Un, -1, 2));
        // The remainder takes the dividend's sign: -7 = -2 * 3 - 1.
        Assert.Equal(-1, this.Run(OpCodes.Rem, -7, 3));
        // Read as unsigned, -1L is 2^64 - 1, which is odd.
        Assert.Equal(1L, this.Run(OpCodes.Rem_Un, -1L, 2L));
    }

    [Fact]
    public unsafe void PointerSubtractionGivesAPointer()
    {
        var memory = Marshal.AllocHGlobal(8);
        try
        {
            // The result is typed void* although a byte* was boxed, and its address is 4 bytes
            // lower.
            var result = this.operators.Execute(OpCodes.Sub, Pointer.Box((void*)memory, typeof(byte*)), 4);
            Assert.Equal(typeof(void*), result.GetValueType());
            Assert.Equal(memory - 4, new IntPtr(Pointer.Unbox(result.GetValue())));
        }
        finally
        {
            Marshal.FreeHGlobal(memory);
        }
    }

    [Fact]
    public void BitwiseAndOrXorNot()
    {
        Assert.Equal(8, this.Run(OpCodes.And, 12, 10));
        Assert.Equal(14, this.Run(OpCodes.Or, 12, 10));
        Assert.Equal(6, this.Run(OpCodes.Xor, 12, 10));
        Assert.Equal(-1, this.Run(OpCodes.Not, 0));
        Assert.Equal(0x30L, this.Run(OpCodes.And, 0xF0L, 0x3C));
    }

    [Fact]
    public void ShiftsMaskTheCount()
    {
        // The count is masked to the operand width: 33 & 31 is 1, so 1 << 1 = 2, and for a long 64
        // & 63 is 0.
        Assert.Equal(2, this.Run(OpCodes.Shl, 1, 33));
        Assert.Equal(1L, this.Run(OpCodes.Shl, 1L, 64));
        Assert.Equal(-4, this.Run(OpCodes.Shr, -8, 1));
        // -8 is 0xFFFFFFF8; shifted as unsigned it loses the sign and gives 0x7FFFFFFC.
        Assert.Equal(0x7FFFFFFC, this.Run(OpCodes.Shr_Un, -8, 1));
    }

    [Fact]
    public void Negation()
    {
        Assert.Equal(-5, this.Run(OpCodes.Neg, 5));
        // Negating int.MinValue wraps back to itself.
        Assert.Equal(int.MinValue, this.Run(OpCodes.Neg, int.MinValue));
        Assert.Equal(-1.5f, this.Run(OpCodes.Neg, 1.5f));
    }

    [Fact]
    public unsafe void ComparisonsByWidestTypeAndObjectsByReference()
    {
        // Int32 against Double compares as Double. -1 against 1 is below when signed but above
        // when unsigned, where -1 is 4294967295.
        Assert.Equal(1, this.Run(OpCodes.Clt, 1, 1.5));
        Assert.Equal(1, this.Run(OpCodes.Ceq, 2L, 2));
        Assert.Equal(0, this.Run(OpCodes.Cgt, -1, 1));
        Assert.Equal(1, this.Run(OpCodes.Cgt_Un, -1, 1));
        Assert.Equal(1, this.Run(OpCodes.Clt_Un, 1L, -1L));

        var method = this.operators.Execute(OpCodes.Ldftn, typeof(ExecuteTests).GetMethod(nameof(Negation)));
        var nothing = this.operators.Execute(OpCodes.Ldsflda, typeof(ExecuteTests).GetField(nameof(Nothing)));
        Assert.Equal(1, this.Run(OpCodes.Ceq, method, method));
        Assert.Equal(1, this.Run(OpCodes.Cgt_Un, method, nothing));

        // Pointers are of no comparable type: every test answers 0.
        var pointer = Pointer.Box((void*)8, typeof(void*));
        Assert.Equal(0, this.Run(OpCodes.Ceq, pointer, pointer));
        Assert.Equal(0, this.Run(OpCodes.Clt, pointer, pointer));
    }

    [Fact]
    public void CheckedConversions()
    {
        Assert.Equal(200, this.Run(OpCodes.Conv_Ovf_U1, 200));
        // 300 exceeds byte's 255; in the .un form below, -1 is 4294967295, beyond int.MaxValue.
        Assert.Throws<OverflowException>(() => this.Run(OpCodes.Conv_Ovf_U1, 300));
        Assert.Throws<OverflowException>(() => this.Run(OpCodes.Conv_Ovf_I4_Un, -1));
        Assert.Equal(-1L, this.Run(OpCodes.Conv_Ovf_I8, -1));
        // -1 read as unsigned converts to 4294967295.0.
        Assert.Equal(4294967295.0, this.Run(OpCodes.Conv_R_Un, -1));
    }

    [Fact]
    public void PlainConversionsNarrowAndWiden()
    {
        Assert.Equal(-56, this.Run(OpCodes.Conv_I1, 200));
        Assert.Equal(65535, this.Run(OpCodes.Conv_U2, -1));
        Assert.Equal(-1, this.Run(OpCodes.Conv_U4, uint.MaxValue));
        // 5.9 truncates toward zero to 5.
        Assert.Equal(5L, this.Run(OpCodes.Conv_I8, 5.9));
        Assert.Equal(3f, this.Run(OpCodes.Conv_R4, 3));
        Assert.Equal(new IntPtr(-2), this.Run(OpCodes.Conv_I, -2));
    }

    [Fact]
    public void EnumAndNativeIntOperands()
    {
        // Wednesday is 3 in DayOfWeek, so 3 - 1 = 2.
        Assert.Equal(2, this.Run(OpCodes.Sub, DayOfWeek.Wednesday, 1));
        Assert.Equal(42L, this.operators.Execute(OpCodes.Mul, new IntPtr(6), 7).AsInt64());
        Assert.Equal(4L, this.operators.Execute(OpCodes.Shr_Un, new UIntPtr(16), 2).AsInt64());
    }

    [Fact]
    public void FieldThroughAReference()
    {
        var field = this.operators.Execute(OpCodes.Ldflda, typeof(ExecuteTests).GetField(nameof(this.Field)), this);
        // Because the accessor targets this instance, the write lands in this.Field.
        Assert.Null(this.operators.Execute(OpCodes.Stind_I4, field, 42));
        Assert.Equal(42, this.Field);
        Assert.Equal(42, this.Run(OpCodes.Ldind_I4, field));
        this.operators.Execute(OpCodes.Stobj, typeof(int), field, 7);
        Assert.Equal(7, this.Run(OpCodes.Ldobj, typeof(int), field));
    }

    [Fact]
    public void ArrayElementAndItsAddress()
    {
        var numbers = new[] { 10, 20, 30 };
        var element = this.operators.Execute(OpCodes.Ldelema, typeof(int), numbers, 1);
        this.operators.Execute(OpCodes.Stind_I4, element, 25);
        Assert.Equal(25, numbers[1]);
        Assert.Equal(25, this.Run(OpCodes.Ldind_I4, element));
        // conv.u turns the element accessor into a native address, and ldind.i4 reads the same
        // element through it.
        var address = this.operators.Execute(OpCodes.Conv_U, element);
        Assert.Equal(25, this.Run(OpCodes.Ldind_I4, address));
    }

    [Fact]
    public void MemoryThroughANativeInt()
    {
        var memory = Marshal.AllocHGlobal(8);
        try
        {
            // -2 stored in two bytes is 0xFFFE, which reads back unsigned as 65534.
            this.operators.Execute(OpCodes.Stind_I2, memory, -2);
            Assert.Equal(65534, this.Run(OpCodes.Ldind_U2, memory));
            // The 8-byte double fills the whole allocation.
            this.operators.Execute(OpCodes.Stind_R8, memory, 2.5);
            Assert.Equal(2.5, this.Run(OpCodes.Ldind_R8, memory));

            var origin = this.operators.Execute(OpCodes.Ldsflda, typeof(ExecuteTests).GetField(nameof(Origin)));
            this.operators.Execute(OpCodes.Stobj, typeof(Point), memory, origin);
            Assert.Equal(3, this.Run(OpCodes.Ldind_I4, memory));
            // Reads X and Y as one long, expected to be (4L << 32) | 3.
            Assert.Equal((4L << 32) | 3, this.Run(OpCodes.Ldobj, typeof(long), memory));
        }
        finally
        {
            Marshal.FreeHGlobal(memory);
        }
    }

    [Fact]
    public void MethodEntryPoint()
    {
        var method = typeof(ExecuteTests).GetMethod(nameof(Negation));
        var entryPoint = this.operators.Execute(OpCodes.Conv_I, this.operators.Execute(OpCodes.Ldftn, method));
        // ldftn's accessor, converted with conv.i, gives the same entry point that the method
        // handle reports.
        Assert.Equal(method.MethodHandle.GetFunctionPointer(), entryPoint.GetValue());
    }

    [Fact]
    public void FloatOperandsOfBitwiseInstructionsFollowThePointerSize()
    {
        Assert.Equal(IntPtr.Size == 4 ? float.NaN : 0f, this.Run(OpCodes.And, 1.5f, 1));
        Assert.Equal(IntPtr.Size == 4 ? double.NaN : 0d, this.Run(OpCodes.Xor, 1, 2.5));
    }

    [Fact]
    public void UnsupportedOperandsAndInstructionsThrow()
    {
        // Rem on two doubles, a string operand, and add, which has no case in Execute, all throw
        // InvalidOperationException; the string fails in Wrap.
        Assert.Throws<InvalidOperationException>(() => this.Run(OpCodes.Rem, 5.5, 2.0));
        Assert.Throws<InvalidOperationException>(() => this.Run(OpCodes.Sub, "text", 1));
        Assert.Throws<InvalidOperationException>(() => this.Run(OpCodes.Add, 1, 2));
    }

    [Fact]
    public void RemainderAndCheckedConversionsReadTheWholeValue()
    {
        if (IntPtr.Size == 8)
        {
            // 4294967299 is 2^32 + 3. Read whole, it exceeds 5 and the remainder is 5; its low 32
            // bits alone, 3, would give 2. The guard exists because the value does not fit a
            // 4-byte IntPtr.
            Assert.Equal(5L, this.Run(OpCodes.Rem, 5, new IntPtr(4294967299)));
        }
        Assert.Equal(7L, this.Run(OpCodes.Conv_Ovf_U8, 7));
        // Read as unsigned, -1 is 4294967295, which fits ulong and comes back as a long.
        Assert.Equal(4294967295L, this.Run(OpCodes.Conv_Ovf_U8_Un, -1));
        // 0x100000005 is above ushort's range, although its low 16 bits alone, 5, would fit.
        Assert.Throws<OverflowException>(() => this.Run(OpCodes.Conv_Ovf_U2_Un, 0x100000005L));
    }
}
