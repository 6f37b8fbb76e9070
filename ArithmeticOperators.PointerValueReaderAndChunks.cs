/*
 * Reads bytes, integers, floating-point values, characters and pointer-sized values from unmanaged
 * memory at the reader's address, reinterpreting the raw bits as each type. It also describes
 * chunks by kind, offset and length, grouped into tables. Each table has a first and last offset
 * and can be ordered against other tables by that range.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public partial class ArithmeticOperators
{
    private sealed partial class PointerValueReader : ValueReader
    {
        public override byte ReadByte()
        {
            return Marshal.ReadByte(address);
        }
        public override double ReadDouble()
        {
            // Reads the 64 raw bits as an integer, then turns them into a double through a byte
            // round trip. Both BitConverter calls use the machine's byte order, so the bit pattern
            // is kept unchanged.
            return BitConverter.ToDouble(BitConverter.GetBytes(Marshal.ReadInt64(this.address)), 0);
        }
        public override float ReadSingle()
        {
            return BitConverter.ToSingle(BitConverter.GetBytes(Marshal.ReadInt32(this.address)), 0);
        }
        public override uint ReadUInt32()
        {
            // The cast keeps the bit pattern, so a stored -1 comes back as 4294967295.
            return (uint)Marshal.ReadInt32(address);
        }
        public override ulong ReadUInt64()
        {
            return (ulong)Marshal.ReadInt64(address);
        }
        public override ushort ReadUInt16()
        {
            return (ushort)Marshal.ReadInt16(address);
        }
        public override char ReadChar()
        {
            return (char)Marshal.ReadInt16(address);
        }
        public override IntPtr ReadIntPtr()
        {
            long value;
            // Pointer width decides the read size: 4 bytes in a 32-bit process, 8 bytes otherwise.
            if (IntPtr.Size != 4) {
                value = Marshal.ReadInt64(this.address);
            } else {
                value = Marshal.ReadInt32(this.address);
            }
            return new IntPtr(value);
        }
        public override UIntPtr ReadUIntPtr()
        {
            long value;
            if (IntPtr.Size != 4) {
                value = Marshal.ReadInt64(this.address);
            } else {
                // Casting to uint first zero-extends the value, so 0xFFFFFFFF stays 4294967295
                // instead of becoming -1 before it is widened to ulong.
                value = (uint)Marshal.ReadInt32(this.address);
            }
            return new UIntPtr((ulong)value);
        }
    }
    private sealed partial class Chunk
    {
        #region メンバ変数
        private byte kind;
        private int offset;
        private int length;
        #endregion
        public byte GetKind() { return this.kind; }
        public int GetOffset() { return this.offset; }
        public int GetLength() { return this.length; }
    }
    private sealed class ChunkTable
    {
        #region メンバ変数
        private int firstOffset;
        private int lastOffset;
        private List<Chunk> chunks;
        #endregion
        public int GetFirstOffset() { return this.firstOffset; }
        public int GetLastOffset() { return this.lastOffset; }
        public List<Chunk> GetChunks() { return this.chunks; }
        /// <summary>
        /// Orders tables by first offset ascending. On a tie, the second comparison is reversed, so
        /// the wider range comes first: this [0,10] against other [0,5] gives 5.CompareTo(10) = -1.
        /// A null other compares as smaller.
        /// </summary>
        public int CompareRange(ChunkTable other) {
            // 比較用変数
            int result;
            if (other == null) {
                return 1;
            }
            result = this.firstOffset.CompareTo(other.GetFirstOffset());
            if (result == 0) {
                result = other.GetLastOffset().CompareTo(this.lastOffset);
            }
            return result;
        }
        public void AddChunk(
            byte kind, 
            int offset, 
            int length) {
            // Appends in call order, with no check for overlapping or duplicate chunks.
            this.chunks.Add(new Chunk(kind, offset, length));
        }
    }
    internal delegate void WorkCallback();
}
