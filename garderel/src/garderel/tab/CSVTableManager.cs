/*
 * Keeps one instance of each config table and moves the tables to and from a zip archive that
 * holds one binary entry per table, named after the table's class. Saving writes each non-empty
 * table through its Write into its own entry. Loading maps each entry name back to a table with
 * GetTable and hands that table the inflated bytes to read, either at once or lazily.
 */
using System.Collections.Generic;
using System.IO;
using Util;

using Config = config;

namespace garderel.tab
{
        public sealed class CSVTableManager : Util.CSingleton<CSVTableManager>, Util.ICfgBinaryRead
    {

		public List<Config::ITableBase> tables = new List<Config::ITableBase>();
		public CSVTableManager()
		{
			tables.Add(new map());
			tables.Add(new activity());
			tables.Add(new messageTip());
			tables.Add(new name());
			tables.Add(new item());
			tables.Add(new lvl());
		}

		//保存为zip压缩后的二进制文件
		public void SaveBinaryZipFile(string path, ICfgSerializer ser)
		{
			using (var stream = System.IO.File.Open(path, System.IO.FileMode.OpenOrCreate))
			{
				// OpenOrCreate keeps the bytes of an existing file, so the file is cut to zero
				// length to stop a shorter archive leaving old data at its end.
				stream.SetLength(0);
				using (var zipStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(stream))
				{
					for (int i = 0; i < tables.Count; ++i)
					{
						Config::ITableBase table = tables[i];
						// Reading count parses the table if needed. Empty tables get no entry, so
						// on load they keep whatever state they already had.
						if (table.count <= 0)
							continue;
						MemoryStream cache = new MemoryStream();
						table.Write(new RawStream(cache), ser);
						var entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(tables[i].GetType().Name);
						entry.DateTime = System.DateTime.Now;
						entry.Size = cache.Length;
						zipStream.PutNextEntry(entry);
						// GetBuffer can be longer than the data written, so only cache.Length
						// bytes are copied.
						zipStream.Write(cache.GetBuffer(), 0, (int)cache.Length);
						zipStream.CloseEntry();
						zipStream.Flush();
					}
				}
				stream.Close();
			}
		}

		public void LoadBinaryZipFile(byte[] bytes, ICfgSerializer ser, bool sync = true)
		{
			MemoryStream stream = new MemoryStream(bytes);
			using (var zipStream = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(stream))
			{
				ICSharpCode.SharpZipLib.Zip.ZipEntry entry = null;
				while ((entry = zipStream.GetNextEntry()) != null)
				{
					string[] names = entry.Name.Split('/');
					// Only the last path segment counts, and GetTable drops everything from the
					// first '.', so "dir/item.bytes" matches the class item.
					Config::ITableBase table = GetTable(names[names.Length - 1]);
					if (table == null)
						continue;
					int cachelen = Zip.InflateNotSafe(zipStream);
					MemoryStream cache = new MemoryStream(cachelen);
					cache.Write(Zip.dangers_4M, 0, cachelen);
					cache.Seek(0, SeekOrigin.Begin);
					table.Read(new RawStream(cache), ser, sync);
				}
			}
		}
		public Config::ITableBase GetTable(string name)
		{
			string tableName = name.Split('.')[0];

			var id = tables.FindIndex(it => it.GetType().Name == tableName);
			if (id >= 0)
				return tables[id];
			return null;
		}

	};


}
