using System;
using Util;

namespace DeBinary
{
    /// <summary>
    /// Binary form of a value: the value's own ISerializable Read/Write.
    /// </summary>
    public class Serializer
    {
        public static object Read(Type type, IStream os)
        {
            ISerializable value = (ISerializable)Activator.CreateInstance(type);
            value.Read(os);
            return value;
        }

        public static void Write(object value, IStream os)
        {
            ((ISerializable)value).Write(os);
        }
    }
}
