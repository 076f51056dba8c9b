using System;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using Warrior_Glory;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Warrior_Glory.Tests;

/// <summary>
/// Starts the plug-in once, the way the example does: through the loader stand-in, then the game's
/// start-up calls. Vanilla things the jobs read (the hammer, stations, materials) are made first.
/// </summary>
public sealed class GameFixture : IDisposable
{
    public static readonly string[] VanillaItems =
    {
        "Bronze", "Iron", "Silver", "BlackMetal", "FlametalNew", "Wood", "Stone", "Coal", "BronzeNails", "IronNails",
        "RoundLog", "DeerHide", "LeatherScraps", "TrollHide", "Flint", "FineWood", "LinenThread", "Blackwood"
    };

    public readonly string ConfigPath = Path.Combine(Path.GetTempPath(), "wg-tests-" + Guid.NewGuid().ToString("N"), "config");
    public readonly Warrior_GloryPlugin Plugin;
    public readonly GameObject Main;
    public readonly PieceTable HammerTable;

    public GameFixture() : this(null)
    {
    }

    /// <summary>The game with the plug-in's config file holding <paramref name="cfg"/> before the start.</summary>
    internal GameFixture(string? cfg)
    {
        if (cfg != null)
        {
            Directory.CreateDirectory(ConfigPath);
            File.WriteAllText(CfgPath, cfg);
        }
        Plugin = Chainloader.LoadPlugin<Warrior_GloryPlugin>(ConfigPath);
        GameObject hammer = Vanilla("Hammer");
        HammerTable = new GameObject("_HammerPieceTable").AddComponent<PieceTable>();
        hammer.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = HammerTable;
        Main = new GameObject("_GameMain");
        Main.SetActive(false);
        Main.AddComponent<FejdStartup>();
        ZNetScene scene = Main.AddComponent<ZNetScene>();
        scene.m_prefabs.Add(Station("piece_workbench"));
        scene.m_prefabs.Add(Station("forge"));
        ObjectDB db = Main.AddComponent<ObjectDB>();
        db.m_items.Add(hammer);
        foreach (string name in VanillaItems) db.m_items.Add(Vanilla(name));
        Main.SetActive(true);
    }

    public static GameObject Vanilla(string name)
    {
        GameObject go = new(name);
        go.AddComponent<ItemDrop>().m_itemData.m_shared.m_name = "$item_" + name.ToLowerInvariant();
        return go;
    }

    /// <summary>
    /// A player as the game makes one: body, view, equipment, animation sync, and a model with its
    /// animator; with <paramref name="remoteOf"/>, a copy of that player's network object.
    /// </summary>
    public static Player NewPlayer(RuntimeAnimatorController? controller = null, ZDO? remoteOf = null)
    {
        GameObject go = new("TestPlayer");
        go.SetActive(false);
        go.AddComponent<Rigidbody>();
        go.AddComponent<ZNetView>();
        go.AddComponent<ZSyncAnimation>();
        go.AddComponent<VisEquipment>();
        Player player = go.AddComponent<Player>();
        GameObject model = new("Visual");
        model.transform.SetParent(go.transform, false);
        model.AddComponent<Animator>().runtimeAnimatorController = controller;
        model.AddComponent<CharacterAnimEvent>();
        ZNetView.s_useZDO = remoteOf;
        go.SetActive(true);
        return player;
    }

    private static GameObject Station(string name)
    {
        GameObject go = new(name);
        go.AddComponent<CraftingStation>().m_name = "$piece_" + name;
        return go;
    }

    public string CfgPath => Path.Combine(ConfigPath, "Solrirex.Warrior_Glory.cfg");

    /// <summary>An editor saving the config file whole, so the watcher never reads it half written.</summary>
    public void SaveCfg(string text)
    {
        string temp = Path.GetTempFileName();
        File.WriteAllText(temp, text);
        File.Move(temp, CfgPath, true);
    }

    /// <summary>The game's frames go on (the main thread runs what was marshalled to it) until the condition holds, 5 s at most.</summary>
    public static bool Frames(Func<bool> condition) =>
        System.Threading.SpinWait.SpinUntil(() => { ThreadingHelper.RunMainThreadQueue(); return condition(); }, 5000);

    public void Dispose()
    {
        Chainloader.UnloadPlugin(Plugin);
    }
}

[CollectionDefinition("Game")]
public sealed class GameCollection : ICollectionFixture<GameFixture>
{
}
