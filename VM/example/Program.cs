using System;
using System.IO;
using System.Runtime.InteropServices;
using VM;

/// <summary>
/// The VM as a library: runs example/Lib (Example.Counter) under the interpreter from its dll and
/// pdb bytes.
/// </summary>
class Program
{
    static void Main()
    {
        var dir = Path.Combine(AppContext.BaseDirectory, "ExampleLib");
        var code = new RawCode
        {
            dll = File.ReadAllBytes(Path.Combine(dir, "ExampleLib.dll")),
            pdb = File.ReadAllBytes(Path.Combine(dir, "ExampleLib.pdb")),
        };
        CuaEntry.StartUp(CuaEntry.AssemblyType.CUA, new[] { code }, Util.Logger.Instance, RuntimeEnvironment.GetRuntimeDirectory());
        var type = CuaEntry.GetType("Example.Counter");
        var counter = CuaEntry.CtorInvoke(type);
        var add = CuaEntry.GetMethod(type, "Add", typeof(int), typeof(int));
        CuaEntry.Invoke(add, counter, 2, 3);
        Console.WriteLine("Counter: Add(2, 3) then Add(4, 5) gives " + CuaEntry.Invoke(add, counter, 4, 5));
    }
}
