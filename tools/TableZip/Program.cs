using System.IO;
using Util;

namespace TableZip
{
    /// <summary>
    /// Reads each table's text file (data folder, "&lt;table&gt;.txt", header row first) through the
    /// tables' own UnMarsh and writes the zip with CSVTableManager.SaveBinaryZipFile.
    /// Arguments: the data folder and the zip to write.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            var manager = new garderel.tab.CSVTableManager();
            for (int i = 0; i < manager.tables.Count; ++i)
            {
                string path = Path.Combine(args[0], manager.tables[i].GetType().Name + ".txt");
                ((ICSVSerializer)manager.tables[i]).UnMarsh(config.CSVHelper.linesConverter("txt", File.ReadAllBytes(path)), 1);
            }
            manager.SaveBinaryZipFile(args[1], null);
        }
    }
}
