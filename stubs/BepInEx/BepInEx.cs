// Stand-in for the BepInEx loader: the plug-in base class and attribute, paths, logging, the
// main-thread helper, and the Chainloader that does the loader's part (put a plug-in on a new
// GameObject so Awake runs, and enter it in PluginInfos under its GUID).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
        public string Location { get; internal set; } = "";
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>() ?? throw new InvalidOperationException("Plug-in has no BepInPlugin attribute.");
            Info = new PluginInfo { Metadata = metadata, Instance = this, Location = GetType().Assembly.Location };
            Logger = BepInEx.Logging.Logger.CreateLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false);
        }

        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }

    public static class Paths
    {
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public static class ThreadingHelper
    {
        private static readonly ConcurrentQueue<(Delegate, object[])> s_queue = new();

        /// <summary>
        /// Marshals a call onto the game's main thread: it is queued and runs at the main thread's
        /// next frame, which the host gives with <see cref="RunMainThreadQueue"/>.
        /// </summary>
        public static ISynchronizeInvoke SynchronizingObject { get; } = new MainThread();

        public static void RunMainThreadQueue()
        {
            while (s_queue.TryDequeue(out var call)) call.Item1.DynamicInvoke(call.Item2);
        }

        private sealed class MainThread : ISynchronizeInvoke
        {
            public bool InvokeRequired => true;

            public IAsyncResult BeginInvoke(Delegate method, object[] args)
            {
                s_queue.Enqueue((method, args));
                return null;
            }

            public object EndInvoke(IAsyncResult result) => null;
            public object Invoke(Delegate method, object[] args) => throw new NotSupportedException("Only queued calls reach the main thread.");
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();

        /// <summary>
        /// The loader's part: config goes under <paramref name="configPath"/>, the plug-in is put
        /// on a new GameObject (so its Awake runs) and entered under its GUID.
        /// </summary>
        public static T LoadPlugin<T>(string configPath) where T : BaseUnityPlugin
        {
            Paths.ConfigPath = configPath;
            Directory.CreateDirectory(configPath);
            GameObject manager = new("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            T plugin = manager.AddComponent<T>();
            PluginInfos[plugin.Info.Metadata.GUID] = plugin.Info;
            return plugin;
        }

        /// <summary>The game quitting: the plug-in's OnDestroy runs, then it is gone.</summary>
        public static void UnloadPlugin(BaseUnityPlugin plugin)
        {
            plugin.GetType().GetMethod("OnDestroy", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(plugin, null);
            PluginInfos.Remove(plugin.Info.Metadata.GUID);
            UnityEngine.Object.Destroy(plugin.gameObject);
        }
    }
}

namespace BepInEx.Logging
{
    public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32, All = 63 }

    public class LogEventArgs : EventArgs
    {
        public LogEventArgs(object data, LogLevel level, ManualLogSource source) { Data = data; Level = level; Source = source; }
        public object Data { get; }
        public LogLevel Level { get; }
        public ManualLogSource Source { get; }
        public override string ToString() => $"[{Level,-7}:{Source.SourceName,10}] {Data}";
    }

    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public string SourceName { get; }
        public event EventHandler<LogEventArgs> LogEvent;

        public void Log(LogLevel level, object data)
        {
            var args = new LogEventArgs(data, level, this);
            LogEvent?.Invoke(this, args);
            Logger.Write(args);
        }

        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }

    public static class Logger
    {
        /// <summary>What reaches the console; the loader's default leaves debug lines out.</summary>
        public static LogLevel ConsoleLevels { get; set; } = LogLevel.Fatal | LogLevel.Error | LogLevel.Warning | LogLevel.Message | LogLevel.Info;

        public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);

        internal static void Write(LogEventArgs args)
        {
            if ((ConsoleLevels & args.Level) != 0) Console.WriteLine(args);
        }
    }
}
