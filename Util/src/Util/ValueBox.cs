using System;

namespace Util
{
    /// <summary>
    /// A value tagged with its ValueType, written as the tag byte followed by the value.
    /// </summary>
    public class ValueBox
    {
        readonly ValueType m_type;
        readonly object m_value;

        public ValueBox(ValueType type, object value)
        {
            m_type = type;
            m_value = value;
        }

        public object GetValue()
        {
            return m_value;
        }

        public static ValueType GetValueType(Type type)
        {
            if (type.IsEnum) return ValueType.ENUM;
            if (type == typeof(sbyte)) return ValueType.SBYTE;
            if (type == typeof(byte)) return ValueType.BYTE;
            if (type == typeof(char)) return ValueType.CHAR;
            if (type == typeof(short)) return ValueType.INT16;
            if (type == typeof(ushort)) return ValueType.UINT16;
            if (type == typeof(int)) return ValueType.INT32;
            if (type == typeof(uint)) return ValueType.UINIT32;
            if (type == typeof(long)) return ValueType.INT64;
            if (type == typeof(ulong)) return ValueType.UINT64;
            if (type == typeof(float)) return ValueType.FLOAT;
            if (type == typeof(double)) return ValueType.DOUBLE;
            if (type == typeof(decimal)) return ValueType.DECIMAL;
            if (type == typeof(bool)) return ValueType.BOOLEAN;
            if (type == typeof(TimeSpan)) return ValueType.TIMESPANE;
            if (type == typeof(DateTime)) return ValueType.DATETIME;
            if (type == typeof(DateTimeOffset)) return ValueType.DATETIMEOFFSET;
            if (type == typeof(Guid)) return ValueType.GUID;
            if (type == typeof(Fixed)) return ValueType.FEFIXED;
            if (type == typeof(string)) return ValueType.STRING;
            return ValueType.UNKNOWN;
        }

        public void Marshal(IStream os)
        {
            os.WriteInt16((short)m_type);
            switch (m_type)
            {
                case ValueType.SBYTE: os.WriteInt16((sbyte)m_value); break;
                case ValueType.BYTE: os.WriteUInt16((byte)m_value); break;
                case ValueType.CHAR: os.WriteChar((char)m_value); break;
                case ValueType.INT16: os.WriteInt16((short)m_value); break;
                case ValueType.UINT16: os.WriteUInt16((ushort)m_value); break;
                case ValueType.INT32: os.WriteInt32((int)m_value); break;
                case ValueType.UINIT32: os.WriteUInt32((uint)m_value); break;
                case ValueType.INT64: os.WriteInt64((long)m_value); break;
                case ValueType.UINT64: os.WriteUInt64((ulong)m_value); break;
                case ValueType.FLOAT: os.WriteSingle((float)m_value); break;
                case ValueType.DOUBLE: os.WriteDouble((double)m_value); break;
                case ValueType.DECIMAL: os.WriteString(((decimal)m_value).ToString(System.Globalization.CultureInfo.InvariantCulture)); break;
                case ValueType.BOOLEAN: os.WriteInt16((short)((bool)m_value ? 1 : 0)); break;
                case ValueType.TIMESPANE: os.WriteInt64(((TimeSpan)m_value).Ticks); break;
                case ValueType.DATETIME: os.WriteInt64(((DateTime)m_value).ToBinary()); break;
                case ValueType.DATETIMEOFFSET: os.WriteInt64(((DateTimeOffset)m_value).UtcTicks); break;
                case ValueType.GUID: os.WriteGuid((Guid)m_value); break;
                case ValueType.ENUM:
                    os.WriteString(m_value.GetType().AssemblyQualifiedName);
                    os.WriteInt64(Convert.ToInt64(m_value));
                    break;
                case ValueType.FEFIXED: os.WriteFixed((Fixed)m_value); break;
                case ValueType.STRING: os.WriteString((string)m_value); break;
                default: throw new NotSupportedException(m_type.ToString());
            }
        }

        public static ValueBox UnMarshal(IStream os)
        {
            var type = (ValueType)os.ReadInt16();
            object value;
            switch (type)
            {
                case ValueType.SBYTE: value = (sbyte)os.ReadInt16(); break;
                case ValueType.BYTE: value = (byte)os.ReadUInt16(); break;
                case ValueType.CHAR: value = os.ReadChar(); break;
                case ValueType.INT16: value = os.ReadInt16(); break;
                case ValueType.UINT16: value = os.ReadUInt16(); break;
                case ValueType.INT32: value = os.ReadInt32(); break;
                case ValueType.UINIT32: value = os.ReadUInt32(); break;
                case ValueType.INT64: value = os.ReadInt64(); break;
                case ValueType.UINT64: value = os.ReadUInt64(); break;
                case ValueType.FLOAT: value = os.ReadSingle(); break;
                case ValueType.DOUBLE: value = os.ReadDouble(); break;
                case ValueType.DECIMAL: value = decimal.Parse(os.ReadString(), System.Globalization.CultureInfo.InvariantCulture); break;
                case ValueType.BOOLEAN: value = os.ReadInt16() != 0; break;
                case ValueType.TIMESPANE: value = new TimeSpan(os.ReadInt64()); break;
                case ValueType.DATETIME: value = DateTime.FromBinary(os.ReadInt64()); break;
                case ValueType.DATETIMEOFFSET: value = new DateTimeOffset(os.ReadInt64(), TimeSpan.Zero); break;
                case ValueType.GUID: value = os.ReadGuid(); break;
                case ValueType.ENUM:
                    var enumType = Type.GetType(os.ReadString());
                    value = Enum.ToObject(enumType, os.ReadInt64());
                    break;
                case ValueType.FEFIXED: value = os.ReadFixed(); break;
                case ValueType.STRING: value = os.ReadString(); break;
                default: throw new NotSupportedException(type.ToString());
            }
            return new ValueBox(type, value);
        }
    }
}
