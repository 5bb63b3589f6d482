using Util;

namespace config
{
    /// <summary>
    /// What the table manager needs of each table to save and load the zip.
    /// </summary>
    public interface ITableBase
    {
        int count { get; }
        void Read(IStream os, ICfgSerializer ser, bool sync);
        void Write(IStream os, ICfgSerializer ser);
    }
}
