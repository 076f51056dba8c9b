using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using System.Runtime.Loader;

namespace Warrior_Glory.Tests;

/// <summary>
/// Another game process on this machine: a load context with its own copies of the stand-ins, the
/// plug-in and this assembly, so the loader, the game and the plug-in there have statics of their
/// own; only the framework, Harmony, xunit and the annotations are shared. Code runs there through
/// a static method of this assembly, called by name; what passes between the two are framework types.
/// </summary>
public sealed class OtherProcess : AssemblyLoadContext
{
    private static readonly string[] Own = { "stubs", "Warrior_Glory", "Warrior_Glory.Tests" };

    public OtherProcess() : base("OtherProcess")
    {
    }

    /// <summary>
    /// Each copy gets a module id of its own: Harmony finds a patch method again by its module's id,
    /// and would otherwise take another process's copy of it.
    /// </summary>
    protected override Assembly? Load(AssemblyName name)
    {
        if (!Own.Contains(name.Name)) return null;
        string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
        byte[] image = File.ReadAllBytes(path);
        using (var pe = new PEReader(new MemoryStream(image)))
        {
            MetadataReader metadata = pe.GetMetadataReader();
            int guids = pe.PEHeaders.MetadataStartOffset + metadata.GetHeapMetadataOffset(HeapIndex.Guid);
            Guid.NewGuid().ToByteArray().CopyTo(image, guids + (MetadataTokens.GetHeapOffset(metadata.GetModuleDefinition().Mvid) - 1) * 16);
        }
        return LoadFromStream(new MemoryStream(image), new MemoryStream(File.ReadAllBytes(Path.ChangeExtension(path, ".pdb"))));
    }

    public object? Call(Type type, string method, params object?[] args) =>
        LoadFromAssemblyName(type.Assembly.GetName()).GetType(type.FullName!)!
            .GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, args);
}
