/*
 * Converts rows of text cells into record objects by reflection over their public instance fields,
 * and writes record lists back out as tab-separated text. CsvUnmarsh drops header and blank rows
 * and hands each row to DeserializeO together with the previous record, so a row can either start
 * a record or extend the ExcelX2 list of the previous one. DeserializeO walks the fields and
 * consumes cells left to right through a shared column index, while ConvertToType turns one cell
 * into one value. Collections packed into one cell are split on '|', ';' or '&' by the nesting
 * depth from GetLayer, and class values are split on ','.
 */
using Util;
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.IO;

namespace config
{

    public class UserDefineFormatParser
    {
        public const char FieldSplit = '\t';

        /// <summary>
        /// Indexed by layer - 1: the innermost collections split on '|', the next level out on ';',
        /// and the third on '&amp;'.
        /// </summary>
        static char[] ListSplits = new char[] { '|', ';', '&' };

        public static object DeserializeO(Type destType, IList<string> lines)
        {
            int column = 0;
            return DeserializeO(destType, lines, null, ref column);
        }



        internal static object DeserializeO(Type destType, IList<string> lines, object lastValue)
        {

            int column = 0;
            return DeserializeO(destType, lines, lastValue, ref column);
        }
        internal static object DeserializeO(Type destType, IList<string> lines, object lastValue, ref int column)
        {

            // Cells are consumed in the order in which GetFields returns these fields.
            FieldInfo[] fields = destType.GetFields(BindingFlags.Public | BindingFlags.Instance);
            FieldInfo listField = null;

            // The scan runs from the end and stops at the first non-ignored field with
            // ExcelX2Attribute, so when several fields have it, the last one in array order
            // becomes the list field.
            for (int i = fields.Length - 1; i >= 0; i--)
            {
                FieldInfo field = fields[i];

                if (field.IsDefined(typeof(Util.IgnoreAttribute), true))
                    continue;
                if (field.IsDefined(typeof(Util.ExcelX2Attribute), true))
                {
                    listField = field;
                    break;
                }
            }

            object value = lastValue;
            //note: use same data object for list node
            //      the node's other data should same as last node
            if (lastValue == null || !string.IsNullOrEmpty(lines[column]) || listField == null)
            {
                // A fresh object is made unless there is a previous value, the current cell is
                // blank and the type has a list field. In that case the row continues lastValue.
                value = Activator.CreateInstance(destType);
            }

            for (int i = 0; i < fields.Length; i++)
            {
                FieldInfo field = fields[i];

                if (field.IsDefined(typeof(Util.IgnoreAttribute), true))
                    continue;

                if (field == listField)
                {
                    // The list of a continued record already holds the elements of earlier rows. A
                    // new record gets a fresh list when the field starts out null.
                    IList list = (IList)field.GetValue(value);
                    if (list == null)
                    {
                        list = (IList)Activator.CreateInstance(field.FieldType);
                        field.SetValue(value, list);
                    }
                    // The element type is deserialized against the last element, so a blank first
                    // cell can continue that element's own nested list. The element is appended
                    // only when a different object comes back. For example, rows "A","x" and then
                    // "","y", for a record with Name and an ExcelX2 List<Item> whose Item has one
                    // field, give a single record A with items x and y.
                    object lastNodeObj = list.Count > 0 ? list[list.Count - 1] : null;
                    Type genericParamType = field.FieldType.GetGenericArguments()[0];
                    object listValue = DeserializeO(genericParamType, lines, lastNodeObj, ref column);
                    if (listValue != lastNodeObj)
                    {
                        list.Add(listValue);
                    }
                }
                else
                {
                    if (field.IsDefined(typeof(Util.ColumnAttribute), true))
                    {
                        // ColumnAttribute fields spread a nested object over the next cells
                        // instead of packing it into one cell, and they always build a new
                        // instance.
                        object obj = DeserializeO(field.FieldType, lines, null, ref column);
                        if (lastValue != value)
                            field.SetValue(value, obj);
                    }
                    else
                    {
                        // When value is the reused lastValue, the cell is still consumed so that
                        // column stays aligned, but the field keeps the value from the earlier
                        // row.
                        object obj = ConvertToType(field.FieldType, lines, ref column);
                        if (lastValue != value)
                            field.SetValue(value, obj);
                    }

                }
            }

