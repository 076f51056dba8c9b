// Replacement for the ServerSync library: the members the plug-in calls, and the library's work
// over the game's network. A connecting client sends its version; the server answers with its
// version and the values of its synced entries (registered with SynchronizedConfig, the locking
// entry among them). The client takes them while it is connected and gets its own back when it
// disconnects; a peer below MinimumRequiredVersion gets no values. A server's change of a synced
// entry reaches its clients. While the server's lock is on, a client that is not a server admin
// cannot change a synced entry: it goes back to the server's value.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;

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

        /// <summary>On a server: the clients that were sent its values.</summary>
        private readonly List<ZRpc> m_clients = new();
        /// <summary>On a client while connected: the server's values, and the client's own from before.</summary>
        private Dictionary<OwnConfigEntryBase, object> m_serverValues;
        private readonly Dictionary<OwnConfigEntryBase, object> m_ownValues = new();
        private bool m_isAdmin;

        static ConfigSync()
        {
            var harmony = new Harmony("ServerSync");
            harmony.Patch(AccessTools.Method(typeof(ZNet), nameof(ZNet.OnNewConnection)), new HarmonyMethod(typeof(ConfigSync), nameof(OnNewConnection)));
            harmony.Patch(AccessTools.Method(typeof(ZNet), nameof(ZNet.Disconnect)), new HarmonyMethod(typeof(ConfigSync), nameof(OnDisconnect)));
        }

        public ConfigSync(string name)
        {
            Name = name;
            configSyncs.Add(this);
        }

        public IEnumerable<OwnConfigEntryBase> AllConfigs => allConfigs.Values;
        public OwnConfigEntryBase LockingConfig => lockedConfig;

        private string RpcName => Name + " ConfigSync";

        public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
        {
            if (allConfigs.TryGetValue(configEntry, out OwnConfigEntryBase existing)) return (SyncedConfigEntry<T>)existing;
            var synced = new SyncedConfigEntry<T>(configEntry);
            allConfigs[configEntry] = synced;
            configEntry.SettingChanged += (_, _) => OnSettingChanged(synced);
            return synced;
        }

        public SyncedConfigEntry<T> AddLockingConfigEntry<T>(ConfigEntry<T> lockingConfig) where T : IConvertible
        {
            if (lockedConfig != null) throw new Exception("Cannot initialize locking ConfigEntry twice");
            SyncedConfigEntry<T> synced = AddConfigEntry(lockingConfig);
            lockedConfig = synced;
            return synced;
        }

        private static void OnNewConnection(ZNetPeer peer, ZNet __instance)
        {
            foreach (ConfigSync sync in configSyncs)
            {
                peer.m_rpc.Register<ZPackage>(sync.RpcName, sync.RPC_ConfigSync);
                if (__instance.IsServer()) continue;
                var pkg = new ZPackage();
                pkg.Write(sync.CurrentVersion);
                peer.m_rpc.Invoke(sync.RpcName, pkg);
            }
        }

        private static void OnDisconnect(ZNetPeer peer, ZNet __instance)
        {
            foreach (ConfigSync sync in configSyncs)
            {
                if (__instance.IsServer())
                {
                    sync.m_clients.Remove(peer.m_rpc);
                    continue;
                }
                sync.m_serverValues = null;
                foreach (var own in sync.m_ownValues) own.Key.BaseConfig.BoxedValue = own.Value;
                sync.m_ownValues.Clear();
            }
        }

        /// <summary>
        /// On a server, a client's version: a client of a version it accepts gets the values. On a
        /// client, the server's version and values.
        /// </summary>
        private void RPC_ConfigSync(ZRpc rpc, ZPackage pkg)
        {
            if (new Version(pkg.ReadString()) < new Version(MinimumRequiredVersion)) return;
            if (ZNet.instance.IsServer())
            {
                m_clients.Add(rpc);
                SendValues(rpc, AllConfigs);
                return;
            }
            m_isAdmin = pkg.ReadBool();
            m_serverValues ??= new Dictionary<OwnConfigEntryBase, object>();
            for (int count = pkg.ReadInt(); count > 0; count--)
            {
                string section = pkg.ReadString(), key = pkg.ReadString(), value = pkg.ReadString();
                OwnConfigEntryBase entry = AllConfigs.FirstOrDefault(c => c.BaseConfig.Definition.Section == section && c.BaseConfig.Definition.Key == key);
                if (entry == null) continue;
                m_ownValues.TryAdd(entry, entry.BaseConfig.BoxedValue);
                m_serverValues[entry] = TomlTypeConverter.ConvertToValue(value, entry.BaseConfig.SettingType);
                entry.BaseConfig.BoxedValue = m_serverValues[entry];
            }
        }

        /// <summary>The server's version, whether the client is an admin, and the values of the synced entries.</summary>
        private void SendValues(ZRpc rpc, IEnumerable<OwnConfigEntryBase> entries)
        {
            List<OwnConfigEntryBase> synced = entries.Where(e => e.SynchronizedConfig).ToList();
            var pkg = new ZPackage();
            pkg.Write(CurrentVersion);
            pkg.Write(ZNet.instance.m_adminList.Contains(rpc.m_socket.GetHostName()));
            pkg.Write(synced.Count);
            foreach (OwnConfigEntryBase entry in synced)
            {
                pkg.Write(entry.BaseConfig.Definition.Section);
                pkg.Write(entry.BaseConfig.Definition.Key);
                pkg.Write(entry.BaseConfig.GetSerializedValue());
            }
            rpc.Invoke(RpcName, pkg);
        }

        /// <summary>
        /// A server sends the change to its clients. On a client that is no admin, while the
        /// server's lock is on, a synced entry goes back to the server's value.
        /// </summary>
        private void OnSettingChanged(OwnConfigEntryBase entry)
        {
            if (entry.SynchronizedConfig) foreach (ZRpc client in m_clients) SendValues(client, new[] { entry });
            if (m_serverValues == null || m_isAdmin || !m_serverValues.TryGetValue(entry, out object serverValue)) return;
            if (m_serverValues.TryGetValue(lockedConfig, out object locked) && Convert.ToBoolean(locked)) entry.BaseConfig.BoxedValue = serverValue;
        }
    }
}
