/*
 * Wraps places that hold a value (a reflected field on an object, one array element, a method, a
 * native integer, an enum, or raw unmanaged memory) as accessor objects nested in
 * ArithmeticOperators. They share one set of overrides: get and set the value, report its type and
 * type code, clone, and convert to fixed-size numbers. The native-integer and enum wrappers keep
 * the raw value plus an inner Int32Value or Int64Value chosen by size, and forward most numeric
 * conversions to it. Each setter therefore rebuilds the inner object whenever it replaces the raw
 * value. Clone hands the same field and target, array and index, address or stored value to a new
 * accessor.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;
using System.Reflection.Emit;

public partial class ArithmeticOperators
{
	private sealed partial class PairValue : ArithmeticOperators.AccessorBase
	{
		/// <summary>
		/// Reads come only from the first accessor.
		/// </summary>
		public override object GetValue()
		{
			return this.first.GetValue();
		}

		public override void SetValue(object value)
		{
			// Writes go to first, then second receives first's value as read back, so both end up
			// holding what first actually stored after any conversion it applies, not the raw
			// argument.
			this.first.SetValue(value);
			this.second.SetValue(this.first.GetValue());
		}

		public override bool HasValue()
		{
			// Reports whether a first accessor exists, not whether that accessor currently holds a
			// value.
			return this.first != null;
		}
	}

	private sealed partial class FieldAccessor : ArithmeticOperators.AccessorBase
	{
		/// <summary>
		/// Reflected field read and written through FieldInfo on the target below; a null target
		/// works only when the field is static.
		/// </summary>
		private FieldInfo field;

		private object target;

		public override Type GetValueType()
		{
			return this.field.FieldType;
		}

		public override ArithmeticOperators.IDynamicValue Clone()
		{
			return new ArithmeticOperators.FieldAccessor(this.field, this.target);
		}

		public override object GetValue()
		{
			return this.field.GetValue(this.target);
		}

		public override void SetValue(object value)
		{
			this.field.SetValue(this.target, value);
		}
	}

	private sealed partial class ArrayElementAccessor : ArithmeticOperators.AccessorBase
	{
		private Array array;

		private int index;

		public override Type GetValueType()
		{
			// Element type of the array's runtime type, e.g. Int32 for an int[] even when the
			// field holding it is typed as Array.
			return this.array.GetType().GetElementType();
		}

		public override ArithmeticOperators.IDynamicValue Clone()
		{
			return new ArithmeticOperators.ArrayElementAccessor(this.array, this.index);
		}

		public override object GetValue()
		{
			// Array.GetValue boxes the element; an index outside the array's bounds throws from
			// Array, not here.
			return this.array.GetValue(this.index);
		}

		public override void SetValue(object value)
		{
			this.array.SetValue(value, this.index);
		}

		public override UIntPtr AsNativeUInt()
		{
			// Emits a small method taking the array and index that returns the element's memory
			// address. A new dynamic method is built and invoked on every call, and the last
			// argument lets its IL skip visibility checks.
			DynamicMethod dynamicMethod = new DynamicMethod("", typeof(UIntPtr), new Type[]
			{
				this.array.GetType(),
				typeof(int)
			}, typeof(ArithmeticOperators).Module, true);
			ILGenerator ilgenerator = dynamicMethod.GetILGenerator();
			ilgenerator.Emit(OpCodes.Ldarg, 0);
			ilgenerator.Emit(OpCodes.Ldarg, 1);
			// ldelema needs the element type as its operand; taking it from the array's own
			// runtime type keeps it matched to the array passed in.
			ilgenerator.Emit(OpCodes.Ldelema, this.array.GetType().GetElementType());
			// conv.u turns the managed element reference into an unsigned native integer so it
			// fits the declared UIntPtr return type.
			ilgenerator.Emit(OpCodes.Conv_U);
			ilgenerator.Emit(OpCodes.Ret);
			// Invoking through reflection boxes the result. The unbox to UIntPtr relies on the
			// dynamic method's declared return type.
			return (UIntPtr)dynamicMethod.Invoke(null, new object[]
			{
				this.array,
				this.index
			});
		}
	}

	private sealed class MethodBaseAccessor : ArithmeticOperators.NumericValueBase
	{
		private MethodBase method;

		public MethodBaseAccessor(MethodBase value)
		{
			this.method = value;
		}

		public override Type GetValueType()
		{
			return typeof(MethodBase);
		}

		public override ArithmeticOperators.IDynamicValue Clone()
		{
			return new ArithmeticOperators.MethodBaseAccessor(this.method);
		}

		public override object GetValue()
		{
			return this.method;
		}

		public override void SetValue(object value)
		{
			this.method = (MethodBase)value;
		}

		public override bool HasValue()
		{
			return this.method != null;
		}

		/// <summary>
		/// Returns the method's native entry point from its runtime handle, a code address, unlike
		/// GetValue, which returns the MethodBase object itself.
		/// </summary>
		public override IntPtr AsNativeInt()
		{
			return this.method.MethodHandle.GetFunctionPointer();
		}
	}

	private sealed partial class NativeIntAccessor : ArithmeticOperators.NumericValueBase
	{
		private IntPtr pointer;

		/// <summary>
		/// Same bits as pointer wrapped as a number; SetValue rebuilds it so the two stay in step.
		/// </summary>
		private ArithmeticOperators.IDynamicValue inner;

		private static ArithmeticOperators.IDynamicValue WrapNativeInt(IntPtr value)
		{
			// Chooses width from the process pointer size: 4 bytes gives an Int32Value, anything
			// else an Int64Value.
			if (IntPtr.Size == 4)
			{
				return new ArithmeticOperators.Int32Value(value.ToInt32());
			}
			return new ArithmeticOperators.Int64Value(value.ToInt64());
		}

		public override Type GetValueType()
		{
			return typeof(IntPtr);
		}

		public override TypeCode GetTypeCode()
		{
			return this.inner.GetTypeCode();
		}

		public override ArithmeticOperators.IDynamicValue Clone()
		{
			return new ArithmeticOperators.NativeIntAccessor(this.pointer);
		}

		public override object GetValue()
		{
			return this.pointer;
		}

		public override void SetValue(object value)
		{
			this.pointer = (IntPtr)value;
			this.inner = ArithmeticOperators.NativeIntAccessor.WrapNativeInt(this.pointer);
		}

		public override bool HasValue()
		{
			// Zero counts as no value, so a stored IntPtr.Zero reads as empty.
			return this.pointer != IntPtr.Zero;
		}

		public override sbyte AsSByte()
		{
			return this.inner.AsSByte();
		}

		public override short AsInt16()
		{
			return this.inner.AsInt16();
		}

		public override int AsInt32()
		{
			return this.inner.AsInt32();
		}

		public override long AsInt64()
		{
			return this.inner.AsInt64();
		}

		public override byte AsByte()
		{
			return this.inner.AsByte();
		}

		public override ushort AsUInt16()
		{
			return this.inner.AsUInt16();
		}

		public override uint AsUInt32()
		{
			return this.inner.AsUInt32();
		}

		public override ulong AsUInt64()
		{
			return this.inner.AsUInt64();
		}

		public override float AsSingle()
		{
			return this.inner.AsSingle();
		}

		public override double AsDouble()
		{
			return this.inner.AsDouble();
		}

		public override IntPtr AsNativeInt()
		{
			// Returned directly rather than through inner, so no width conversion applies.
			return this.pointer;
		}

		public override UIntPtr AsNativeUInt()
		{
			return this.inner.AsNativeUInt();
		}

		public override unsafe void* AsPointer()
		{
			return this.pointer.ToPointer();
		}

		public override object ConvertTo(Type targetType, bool isUnsigned)
		{
			return this.inner.ConvertTo(targetType, isUnsigned);
		}
	}

	private sealed class NativeUIntAccessor : ArithmeticOperators.NumericValueBase
	{
		private UIntPtr pointer;

		private ArithmeticOperators.IDynamicValue inner;

		private static ArithmeticOperators.IDynamicValue WrapNativeUInt(UIntPtr value)
		{
			if (IntPtr.Size == 4)
			{
				// On 32-bit the unsigned value is reinterpreted as int, e.g. 4294967295 becomes
				// Int32Value(-1); the bits are kept but inner treats them as signed.
				return new ArithmeticOperators.Int32Value((int)value.ToUInt32());
			}
			// Same reinterpretation at 64 bits: values above long.MaxValue become negative longs.
			return new ArithmeticOperators.Int64Value((long)value.ToUInt64());
		}

		public NativeUIntAccessor(UIntPtr value)
		{
			this.pointer = value;
			this.inner = ArithmeticOperators.NativeUIntAccessor.WrapNativeUInt(this.pointer);
		}

		public override Type GetValueType()
		{
			return typeof(UIntPtr);
		}

		public override TypeCode GetTypeCode()
		{
			return this.inner.GetTypeCode();
		}

		public override ArithmeticOperators.IDynamicValue Clone()
		{
			return new ArithmeticOperators.NativeUIntAccessor(this.pointer);
		}

		public override object GetValue()
		{
			return this.pointer;
		}

		public override void SetValue(object value)
		{
			this.pointer = (UIntPtr)value;
			this.inner = ArithmeticOperators.NativeUIntAccessor.WrapNativeUInt(this.pointer);
		}

		public override bool HasValue()
		{
			return this.pointer != UIntPtr.Zero;
		}

		public override sbyte AsSByte()
		{
			return this.inner.AsSByte();
		}

		public override short AsInt16()
		{
			return this.inner.AsInt16();
		}

		public override int AsInt32()
		{
			return this.inner.AsInt32();
		}

		public override long AsInt64()
		{
			return this.inner.AsInt64();
		}

		public override byte AsByte()
		{
			return this.inner.AsByte();
		}

		public override ushort AsUInt16()
		{
			return this.inner.AsUInt16();
		}

		public override uint AsUInt32()
		{
			return this.inner.AsUInt32();
		}

		public override ulong AsUInt64()
		{
			return this.inner.AsUInt64();
		}

		public override float AsSingle()
		{
			return this.inner.AsSingle();
		}

		public override double AsDouble()
		{
			return this.inner.AsDouble();
		}

		public override IntPtr AsNativeInt()
		{
			// Unlike the signed accessor, this goes through inner, so the result comes from the
			// signed reinterpretation made in WrapNativeUInt.
			return this.inner.AsNativeInt();
		}

		public override UIntPtr AsNativeUInt()
		{
			return this.pointer;
		}

		public override unsafe void* AsPointer()
		{
			return this.pointer.ToPointer();
		}

		public override object ConvertTo(Type targetType, bool isUnsigned)
		{
			return this.inner.ConvertTo(targetType, isUnsigned);
		}
	}

	private sealed class EnumAccessor : ArithmeticOperators.NumericValueBase
	{
		private Enum enumValue;

		private ArithmeticOperators.IDynamicValue inner;

		public EnumAccessor(Enum value)
		{
			// Rejecting null here guarantees WrapEnum and every forwarding method always have a
			// value and an inner wrapper.
			if (value == null)
			{
				throw new ArgumentException();
			}
			this.enumValue = value;
			this.inner = ArithmeticOperators.EnumAccessor.WrapEnum(this.enumValue);
		}

		private static ArithmeticOperators.IDynamicValue WrapEnum(Enum value)
		{
			// Enum.GetTypeCode gives the underlying integral type, which picks the wrapper.
			// Everything up to Int32 becomes an Int32Value, UInt32 is reinterpreted as int, and
			// Int64 and UInt64 become an Int64Value. A uint-backed enum member of 4294967295 thus
			// becomes Int32Value(-1).
			TypeCode typeCode = value.GetTypeCode();
			switch (typeCode)
			{
			case TypeCode.SByte:
			case TypeCode.Byte:
			case TypeCode.Int16:
			case TypeCode.UInt16:
			case TypeCode.Int32:
				return new ArithmeticOperators.Int32Value(Convert.ToInt32(value));
			case TypeCode.UInt32:
				return new ArithmeticOperators.Int32Value((int)Convert.ToUInt32(value));
			case TypeCode.Int64:
				return new ArithmeticOperators.Int64Value(Convert.ToInt64(value));
			case TypeCode.UInt64:
				return new ArithmeticOperators.Int64Value((long)Convert.ToUInt64(value));
			}
			// Any other underlying type code, such as Char or Boolean, has no wrapper and throws.
			throw new InvalidOperationException();
		}

		public override ArithmeticOperators.IDynamicValue Unwrap()
		{
			// Unwrapping yields the plain number held by inner, dropping the enum type.
			return this.inner.Unwrap();
		}

		public override Type GetValueType()
		{
			// Reports the concrete enum type, while GetTypeCode reports inner's code, so the two
			// describe different things.
			return this.enumValue.GetType();
		}

		public override TypeCode GetTypeCode()
		{
			return this.inner.GetTypeCode();
		}

		public override ArithmeticOperators.IDynamicValue Clone()
		{
			return new ArithmeticOperators.EnumAccessor(this.enumValue);
		}

		public override object GetValue()
		{
			return this.enumValue;
		}

		public override void SetValue(object value)
		{
			if (value == null)
			{
				throw new ArgumentException();
			}
			this.enumValue = (Enum)value;
			this.inner = ArithmeticOperators.EnumAccessor.WrapEnum(this.enumValue);
		}

		public override byte AsByte()
		{
			return this.inner.AsByte();
		}

		public override sbyte AsSByte()
		{
			return this.inner.AsSByte();
		}

		public override short AsInt16()
		{
			return this.inner.AsInt16();
		}

		public override ushort AsUInt16()
		{
			return this.inner.AsUInt16();
		}

		public override int AsInt32()
		{
			return this.inner.AsInt32();
		}

		public override uint AsUInt32()
		{
			return this.inner.AsUInt32();
		}

		public override long AsInt64()
		{
			return this.inner.AsInt64();
		}

		public override ulong AsUInt64()
		{
			return this.inner.AsUInt64();
		}

		public override float AsSingle()
		{
			return this.inner.AsSingle();
		}

		public override double AsDouble()
		{
			return this.inner.AsDouble();
		}

		public override IntPtr AsNativeInt()
		{
			// Width follows pointer size; both branches go through this class's AsInt64 or
			// AsInt32, which forward to inner.
			if (IntPtr.Size != 4)
			{
				return new IntPtr(this.AsInt64());
			}
			return new IntPtr(this.AsInt32());
		}

		public override UIntPtr AsNativeUInt()
		{
			// Same size choice as AsNativeInt, using the unsigned conversions of inner.
			if (IntPtr.Size != 4)
			{
				return new UIntPtr(this.AsUInt64());
			}
			return new UIntPtr(this.AsUInt32());
		}

		public override object ConvertTo(Type targetType, bool isUnsigned)
		{
			return this.inner.ConvertTo(targetType, isUnsigned);
		}
	}

	private sealed partial class PointerAccessor : ArithmeticOperators.AccessorBase
	{
		/// <summary>
		/// Unmanaged address read and written by this accessor; valueType decides whether the whole
		/// location is marshalled as a structure.
		/// </summary>
		private IntPtr address;

		private Type valueType;

		public override Type GetValueType()
		{
			return typeof(Pointer);
		}

		public override TypeCode GetTypeCode()
		{
			// Empty marks the pointer as having no primitive or object type code.
			return TypeCode.Empty;
		}

		public override ArithmeticOperators.IDynamicValue Clone()
		{
			return new ArithmeticOperators.PointerAccessor(this.address, this.valueType);
		}

		public override object GetValue()
		{
			// Only value types can be read back as a structure; any other valueType throws
			// InvalidOperationException.
			if (this.valueType.IsValueType)
			{
				return Marshal.PtrToStructure(this.address, this.valueType);
			}
			throw new InvalidOperationException();
		}

		public override void SetValue(object value)
		{
			if (value == null)
			{
				throw new ArgumentException();
			}
			if (this.valueType.IsValueType)
			{
				// The false argument tells the marshaller not to free old contents at the address
				// before writing.
				Marshal.StructureToPtr(value, this.address, false);
				return;
			}
			// For a non-value valueType, the width written comes from the value's own runtime
			// type, e.g. a boxed ushort 65535 writes the two bytes of short -1.
			TypeCode typeCode = Type.GetTypeCode(value.GetType());
			switch (typeCode)
			{
			case TypeCode.Char:
				// Char is stored as its 16-bit code.
				Marshal.WriteInt16(this.address, Convert.ToChar(value));
				return;
			case TypeCode.SByte:
				Marshal.WriteByte(this.address, (byte)((sbyte)value));
				return;
			case TypeCode.Byte:
				Marshal.WriteByte(this.address, (byte)value);
				return;
			case TypeCode.Int16:
				Marshal.WriteInt16(this.address, (short)value);
				return;
			case TypeCode.UInt16:
				Marshal.WriteInt16(this.address, (short)((ushort)value));
				return;
			case TypeCode.Int32:
				Marshal.WriteInt32(this.address, (int)value);
				return;
			case TypeCode.UInt32:
				Marshal.WriteInt32(this.address, (int)((uint)value));
				return;
			case TypeCode.Int64:
				Marshal.WriteInt64(this.address, (long)value);
				return;
			case TypeCode.UInt64:
				Marshal.WriteInt64(this.address, (long)((ulong)value));
				return;
			case TypeCode.Single:
				// Float and double are stored as raw IEEE bits: GetBytes and ToInt32 or ToInt64
				// reinterpret in the same byte order, so 1.0f writes 0x3F800000.
				Marshal.WriteInt32(this.address, BitConverter.ToInt32(BitConverter.GetBytes((float)value), 0));
				return;
			case TypeCode.Double:
				Marshal.WriteInt64(this.address, BitConverter.ToInt64(BitConverter.GetBytes((double)value), 0));
				return;
			}
			// Any other type code, e.g. String or Decimal, throws ArgumentException without
			// writing.
			throw new ArgumentException();
		}

		public override sbyte AsSByte()
		{
			// Reads one byte and reinterprets it as signed, so 0xFF gives -1.
			return (sbyte)Marshal.ReadByte(this.address);
		}
	}
}
