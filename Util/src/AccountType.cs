/// <summary>
/// Enumerates three account kinds with explicit values 0 to 2, anonymous being zero.
/// </summary>
public enum AccountType
{
    ANONYMOUS=0,
    QQ=1,
    WEIXIN=2,
}
