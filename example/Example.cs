/*
 * Runs a few IL instructions through ArithmeticOperators.Execute and prints what each pushes:
 * unsigned subtraction, an unsigned shift and comparison of negative ints, a checked conversion
 * that overflows, and a read of an array element through the address that ldelema and conv.u
 * produce.
 */
using System;
using System.Reflection.Emit;

public static class Example
{
    public static void Main()
    {
        var operators = new ArithmeticOperators();
        Console.WriteLine("sub.ovf.un 7 - 5     = " + operators.Execute(OpCodes.Sub_Ovf_Un, 7, 5).GetValue());
        Console.WriteLine("shr.un -8 >> 1       = " + operators.Execute(OpCodes.Shr_Un, -8, 1).GetValue());
        Console.WriteLine("cgt.un -1 > 1        = " + operators.Execute(OpCodes.Cgt_Un, -1, 1).GetValue());
        try
        {
            operators.Execute(OpCodes.Conv_Ovf_U1, 300);
        }
        catch (OverflowException)
        {
            Console.WriteLine("conv.ovf.u1 300      : OverflowException");
        }
        var numbers = new[] { 10, 20, 30 };
        // typeof(int) fills ldelema's inline operand slot.
        var element = operators.Execute(OpCodes.Ldelema, typeof(int), numbers, 2);
        var elementAddress = operators.Execute(OpCodes.Conv_U, element);
        Console.WriteLine("ldind.i4 &numbers[2] = " + operators.Execute(OpCodes.Ldind_I4, elementAddress).GetValue());
    }
}
