/*
 * Holds one table of records of a single class, read lazily from a binary stream or parsed from
 * rows of CSV cells. The records are served as an ordered list plus a dictionary keyed by the
 * field marked PrimaryKeyAttribute. Read only stores the stream; the first accessor call runs
 * CheckInternal, which reads a count and then that many records. Both load paths share
 * m_alreadyparse, so whichever runs first wins and later loads leave the records as they are.
 * Write emits the same count-then-records layout that CheckInternal reads back.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Util;
using System.IO;

namespace config
{
    public class CSVTable<T, TKey, TValue> : ConfigTable<T,TKey,TValue>, Util.ICSVSerializer where T : CSVTable<T, TKey, TValue> where TValue : class,new()
    {

       public void Marsh(TextWriter os)
       {
            UserDefineFormatParser.CsvMarsh(RecordList, os);
       }
       public void UnMarsh(string filetype, byte[] bytes, int headerline)
       {
            UnMarsh(CSVHelper.linesConverter.Invoke(filetype, bytes), headerline);
       }
       public void UnMarsh(List<List<string>> lines, int headerline)
       {
            // The flag is set before parsing so that the RecordList and RecordDict getters used
            // below return at once. Otherwise they would run CheckInternal with a null stream and
            // replace the parsed list with an empty one.
            if (m_alreadyparse)
                return;
            m_alreadyparse = true;

            // Only the first public instance field carrying PrimaryKeyAttribute is used. Without
            // one, every record still lands in RecordList and RecordDict stays empty. A duplicate
            // key throws from Dictionary.Add.
            FieldInfo primaryKey = Array.Find(typeof(TValue).GetFields(BindingFlags.Instance | BindingFlags.Public), it => it.IsDefined(typeof(PrimaryKeyAttribute)));
            m_lists = UserDefineFormatParser.CsvUnmarsh<TValue>(lines, headerline);
            m_dicts = new Dictionary<TKey, TValue>(RecordList.Count);
            for (int i = 0; i < RecordList.Count; ++i)
            {
                TValue d = RecordList[i];
                if (primaryKey != null)
                    RecordDict.Add((TKey)primaryKey.GetValue(d), d);
            }
        }
    }

    public class ConfigTable<T, TKey, TValue> : CSingleton<T>, ITableBase where T : ConfigTable<T, TKey, TValue> where TValue : class,new()
    {

        private IStream m_os;
        private ICfgSerializer m_ser;

        protected bool m_alreadyparse = false;

        public List<TValue> RecordList { get { CheckInternal(); return m_lists; } }
        public Dictionary<TKey, TValue> RecordDict { get { CheckInternal(); return m_dicts; } }
        public int count { get { CheckInternal(); return RecordList.Count; } }
        protected List<TValue> m_lists;
        protected Dictionary<TKey, TValue> m_dicts;
        public TValue First()
        {
            CheckInternal();
            // Throws ArgumentOutOfRangeException on an empty table, as Last does.
            return RecordList[0];
        }
        public TValue Last()
        {
            CheckInternal();
            return RecordList[RecordList.Count - 1];
        }
        public TValue Find(TKey key)
        {
            CheckInternal();
            TValue value = default(TValue);
            // TValue is a class, so a missing key returns null.
            RecordDict.TryGetValue(key, out value);
            return value;
        }
        public TValue Find(Predicate<TValue> match)
        {
            CheckInternal();
            int find = RecordList.FindIndex(match);
            if(find >= 0)
            {
                return RecordList[find];
            }
            return default(TValue);
        }
        public List<TValue> FindAll(Predicate<TValue> match)
        {
            CheckInternal();
            List<TValue> result = new List<TValue>();
            for (int i = 0; i < RecordList.Count; ++i)
            {
                TValue value = RecordList[i];
                if (match(value))
                {
                    result.Add(value);
                }
            }
            return result;
        }

        public void Read(IStream os, ICfgSerializer ser, bool sync)
        {
            this.m_os = os;
            this.m_ser = ser;

            // With sync false nothing is read yet, so the stream must stay readable until the
            // first accessor triggers CheckInternal.
            if (sync)
            {
                CheckInternal();
            }
        }

        public void Write(IStream os, ICfgSerializer ser)
        {
            // Reading RecordList here loads the records first if they have not been read yet.
            os.WriteInt32(RecordList.Count);
            for(int i = 0; i < RecordList.Count; ++i)
            {
                (RecordList[i] as ISerializable).Write(os);
            }
        }

        public virtual void Process() { }
        private void CheckInternal()
       { 
            if (m_alreadyparse)
                return;
            m_alreadyparse = true;
            if (m_os != null)
            {
                int count = m_os.ReadInt32();
                m_lists = new List<TValue>(count);
                m_dicts = new Dictionary<TKey, TValue>(count);
                FieldInfo primaryKey = Array.Find(typeof(TValue).GetFields(BindingFlags.Instance | BindingFlags.Public), it => it.IsDefined(typeof(PrimaryKeyAttribute)));
                for (int i = 0; i < count; i++)
                {
                    // Each record's Read must consume exactly its own bytes, because the next
                    // record starts where it stops.
                    TValue d = new TValue();
                    (d as ISerializable).Read(m_os);
                    RecordList.Add(d);
                    if (primaryKey != null)
                    {
                        object key = primaryKey.GetValue(d);
                        RecordDict.Add((TKey)key, d);
                    }
                }
            }
            else
            {
                // With no stream the table becomes empty but is still marked parsed, so a later
                // Read with sync set does not fill it.
                m_lists = new List<TValue>();
                m_dicts = new Dictionary<TKey, TValue>();
            }
        }
    }

}
