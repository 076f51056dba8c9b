using System;
using System.IO;
using System.Linq;
using System.Threading;
using BepInEx.Configuration;
using HarmonyLib;
using ServerSync;
using Xunit;

namespace Warrior_Glory.Tests;

[Collection("Game")]
public class StartAndConfigTests
{
    private readonly GameFixture _game;

    public StartAndConfigTests(GameFixture game) => _game = game;

    private static ConfigSync Sync => ConfigSync.configSyncs.Single(s => s.Name == "Solrirex.Warrior_Glory");

    [Fact]
    public void Start_WritesEveryEntryToTheConfigFile_AndAppliesThePatches()
    {
        string text = File.ReadAllText(_game.CfgPath);
        foreach (ConfigEntryBase entry in _game.Plugin.Config.Entries)
        {
            Assert.Contains($"[{entry.Definition.Section}]", text);
            Assert.Contains($"{entry.Definition.Key} = ", text);
        }
        Assert.True(_game.Plugin.Config.Entries.Count() > 40);
        Assert.NotEmpty(Harmony.GetPatchInfo(AccessTools.Method(typeof(ZNet), "OnNewConnection"))!.Prefixes);
        Assert.Contains(Harmony.GetAllPatchedMethods(), m => m.DeclaringType == typeof(ObjectDB) && m.Name == "Awake");
    }

    [Fact]
    public void Config_SyncedEntriesCarryTheNoteAndAreRegistered_LocalOnesAreNot()
    {
        ConfigEntryBase locked = _game.Plugin.Config.Entries.Single(e => e.Definition.Key == "Lock Configuration");
        Assert.EndsWith(" [Synced with Server]", locked.Description.Description);
        Assert.Same(locked, Sync.LockingConfig.BaseConfig);
        Assert.Contains(Sync.AllConfigs, c => c.BaseConfig == locked && c.SynchronizedConfig);

        ConfigEntryBase customUi = _game.Plugin.Config.Entries.Single(e => e.Definition.Key == "Enable Custom UI");
        Assert.Contains(Sync.AllConfigs, c => c.BaseConfig == customUi && !c.SynchronizedConfig);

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
            Assert.True(GameFixture.Frames(() => entry.Value == 20 && fired > 0));
            Assert.Equal(Warrior_GloryPlugin.Toggle.On, resources.BoxedValue);
        }
        finally
        {
            WarriorTechniqueSystemConfigs.DefinitionsChanged -= OnChanged;
            entry.Value = 12;
        }
    }
}
