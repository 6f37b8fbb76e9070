/*
 * Holds the IDynamicValue contract that Execute's Wrap produces for every stack operand, and the
 * rule that picks a binary operation's type from its two operands. NumericValueBase supplies
 * default As* reads that take GetValue's object through System.Convert, so they check range and
 * throw OverflowException. Subclasses replace these where that object cannot go through Convert,
 * as PointerValue does for a boxed Pointer. The accessor and pair types here only get
 * constructors, which store the field, array slot, address or pair they refer to.
 */
using System;
using System.Reflection;

public partial class ArithmeticOperators
{
	/// <summary>
	/// Scanned front to back, so the order is the precedence: Single beats Int64 because it comes
	/// first, and Double beats Int32.
	/// </summary>
	private static readonly TypeCode[] operandTypeOrder = new TypeCode[] { IntPtr.Size == 4 ? TypeCode.UInt32 : TypeCode.UInt64, TypeCode.Double, TypeCode.Single, TypeCode.Int64, TypeCode.Int32 };

	/// <summary>
	/// The operand type of a binary operator: the pointer code (UInt32 in a 4-byte process, UInt64
	/// in an 8-byte one) when either side has it, else the widest present of Double, Single, Int64
	/// and Int32, else Empty, which every caller's switch rejects.
	/// </summary>
	private TypeCode GetOperandTypeCode(ArithmeticOperators.IDynamicValue lhs, ArithmeticOperators.IDynamicValue rhs)
	{
		TypeCode lhsType = lhs.GetTypeCode();
		TypeCode rhsType = rhs.GetTypeCode();
		// The first listed code that either side has decides, and the other side's code need not
		// be listed at all: for 2L and 2 the scan stops at Int64, for 1 and 1.5 at Double.
		foreach (TypeCode typeCode in ArithmeticOperators.operandTypeOrder)
		{
			if (lhsType == typeCode || rhsType == typeCode)
			{
				return typeCode;
			}
		}
		return TypeCode.Empty;
	}

	/// <summary>
	/// Declared unsafe because AsPointer returns void*. The As* members are the reads that ReadAs
	/// maps the conv, ldind and stind suffixes onto.
	/// </summary>
	public unsafe interface IDynamicValue
	{
		Type GetValueType();

		TypeCode GetTypeCode();

		ArithmeticOperators.IDynamicValue Clone();

		ArithmeticOperators.IDynamicValue Unwrap();

		object GetValue();

		void SetValue(object value);

		bool HasValue();

		sbyte AsSByte();

		byte AsByte();

		short AsInt16();

		ushort AsUInt16();

		char AsChar();

		int AsInt32();

		uint AsUInt32();

		long AsInt64();

		ulong AsUInt64();

		float AsSingle();

		double AsDouble();

		IntPtr AsNativeInt();

		UIntPtr AsNativeUInt();

		void* AsPointer();

		/// <summary>
		/// isUnsigned is true for the .un forms of conv.ovf and for conv.r.un; DoubleValue uses it
		/// to require that the value first fit uint.
		/// </summary>
		object ConvertTo(Type targetType, bool isUnsigned);
	}

	private abstract class NumericValueBase : ArithmeticOperators.IDynamicValue
	{
		public abstract Type GetValueType();

		/// <summary>
		/// Type.GetTypeCode gives TypeCode.Object for types outside its list, such as IntPtr or a
		/// pointer type, which is why PointerValue overrides this.
		/// </summary>
		public virtual TypeCode GetTypeCode()
		{
			return Type.GetTypeCode(this.GetValueType());
		}

		public abstract ArithmeticOperators.IDynamicValue Clone();

		public virtual ArithmeticOperators.IDynamicValue Unwrap()
		{
			return this;
		}

		public abstract object GetValue();

		public abstract void SetValue(object value);

		public virtual bool HasValue()
		{
			return this.GetValue() != null;
		}

		/// <summary>
		/// These Convert calls go through IConvertible and check range: a boxed 300 makes AsByte
		/// throw OverflowException, a boxed 2.5 makes AsInt32 round to 2, and null gives 0.
		/// </summary>
		public virtual sbyte AsSByte()
		{
			return Convert.ToSByte(this.GetValue());
		}

		public virtual byte AsByte()
		{
			return Convert.ToByte(this.GetValue());
		}

		public virtual short AsInt16()
		{
			return Convert.ToInt16(this.GetValue());
		}

		public virtual ushort AsUInt16()
		{
			return Convert.ToUInt16(this.GetValue());
		}

		/// <summary>
		/// Routed through AsUInt16, so a floating value is rounded rather than rejected;
		/// Convert.ToChar throws InvalidCastException for a double.
		/// </summary>
		public virtual char AsChar()
		{
			return (char)this.AsUInt16();
		}

		public virtual int AsInt32()
		{
			return Convert.ToInt32(this.GetValue());
		}

		public virtual uint AsUInt32()
		{
			return Convert.ToUInt32(this.GetValue());
		}

		public virtual long AsInt64()
		{
			return Convert.ToInt64(this.GetValue());
		}

		public virtual ulong AsUInt64()
		{
			return Convert.ToUInt64(this.GetValue());
		}

		public virtual float AsSingle()
		{
			return Convert.ToSingle(this.GetValue());
		}