            return value;
        }


        /// <summary>
        /// Every branch consumes exactly one cell. Blank cells give zero, false, an empty array,
        /// list or dictionary, or a default instance. A bool is true only for "1", and any other integer gives
        /// false.
        /// </summary>
        public static object ConvertToType(Type type, IList<string> lines, ref int column)
        {
            if (type == typeof(string))
            {
                // Returned as it is, blank included.
                return lines[column++];
            }
            else if (type == typeof(char))
            {
                string str = lines[column++];
                if (string.IsNullOrEmpty(str))
                    return (char)0;
                return char.Parse(str);
            }
            else if (type == typeof(short))
            {
                string str = lines[column++];
                if (string.IsNullOrEmpty(str))
                    return (short)0;
                return short.Parse(str);
            }
            else if (type == typeof(int))
            {
                string str = lines[column++];
                if (string.IsNullOrEmpty(str))
                    return 0;
                return int.Parse(str);
            }
            else if (type == typeof(float))
            {
                string str = lines[column++];
                if (string.IsNullOrEmpty(str))
                    return 0.0f;
                // Invariant culture, so the cell must use '.' as the decimal point whatever the
                // machine's locale.
                return float.Parse(str, CultureInfo.InvariantCulture);
            }
            else if (type == typeof(double))
            {
                string str = lines[column++];
                if (string.IsNullOrEmpty(str))
                    return 0.0d;
                return double.Parse(str, CultureInfo.InvariantCulture);
            }
            else if (type == typeof(bool))
            {
                string str = lines[column++];
                if (string.IsNullOrEmpty(str))
                    return false;
                return int.Parse(str) == 1;
            }
            else if (type == typeof(Fixed))
            {
                string str = lines[column++];
                if (string.IsNullOrEmpty(str))
                    return Fixed.Zero;
                // The cell holds the integer handed to Fixed.InnerNew, not decimal text.
                return Fixed.InnerNew(long.Parse(str));
            }
            else if (type == typeof(Fixed.DIMI))
            {
                string str = lines[column++];
                if (string.IsNullOrEmpty(str))
                    return new Fixed.DIMI { };
                return new Fixed.DIMI { v = long.Parse(str) };
            }
            else if (type.IsEnum)
            {
                string str = lines[column++];
                if (string.IsNullOrEmpty(str))
                {
                    return Enum.ToObject(type, 0);
                }
                // Enum.Parse accepts a member name or its numeric text. A blank cell gives the
                // value 0 even if no member has it.
                return Enum.Parse(type, str);
            }
            else if (type.IsArray || type == typeof(Array))
            {
                string str = lines[column++];
                // The whole array is packed into this one cell, and ConvertToArray splits it.
                return ConvertToArray(type, str);
            }
            else if (type.IsClass
                || type.IsValueType/*IsStruct*/)
            {
                // Generic types implementing IList<> are split as lists, and IDictionary<,> as
                // dictionaries. Other types are read as one cell holding comma-separated fields.
                if (type.IsGenericType)
                {
                    Type genericType = type.GetGenericTypeDefinition();
                    if (Helper.HasImplementedRawGeneric(genericType, typeof(IList<>)))
                    {
                        string str = lines[column++];
                        return ConvertToList(type, str);
                    }
                    if (Helper.HasImplementedRawGeneric(genericType, typeof(IDictionary<,>)))
                    {
                        string str = lines[column++];
                        return ConvertToDict(type, str);
                    }

                    if (type.IsClass || type.IsValueType)
                    {
                        string str = lines[column++];
                        return ConvertToClass(type, str);
                    }
                    throw new Exception("Not support type!");
                }
                else
                {
                    string str = lines[column++];
                    return ConvertToClass(type, str);
                }
            }
            else
                throw new Exception("Not support type!");
        }

