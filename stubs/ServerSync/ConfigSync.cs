// Replacement for the ServerSync library: the members the plug-in calls. It keeps which entries
// are registered, which of them follow the server, and the locking entry.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;

namespace ServerSync
{
    public abstract class OwnConfigEntryBase
    {
        public abstract ConfigEntryBase BaseConfig { get; }
        public bool SynchronizedConfig = true;
    }

    public class SyncedConfigEntry<T> : OwnConfigEntryBase
    {
        public readonly ConfigEntry<T> SourceConfig;
        public SyncedConfigEntry(ConfigEntry<T> sourceConfig) { SourceConfig = sourceConfig; }
        public override ConfigEntryBase BaseConfig => SourceConfig;

        public T Value
        {
            get => SourceConfig.Value;
            set => SourceConfig.Value = value;
        }
    }

    public class ConfigSync
    {
        public static readonly List<ConfigSync> configSyncs = new();

        public readonly string Name;
        public string DisplayName;
        public string CurrentVersion;
        public string MinimumRequiredVersion;

        private readonly Dictionary<ConfigEntryBase, OwnConfigEntryBase> allConfigs = new();
        private OwnConfigEntryBase lockedConfig;

        public ConfigSync(string name)
        {
            Name = name;
            configSyncs.Add(this);
        }

        public IEnumerable<OwnConfigEntryBase> AllConfigs => allConfigs.Values;
        public OwnConfigEntryBase LockingConfig => lockedConfig;

        public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
        {
            if (allConfigs.TryGetValue(configEntry, out OwnConfigEntryBase existing)) return (SyncedConfigEntry<T>)existing;
            var synced = new SyncedConfigEntry<T>(configEntry);
            allConfigs[configEntry] = synced;
            return synced;
        }

        public SyncedConfigEntry<T> AddLockingConfigEntry<T>(ConfigEntry<T> lockingConfig) where T : IConvertible
        {
            if (lockedConfig != null) throw new Exception("Cannot initialize locking ConfigEntry twice");
            SyncedConfigEntry<T> synced = AddConfigEntry(lockingConfig);
            lockedConfig = synced;
            return synced;
        }
    }
}
