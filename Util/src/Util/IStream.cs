using System;
using System.Collections.Generic;

namespace Util
{
    /// <summary>
    /// The binary read/write surface that RawStream offers; serializable types and the net
    /// helpers read and write through it.
    /// </summary>
    public interface IStream
    {
        void WriteChar(char value);
        void WriteInt16(short value);
        void WriteUInt16(ushort value);
        void WriteInt32(int value);
        void WriteUInt32(uint value);
        void WriteInt64(long value);
        void WriteUInt64(ulong value);
        void WriteSingle(float value);
        void WriteDouble(double value);
        void WriteString(string value);
        void WriteFixed(Fixed value);
        void WriteDIMI(Fixed.DIMI value);
        void WriteBytes(byte[] value);
        void WriteBytes(byte[] value, int offset, int length);
        void WriteGuid(Guid guid);
        void WriteListInt32(List<int> value);

        char ReadChar();
        short ReadInt16();
        ushort ReadUInt16();
        int ReadInt32();
        uint ReadUInt32();
        long ReadInt64();
        ulong ReadUInt64();
        float ReadSingle();
        double ReadDouble();
        string ReadString();
        Fixed ReadFixed();
        Fixed.DIMI ReadDIMI();
        byte[] ReadBytes();
        Guid ReadGuid();
    }
}
