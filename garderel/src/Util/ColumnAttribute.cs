using System;

namespace Util
{
    /// <summary>
    /// Marks a field whose type spreads over several cells of the row instead of one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ColumnAttribute : Attribute
    {
    }
}
