namespace Util
{
    /// <summary>
    /// Marks an owner of tables that loads them from the binary zip.
    /// </summary>
    public interface ICfgBinaryRead
    {
    }
}
