/*
 * Checks the plugin's start-up and configuration: that Start writes every entry to the config file
 * and applies its Harmony patches, which entries go through the server sync, that saving the file
 * reloads values, and that a server's synced values reach a client under the lock. The server test
 * runs a second game in an OtherProcess; the static helpers run there through server.Call.
 * ConnectTo wires the two ZNet peers together by handing each side the other's receive delegate.
 * Values changed by a test are put back in finally blocks, since the game and config file are
 * shared across the collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using BepInEx.Configuration;
using HarmonyLib;
using ServerSync;
using UnityEngine;
using Xunit;
using Toggle = Warrior_Glory.Warrior_GloryPlugin.Toggle;

namespace Warrior_Glory.Tests;

[Collection("Game")]
public class StartAndConfigTests
{
    private readonly GameFixture _game;

    public StartAndConfigTests(GameFixture game) => _game = game;

    /// <summary>
    /// Single throws if the plugin's sync is missing or registered twice.
    /// </summary>
    private static ConfigSync Sync => ConfigSync.configSyncs.Single(s => s.Name == "Solrirex.Warrior_Glory");

    [Fact]
    public void Start_WritesEveryEntryToTheConfigFile_AndAppliesThePatches()
    {
        // Each entry must show its section header and a "key = " line in the file, which the file
        // edits in later tests depend on.
        string text = File.ReadAllText(_game.CfgPath);
        foreach (ConfigEntryBase entry in _game.Plugin.Config.Entries)
        {
            Assert.Contains($"[{entry.Definition.Section}]", text);
            Assert.Contains($"{entry.Definition.Key} = ", text);
        }
        // A floor on the entry count, so an empty or partly built config fails here.
        Assert.True(_game.Plugin.Config.Entries.Count() > 40);
        // A prefix on ZNet.OnNewConnection and a patch on ObjectDB.Awake stand as evidence that
        // patching ran.
        Assert.NotEmpty(Harmony.GetPatchInfo(AccessTools.Method(typeof(ZNet), "OnNewConnection"))!.Prefixes);
        Assert.Contains(Harmony.GetAllPatchedMethods(), m => m.DeclaringType == typeof(ObjectDB) && m.Name == "Awake");
    }

    [Fact]
    public void Config_SyncedEntriesCarryTheNoteAndAreRegistered_LocalOnesAreNot()
    {
        // The lock entry is synced: its description ends with the server note, it is the sync's
        // locking config, and it sits in AllConfigs with SynchronizedConfig set.
        ConfigEntryBase locked = _game.Plugin.Config.Entries.Single(e => e.Definition.Key == "Lock Configuration");
        Assert.EndsWith(" [Synced with Server]", locked.Description.Description);
        Assert.Same(locked, Sync.LockingConfig.BaseConfig);
        Assert.Contains(Sync.AllConfigs, c => c.BaseConfig == locked && c.SynchronizedConfig);

        // Enable Custom UI goes through the sync but is not synchronized, so each client keeps its
        // own value.
        ConfigEntryBase customUi = _game.Plugin.Config.Entries.Single(e => e.Definition.Key == "Enable Custom UI");
        Assert.Contains(Sync.AllConfigs, c => c.BaseConfig == customUi && !c.SynchronizedConfig);

        // These two are never handed to the sync: no note and no registration.
        foreach (string key in new[] { "Enable Generated Configs", "Use Custom Resources" })
        {
            ConfigEntryBase local = _game.Plugin.Config.Entries.Single(e => e.Definition.Key == key);
            Assert.DoesNotContain("Synced with Server", local.Description.Description);
            Assert.DoesNotContain(Sync.AllConfigs, c => c.BaseConfig == local);
        }
    }

    [Fact]
    public void Config_EditingTheFileReloadsTheValues_ABadValueIsIgnoredAndTheRestApplied()
    {
        var entry = (ConfigEntry<int>)_game.Plugin.Config.Entries.Single(e => e.Definition.Key == "Suppression Base Max Progress");
        ConfigEntryBase resources = _game.Plugin.Config.Entries.Single(e => e.Definition.Key == "Use Custom Resources");
        // fired counts DefinitionsChanged events, showing the reload also rebuilds the technique
        // definitions, not only the value.
        int fired = 0;
        void OnChanged() => fired++;
        WarriorTechniqueSystemConfigs.DefinitionsChanged += OnChanged;
        // The watcher has to outlive a collection.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        try
        {
            // One save: a value that can't be read, a line that is not an entry, and an edit.
            _game.SaveCfg("this line is not an entry\n" + File.ReadAllText(_game.CfgPath)
                .Replace("Use Custom Resources = On", "Use Custom Resources = Of")
                .Replace("Suppression Base Max Progress = 12", "Suppression Base Max Progress = 20"));
            // Frames polls across game frames until the condition holds; the edit from 12 to 20
            // applies despite the stray line and the unreadable value in the same save.
            Assert.True(GameFixture.Frames(() => entry.Value == 20 && fired > 0));
            // "Of" can't be read as a Toggle, so Use Custom Resources keeps On.
            Assert.Equal(Warrior_GloryPlugin.Toggle.On, resources.BoxedValue);
        }
        finally
        {
            WarriorTechniqueSystemConfigs.DefinitionsChanged -= OnChanged;
            // Set back to 12, the value the file held before the edit, for the other tests.
            entry.Value = 12;
        }
    }

    /// <summary>
    /// Set only in the other process, by StartServer, and read there by SetOnServer.
    /// </summary>
    private static GameFixture s_serverGame = null!;

    /// <summary>In the other process: the server's game, started with <paramref name="cfg"/> in its config file.</summary>
    private static void StartServer(string cfg)
    {
        s_serverGame = new GameFixture(cfg);
        // A ZNet marked as server, on which the connections in Accept are made.
        new GameObject("_ZNetServer").AddComponent<ZNet>().m_isServer = true;
    }

    /// <summary>In the other process: the server takes a connection from the client end <paramref name="client"/> and gives back its own end.</summary>
    private static Action<string, object[]> Accept(Action<string, object[]> client)
    {
        // The peer sends into the client's receive delegate; OnNewConnection runs the server's
        // connection handling, patched prefix included.
        ZNetPeer peer = ZNet.Connect("client", client);
        ZNet.instance.OnNewConnection(peer);
        return peer.m_rpc.Receive;
    }

    /// <summary>In the other process: a change made on the server.</summary>
    private static void SetOnServer(string key, object value) =>
        s_serverGame.Plugin.Config.Entries.Single(e => e.Definition.Key == key).BoxedValue = value;

    /// <summary>In the other process: the server makes a host one of its admins.</summary>
    private static void MakeAdmin(string host) => ZNet.instance.m_adminList.Add(host);

    /// <summary>This game connects as a client to the server in <paramref name="server"/>.</summary>
    private static (ZNet client, ZNetPeer onClient) ConnectTo(OtherProcess server)
    {
        ZNet client = new GameObject("_ZNetClient").AddComponent<ZNet>();
        Action<string, object[]> toServer = null!;
        // toServer is still null here; the lambda reads it at call time, so the client peer can be
        // made first and its Receive passed to Accept.
        ZNetPeer onClient = ZNet.Connect("server", (method, args) => toServer(method, args));
        toServer = (Action<string, object[]>)server.Call(typeof(StartAndConfigTests), nameof(Accept), (Action<string, object[]>)onClient.m_rpc.Receive)!;
        // Runs last, once both directions are wired.
        client.OnNewConnection(onClient);
        return (client, onClient);
    }

    [Fact]
    public void Config_AServersSyncedValuesReachItsClients_AndItsLockHoldsThemAgainstAllButAdmins()
    {
        var server = new OtherProcess();
        server.Call(typeof(StartAndConfigTests), nameof(StartServer),
            "[Warrior Technique System - General]\nSuppression Base Max Progress = 30\n[Warrior Technique System - UI]\nUI Position X = 100\n");
        var progress = (ConfigEntry<int>)_game.Plugin.Config.Entries.Single(e => e.Definition.Key == "Suppression Base Max Progress");
        var locked = (ConfigEntry<Toggle>)_game.Plugin.Config.Entries.Single(e => e.Definition.Key == "Lock Configuration");
        var uiX = (ConfigEntry<float>)_game.Plugin.Config.Entries.Single(e => e.Definition.Key == "UI Position X");
        var (client, onClient) = ConnectTo(server);
        try
        {
            Assert.Equal(30, progress.Value);
            // The server's 100 doesn't reach the client: UI Position X is local and keeps the
            // client's 330.
            Assert.Equal(330f, uiX.Value);
            server.Call(typeof(StartAndConfigTests), nameof(SetOnServer), "Suppression Base Max Progress", 25);
            // A server change arrives at once, with no frame wait.
            Assert.Equal(25, progress.Value);

            // The lock is on: the client's edits of synced entries give way, of the lock too; a local one stands.
            _game.SaveCfg(File.ReadAllText(_game.CfgPath).Replace("Suppression Base Max Progress = 25", "Suppression Base Max Progress = 40")
                .Replace("Lock Configuration = On", "Lock Configuration = Off").Replace("UI Position X = 330", "UI Position X = 120"));
            // Waiting on the local entry proves the file was reloaded; the synced edits have by
            // then been rolled back to the server's values.
            Assert.True(GameFixture.Frames(() => uiX.Value == 120f));
            Assert.Equal(25, progress.Value);
            Assert.Equal(Toggle.On, locked.Value);

            client.Disconnect(onClient);
            // On disconnect the client returns to its own 12, not the last server value.
            Assert.Equal(12, progress.Value);

            // A client below the server's minimum version gets no values.
            Sync.CurrentVersion = "1.0.0";
            (client, onClient) = ConnectTo(server);
            // Still 12: a client below the minimum version kept its local value.
            Assert.Equal(12, progress.Value);
            client.Disconnect(onClient);

            // An admin's edit stands.
            Sync.CurrentVersion = Warrior_GloryPlugin.ModVersion;
            // The server lists "client", the host name its peer carries, as an admin, so the
            // client's edit of a synced value is kept.
            server.Call(typeof(StartAndConfigTests), nameof(MakeAdmin), "client");
            (client, onClient) = ConnectTo(server);
            _game.SaveCfg(File.ReadAllText(_game.CfgPath).Replace("Suppression Base Max Progress = 25", "Suppression Base Max Progress = 40"));
            Assert.True(GameFixture.Frames(() => progress.Value == 40));
        }
        finally
        {
            // Disconnect before restoring the version and UI X, so later tests start unconnected
            // with 330.
            client.Disconnect(onClient);
            Sync.CurrentVersion = Warrior_GloryPlugin.ModVersion;
            uiX.Value = 330f;
        }
    }
}
