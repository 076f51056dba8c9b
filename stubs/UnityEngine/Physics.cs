// Stand-in for Unity's physics components (Collider, Rigidbody) and the asset bundle. The bundle
// is the plug-in's placeholder: a text list, a line per asset, "<Kind> <name> [Component ...]";
// each listed asset loads as a blank object of that name and kind, an unlisted name as null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
    }

    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> m_assets = new(StringComparer.Ordinal);

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            using var reader = new StreamReader(stream);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2 || parts[0].StartsWith("#")) continue;
                if (parts[0] == "Bundle") { bundle.name = parts[1]; continue; }
                bundle.m_assets[parts[1]] = Make(parts[0], parts[1], parts.Skip(2));
            }
            return bundle;
        }

        private static Object Make(string kind, string name, IEnumerable<string> components)
        {
            if (kind == "GameObject")
            {
                // A prefab: its components stay asleep until a copy of it is made.
                var go = new GameObject(name);
                go.SetActive(false);
                foreach (string component in components) go.AddComponent(FindType(component));
                go.MarkPrefab();
                return go;
            }
            var asset = (Object)Activator.CreateInstance(FindType(kind), true)!;
            asset.name = name;
            return asset;
        }

        // The stand-ins' own assembly: another load context of the game holds its own copy.
        private static Type FindType(string name) =>
            typeof(AssetBundle).Assembly.GetType(name) ?? typeof(AssetBundle).Assembly.GetType("UnityEngine." + name)
            ?? throw new InvalidDataException("Unknown asset kind " + name);

        public T LoadAsset<T>(string name) where T : Object => m_assets.TryGetValue(name, out Object o) ? o as T : null;
        public Object LoadAsset(string name, Type type) => m_assets.TryGetValue(name, out Object o) && type.IsInstanceOfType(o) ? o : null;
        public T[] LoadAllAssets<T>() where T : Object => m_assets.Values.OfType<T>().ToArray();
        public bool Contains(string name) => m_assets.ContainsKey(name);
    }
}