        /// <summary>
        /// Returns how many separator levels the cell text of a type uses. Primitives, enums, Fixed
        /// and Fixed.DIMI give 0, and each array or IList&lt;&gt; wrapper adds one. Other classes
        /// or structs take the deepest of their non-ignored, non-ExcelX2 fields; strings and
        /// dictionaries have no public instance fields and give 0. For example, int[] is 1 and
        /// List&lt;int[]&gt; is 2.
        /// </summary>
        private static int GetLayer(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(Fixed) || type == typeof(Fixed.DIMI))
            {
                return 0;
            }
            else if (type.IsArray || type == typeof(Array))
            {
                return 1 + GetLayer(type.GetElementType());
            }
            else if (type.IsClass || type.IsValueType)
            {
                int typeMaxDepth = 0;
                if (type.IsGenericType)
                {
                    Type genericType = type.GetGenericTypeDefinition();
                    if (Helper.HasImplementedRawGeneric(genericType, typeof(IList<>)))
                    {
                        return 1 + GetLayer(type.GetGenericArguments()[0]);
                    }
                }

                FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
                for (int i = fields.Length - 1; i >= 0; i--)
                {
                    FieldInfo field = fields[i];

                    if (field.IsDefined(typeof(Util.IgnoreAttribute), true)
                        || field.IsDefined(typeof(Util.ExcelX2Attribute), true))
                        continue;

                    int fieldLayer = GetLayer(field.FieldType);
                    if (fieldLayer > typeMaxDepth)
                    {
                        typeMaxDepth = fieldLayer;
                    }
                }
                return typeMaxDepth;
            }
            else
                return 0;
        }

        public static object ConvertToArray(Type type, string elementStr)
        {

            Type elementType = type.GetElementType();
            if (string.IsNullOrEmpty(elementStr))
            {
                return Array.CreateInstance(elementType, 0);
            }
            else
            {
                int layer = GetLayer(type);
                // Splits on the separator for this depth; for example, int[] at layer 1 splits
                // "1|2|3" on '|'. Each part goes to ConvertToType as a one-cell row at index i, so
                // a nested collection inside a part is split again with the next inner separator.
                var subStrs = elementStr.Split(ListSplits[layer - 1]);
                Array insArray = Array.CreateInstance(elementType, subStrs.Length);
                for (int i = 0; i < subStrs.Length; i++)
                {
                    int column = i;
                    insArray.SetValue(ConvertToType(elementType, subStrs, ref column), i);
                }
                return insArray;
            }
        }
        public static object ConvertToList(Type type, string elementStr)
        {
            // Activator creates the concrete list type, so that type needs a parameterless
            // constructor. A blank cell gives that empty list.
            IList insList = (IList)Activator.CreateInstance(type);
            if (string.IsNullOrEmpty(elementStr))
            {
                return insList;
            }
            else
            {
                int layer = GetLayer(type);
                Type elementType = type.GetGenericArguments()[0];
                // For example, List<int[]> is layer 2: "1|2;3" splits on ';' into "1|2" and "3",
                // which ConvertToArray splits on '|' to give [[1,2],[3]].
                var subStrs = elementStr.Split(ListSplits[layer - 1]);
                for (int i = 0; i < subStrs.Length; i++)
                {
                    int column = i;
                    insList.Add(ConvertToType(elementType, subStrs, ref column));
                }
                return insList;
            }
        }
        /// <summary>
        /// Entries are separated by ';' and key from value by '|', whatever the nesting depth. A
        /// blank cell gives an empty dictionary, and an entry without '|' a blank value. A
        /// duplicate key throws from Add.
        /// </summary>
        public static object ConvertToDict(Type type, string elementStr)
        {
            if (string.IsNullOrEmpty(elementStr))
                return Activator.CreateInstance(type);
            var subStrs = elementStr.Split(';');
            IDictionary insDict = (IDictionary)Activator.CreateInstance(type);
            Type[] paramsTypes = type.GetGenericArguments();

            for (int i = 0; i < subStrs.Length; i++)
            {
                // The appended '|' guarantees at least two parts, so column2 = 1 always exists.
                // "a" splits into "a" and "", and "a|b" splits into "a", "b" and an extra "" that
                // is ignored.
                var elements = (subStrs[i] + "|").Split('|');
                int column1 = 0, column2 = 1;
                object key = ConvertToType(paramsTypes[0], elements, ref column1);
                object value = ConvertToType(paramsTypes[1], elements, ref column2);
                insDict.Add(key, value);
            }
            return insDict;
        }
        public static object ConvertToClass(Type type, string line)
        {
            if (string.IsNullOrEmpty(line))
            {
                return Activator.CreateInstance(type);
            }
            // Each comma-separated part feeds one field through DeserializeO, in GetFields order.
            // Any parts beyond the last field are left unread.
            string[] subStrs = line.Split(',');
            return DeserializeO(type, subStrs);
        }

