using System;
using System.Collections.Generic;
using System.Text;

namespace config
{
    /// <summary>
    /// Turns a table file into rows of cells: UTF-8 text, one row a line, cells split on tabs.
    /// </summary>
    public class CSVHelper
    {
        public static Func<string, byte[], List<List<string>>> linesConverter = (filetype, bytes) =>
        {
            List<List<string>> rows = new List<List<string>>();
            string[] lines = Encoding.UTF8.GetString(bytes).Split('\n');
            for (int i = 0; i < lines.Length; ++i)
            {
                rows.Add(new List<string>(lines[i].TrimEnd('\r').Split(UserDefineFormatParser.FieldSplit)));
            }
            return rows;
        };
    }
}
