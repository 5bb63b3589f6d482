/*
 * Binary reader and writer over a Stream, built on IOStream's raw integer helpers and its
 * m_scratch buffer. Signed integers and chars are cast to the unsigned type of the same width and
 * passed to the raw helpers. Big-endian variants go through WriteEndian and ReadEndian, floats use
 * BitConverter's byte order, and Fixed values travel as their inner 64-bit integer. Strings, Guids
 * and byte arrays carry an Int32 length prefix, and collections write an Int32 count followed by
 * each element's own Write. Reads must mirror writes in order, because nothing in the stream marks
 * field boundaries or types.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.IO;
namespace Util
{
    public class RawStream : IOStream, IStream
    {
        public RawStream(Stream os)
            : base(os)
        {
        }

        /// <summary>
        /// Writes the low count bytes of value through m_scratch, so count must fit in m_scratch. Higher
        /// bytes are dropped. For example, 0x1234 with count 2 and big-endian gives 0x12 then 0x34.
        /// </summary>
        private void WriteEndian(ulong value, int count, bool liitleEdian = true)
        {
            for (int i = 0; i < count; ++i)
            {
                // Little-endian puts byte 0 at shift 0, while big-endian reverses this, so with
                // count 4 byte 0 takes shift 24.
                int j = (liitleEdian ? i : count - 1 - i) * 8;
                m_scratch[i] = (byte)((value >> j) & 0xff);
            }
            Write(m_scratch, 0, count);
        }

        public void WriteChar(char value)
        {
            // A char is written as its 16-bit code unit, so ReadChar restores it exactly.
            WriteUInt16(value);
        }
        public void WriteInt16(short value)
        {
            // The cast keeps the bit pattern: -1 is written as 0xFFFF, and ReadInt16 casts it back
            // to -1.
            WriteUInt16((ushort)value);
        }

        public void WriteUInt16(ushort value)
        {
            WriteRawUInt16(value);
        }

        public void WriteInt32(int value)
        {
            WriteUInt32((uint)value);
        }

        public void WriteUInt32(uint value)
        {
            WriteRawUInt32(value);
        }

        public void WriteInt64(long value)
        {
            WriteUInt64((ulong)value);
        }

        public void WriteUInt64(ulong value)
        {
            WriteRawUInt64(value);
        }

        public void WriteU16BigEdian(ushort value)
        {
            WriteEndian(value, 2, false);
        }

        public void WriteU32BigEdian(uint value)
        {
            WriteEndian(value, 4, false);
        }

        public void WriteU64BigEdian(ulong value)
        {
            WriteEndian(value, 8, false);
        }

        public void WriteSingle(float value)
        {
            // GetBytes follows the machine's byte order and goes to m_os directly rather than
            // through Write; ReadSingle decodes with the same order.
            byte[] array = BitConverter.GetBytes(value);
            m_os.Write(array, 0, array.Length);
        }

        public void WriteDouble(double value)
        {
            byte[] array = BitConverter.GetBytes(value);
            m_os.Write(array, 0, array.Length);
        }

        public void WriteString(string value)
        {
            // Null and empty strings both encode as a zero length prefix, so either reads back as
            // an empty string and null is not preserved.
            var array = string.IsNullOrEmpty(value) ? Array.Empty<byte>() : m_encoding.GetBytes(value);

            WriteBytes(array);
        }

        public void WriteFixed(Fixed value)
        {
            // Only the raw inner integer is stored, and ReadFixed rebuilds the same value with
            // Fixed.InnerNew.
            WriteInt64(value.Inner());
        }

        public void WriteDIMI(Fixed.DIMI value)
        {
            WriteInt64(value.v);
        }

        public void WriteBytes(byte[] value)
        {
            WriteBytes(value, 0, value.Length);
        }

        public void WriteBytes(byte[] value, int offset, int length)
        {
            // The length is clamped to the bytes left after offset: a 10-byte array with offset 6
            // and length 8 writes a size of 4, and that clamped size becomes the prefix that
            // ReadBytes reads.
            int size = value.Length > offset + length ? length : value.Length - offset;
            this.WriteInt32(size);
            this.Write(value, offset, size);
        }

        public void WriteGuid(System.Guid guid)
        {
            // The 16 Guid bytes carry their own length prefix, which ReadGuid reads back through
            // ReadBytes.
            WriteBytes(guid.ToByteArray());
        }

        public void Write<E>(E value)  where E : ISerializable
        {
            value.Write(this);
        }

        public void WriteList<E>(IList<E> value) where E : ISerializable
        {
            // The count lets the matching list Read know how many elements to construct; calling
            // Write on a null element throws.
            WriteInt32(value.Count);
            for (int i = 0; i < value.Count; ++i)
            {
                value[i].Write(this);
            }
        }

        public void WriteLinkedList<E>(LinkedList<E> value) where E : ISerializable
        {
            WriteInt32(value.Count);
            for (LinkedListNode<E> c = value.First; c != null; c = c.Next)
            {
                c.Value.Write(this);
            }
        }

        public void WriteDictionary<K,V>(Dictionary<K,V> value) where K : ISerializable where V : ISerializable
        {
            WriteInt32(value.Count);
            // Entries are written key then value in enumeration order, and the reader reinserts
            // them by key.
            foreach (var pair in value)
            {
                pair.Key.Write(this);
                pair.Value.Write(this);
            }
        }

        public void WriteListInt32(List<int> value)
        {
            WriteInt32(value.Count);
            for (int i = 0; i < value.Count; ++i)
            {
                WriteInt32(value[i]);
            }
        }

        public byte[] Read(int count)
        {
            // The count is clamped to the bytes that remain, so a short stream gives a shorter
            // array; this uses Length and Position, which need a seekable stream.
            if (count > (m_os.Length - m_os.Position))
            {
                count = (int)(m_os.Length - m_os.Position);
            }

            byte[] bytes =  new byte[count];
            m_os.Read(bytes, 0, count);
            return bytes;
        }

        /// <summary>
        /// Inverse of WriteEndian. Byte i lands at the shift chosen by the same
        /// endian rule.
        /// </summary>
        private ulong ReadEndian(int count, bool littleEdian = true)
        {
            // Each byte is shifted into place by the same rule as in WriteEndian, so big-endian
            // bytes 0x12, 0x34 read as 0x1234.
            m_os.Read(m_scratch, 0, count);
            ulong value = 0;
            for (int i = 0; i < count; ++i)
            {
                int j = (littleEdian ? i : count - 1 - i) * 8;
                value |= ((ulong)m_scratch[i]) << j;
            }
            return value;
        }

        public char ReadChar()
        {
            return (char)ReadUInt16();
        }

        public short ReadInt16()
        {
            return (short)ReadUInt16();
        }

        public ushort ReadUInt16()
        {
            return ReadRawUInt16();
        }

        public int ReadInt32()
        {
            return (int)ReadUInt32();
        }

        public uint ReadUInt32()
        {
            return ReadRawUInt32();
        }

        public long ReadInt64()
        {
            return (long)ReadUInt64();
        }

        public ulong ReadUInt64()
        {
            return ReadRawUInt64();
        }

        public ushort ReadU16BigEdian()
        {
            return (ushort)ReadEndian(2, false);
        }

        public uint ReadU32BigEdian()
        {
            return (uint)ReadEndian(4, false);
        }

        public ulong ReadU64BigEdian()
        {
            return ReadEndian(8, false);
        }

        public float ReadSingle()
        {
            // Reads four bytes into the scratch buffer and decodes them in machine byte order,
            // matching WriteSingle.
            m_os.Read(m_scratch, 0, 4);
            return BitConverter.ToSingle(m_scratch, 0);
        }

        public double ReadDouble()
        {
            m_os.Read(m_scratch, 0, 8);
            return BitConverter.ToDouble(m_scratch, 0);
        }

        public string ReadString()
        {
            // Decodes with the same m_encoding as WriteString, and an empty payload gives an empty
            // string.
            var byteArray = ReadBytes();
            if (byteArray != null && byteArray.Length > 0)
                return m_encoding.GetString(byteArray);
            return "";
        }

        public Fixed ReadFixed()
        {
            return Fixed.InnerNew(ReadInt64());
        }

        public Fixed.DIMI ReadDIMI()
        {
            return new Fixed.DIMI { v = ReadInt64() };
        }

        public byte[] ReadBytes()
        {
            int size = this.ReadInt32();
            // A zero or negative size returns an empty array without reading more, and a positive
            // size is clamped by Read to what remains.
            if (size > 0)
                return this.Read(size);
            else
                return Array.Empty<byte>();
        }

        public Guid ReadGuid()
        {
            // The Guid constructor requires exactly 16 bytes, so a truncated or empty payload
            // throws.
            return new System.Guid(ReadBytes());
        }

        public E Read<E>() where E : ISerializable, new()
        {
            // E needs a parameterless constructor, and the new instance then fills itself through
            // its own Read.
            E value = new E();
            value.Read(this);
            return value;
        }

        public void Read<E>(List<E> value) where E : ISerializable, new()
        {
            int size = this.ReadInt32();
            for (int i = 0; i < size; ++i)
            {
                E inst = new E();
                inst.Read(this);
                // Elements are appended, so items already in the list stay in front of the ones
                // read.
                value.Add(inst);
            }
        }

        public void Read<E>(LinkedList<E> value) where E : ISerializable, new()
        {
            int size = ReadInt32();
            for (int i = 0; i < size; ++i)
            {
                E inst = new E();
                inst.Read(this);
                value.AddLast(inst);
            }
        }

        public void Read<K,V>(Dictionary<K,V> value) where K : ISerializable, new() where V : ISerializable, new()
        {
            int size = this.ReadInt32();
            for (int i = 0; i < size; ++i)
            {
                var k = new K();
                k.Read(this);
                var v = new V();
                v.Read(this);
                // Indexer assignment means a repeated key keeps the last value instead of
                // throwing.
                value[k] = v;
            }
        }

        public void ReflectionWrite(object obj)
        {
            var type = obj.GetType();
            // Private fields are included, and ReflectionRead must see the fields in this same
            // order, since nothing in the stream names them.
            var fields = type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

            for (int i = 0; i < fields.Length; ++i)
            {
                var finfo = fields[i];
                ValueType t = Util.ValueBox.GetValueType(finfo.FieldType);
                // A field with a known ValueType is boxed and marshalled, and any other field is
                // written recursively as a nested object, so a null nested field throws at
                // GetType.
                if (t != ValueType.UNKNOWN)
                {
                    new ValueBox(t, finfo.GetValue(obj)).Marshal(this);
                }
                else
                {
                    ReflectionWrite(finfo.GetValue(obj));
                }
            }
        }

        public object ReflectionRead(Type type)
        {
            // Activator needs a struct or a type with a public parameterless constructor.
            object val = Activator.CreateInstance(type);
            var fields = type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

            for (int i = 0; i < fields.Length; ++i)
            {
                var finfo = fields[i];
                ValueType t = Util.ValueBox.GetValueType(finfo.FieldType);
                if (t != ValueType.UNKNOWN)
                {
                    // Reads the next boxed value, matching the Marshal call in ReflectionWrite for
                    // the same field.
                    var v = Util.ValueBox.UnMarshal(this);
                    finfo.SetValue(val, v.GetValue());
                }
                else
                {
                    // Nested objects are built recursively, walking fields in the same order as
                    // ReflectionWrite.
                    finfo.SetValue(val, ReflectionRead(finfo.FieldType));
                }
            }

            return val;
        }
    } 
}
