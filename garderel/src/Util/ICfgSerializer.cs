/*
 * Contract for reading and writing config objects by runtime type, either through an IStream or as
 * JSON text.
 */
using System;

namespace Util
{
    public interface ICfgSerializer
    {
        object Read(Type type, IStream os);
        void Write(object value, IStream os);
        object JsonRead(Type type, string json);
        string JsonWrite(object value);
    }
}
