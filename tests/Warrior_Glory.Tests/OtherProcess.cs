using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;

namespace Warrior_Glory.Tests;

/// <summary>
/// Another game process on this machine: a load context with its own copies of the stand-ins, the
/// plug-in and this assembly, so the loader, the game and the plug-in there have statics of their
/// own; only the framework, Harmony and xunit are shared. Code runs there through a static method
/// of this assembly, called by name; what passes between the two are framework types.
/// </summary>
public sealed class OtherProcess : AssemblyLoadContext
{
    private static readonly string[] Own = { "stubs", "Warrior_Glory", "Warrior_Glory.Tests", "JetBrains.Annotations" };

    public OtherProcess() : base("OtherProcess")
    {
    }

    protected override Assembly? Load(AssemblyName name) =>
        Own.Contains(name.Name) ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;

    public object? Call(Type type, string method, params object?[] args) =>
        LoadFromAssemblyName(type.Assembly.GetName()).GetType(type.FullName!)!
            .GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, args);
}
