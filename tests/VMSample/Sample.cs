/*
 * Runs small static methods whose results sum up how the runtime handles arithmetic and
 * conversions, virtual and interface dispatch, type tests and casts, static constructors, struct
 * copies, generics, closures, switches, and exception and finally paths. Many integer results
 * weight separate checks by powers of ten, so one number shows which branches ran. The helper
 * classes (animals, Vec, Item, Box, Maker, Res, SampleError) give these methods objects to work
 * on. Errors and Res keep static counters, which FinallyPaths resets before it uses them.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace VMSample
{
    public static class Calc
    {
        /// <summary>
        /// Division and remainder truncate toward zero. With (17, 5): 85 - 3 + 2 = 84, plus (136
        /// &gt;&gt; 1) = 68 gives 152, XOR 15 gives 151, and the result is -151. With (-17, 5) the
        /// quotient is -3 and the remainder -2.
        /// </summary>
        public static int Ints(int a, int b)
        {
            int r = a * b - a / b + a % b;
            r += (a << 3) >> 1;
            r ^= 0x0f;
            return -r;
        }
        /// <summary>
        /// The (long) cast makes b * b a 64-bit product. a * b already widens b because a is long.
        /// </summary>
        public static long Longs(long a, int b) { return a * b + (a >> 2) - (long)b * b; }
        /// <summary>
        /// With (2.0, 0.75f) this is about 2.667 + 1.414 + (int)1.875, and the cast truncates 1.875
        /// to 1.
        /// </summary>
        public static double Doubles(double a, float b) { return a / b + Math.Sqrt(a) + (int)(b * 2.5f); }
        /// <summary>
        /// With 300, both byte casts keep the low byte 44, (short)90000 wraps to 24464, and 'a' + 1
        /// is 98, for a total of 24650.
        /// </summary>
        public static int Narrow(int a) { return (byte)a + (sbyte)a + (short)(a * 300) + (char)('a' + 1); }
        /// <summary>
        /// Each cast truncates toward zero, so 2.75f gives 2 + (-2) + 2 = 2.
        /// </summary>
        public static int Floats(float f) { return (int)f + (int)-f + (int)(double)f; }
        /// <summary>
        /// The compare is unsigned, so 1 &lt; 0x80000000 holds even though that value read as a
        /// signed int is negative.
        /// </summary>
        public static int UnsignedLess(uint a, uint b) { return a < b ? 1 : 0; }
        /// <summary>
        /// Zero-extends, so uint.MaxValue becomes 4294967295, not -1.
        /// </summary>
        public static long Widen(uint u) { return u; }
        public static double WidenToDouble(uint u) { return u; }
        /// <summary>
        /// A value with the top bit set must convert as a large positive number. 2^63 + 4096 is
        /// exact, since doubles near 2^63 are spaced 2048 apart.
        /// </summary>
        public static double ULongToDouble(ulong u) { return u; }
        /// <summary>
        /// Shift binds tighter than &amp;, so the mask is bit 32. It is only right when shifted in
        /// 64 bits: 1L &lt;&lt; 32 gives 1 and 1L gives 0.
        /// </summary>
        public static int LongBit(long x) { return (x & 1L << 32) != 0 ? 1 : 0; }
    }

    /// <summary>
    /// Speak calls the abstract Sound, so the subclass's Sound is picked at run time. Dog's Speak
    /// chains back here through base and still gets "woof".
    /// </summary>
    public abstract class Animal
    {
        public string name;
        protected Animal(string name) { this.name = name; }
        public abstract string Sound();
        public virtual string Speak() { return name + " says " + Sound(); }
        public override string ToString() { return "animal " + name; }
    }
    public class Dog : Animal
    {
        public Dog() : base("dog") { }
        public override string Sound() { return "woof"; }
        public override string Speak() { return base.Speak() + "!"; }
    }
    /// <summary>
    /// Area reads lives, so a Dispose call (which zeroes lives) changes later Area results.
    /// </summary>
    public class Cat : Animal, IShape, IDisposable
    {
        public int lives = 9;
        public Cat() : base("cat") { }
        public override string Sound() { return "meow"; }
        public int Area() { return lives * 2; }
        public void Dispose() { lives = 0; }
    }
    public interface IShape { int Area(); }

    public static class Dispatch
    {
        /// <summary>
        /// Returns "dog says woof!,cat says meow,18,animal dog,animal dog". The Cat behind IShape
        /// has 9 lives, and concatenating o uses the same ToString override as the explicit call.
        /// </summary>
        public static string Zoo()
        {
            Animal[] zoo = { new Dog(), new Cat() };
            IShape shape = new Cat();
            object o = zoo[0];
            return zoo[0].Speak() + "," + zoo[1].Speak() + "," + shape.Area() + "," + o.ToString() + "," + o;
        }
        /// <summary>
        /// Returns 1011: Cat is IShape and IDisposable, and Dog is an Animal but not IShape.
        /// </summary>
        public static int IsChecks()
        {
            object c = new Cat();
            object d = new Dog();
            return (c is IShape ? 1 : 0) + (c is IDisposable ? 10 : 0) + (d is IShape ? 100 : 0) + (d is Animal ? 1000 : 0);
        }
        public static int CastWrong()
        {
            Animal a = new Cat();
            try
            {
                // The cast is checked at run time, so a Cat throws InvalidCastException and the
                // method returns 2.
                Dog d = (Dog)a;
                return 1;
            }
            catch (InvalidCastException)
            {
                return 2;
            }
        }
    }

    public static class Statics
    {
        public static int Value;
        public static readonly List<string> Log = new List<string>();
        /// <summary>
        /// Runs once before the type is first used, so Read gives 42 + 1 = 43 unless the fields are
        /// changed elsewhere.
        /// </summary>
        static Statics() { Value = 42; Log.Add("cctor"); }
        public static int Read() { return Value + Log.Count; }
    }

    public struct Vec
    {
        public int X, Y;
        public Vec(int x, int y) { X = x; Y = y; }
        public int Len2() { return X * X + Y * Y; }
        public void Scale(int k) { X *= k; Y *= k; }
    }

    public static class Structs
    {
        /// <summary>
        /// b is a copy, so setting X to 10 and scaling by 2 makes b (20, 4) while a stays (1, 2).
        /// The result is 12024.
        /// </summary>
        public static int Copy()
        {
            var a = new Vec(1, 2);
            var b = a;
            b.X = 10;
            b.Scale(2);
            return a.X * 10000 + a.Y * 1000 + b.X + b.Y;
        }
        public static int InList()
        {
            // The list indexer returns a copy, so zeroing v.X leaves the element at (3, 4): 25 +
            // 16 + 0 = 41.
            var list = new List<Vec> { new Vec(3, 4) };
            var v = list[0];
            v.X = 0;
            Vec dflt = default(Vec);
            return list[0].Len2() + v.Len2() + dflt.X;
        }
        public static int InArray()
        {
            var arr = new Vec[2];
            // Array elements are changed in place, unlike list elements, while c is a separate
            // copy: 5*100 + 2*10 + 9 = 529.
            arr[0].X = 5;
            arr[1] = new Vec(1, 1);
            var c = arr[1];
            c.Y = 9;
            return arr[0].X * 100 + arr[1].Len2() * 10 + c.Y;
        }
    }

    public class Item
    {
        public int score;
        public string tag;
        public Item(int score, string tag) { this.score = score; this.tag = tag; }
        public int Score { get { return score; } set { score = value; } }
    }

    public class Box<T>
    {
        public T value;
        public Box(T v) { value = v; }
        public T Get() { return value; }
    }

    public class Maker<T> where T : new()
    {
        /// <summary>
        /// Relies on the new() constraint, so Maker&lt;Cat&gt; gives a Cat with 9 lives and
        /// Maker&lt;List&lt;int&gt;&gt; gives an empty list.
        /// </summary>
        public T Make() { return new T(); }
    }

    public static class Generics
    {
        public static string MakersApart() { return new Maker<Dog>().Make().Speak() + new Maker<Cat>().Make().Speak(); }
        public static int NewOfParameter() { return new Maker<Cat>().Make().lives + new Maker<List<int>>().Make().Count; }
        public static string SortAndIndex()
        {
            var list = new List<Item> { new Item(3, "c"), new Item(1, "a"), new Item(2, "b") };
            // Sorts ascending by score to a, b, c. The scores are distinct, so the unstable sort
            // has only one result.
            list.Sort((x, y) => x.Score.CompareTo(y.Score));
            var map = new Dictionary<int, Item>();
            foreach (var it in list)
                map[it.score] = it;
            Item found;
            string s = "";
            for (int i = 0; i < list.Count; i++)
                s += list[i].tag;
            if (map.TryGetValue(2, out found))
                s += found.tag;
            var box = new Box<Item>(list[2]);
            // s is "abc" plus "b" from key 2. The box adds "c", First adds "a" and the count adds
            // 3, giving "abcbca3".
            return s + box.Get().tag + First(list).tag + map.Count;
        }
        public static T First<T>(List<T> list) { return list[0]; }
        static T Def<T>() { return default(T); }
        public static int Defaults() { return Def<string>() == null && Def<Item>() == null && Def<int>() == 0 ? 1 : 0; }
        public static string ArrayOfSpecified()
        {
            // The cast back from object checks the array type at run time. The result is
            // "2,True,List`1[],List`1", since Type.Name leaves out generic arguments.
            object o = new List<Item>[2];
            var arr = (List<Item>[])o;
            var t = typeof(List<Item>[]);
            return arr.Length + "," + t.IsArray + "," + t.Name + "," + t.GetElementType().Name;
        }
    }

    public static class Lambdas
    {
        /// <summary>
        /// This field is static, so the last closure stored here outlives the call and keeps its
        /// captured sum alive.
        /// </summary>
        static Action s_later;
        /// <summary>
        /// Every lambda that writes sum shares one captured variable. With k = 3: 18 from ForEach,
        /// plus 1000 from s_later, plus 10 from twice(5), plus two odd items times 100000, giving
        /// 201028.
        /// </summary>
        public static int Closures(int k)
        {
            int sum = 0;
            var list = new List<int> { 1, 2, 3 };
            list.ForEach(x => sum += x * k);
            Func<int, int> twice = x => x * 2;
            Predicate<int> odd = x => x % 2 == 1;
            s_later = () => sum += 1000;
            s_later();
            return sum + twice(5) + list.FindAll(odd).Count * 100000;
        }
        static int Triple(int x) { return x * 3; }
        public static int TwoDelegateTypes()
        {
            // One method group converts to two unrelated delegate types, so the result is 3 + 6*10
            // = 63.
            Func<int, int> f = Triple;
            Converter<int, int> c = Triple;
            return f(1) + c(2) * 10;
        }
    }

    public static class Switches
    {
        public static int Int(int n)
        {
            switch (n)
            {
                case 0: return 10;
                case 1: return 11;
                case 2: return 12;
                case 3: return 13;
                case 7: return 17;
                default: return -1;
            }
        }
        public static int Str(string s)
        {
            switch (s)
            {
                case "alpha": return 1;
                case "beta": return 2;
                case "gamma": return 3;
                case "delta": return 4;
                case "epsilon": return 5;
                case "zeta": return 6;
                case "eta": return 7;
                default: return 0;
            }
        }
    }

    public class SampleError : Exception
    {
        public int code;
        public SampleError(int code) : base("sample " + code) { this.code = code; }
    }

    public class Res : IDisposable
    {
        public static int disposed;
        public void Dispose() { disposed++; }
    }

    public static class Errors
    {
        public static int counter;
        static void Thrower() { throw new InvalidOperationException("boom"); }
        static int Raise(int c) { throw new SampleError(c); }

        public static int ParseOr(string s)
        {
            // A FormatException gives -2. Other failures, such as overflow or a null string, fall
            // to the general catch and give -3.
            try { return int.Parse(s); }
            catch (FormatException) { return -2; }
            catch (Exception) { return -3; }
        }
        public static string ScriptError(int c)
        {
            string r = "";
            // The first matching catch wins, so SampleError(3) adds "3" and skips the general
            // clause. The second try adds "|sample 4".
            try { Raise(c); }
            catch (SampleError e) { r += e.code; }
            catch (Exception) { r += "host"; }
            try { Raise(c + 1); }
            catch (Exception e) { r += "|" + e.Message; }
            return r;
        }
        static int ThrowLast(int x)
        {
            try { x++; }
            catch (ArgumentException) { x = 99; }
            // This throw comes after the try, so the catch above cannot see it and the exception
            // reaches the caller.
            throw new InvalidOperationException();
        }
        static int Guard(int a)
        {
            // Throws before the try, so the method's own catch does not apply. ThrowerPlace
            // therefore gets 1 + 10 = 11.
            if (a > 0) throw new InvalidOperationException();
            try { a = 5; }
            catch (InvalidOperationException) { return 1; }
            return a;
        }
        public static int ThrowerPlace()
        {
            int r = 0;
            try { ThrowLast(1); }
            catch (InvalidOperationException) { r += 1; }
            try { r += Guard(1) * 100; }
            catch (InvalidOperationException) { r += 10; }
            return r;
        }
        public static int Finally()
        {
            int r = 0;
            // i = 0 adds 1 + 10 + 100. At i = 1, break leaves both try blocks but both finally
            // blocks still run, adding 110. The result is 221.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    try
                    {
                        if (i == 1) break;
                        r += 1;
                    }
                    finally { r += 10; }
                }
                finally { r += 100; }
            }
            return r;
        }
        static int ReturnInTry()
        {
            int n = 1;
            // n is taken as the return value before the finally adds 10 to counter, so callers get
            // 1.
            try { return n; }
            finally { counter += 10; }
        }
        static void FinallyOut()
        {
            try { Thrower(); }
            finally { counter += 100; }
        }
        public static int FinallyPaths()
        {
            counter = 0;
            Res.disposed = 0;
            int r = ReturnInTry();
            try { FinallyOut(); }
            catch (InvalidOperationException) { counter += 1000; }
            using (var res = new Res()) { r += 2; }
            try
            {
                using (new Res()) { Thrower(); }
            }
            catch (Exception) { r += 4; }
            try
            {
                try { Thrower(); }
                catch (InvalidOperationException) { r += 8; throw; }
            }
            catch (InvalidOperationException) { r += 16; }
            // counter is 10 + 100 + 1000, r is 1 + 2 + 4 + 8 + 16 = 31, and both Res are disposed
            // (one while Thrower throws inside its using), giving 2311110.
            return counter + r * 10000 + Res.disposed * 1000000;
        }
        public static string RethrowInner()
        {
            try
            {
                try { Thrower(); }
                catch (InvalidOperationException)
                {
                    try { throw new ArgumentException("inner"); }
                    catch (ArgumentException) { }
                    // The bare throw rethrows the enclosing catch's InvalidOperationException, not
                    // the ArgumentException already handled, so the method returns "boom".
                    throw;
                }
            }
            catch (Exception e) { return e.Message; }
            return "";
        }
        public static string CaughtType(int zero)
        {
            // With zero the integer division throws, so the result is "DivideByZeroExceptionTrue".
            try { return (1 / zero).ToString(); }
            catch (DivideByZeroException e) { return e.GetType().Name + (e.GetType() == typeof(DivideByZeroException)); }
        }
        public static int Fail(int a) { Thrower(); return a; }
        public static int CatchInCallee() { try { Thrower(); } catch (Exception) { return 1; } return 0; }
        public static int CallsMissing(int a) { return Math.Abs(a) + 1; }
    }
}
