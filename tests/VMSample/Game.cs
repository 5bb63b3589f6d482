/*
 * Provides static entry points that each exercise one group of language or runtime features:
 * enums, string formatting, iterators, events and nested types, host value types, generic
 * collections, reflection, boxing and checked arithmetic. Each folds several results into one
 * returned string or number, so a single comparison checks them all. Mood, Cache<T>, Outer,
 * KeyAttribute and Keyed are fixtures that these methods use. Cache<T> and Outer keep static state
 * that grows with each call, so repeated calls to Members return different values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Numerics;
using System.Reflection;
using System.Text;

namespace VMSample
{
    /// <summary>
    /// Angry = 5 makes Sleepy 6, the next value; Calm stays 0.
    /// </summary>
    public enum Mood { Calm, Angry = 5, Sleepy }

    /// <summary>
    /// Each closed type such as Cache&lt;Item&gt; has its own static list; Add returns the count
    /// after adding, so it rises with each call for the life of the process.
    /// </summary>
    public static class Cache<T>
    {
        public static List<T> items = new List<T>();
        public static int Add(T v) { items.Add(v); return items.Count; }
    }

    public class Outer
    {
        public class Inner { public int v = 7; }
        public int Value { get; set; }
        /// <summary>
        /// Counts every Outer ever constructed and is never reset.
        /// </summary>
        public static int Made { get; private set; }
        public event Action<int> Hit;
        public Outer() { Made++; }
        /// <summary>
        /// Hit is null until a handler is added, so Fire with no handlers does nothing.
        /// </summary>
        public void Fire(int x) { if (Hit != null) Hit(x); }
    }

    public class KeyAttribute : Attribute { }
    public class Keyed
    {
        public static int count;
        /// <summary>
        /// Private field that backs the read-only Hidden property, which adds no field of its own.
        /// </summary>
        int hidden = 1;
        public int Hidden { get { return hidden; } }
        public int a;
        /// <summary>
        /// Only this field carries KeyAttribute, which KeyField looks for.
        /// </summary>
        [Key] public int id = 4;
    }

    public static class Game
    {
        public static string Enums()
        {
            Mood m = Mood.Angry;
            var counts = new Dictionary<Mood, int>();
            counts[m] = 2;
            counts[Mood.Calm] = 1;
            // Returns "Angry,5,2,Sleepy,True": enum values print by name, the cast gives 5 and the
            // bool prints as True.
            return m.ToString() + "," + (int)m + "," + counts[Mood.Angry] + "," + Mood.Sleepy + "," + (m == Mood.Angry);
        }
        public static string Strings(int a, string b)
        {
            var sb = new StringBuilder();
            sb.Append(a).Append(':').Append(b);
            // For a = 3 and b = "ok" the result is "3-ok-007|3:ok|3ok6ok|Ox,y"; D3 pads 7 to three
            // digits, and b.ToUpper()[0] throws when b is empty.
            return string.Format("{0}-{1}-{2:D3}", a, b, 7) + "|" + sb + "|" + string.Format("{0}{1}{2}{3}", a, b, a * 2, b) + "|" + b.ToUpper()[0] + string.Join(",", new[] { "x", "y" });
        }
        static IEnumerable<int> Range(int n)
        {
            for (int i = 0; i < n; i++)
                yield return i * i;
        }
        static IEnumerator Steps(List<string> log)
        {
            log.Add("a");
            yield return null;
            log.Add("b");
            yield return 5;
            log.Add("c");
        }
        public static string Iterators()
        {
            int sum = 0;
            foreach (var v in Range(4))
                sum += v;
            var log = new List<string>();
            var e = Steps(log);
            int n = 0;
            // MoveNext returns true after each of the two yields and false once "c" is logged, so
            // n is 2.
            while (e.MoveNext())
                n++;
            // Range(4) yields 0, 1, 4 and 9, so the result is "14,2,abc".
            return sum + "," + n + "," + string.Join("", log.ToArray());
        }
        public static int Members()
        {
            var o = new Outer();
            o.Value = 4;
            int total = 0;
            // Both lambdas capture total, so Fire(2) adds 2 and then 20.
            o.Hit += x => total += x;
            o.Hit += x => total += x * 10;
            o.Fire(2);
            var inner = new Outer.Inner();
            Cache<Item>.Add(new Item(1, "i"));
            // On the first call in a process this is 22 + 400 + 7000 + 20000 + 100000 = 127422;
            // the Cache<Item> count and Outer.Made grow on later calls.
            return total + o.Value * 100 + inner.v * 1000 + Cache<Item>.Add(new Item(2, "j")) * 10000 + Outer.Made * 100000;
        }
        public static float HostStructs()
        {
            var v = new Vector3(1, 2, 3);
            // Vector3 fields are mutable, so v becomes (5, 2, 3) and then (11, 5, 7).
            v.X = 5;
            v = v * 2 + Vector3.One;
            var arr = new Vector3[2];
            // An array element is a variable, so this sets Y on the stored struct rather than on a
            // copy.
            arr[1].Y = 4;
            var grid = new Vector2[1];
            grid[0] = new Vector2(3, 4);
            // Normalizing (3, 4) gives (0.6, 0.8).
            grid[0] = Vector2.Normalize(grid[0]);
            var points = new System.Drawing.Point[1];
            // Offset on an array element changes the stored Point, so points[0].Y becomes 3.
            points[0].Offset(2, 3);
            var map = new Dictionary<int, Item> { { 1, new Item(5, "a") }, { 2, new Item(6, "b") } };
            int scores = 0;
            foreach (var kv in map)
                scores += kv.Key * kv.Value.score;
            // The vector and point terms add 11 + 5 + 4 + 0.8 + 3; scores adds key times score for
            // both entries.
            return v.X + v.Y + arr[1].Y + scores + grid[0].Y + points[0].Y;
        }
        public static int HostGenerics()
        {
            var items = new List<Item> { new Item(4, "d"), new Item(9, "n") };
            var arr = items.ToArray();
            var big = items.Find(it => it.score > 5);
            var idx = Array.IndexOf(arr, big);
            var tags = items.ConvertAll(it => it.tag);
            // Subtracting x from y sorts by score in descending order, so items[0] holds the
            // highest score.
            Comparison<Item> cmp = (x, y) => y.score - x.score;
            items.Sort(cmp);
            return idx * 100 + tags.Count * 10 + items[0].score;
        }
        public static int TypeKeys()
        {
            var ids = new Dictionary<Type, int>();
            ids.Add(typeof(Dog), 1);
            ids.Add(typeof(Cat), 2);
            var types = new Dictionary<int, Type> { { 2, typeof(Cat) } };
            object c = new Cat();
            // c is typed object, but GetType gives Cat at run time, so the result is 2 * 10 + 1 +
            // 100 = 121.
            return ids[c.GetType()] * 10 + ids[typeof(Dog)] + (types[2] == c.GetType() ? 100 : 0);
        }
        public static string FieldsFound()
        {
            var fields = typeof(Item).GetFields();
            // Array.Find returns the first public field of type string, or null if there is none.
            var tag = Array.Find(fields, f => f.FieldType == typeof(string));
            var names = new List<FieldInfo>(fields).ConvertAll(f => f.Name);
            return tag.Name + "," + tag.GetValue(new Item(1, "x")) + "," + string.Join(",", names.ToArray());
        }
        public static string KeyField()
        {
            var key = Array.Find(typeof(Keyed).GetFields(), f => f.IsDefined(typeof(KeyAttribute)));
            // Gives "id4", then counts 2 public instance fields (a, id), 1 non-public instance
            // field (hidden) and 1 public static field (count): "id4211".
            return key.Name + key.GetValue(new Keyed()) + typeof(Keyed).GetFields(BindingFlags.Public | BindingFlags.Instance).Length
                + typeof(Keyed).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Length + typeof(Keyed).GetFields(BindingFlags.Public | BindingFlags.Static).Length;
        }
        public static string DefaultFlags()
        {
            // GetFields with no flags returns public instance and static fields, three for Keyed;
            // lookups of a missing name return null, so both checks print True.
            return typeof(string).GetField("Empty").Name + typeof(Math).GetFields().Length + typeof(Keyed).GetFields().Length
                + typeof(Environment).GetProperty("NewLine").Name + typeof(Environment).GetProperties().Length + (typeof(string).GetField("None") == null) + (typeof(string).GetProperty("None") == null);
        }
        public static string HostAttributes()
        {
            var zero = typeof(decimal).GetField("Zero", BindingFlags.Public | BindingFlags.Static);
            var copy = typeof(string).GetMethod("Copy");
            var handle = typeof(System.Threading.WaitHandle).GetProperty("Handle");
            // Passing false limits each check to attributes declared on that member itself.
            return zero.IsDefined(typeof(System.Runtime.CompilerServices.DecimalConstantAttribute), false) + "," + copy.GetCustomAttributes(typeof(ObsoleteAttribute), false).Length
                + "," + handle.IsDefined(typeof(ObsoleteAttribute), false) + "," + typeof(ObsoleteAttribute).IsDefined(typeof(AttributeUsageAttribute), false);
        }
        public static int MemberCompare()
        {
            var tag = typeof(Item).GetField("tag");
            // Item and Keyed are distinct types, so the last term adds 100.
            return (tag != null ? 1 : 0) + (tag == typeof(Item).GetField("score") ? 10 : 0) + (typeof(Item) != typeof(Keyed) ? 100 : 0);
        }
        public static string ElementType()
        {
            // Gives "Item" followed by False, since Item takes no type arguments.
            return typeof(Item[]).GetElementType().Name + typeof(Item).IsGenericType;
        }
        public static string BoxedEnumerator()
        {
            IDictionary map = new Dictionary<int, int> { { 1, 10 }, { 2, 20 } };
            var s = "";
            // The non-generic enumerator yields each entry as object, which foreach unboxes to
            // DictionaryEntry.
            foreach (DictionaryEntry e in map)
                s += e.Key + "=" + e.Value + ";";
            return s;
        }
        public static string NullCtorArgument()
        {
            // A null string starts the builder empty, so the result is "aa".
            return new StringBuilder((string)null).Append(new string('a', 2)).ToString();
        }
        public static int ReadonlyHostStruct()
        {
            // Both calls return new values and leave MinValue and Zero unchanged: day 4 plus 2
            // hours gives 6.
            return DateTime.MinValue.AddDays(3).Day + TimeSpan.Zero.Add(TimeSpan.FromHours(2)).Hours;
        }
        public static string ObjectText()
        {
            object o = new Keyed();
            // Keyed does not override ToString, so both halves print the type name,
            // VMSample.Keyed.
            return o.ToString() + "|" + ("at " + o);
        }
        public static string BoxedEnum()
        {
            object o = Mood.Sleepy;
            // All three forms print Sleepy, and (Mood)o unboxes back to the enum.
            return o.ToString() + "," + o + "," + (Mood)o;
        }
        public static string BoxedZero()
        {
            object a = 0, b = 0L, c = Mood.Calm;
            // Boxed zeros are objects, not null, so the result is "True,0,0,True,Calm,True".
            return (a != null) + "," + a + "," + b + "," + (c != null) + "," + c + "," + (a is int);
        }
        public static string WrapperCasts()
        {
            object t = typeof(Item);
            object f = typeof(Item).GetFields();
            // Casting back from object recovers the Type and the FieldInfo array unchanged.
            return ((Type)t).Name + ((FieldInfo[])f).Length + (t is Type ? "+" : "-");
        }
        public static int Checked(int a, int b)
        {
            // checked makes an int overflow, such as int.MaxValue + 1, throw OverflowException,
            // which is reported as -1.
            try { return checked(a + b); }
            catch (OverflowException) { return -1; }
        }
    }
}
