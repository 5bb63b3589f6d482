/// <summary>
/// Enumerates gender values with explicit numbers, zero being the unknown default.
/// </summary>
public enum Gender
{
    UNKNOW=0,
    MALE=1,
    FEMALE=2,
}
