/*
 * Reads typed values from a native memory address and describes regions made of typed segments.
 * PointerAccessor reads at its address field through Marshal, reinterpreting the bits for unsigned
 * and floating types rather than converting them numerically. SegmentList records a start and an
 * end, collects Segment entries that each hold a kind, offset and length, and orders regions
 * against one another by position.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using acApp = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System;


public partial class ArithmeticOperators
{

    private sealed partial class PointerAccessor : ArithmeticOperators.AccessorBase
    {
        public override short AsInt16()
        {
            // Reads two bytes at address with no bounds check here, so address must point at
            // readable memory.
            return Marshal.ReadInt16(address);
        }

        public override int AsInt32()
        {
            return Marshal.ReadInt32(this.address);
        }

        public override long AsInt64()
        {
            return Marshal.ReadInt64(this.address);
        }

        public override char AsChar()
        {
            // The 16-bit pattern is taken as one UTF-16 code unit, so a stored 0x0041 yields 'A'.
            return (char)Marshal.ReadInt16(this.address);
        }

        public override byte AsByte()
        {
            return Marshal.ReadByte(this.address);
        }

        public override ushort AsUInt16()
        {
            // The cast keeps the bits unchanged, so a stored -1 comes back as 65535.
            return (ushort)Marshal.ReadInt16(this.address);
        }

        public override uint AsUInt32()
        {
            return (uint)Marshal.ReadInt32(this.address);
        }

        public override ulong AsUInt64()
        {
            return (ulong)Marshal.ReadInt64(this.address);
        }

        public override float AsSingle()
        {
            // The raw 32 bits pass through a byte array so they are reinterpreted as an IEEE 754
            // single rather than converted, so 0x3F800000 gives 1.0f.
            return BitConverter.ToSingle(BitConverter.GetBytes(Marshal.ReadInt32(this.address)), 0);
        }

        public override double AsDouble()
        {
            return BitConverter.ToDouble(BitConverter.GetBytes(Marshal.ReadInt64(this.address)), 0);
        }

        public override IntPtr AsNativeInt()
        {
            long value;
            // Pointer width sets the read size: 4 bytes in a 32-bit process, 8 in a 64-bit one.
            if (IntPtr.Size == 4)
            {
                value = Marshal.ReadInt32(this.address);
            }
            else
            {
                value = Marshal.ReadInt64(this.address);
            }
            return new IntPtr(value);
        }

        public override UIntPtr AsNativeUInt()
        {
            long value;
            if (IntPtr.Size == 4)
            {
                // Casting to uint before widening stops sign extension, so 0xFFFFFFFF becomes
                // 4294967295 instead of -1.
                value = (uint)Marshal.ReadInt32(this.address);
            }
            else
            {
                value = Marshal.ReadInt64(this.address);
            }
            return new UIntPtr((ulong)value);
        }
    }

    private sealed partial class Segment
    {
        private byte kind;


        private int offset;


        private int length;



        public byte Kind()
        {
            return this.kind;
        }

        public int Offset()
        {
            return this.offset;
        }



        public int Length()
        {
            return this.length;
        }
    }

    private sealed class SegmentList
    {
        private int start;


        private int end;


        private List<ArithmeticOperators.Segment> segments;



        public int Start()
        {
            return this.start;
        }

        public int End()
        {
            return this.end;
        }

        /// <summary>
        /// Sorts by start ascending and breaks ties by end descending, so for equal starts the
        /// wider region comes first: (0,10) sorts before (0,5). A null other always counts as
        /// smaller.
        /// </summary>
        public int CompareToRegion(ArithmeticOperators.SegmentList other)
        {
            if (other == null)
            {
                return 1;
            }

            int result = this.start.CompareTo(other.Start());
            if (result == 0)
            {
                result = other.End().CompareTo(this.end);
            }
            return result;
        }

        public void AddSegment(byte kind, int offset, int length)
        {
            // Appends in call order, with no sorting or duplicate check.
            this.segments.Add(new ArithmeticOperators.Segment(kind, offset, length));
        }




        public List<ArithmeticOperators.Segment> GetSegments()
        {
            // Returns the list itself, so changes the caller makes show up in this instance.
            return this.segments;
        }
    }

    internal delegate void Callback();
}
