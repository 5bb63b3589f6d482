/*
 * Collects small static helpers: character-class tests on code points, a reflection check for
 * generic interfaces, reflection-based key lookup, byte array copy, reverse and compare, and
 * conversion between DateTime and a uint count of seconds since the start of 2000.
 */
using System;
using System.Reflection;

namespace Util
{
    public static class Helper
    {
        public static readonly DateTime twepoch = new DateTime(2000, 1, 1);

        private const int CopyThreshold = 12;
        /// <summary>
        /// Covers the CJK Unified Ideographs block only, not its extension blocks.
        /// </summary>
        public static bool IsValidChinese(int unicode)
        {
            return (unicode >= 0x4E00) && (unicode <= 0x9FFF);
        }

        public static bool IsAlphabet(int unicode)
        {
            return ((unicode >= 97) && (unicode <= 122)) || ((unicode >= 65) && (unicode <= 90));
        }

        /// <summary>
        /// Accepts digits plus '-', '.' and '_' only; letters are tested separately by IsAlphabet.
        /// </summary>
        public static bool IsValidLetter(int unicode)
        {
            return ((((unicode >= 0x30) && (unicode <= 0x39)) || (unicode == 0x2d)) || (unicode == 0x2e)) || (unicode == 0x5f);
        }

        /// <summary>
        /// Compares against open generic definitions, so passing typeof(IList&lt;&gt;) matches any
        /// IList&lt;T&gt;. Interfaces inherited from base types count too, since GetInterfaces
        /// returns them.
        /// </summary>
        public static bool HasImplementedRawGeneric(Type type, Type generic)
        {
            return Array.Exists(type.GetInterfaces(), x => generic == (x.IsGenericType ? x.GetGenericTypeDefinition() : x));
        }

        //剥开value，找到key字段的值
        public static K CaculateKey<K>(object value)
        {
            // The first public instance field marked PrimaryKey wins; otherwise the first field is
            // used. GetFields does not guarantee an order, a type with no public fields throws at
            // fis[0], and a field value of another type than K throws on the cast.
            var fis = value.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
            FieldInfo keyFi = fis[0];
            for (var i = 1; i < fis.Length; i++)
            {
                var att = fis[i].GetCustomAttributes(typeof(PrimaryKeyAttribute), true);
                if (att.Length != 0)
                {
                    keyFi = fis[i];
                    break;
                }
            }

            return (K)keyFi.GetValue(value);
        }

        public static void Swap<T>(ref T x, ref T y)
        {
            T t = x;
            x = y;
            y = t;
        }

        /// <summary>
        /// Counts up to 12 use a plain byte loop and larger counts use Buffer.BlockCopy; either way
        /// the call copies bytes srcOffset..srcOffset+count-1 to dst starting at dstOffset.
        /// </summary>
        public static void Copy(byte[] src, int srcOffset, byte[] dst, int dstOffset, int count)
        {
            if (count > CopyThreshold)
            {
                Buffer.BlockCopy(src, srcOffset, dst, dstOffset, count);
            }
            else
            {
                for (int i = srcOffset + count, j = srcOffset; j < i; ++j)
                {
                    dst[dstOffset++] = src[j];
                }
            }
        }

        public static void Reverse(byte[] bytes)
        {
            for (int i = 0, j = bytes.Length - 1; i < j; i++, j--)
            {
                byte t = bytes[i];
                bytes[i] = bytes[j];
                bytes[j] = t;
            }
        }

        public static bool Compare(byte[] src, byte[] dst)
        {
            if (src.Length == dst.Length)
            {
                for (int i = 0; i < src.Length; i++)
                {
                    if (src[i] != dst[i]) return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Truncates to whole seconds. The date must be on or after twepoch and within uint range,
        /// about 136 years, for the value to round-trip through FromClock.
        /// </summary>
        public static uint Clock(DateTime to)
        {
            return (uint)(to - twepoch).TotalSeconds;
        }

        public static DateTime FromClock(uint clock)
        {
            return twepoch.AddSeconds(clock);
        }
    }
}
