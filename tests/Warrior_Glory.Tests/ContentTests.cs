/*
 * Checks that the plugin's recipes, hammer pieces, prefabs, shader swaps, status effects and
 * config toggles show up in a running game fixture. Most checks build a fresh object database
 * through WithNewObjectDB and read the recipes and hammer table it ends up with. Tests that change
 * shared static state (the fallback flag, the plugin registry, config toggles) undo it in finally
 * blocks, so the other tests in the collection see the defaults. The generated-configs test starts
 * a second game process with edited config text and compares the single string that process
 * returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Distant_Origins.Shared;
using UnityEngine;
using Xunit;

namespace Warrior_Glory.Tests;

/// <summary>
/// Putting the class in the "Game" collection makes xUnit run these tests one after another on one
/// shared GameFixture, handed in through the constructor. This matters because they change statics
/// such as ObjectDB.instance.
/// </summary>
[Collection("Game")]
public class ContentTests
{
    private readonly GameFixture _game;

    public ContentTests(GameFixture game) => _game = game;

    /// <summary>
    /// Each requirement is printed as "name amount" and the pairs are joined with ", ". The amount
    /// is m_amount for crafting or m_amountPerLevel for upgrading, and requirements whose chosen
    /// amount is 0 are dropped. For example, Bronze with amounts 8 and 3 prints "Bronze 8" or
    /// "Bronze 3", and a requirement without an item prints "?".
    /// </summary>
    private static string Resources(Recipe recipe, bool upgrade) => string.Join(", ", recipe.m_resources
        .Where(r => (upgrade ? r.m_amountPerLevel : r.m_amount) > 0)
        .Select(r => $"{(r.m_resItem != null ? r.m_resItem.name : "?")} {(upgrade ? r.m_amountPerLevel : r.m_amount)}"));

    /// <summary>
    /// Recipes are matched by the name of the item they craft, so every recipe for that item is
    /// returned.
    /// </summary>
    private static Recipe[] RecipesOf(ObjectDB db, string item) => db.m_recipes.Where(r => r.m_item.name == item).ToArray();

    /// <summary>The game's start-up again, on a new object database with a new hammer; the old one comes back after.</summary>
    private static T WithNewObjectDB<T>(Func<ObjectDB, PieceTable, T> read)
    {
        ObjectDB previous = ObjectDB.instance;
        GameObject hammer = GameFixture.Vanilla("Hammer");
        PieceTable table = new GameObject("_Table").AddComponent<PieceTable>();
        // Pointing the new hammer at a fresh table means pieces added during start-up land where
        // read can inspect them, separate from the fixture's own HammerTable.
        hammer.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = table;
        GameObject go = new("_ObjectDB2");
        // The stub's AddComponent runs Awake only on an active object. Keeping the object inactive
        // delays the database's Awake until the items below are in place, and SetActive(true) then
        // wakes it.
        go.SetActive(false);
        ObjectDB db = go.AddComponent<ObjectDB>();
        db.m_items.Add(hammer);
        db.m_items.AddRange(GameFixture.VanillaItems.Select(GameFixture.Vanilla));
        try
        {
            go.SetActive(true);
            return read(db, table);
        }
        finally
        {
            // Waking the new database can replace ObjectDB.instance. The previous instance is put
            // back even when read throws, so later tests keep the fixture's database.
            ObjectDB.instance = previous;
        }
    }

    [Fact]
    public void Content_ReachesTheGameAtStartUp()
    {
        ObjectDB db = ObjectDB.instance;
        // Assert.Single also fails if the content added this recipe more than once.
        Recipe chest = Assert.Single(RecipesOf(db, "ArmorLegionaryChest_DO"));
        Assert.Equal("WarriorForge_DO", chest.m_craftingStation.name);
        Assert.Equal(1, chest.m_minStationLevel);
        Assert.Equal(1, chest.m_amount);
        Assert.Equal("Bronze 8, DeerHide 2, LeatherScraps 3, FittingsBronze_DO 10", Resources(chest, false));
        Assert.Equal("Bronze 3, DeerHide 1", Resources(chest, true));

        // The workshop's add-on is absent: the fittings keep their forge recipe only.
        Recipe fittings = Assert.Single(RecipesOf(db, "FittingsBronze_DO"));
        Assert.Equal(("WarriorForge_DO", 5), (fittings.m_craftingStation.name, fittings.m_amount));
        // The game copying a database that holds the content adds no recipe twice.
        Assert.Equal(db.m_recipes.Count, WithNewObjectDB((copy, _) => { copy.CopyOtherDB(db); return copy.m_recipes.Count; }));
        Recipe knives = Assert.Single(RecipesOf(db, "OffhandThrowingKnifeFlint_DO"));
        Assert.Equal((100, "piece_workbench"), (knives.m_amount, knives.m_craftingStation.name));

        GameObject forge = _game.HammerTable.m_pieces.Single(p => p.name == "WarriorForge_DO");
        Piece piece = forge.GetComponent<Piece>();
        Assert.Equal("forge", piece.m_craftingStation.name);
        Assert.All(piece.m_resources, r => Assert.True(r.m_recover));
        Assert.Equal("Bronze Stone BronzeNails Coal", string.Join(" ", piece.m_resources.Select(r => r.m_resItem.name)));
        Assert.Equal("Wood Silver FittingsSilver_DO", string.Join(" ", _game.HammerTable.m_pieces.Single(p => p.name == "WarriorForgeExt3_DO").GetComponent<Piece>().m_resources.Select(r => r.m_resItem?.name)));
        // Category labels are looked up by the position of the piece's category in m_categories.
        Assert.Equal("Distant Origins", _game.HammerTable.m_categoryLabels[_game.HammerTable.m_categories.IndexOf(piece.m_category)]);

        Assert.Contains(ZNetScene.instance.m_prefabs, p => p.name == "vfx_HitSparks_WG_DO");
        Assert.Contains(ZNetScene.instance.m_prefabs, p => p.name == "projectile_chakram_iron_DO");
        Assert.Equal(MaterialReplacer.ShaderType.UseUnityShader, MaterialReplacer.Registered[forge]);
    }

    [Fact]
    public void ShaderSwap_HappensWhenTheGameStarts()
    {
        GameObject fittings = ObjectDB.instance.GetItemPrefab("FittingsIron_DO");
        MeshRenderer renderer = new GameObject("mesh").AddComponent<MeshRenderer>();
        // The placeholder material sits on a child of a real item prefab, so the swap has to reach
        // prefabs already in the database when a new database starts.
        renderer.transform.SetParent(fittings.transform);
        renderer.sharedMaterials = new[] { new Material(Shader.Find("Custom/Placeholder")) };
        try
        {
            WithNewObjectDB((_, _) => 0);
            Assert.Equal("Standard", renderer.sharedMaterials[0].shader.name);
        }
        finally
        {
            // The stub's Destroy also detaches the child, so the fittings prefab is left as it
            // was.
            UnityEngine.Object.Destroy(renderer.gameObject);
        }
    }

    [Fact]
    public void RecipeFallback_ReplacesMaterialsWhoseAddOnIsAbsentOrWhenCustomResourcesAreOff()
    {
        try
        {
            // A material mapped onto one that the recipe lists already joins its line, upgrade amounts too.
            RecipeResourceFallback.UseCustomResources = false;
            string off = WithNewObjectDB((db, table) =>
            {
                Recipe helmet = RecipesOf(db, "ArmorCrusaderHelmet_DO")[0];
                Piece ext3 = table.m_pieces.Single(p => p.name == "WarriorForgeExt3_DO").GetComponent<Piece>();
                return $"{Resources(RecipesOf(db, "ArmorLegionaryChest_DO")[0], false)} | {Resources(helmet, false)} / {Resources(helmet, true)} | " +
                       string.Join(", ", ext3.m_resources.Select(r => $"{r.m_resItem.name} {r.m_amount}"));
            });
            // With custom resources off, the chest's FittingsBronze_DO 10 line is gone and its
            // Bronze rises from 8 to 10. Ext3's FittingsSilver_DO is likewise gone, leaving Wood
            // and Silver.
            Assert.Equal("Bronze 10, DeerHide 2, LeatherScraps 3 | Iron 24, TrollHide 2 / Iron 6 | Wood 10, Silver 10", off);

            RecipeResourceFallback.UseCustomResources = true;
            // An entry under this key makes the add-on count as present. With custom resources on,
            // the chest keeps its custom materials, and the two that find no item in this database
            // print as "?".
            Chainloader.PluginInfos["Solrirex.Hunter_Legacy"] = new PluginInfo();
            string kept = WithNewObjectDB((db, _) => Resources(RecipesOf(db, "ArmorLegionaryChest_DO")[0], false));
            Assert.Equal("Bronze 8, ? 4, ? 5, FittingsBronze_DO 10", kept);
        }
        finally
        {
            RecipeResourceFallback.UseCustomResources = true;
            Chainloader.PluginInfos.Remove("Solrirex.Hunter_Legacy");
        }
    }

    [Fact]
    public void ContentDisable_AGroupSwitchedOffLeavesNoRecipePieceOfferOrDrop()
    {
        // Looks up a toggle entry by its key in the plugin's config and casts it to the toggle
        // type, so each group can be switched off and back on.
        ConfigEntry<Warrior_GloryPlugin.Toggle> Entry(string key) =>
            (ConfigEntry<Warrior_GloryPlugin.Toggle>)_game.Plugin.Config.Entries.Single(e => e.Definition.Key == key);
        GameObject chest = ObjectDB.instance.GetItemPrefab("ArmorLegionaryChest_DO");
        GameObject spear = ObjectDB.instance.GetItemPrefab("SpearBronze_DO");
        try
        {
            Entry("Enable Legionary Set").Value = Warrior_GloryPlugin.Toggle.Off;
            Entry("Enable Warrior Forge").Value = Warrior_GloryPlugin.Toggle.Off;
            var (recipes, pieces) = WithNewObjectDB((db, table) => (db.m_recipes.Select(r => r.m_item.name).ToList(), table.m_pieces.Select(p => p.name).ToList()));
            Assert.DoesNotContain("ArmorLegionaryChest_DO", recipes);
            Assert.DoesNotContain("ArmorLegionaryBelt_DO", recipes);
            Assert.Contains("SpearBronze_DO", recipes);
            Assert.DoesNotContain("WarriorForge_DO", pieces);
            // Only the forge piece itself disappears; its extension pieces stay on the hammer.
            Assert.Contains("WarriorForgeExt1_DO", pieces);

            Trader trader = new GameObject("_Trader").AddComponent<Trader>();
            trader.m_items.AddRange(new[] { chest, spear }.Select(p => new Trader.TradeItem { m_prefab = p.GetComponent<ItemDrop>() }));
            // The trader and drop lists each get one disabled item (the chest) and one enabled
            // item (the spear), and only the spear may come back.
            Assert.Equal(new[] { "SpearBronze_DO" }, trader.GetAvailableItems().Select(i => i.m_prefab.name));

            CharacterDrop drop = new GameObject("_Drop").AddComponent<CharacterDrop>();
            drop.m_drops.AddRange(new[] { chest, spear }.Select(p => new CharacterDrop.Drop { m_prefab = p }));
            Assert.Equal(new[] { "SpearBronze_DO" }, drop.GenerateDropList().Select(d => d.Key.name));
        }
        finally
        {
            Entry("Enable Legionary Set").Value = Warrior_GloryPlugin.Toggle.On;
            Entry("Enable Warrior Forge").Value = Warrior_GloryPlugin.Toggle.On;
        }
    }

    [Fact]
    public void GeneratedConfigs_GiveThePiecesEntriesWhoseEditsReachTheHammer()
    {
        string cfg = File.ReadAllText(_game.CfgPath);
        // With generated configs off by default, the config file holds no piece sections.
        Assert.DoesNotContain("[WarriorForge", cfg);
        // The string is the child process's piece section headers, then Ext2's parsed costs, then
        // its crafting station after the edit.
        Assert.Equal("[WarriorForgeExt1_DO] [WarriorForgeExt2_DO] [WarriorForgeExt3_DO] [WarriorForge_DO] | Stone 5 False | forge",
            new OtherProcess().Call(typeof(ContentTests), nameof(StartWithGeneratedConfigs), cfg.Replace("Enable Generated Configs = Off", "Enable Generated Configs = On")));
    }

    /// <summary>
    /// Another game process starting with <paramref name="cfg"/>: the pieces' sections in its file, then
    /// WarriorForgeExt2_DO on the hammer after its section is edited (a malformed cost, an unknown item)
    /// and the object database starts again.
    /// </summary>
    private static string StartWithGeneratedConfigs(string cfg)
    {
        using GameFixture game = new(cfg);
        string text = File.ReadAllText(game.CfgPath);
        string sections = string.Join(" ", text.Split(Environment.NewLine).Where(l => l.StartsWith("[WarriorForge")));
        // end is the start of the next section header after Ext2's, so text[start..end] is exactly
        // Ext2's section and only that part gets edited.
        int start = text.IndexOf("[WarriorForgeExt2_DO]"), end = text.IndexOf(Environment.NewLine + "[", start);
        // Of the three costs, only Stone:5:False parses into a known item, since Iron has a
        // non-numeric amount and Nothing is not an item, so the expected costs read "Stone 5
        // False". Setting Crafting to forge makes the station "forge".
        game.SaveCfg(text[..start] + text[start..end]
            .Replace("RequiredItems = RoundLog:15:True,Iron:8:True,IronNails:20:True", "RequiredItems = Stone:5:False,Iron:x:True,Nothing:1:True")
            .Replace("Crafting = ", "Crafting = forge") + text[end..]);
        // Reloading picks up the edited file before the object database starts again.
        game.Plugin.Config.Reload();
        return WithNewObjectDB((_, table) =>
        {
            Piece piece = table.m_pieces.Single(p => p.name == "WarriorForgeExt2_DO").GetComponent<Piece>();
            return $"{sections} | {string.Join(", ", piece.m_resources.Select(r => $"{r.m_resItem.name} {r.m_amount} {r.m_recover}"))} | {piece.m_craftingStation.name}";
        });
    }

    [Fact]
    public void StatusEffects_AreInTheObjectDatabaseOnceEach()
    {
        WithNewObjectDB((db, _) =>
        {
            // Awake runs a second time on a database that is already awake, so the checks below
            // test that a repeated start-up adds no status effect twice.
            db.Awake();
            foreach (string name in new[] { "SE_CrusaderTrinket_DO", "SE_LegionaryArmor_DO", "SE_NocturneBladeArmor_DO" })
            {
                Assert.Single(db.m_StatusEffects, se => se.name == name);
                // Each effect must also resolve through its stable name hash back to the same
                // effect.
                Assert.Equal(name, db.GetStatusEffect(name.GetStableHashCode()).name);
            }
            return 0;
        });
    }
}
