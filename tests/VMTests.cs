/*
 * Starts the interpreter once per process from the sample's built bytes, and separately loads the
 * same bytes as an ordinary reflection assembly. Most checks go through Same, which runs one
 * static method by name and signature both ways and compares the results. A few checks compare the
 * interpreter against fixed values. Two tests build their own Env instead: one on a copy of the
 * sample with a call renamed through Mono.Cecil, one on generated assemblies that reference each
 * other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Mono.Cecil;
using Mono.Cecil.Cil;
using VM;
using Xunit;

/// <summary>
/// Runs tests/VMSample (built with the tests, loaded from its bytes) under the interpreter through
/// CuaEntry, and compares with the same code run natively where the result can be computed there.
/// CuaEntry holds one interpreter per process, so every VM test lives in this one class.
/// </summary>
public class VMTests
{
    /// <summary>
    /// The files are read again from the VMSample folder under the test output directory on every
    /// call.
    /// </summary>
    static byte[] SampleBytes(string ext) => File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "VMSample", "VMSample" + ext));

    /// <summary>
    /// Lazy's default mode runs this factory on one thread only, so StartUp happens once however
    /// many tests need it. Type forces it before any lookup.
    /// </summary>
    static readonly Lazy<bool> s_started = new Lazy<bool>(() =>
    {
        var code = new RawCode { dll = SampleBytes(".dll"), pdb = SampleBytes(".pdb") };
        CuaEntry.StartUp(CuaEntry.AssemblyType.CUA, new[] { code }, Util.Logger.Instance, RuntimeEnvironment.GetRuntimeDirectory());
        return true;
    });
    /// <summary>
    /// This native copy has its own statics, so values such as Statics.Value or Errors.counter are
    /// not shared with the interpreter's copy.
    /// </summary>
    static readonly Lazy<Assembly> s_native = new Lazy<Assembly>(() => Assembly.Load(SampleBytes(".dll"), SampleBytes(".pdb")));

    /// <summary>
    /// Returns the interpreter's type handle as an object. The assert fails the test when the name
    /// is not found.
    /// </summary>
    static object Type(string name)
    {
        Assert.True(s_started.Value);
        var t = CuaEntry.GetType("VMSample." + name);
        Assert.NotNull(t);
        return t;
    }

    /// <summary>
    /// Always invokes as static with a null instance. The signature chooses among overloads.
    /// </summary>
    static object Vm(string type, string method, Type[] sig, params object[] args)
    {
        var t = Type(type);
        var m = CuaEntry.GetMethod(t, method, sig);
        Assert.NotNull(m);
        return CuaEntry.Invoke(m, null, args);
    }

    static object Vm(string type, string method) => Vm(type, method, System.Type.EmptyTypes);

    /// <summary>The VM's result equals the native one (results come back with their stack kind, so
    /// primitives are compared as the native type).</summary>
    static void Same(string type, string method, Type[] sig, params object[] args)
    {
        // Native Invoke wraps any exception from the method in TargetInvocationException, so a
        // throwing sample method fails the test here.
        var expected = s_native.Value.GetType("VMSample." + type).GetMethod(method, sig).Invoke(null, args);
        var actual = Vm(type, method, sig, args);
        // Only primitive expected values trigger a conversion. Strings and null are compared as
        // returned.
        if (expected != null && expected.GetType().IsPrimitive && actual != null)
            actual = Convert.ChangeType(actual, expected.GetType());
        Assert.Equal(expected, actual);
    }

    static void Same(string type, string method) => Same(type, method, System.Type.EmptyTypes);

    [Fact]
    public void ArithmeticAndConversions()
    {
        var ii = new[] { typeof(int), typeof(int) };
        // The negative case checks that division and remainder truncate toward zero on both sides.
        Same("Calc", "Ints", ii, 17, 5);
        Same("Calc", "Ints", ii, -17, 5);
        Same("Calc", "Longs", new[] { typeof(long), typeof(int) }, 1L << 40, -3);
        Same("Calc", "Doubles", new[] { typeof(double), typeof(float) }, 2.0, 0.75f);
        Same("Calc", "Narrow", new[] { typeof(int) }, 300);
        Same("Calc", "Floats", new[] { typeof(float) }, 2.75f);
        // 0x80000000 is negative when read as signed, so a signed compare would give 0 instead of
        // 1.
        Same("Calc", "UnsignedLess", new[] { typeof(uint), typeof(uint) }, 1u, 0x80000000u);
        Same("Calc", "Widen", new[] { typeof(uint) }, uint.MaxValue);
        Same("Calc", "WidenToDouble", new[] { typeof(uint) }, uint.MaxValue);
        // The top bit is set, so a signed conversion would give a negative double.
        Same("Calc", "ULongToDouble", new[] { typeof(ulong) }, 0x8000000000001000UL);
        // Bit 32 set and clear: the mask is right only if the shift is done in 64 bits.
        Same("Calc", "LongBit", new[] { typeof(long) }, 1L << 32);
        Same("Calc", "LongBit", new[] { typeof(long) }, 1L);
    }

    [Fact]
    public void ObjectsAndDispatch()
    {
        // The calling convention host code uses: create a script object, then call its methods.
        var dogType = Type("Dog");
        // A script object comes back wrapped as a CuaInstance, which Invoke then takes as the
        // instance.
        var dog = CuaEntry.CtorInvoke(dogType);
        Assert.IsType<CuaInstance>(dog);
        Assert.Equal("dog says woof!", CuaEntry.Invoke(CuaEntry.GetMethod(dogType, "Speak"), dog));
        var catType = Type("Cat");
        Assert.Equal("cat says meow", CuaEntry.Invoke(CuaEntry.GetMethod(catType, "Speak"), CuaEntry.CtorInvoke(catType)));

        // 18 is the Cat's 9 lives times 2, read through IShape.
        Assert.Equal("dog says woof!,cat says meow,18,animal dog,animal dog", Vm("Dispatch", "Zoo"));
        Assert.Equal(1011, Vm("Dispatch", "IsChecks"));
        // Each side runs its own static constructor, so both read 43.
        Same("Statics", "Read");
        Same("Structs", "Copy");
        Same("Structs", "InList");
        Same("Structs", "InArray");
    }

    [Fact]
    public void GenericsLambdasSwitches()
    {
        Same("Generics", "SortAndIndex");
        Same("Generics", "NewOfParameter");
        Same("Generics", "MakersApart");
        Same("Lambdas", "Closures", new[] { typeof(int) }, 3);
        Same("Lambdas", "TwoDelegateTypes");
        Same("Generics", "ArrayOfSpecified");
        // 0, 3 and 7 match cases, while 5 and -1 reach the default.
        foreach (var n in new[] { 0, 3, 5, 7, -1 })
            Same("Switches", "Int", new[] { typeof(int) }, n);
        foreach (var s in new[] { "alpha", "delta", "eta", "omega" })
            Same("Switches", "Str", new[] { typeof(string) }, s);
    }

    [Fact]
    public void GameFeatures()
    {
        Same("Game", "Enums");
        Same("Game", "Strings", new[] { typeof(int), typeof(string) }, 12, "ab");
        Same("Game", "Iterators");
        Same("Game", "Members");
        Same("Game", "HostStructs");
        Same("Game", "HostGenerics");
        Same("Game", "TypeKeys");
        Same("Game", "FieldsFound");
        Same("Game", "KeyField");
        Same("Game", "DefaultFlags");
        Same("Game", "HostAttributes");
        Same("Game", "MemberCompare");
        Same("Game", "ElementType");
        Same("Game", "BoxedEnumerator");
        Same("Game", "NullCtorArgument");
        Same("Game", "ReadonlyHostStruct");
        Same("Game", "ObjectText");
        Same("Game", "BoxedEnum");
        Same("Game", "BoxedZero");
        Same("Game", "WrapperCasts");
        Same("Game", "Checked", new[] { typeof(int), typeof(int) }, 1, 2);
        Same("Game", "Checked", new[] { typeof(int), typeof(int) }, int.MaxValue, 2);
    }

    [Fact]
    public void Exceptions()
    {
        // "x" takes the FormatException path and gives -2.
        Same("Errors", "ParseOr", new[] { typeof(string) }, "12");
        Same("Errors", "ParseOr", new[] { typeof(string) }, "x");
        Same("Errors", "ScriptError", new[] { typeof(int) }, 3);
        Same("Errors", "ThrowerPlace");
        Same("Errors", "Finally");
        // FinallyPaths resets its counters first, so its result does not depend on earlier calls.
        Same("Errors", "FinallyPaths");
        Same("Errors", "RethrowInner");
        Same("Errors", "CaughtType", new[] { typeof(int) }, 0);
        Same("Dispatch", "CastWrong");
        Same("Generics", "Defaults");
    }

    /// <summary>A separate interpreter (Env) with no reference path, on the sample with one call
    /// renamed to a method that does not exist.</summary>
    static readonly Lazy<Env> s_patched = new Lazy<Env>(() =>
    {
        // Reads the sample without its pdb, renames the operand of the first call in CallsMissing
        // (Math.Abs), and writes the module to memory.
        var module = ModuleDefinition.ReadModule(new MemoryStream(SampleBytes(".dll")));
        var method = module.GetType("VMSample.Errors").Methods.First(m => m.Name == "CallsMissing");
        ((MethodReference)method.Body.Instructions.First(i => i.OpCode == OpCodes.Call).Operand).Name = "AbsentAbs";
        var patched = new MemoryStream();
        module.Write(patched);
        // A new Env with a null reference path, separate from CuaEntry's interpreter.
        var env = new Env(Util.Logger.Instance, null);
        env.LoadModule(new[] { new RawCode { dll = patched.ToArray() } });
        return env;
    });

    [Fact]
    public void FailedCallsLeaveNothingBehind()
    {
        var env = s_patched.Value;
        // An unknown assembly is reported as false rather than by an exception.
        Assert.False(env.LoadAssembly("NoSuchAssembly", new Version(1, 0)));
        var errors = env.GetType("VMSample.Errors");
        // Main logs the failure and returns the default; Call rethrows the original exception.
        Assert.Equal(0, env.Main(errors.GetMethod("Fail"), null, 5));
        Assert.Throws<InvalidOperationException>(() => env.Call(errors.GetMethod("Fail"), null, 5));
        // An exception thrown and caught inside interpreted code lets the call return normally.
        Assert.Equal(1, env.Call(errors.GetMethod("CatchInCallee"), null));
        // Loading succeeded despite the renamed call. The missing method only shows up when the
        // call runs, as MissingMethodException.
        Assert.Throws<MissingMethodException>(() => env.Call(errors.GetMethod("CallsMissing"), null, -4));
        // No frames remain after the failed calls, so the dumped trace is empty.
        Assert.Equal("", env.RetriveAndDumpStackTrace(new LinkedList<string>(), null));
    }

    /// <summary>Two assemblies on the reference path that reference each other at a version other than
    /// their own: each is walked once.</summary>
    [Fact]
    public void ReferenceCycleOfOtherVersions()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        // Each assembly is version 1.0 but references the other at 2.0, so resolution has to
        // follow a cycle across a version mismatch.
        foreach (var pair in new[] { new[] { "VMCycleA", "VMCycleB" }, new[] { "VMCycleB", "VMCycleA" } })
        {
            var asm = AssemblyDefinition.CreateAssembly(new AssemblyNameDefinition(pair[0], new Version(1, 0)), pair[0], ModuleKind.Dll);
            asm.MainModule.AssemblyReferences.Add(new AssemblyNameReference(pair[1], new Version(2, 0)));
            asm.Write(Path.Combine(dir, pair[0] + ".dll"));
        }
        // True shows the walk finished.
        Assert.True(new Env(Util.Logger.Instance, dir).LoadAssembly("VMCycleA", new Version(1, 0)));
        Directory.Delete(dir, true);
    }
}
