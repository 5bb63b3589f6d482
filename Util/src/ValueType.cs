/// <summary>
/// Numeric codes for value kinds, returned by ValueBox.GetValueType: UNKNOWN is zero, 1 to 19 cover
/// primitives, time, Guid, enum and Fixed, and STRING is 31.
/// </summary>
public enum ValueType
{
    UNKNOWN = 0,
    SBYTE = 1,
    BYTE = 2,
    CHAR = 3,
    INT16 = 4,
    UINT16 = 5,
    INT32 = 6,
    UINIT32 = 7,
    INT64 = 8,
    UINT64 = 9,
    FLOAT = 10,
    DOUBLE = 11,
    DECIMAL = 12,
    BOOLEAN = 13,
    TIMESPANE = 14,
    DATETIME = 15,
    DATETIMEOFFSET = 16,
    GUID = 17,
    ENUM = 18,
    FEFIXED = 19,
    STRING = 31
}