        public static void CsvMarsh<TValue>(List<TValue> RecordArray, TextWriter os)
        {
            int col = 0;
            for(int i = 0; i < RecordArray.Count; ++i)
            {
                TValue record = RecordArray[i];
                // col only marks the first record: the header of field names is written once, just
                // before it. An empty list therefore writes nothing, not even a header.
                if (0 == col)
                {
                    Type type = typeof(TValue);
                    // The header and every value row list the same fields in the same order, so
                    // each value sits under its own name.
                    FieldInfo[] fi = type.GetFields();
                    int c = 0;
                    StringBuilder line = new StringBuilder();
                    for(int j = 0; j < fi.Length; ++j)
                    {
                        if (c > 0)
                            line.Append(FieldSplit);
                        line.Append(fi[j].Name);
                        ++c;
                    }
                    os.WriteLine(line.ToString());
                    ++col;
                }

                {
                    Type type = typeof(TValue);
                    FieldInfo[] fi = type.GetFields();
                    int c = 0;
                    StringBuilder line = new StringBuilder();
                    for (int j = 0; j < fi.Length; ++j)
                    {
                        if (c > 0)
                            line.Append(FieldSplit);
                        // Invariant culture keeps decimal points as '.', and a null field becomes
                        // an empty string.
                        line.Append(Convert.ToString(fi[j].GetValue(record), CultureInfo.InvariantCulture));
                        ++c;
                    }
                    os.WriteLine(line.ToString());
                }

            }
        }

        /// <summary>
        /// Counts the cells that the fields of a type take. A plain field counts one, a
        /// ColumnAttribute field counts its own type's cells, and a generic field counts the public
        /// fields of its first generic argument. For example, a string Name plus an ExcelX2
        /// List&lt;Item&gt;, where Item has two int fields, gives 1 + 2 = 3.
        /// </summary>
        internal static int ValidColumn(Type destType)
        {

            int columnCnt = 0;
            FieldInfo[] fields = destType.GetFields(BindingFlags.Public | BindingFlags.Instance);

            for (int i = fields.Length - 1; i >= 0; i--)
            {
                FieldInfo field = fields[i];

                if (field.IsDefined(typeof(Util.IgnoreAttribute), true))
                    continue;

                if (field.IsDefined(typeof(Util.ColumnAttribute), true))
                {
                    columnCnt += ValidColumn(field.FieldType);
                    continue;
                }
                if (field.FieldType.IsGenericType)
                {
                    Type[] genericParamTypes = field.FieldType.GetGenericArguments();
                    columnCnt += ValidColumn(genericParamTypes[0]);
                }
                else
                {
                    columnCnt += 1;
                }
            }

            return columnCnt;
        }

        public static List<TValue> CsvUnmarsh<TValue>(List<List<string>> lines, int headers) where TValue : class
        {
            List<TValue> RecordArray = new List<TValue>();
            int validcols = ValidColumn(typeof(TValue));
            // Rows before index headers are header lines and are skipped.
            for (int i = headers; i < lines.Count; ++i)
            {
                List<string> line = lines[i];
                {
                    // Rows whose first validcols cells are all blank are dropped.
                    bool hasValue = false;
                    for(int j = 0; j < line.Count && j < validcols; ++j)
                    {
                        if (!string.IsNullOrEmpty(line[j]))
                        {
                            hasValue = true;
                            break;
                        }
                    }
                    if (hasValue)
                    {
                        // Passing the previous record lets DeserializeO continue it. When the same
                        // object comes back, the row only added to that record's list, so no new
                        // record is appended.
                        TValue lastValue = RecordArray.Count > 0 ? RecordArray[RecordArray.Count - 1] : default(TValue);
                        TValue value = (TValue)DeserializeO(typeof(TValue), line, lastValue);
                        if (value != lastValue)
                        {
                            RecordArray.Add(value);
                        }
                    }
                }
            }
            return RecordArray;
        }
    }

}
