namespace VM
{
    /// <summary>
    /// Primitive codes kept in the low bits of a stack slot; they equal Helper._Boolean .. Helper._Double
    /// because StackObject.SetBoxIV stores Helper.GetPrimitiveCode in the same bits.
    /// </summary>
    static class Constant
    {
        public const uint BooleanCode = Helper._Boolean;
        public const uint ByteCode = Helper._Byte;
        public const uint SByteCode = Helper._SByte;
        public const uint CharCode = Helper._Char;
        public const uint Int16Code = Helper._Int16;
        public const uint UInt16Code = Helper._UInt16;
        public const uint Int32Code = Helper._Int32;
        public const uint UInt32Code = Helper._UInt32;
        public const uint Int64Code = Helper._Int64;
        public const uint UInt64Code = Helper._UInt64;
        public const uint SingleCode = Helper._Single;
        public const uint DoubleCode = Helper._Double;
    }

    /// <summary>
    /// The stack slot kinds (StackObject.VT) under the names the field and property setters use.
    /// </summary>
    static class ValueTypes
    {
        public const uint Int = StackObject.Integer;
        public const uint Long = StackObject.Long;
        public const uint Float = StackObject.Float;
        public const uint Double = StackObject.Double;
        public const uint Object = StackObject.Object;
    }
}