		public virtual double AsDouble()
		{
			return Convert.ToDouble(this.GetValue());
		}

		/// <summary>
		/// Reads only as wide as a pointer: AsInt32 in a 4-byte process and AsInt64 in an 8-byte
		/// one. There, a value past int's range throws OverflowException from Convert.
		/// </summary>
		public virtual IntPtr AsNativeInt()
		{
			return IntPtr.Size == 4 ? new IntPtr(this.AsInt32()) : new IntPtr(this.AsInt64());
		}

		public virtual UIntPtr AsNativeUInt()
		{
			return IntPtr.Size == 4 ? new UIntPtr(this.AsUInt32()) : new UIntPtr(this.AsUInt64());
		}

		public virtual unsafe void* AsPointer()
		{
			return this.AsNativeInt().ToPointer();
		}

		/// <summary>
		/// isUnsigned is ignored here. Convert.ChangeType still checks range, so 300 converted to
		/// byte throws OverflowException.
		/// </summary>
		public virtual object ConvertTo(Type targetType, bool isUnsigned)
		{
			return Convert.ChangeType(this.GetValue(), targetType);
		}
	}

	/// <summary>
	/// Execute's address helper uses any AccessorBase as an address as it stands, rather than
	/// reading memory at its value.
	/// </summary>
	private abstract class AccessorBase : ArithmeticOperators.NumericValueBase
	{
	}

	private sealed partial class PairValue
	{
		private ArithmeticOperators.IDynamicValue first;

		private ArithmeticOperators.IDynamicValue second;

		public PairValue(ArithmeticOperators.IDynamicValue first, ArithmeticOperators.IDynamicValue second)
		{
			this.first = first;
			this.second = second;
		}

		/// <summary>
		/// Both the type and the clone come from first alone.
		/// </summary>
		public override Type GetValueType()
		{
			return this.first.GetValueType();
		}

		public override ArithmeticOperators.IDynamicValue Clone()
		{
			return this.first.Clone();
		}
	}

	private sealed partial class FieldAccessor
	{
		/// <summary>
		/// target is the object whose field is reached; Execute passes null for ldsflda, the static
		/// form.
		/// </summary>
		public FieldAccessor(FieldInfo field, object target)
		{
			this.field = field;
			this.target = target;
		}
	}

	private sealed partial class ArrayElementAccessor
	{
		public ArrayElementAccessor(Array array, int index)
		{
			this.array = array;
			this.index = index;
		}
	}

	private sealed partial class NativeIntAccessor
	{
		public NativeIntAccessor(IntPtr value)
		{
			this.pointer = value;
			this.inner = ArithmeticOperators.NativeIntAccessor.WrapNativeInt(this.pointer);
		}
	}

	private sealed partial class PointerAccessor
	{
		public PointerAccessor(IntPtr address, Type valueType)
		{
			this.address = address;
			this.valueType = valueType;
		}
	}

	private sealed class PointerValue : ArithmeticOperators.NumericValueBase
	{
		/// <summary>
		/// The boxed System.Reflection.Pointer exactly as given, unboxed again by AsPointer on each
		/// read.
		/// </summary>
		private object pointer;

		private Type pointerType;

		public PointerValue(object pointer, Type pointerType)
		{
			this.pointer = pointer;
			this.pointerType = pointerType;
		}

		public override Type GetValueType()
		{
			return this.pointerType;
		}

		public override TypeCode GetTypeCode()
		{
			// The pointer code that GetOperandTypeCode and Subtract look for.
			return IntPtr.Size == 4 ? TypeCode.UInt32 : TypeCode.UInt64;
		}

		public override ArithmeticOperators.IDynamicValue Clone()
		{
			return new ArithmeticOperators.PointerValue(this.pointer, this.pointerType);
		}

		public override object GetValue()
		{
			return this.pointer;
		}

		public override void SetValue(object value)
		{
			this.pointer = value;
		}

		/// <summary>
		/// The Convert-based defaults cannot read a boxed Pointer, which is not IConvertible. So
		/// these six integer reads chain down to AsPointer and Pointer.Unbox. This one keeps only
		/// the low 32 bits of the 64-bit address.
		/// </summary>
		public override int AsInt32()
		{
			return (int)this.AsInt64();
		}

		public override uint AsUInt32()
		{
			return (uint)this.AsUInt64();
		}

		public override long AsInt64()
		{
			return this.AsNativeInt().ToInt64();
		}

		public override ulong AsUInt64()
		{
			return this.AsNativeUInt().ToUInt64();
		}

		public override unsafe IntPtr AsNativeInt()
		{
			return new IntPtr(this.AsPointer());
		}

		public override unsafe UIntPtr AsNativeUInt()
		{
			return new UIntPtr(this.AsPointer());
		}

		/// <summary>
		/// Pointer.Unbox throws ArgumentException when the stored object is not a boxed Pointer.
		/// </summary>
		public override unsafe void* AsPointer()
		{
			return Pointer.Unbox(this.pointer);
		}
	}

	private sealed partial class Segment
	{
		public Segment(byte kind, int offset, int length)
		{
			this.kind = kind;
			this.offset = offset;
			this.length = length;
		}
	}
}
