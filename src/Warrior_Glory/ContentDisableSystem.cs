/*
 * Removes configured content from the game's item database, build-piece tables, trader stock and
 * creature drop lists. Groups of prefab names are registered, each with a predicate that reads a
 * config toggle; a name is disabled when a group holding it reports off, or when it matches a rule
 * keyed by a BepInEx plugin GUID that depends on whether that plugin is loaded. Harmony postfixes
 * on the database's Awake and CopyOtherDB strip recipes and build pieces, and postfixes on the
 * trader and drop methods filter their returned lists in place. RegisterGroups must run before
 * those patches fire, or nothing is filtered.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;

namespace Warrior_Glory;

/// <summary>
/// Static registry shared by all Harmony patches below; its dictionaries are filled at registration
/// time and only read afterwards.
/// </summary>
internal static class ContentDisableSystem
{
    private const bool DebugLogging = false;

    /// <summary>
    /// One toggleable bundle of item and build-piece prefab names tied to a single on/off
    /// predicate.
    /// </summary>
    private sealed class ContentGroup
    {
        /// <summary>
        /// Evaluated on every lookup, not cached, so it returns whatever the bound config value
        /// holds at that moment.
        /// </summary>
        internal readonly Func<bool> Enabled;
        internal readonly HashSet<string> Items;
        internal readonly HashSet<string> Pieces;

        internal ContentGroup(Func<bool>? enabled, IEnumerable<string>? items, IEnumerable<string>? pieces)
        {
            // A null predicate makes the group permanently enabled, so its names are never removed
            // through this group.
            Enabled = enabled ?? (() => true);
            // Ordinal comparison makes matching case-sensitive and exact; a null list yields an
            // empty set rather than a null field.
            Items = new HashSet<string>(items ?? Array.Empty<string>(), StringComparer.Ordinal);
            Pieces = new HashSet<string>(pieces ?? Array.Empty<string>(), StringComparer.Ordinal);
        }
    }

    /// <summary>
    /// Keyed by group ID; a name may sit in several groups and is disabled if any one of them is
    /// off.
    /// </summary>
    private static readonly Dictionary<string, ContentGroup> Groups = new Dictionary<string, ContentGroup>(StringComparer.Ordinal);
    /// <summary>
    /// Plugin GUID to prefab names that are removed when that plugin is not loaded.
    /// </summary>
    private static readonly Dictionary<string, HashSet<string>> ConditionalItems = new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);
    private static readonly Dictionary<string, HashSet<string>> ConditionalPieces = new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);
    /// <summary>
    /// Plugin GUID to prefab names that are removed when that plugin is loaded, the inverse of the
    /// conditional maps.
    /// </summary>
    private static readonly Dictionary<string, HashSet<string>> DisabledWhenModPresentItems = new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);
    private static readonly Dictionary<string, HashSet<string>> DisabledWhenModPresentPieces = new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);

    /// <summary>
    /// Registering an ID that already exists replaces the earlier group instead of merging the two
    /// name lists.
    /// </summary>
    internal static void RegisterGroup(string groupId, Func<bool> enabled, IEnumerable<string>? items = null, IEnumerable<string>? pieces = null)
    {
        if (string.IsNullOrWhiteSpace(groupId))
        {
            throw new ArgumentException("Content group ID cannot be empty.", nameof(groupId));
        }

        Groups[groupId] = new ContentGroup(enabled, items, pieces);
    }

    /// <summary>
    /// The bind delegate receives, in order, the config section, the key, the default toggle and a
    /// description, and returns the created entry. Every group defaults to On, so all content stays
    /// available until a player turns a toggle off.
    /// </summary>
    internal static void RegisterGroups(Func<string, string, Warrior_GloryPlugin.Toggle, string, ConfigEntry<Warrior_GloryPlugin.Toggle>> bind)
    {
        // Each local entry is captured by the lambda after it, so the predicate reads the live
        // config value whenever a lookup runs.
        ConfigEntry<Warrior_GloryPlugin.Toggle> CrusaderSet = bind("Content - Armor", "Enable Crusader Set", Warrior_GloryPlugin.Toggle.On,
            "Controls crafting availability for this content group. Requires game restart.");
        RegisterGroup("CrusaderSet", () => CrusaderSet.Value == Warrior_GloryPlugin.Toggle.On,
            items: new[] { "ArmorCrusaderChest_DO", "ArmorCrusaderLegs_DO", "ArmorCrusaderHelmet_DO", "ArmorCrusaderCape_DO", "ArmorCrusaderBelt_DO", "ArmorCrusaderTrinket_DO" });

        ConfigEntry<Warrior_GloryPlugin.Toggle> ShogunSet = bind("Content - Armor", "Enable Shogun Set", Warrior_GloryPlugin.Toggle.On,
            "Controls crafting availability for this content group. Requires game restart.");
        RegisterGroup("ShogunSet", () => ShogunSet.Value == Warrior_GloryPlugin.Toggle.On,
            items: new[] { "ArmorShogunChest_DO", "ArmorShogunLegs_DO", "ArmorShogunHelmet_DO", "ArmorShogunCape_DO" });

        ConfigEntry<Warrior_GloryPlugin.Toggle> WukongSet = bind("Content - Armor", "Enable Wukong Set", Warrior_GloryPlugin.Toggle.On,
            "Controls crafting availability for this content group. Requires game restart.");
        RegisterGroup("WukongSet", () => WukongSet.Value == Warrior_GloryPlugin.Toggle.On,
            items: new[] { "ArmorWukongChest_DO", "ArmorWukongLegs_DO", "ArmorWukongHelmet_DO", "ArmorWukongCape_DO" });

        ConfigEntry<Warrior_GloryPlugin.Toggle> EmirSet = bind("Content - Armor", "Enable Emir Set", Warrior_GloryPlugin.Toggle.On,
            "Controls crafting availability for this content group. Requires game restart.");
        RegisterGroup("EmirSet", () => EmirSet.Value == Warrior_GloryPlugin.Toggle.On,
            items: new[] { "ArmorEmirChest_DO", "ArmorEmirLegs_DO", "ArmorEmirHelmet_DO", "ArmorEmirCape_DO" });

        ConfigEntry<Warrior_GloryPlugin.Toggle> OniSet = bind("Content - Armor", "Enable Oni Set", Warrior_GloryPlugin.Toggle.On,
            "Controls crafting availability for this content group. Requires game restart.");
        RegisterGroup("OniSet", () => OniSet.Value == Warrior_GloryPlugin.Toggle.On,
            items: new[] { "ArmorOniChest_DO", "ArmorOniLegs_DO", "ArmorOniHelmet_DO" });

        ConfigEntry<Warrior_GloryPlugin.Toggle> CaptainSet = bind("Content - Armor", "Enable Captain Set", Warrior_GloryPlugin.Toggle.On,
            "Controls crafting availability for this content group. Requires game restart.");
        RegisterGroup("CaptainSet", () => CaptainSet.Value == Warrior_GloryPlugin.Toggle.On,
            items: new[] { "ArmorCaptainChest_DO", "ArmorCaptainLegs_DO", "ArmorCaptainHelmet_DO", "ArmorCaptainCape_DO", "ArmorCaptainBelt_DO" });

        ConfigEntry<Warrior_GloryPlugin.Toggle> SilentThornSet = bind("Content - Armor", "Enable Silent Thorn Set", Warrior_GloryPlugin.Toggle.On,
            "Controls crafting availability for this content group. Requires game restart.");
        RegisterGroup("SilentThornSet", () => SilentThornSet.Value == Warrior_GloryPlugin.Toggle.On,
            items: new[] { "ArmorSilentThornChest_DO", "ArmorSilentThornLegs_DO", "ArmorSilentThornHelmet_DO" });

        ConfigEntry<Warrior_GloryPlugin.Toggle> BogCultistSet = bind("Content - Armor", "Enable Bog Cultist Set", Warrior_GloryPlugin.Toggle.On,
            "Controls crafting availability for this content group. Requires game restart.");
        RegisterGroup("BogCultistSet", () => BogCultistSet.Value == Warrior_GloryPlugin.Toggle.On,
            items: new[] { "ArmorBogCultistChest_DO", "ArmorBogCultistLegs_DO", "ArmorBogCultistHelmet_DO", "ArmorBogCultistCape_DO", "ArmorBogCultistBelt_DO" });

        ConfigEntry<Warrior_GloryPlugin.Toggle> SnowTalonSet = bind("Content - Armor", "Enable Snow Talon Set", Warrior_GloryPlugin.Toggle.On,
            "Controls crafting availability for this content group. Requires game restart.");
        RegisterGroup("SnowTalonSet", () => SnowTalonSet.Value == Warrior_GloryPlugin.Toggle.On,
            items: new[] { "ArmorSnowTalonChest_DO", "ArmorSnowTalonLegs_DO", "ArmorSnowTalonHelmet_DO", "ArmorSnowTalonCape_DO" });

        ConfigEntry<Warrior_GloryPlugin.Toggle> NocturneBladeSet = bind("Content - Armor", "Enable Nocturne Blade Set", Warrior_GloryPlugin.Toggle.On,
            "Controls crafting availability for this content group. Requires game restart.");
        RegisterGroup("NocturneBladeSet", () => NocturneBladeSet.Value == Warrior_GloryPlugin.Toggle.On,
            items: new[] { "ArmorNocturneBladeChest_DO", "ArmorNocturneBladeLegs_DO", "ArmorNocturneBladeHelmet_DO", "ArmorNocturneBladeCape_DO" });

        ConfigEntry<Warrior_GloryPlugin.Toggle> Spears = bind("Content - Weapons", "Enable Spears", Warrior_GloryPlugin.Toggle.On,
            "Controls crafting availability for this content group. Requires game restart.");
        RegisterGroup("Spears", () => Spears.Value == Warrior_GloryPlugin.Toggle.On,
            items: new[] { "SpearStone_DO", "SpearBronze_DO", "SpearSilver_DO", "SpearBlackmetal_DO", "SpearMist_DO", "SpearFlametal_DO" });

        ConfigEntry<Warrior_GloryPlugin.Toggle> Chakrams = bind("Content - Weapons", "Enable Chakrams", Warrior_GloryPlugin.Toggle.On,
            "Controls crafting availability for this content group. Requires game restart.");
        RegisterGroup("Chakrams", () => Chakrams.Value == Warrior_GloryPlugin.Toggle.On,
            items: new[] { "ChakramBronze_DO", "ChakramIron_DO", "ChakramBlackmetal_DO", "ChakramFlametal_DO" });

        ConfigEntry<Warrior_GloryPlugin.Toggle> Katanas = bind("Content - Weapons", "Enable Katanas", Warrior_GloryPlugin.Toggle.On,
            "Controls crafting availability for this content group. Requires game restart.");
        RegisterGroup("Katanas", () => Katanas.Value == Warrior_GloryPlugin.Toggle.On,
            items: new[] { "KatanaHeavyBronze_DO", "KatanaHeavySilver_DO", "KatanaHeavyBlackmetal_DO", "KatanaHeavyFlametal_DO", "KatanaHeavyPetal_DO" });

        ConfigEntry<Warrior_GloryPlugin.Toggle> Greatclubs = bind("Content - Weapons", "Enable Greatclubs", Warrior_GloryPlugin.Toggle.On,
            "Controls crafting availability for this content group. Requires game restart.");
        RegisterGroup("Greatclubs", () => Greatclubs.Value == Warrior_GloryPlugin.Toggle.On,
            items: new[] { "ClubHeavyBoneDO", "ClubHeavyIronDO", "ClubHeavySilverDO", "ClubHeavyWukongDO", "ClubHeavyFlametalDO" });

        ConfigEntry<Warrior_GloryPlugin.Toggle> Scythes = bind("Content - Weapons", "Enable Scythes", Warrior_GloryPlugin.Toggle.On,
            "Controls crafting availability for this content group. Requires game restart.");
        RegisterGroup("Scythes", () => Scythes.Value == Warrior_GloryPlugin.Toggle.On,
            items: new[] { "ScytheHeavyBronze_DO", "ScytheHeavyIron_DO", "ScytheHeavyBlackmetal_DO", "ScytheHeavyFlametal_DO" });

        ConfigEntry<Warrior_GloryPlugin.Toggle> TwinDaggers = bind("Content - Weapons", "Enable Twin Daggers", Warrior_GloryPlugin.Toggle.On,
            "Controls crafting availability for this content group. Requires game restart.");
        RegisterGroup("TwinDaggers", () => TwinDaggers.Value == Warrior_GloryPlugin.Toggle.On,
            items: new[] { "DaggerDualBone_DO", "DaggerDualBronze_DO", "DaggerDualIron_DO", "DaggerDualBlackmetal_DO", "DaggerDualFlametal_DO" });

        ConfigEntry<Warrior_GloryPlugin.Toggle> Claws = bind("Content - Weapons", "Enable Claws", Warrior_GloryPlugin.Toggle.On,
            "Controls crafting availability for this content group. Requires game restart.");
        RegisterGroup("Claws", () => Claws.Value == Warrior_GloryPlugin.Toggle.On,
            items: new[] { "ClawDualBoneDO", "ClawDualIronDO", "ClawDualSilverDO", "ClawDualBlackmetalDO", "ClawDualFlametalDO" });

        ConfigEntry<Warrior_GloryPlugin.Toggle> ThrowingWeapons = bind("Content - Weapons", "Enable Throwing Weapons", Warrior_GloryPlugin.Toggle.On,
            "Controls crafting availability for this content group. Requires game restart.");
        RegisterGroup("ThrowingWeapons", () => ThrowingWeapons.Value == Warrior_GloryPlugin.Toggle.On,
            items: new[] { "OffhandThrowingKnifeFlint_DO", "OffhandThrowingKnifeBronze_DO", "OffhandThrowingKnifeSilver_DO", "OffhandThrowingShurikenIron_DO", "OffhandThrowingShurikenBlackmetal_DO", "OffhandThrowingShurikenFlametal_DO" });

        ConfigEntry<Warrior_GloryPlugin.Toggle> CraftingMaterials = bind("Content - Items", "Enable Crafting Materials", Warrior_GloryPlugin.Toggle.On,
            "Controls crafting availability for this content group. Requires game restart.");
        RegisterGroup("CraftingMaterials", () => CraftingMaterials.Value == Warrior_GloryPlugin.Toggle.On,
            items: new[] { "FittingsBronze_DO", "FittingsIron_DO", "FittingsSilver_DO", "FittingsBlackmetal_DO", "FittingsFlametal_DO" });

        // Building groups register only pieces, so they affect piece tables and never recipes,
        // trader stock or drops.
        ConfigEntry<Warrior_GloryPlugin.Toggle> WarriorForge = bind("Content - Building", "Enable Warrior Forge", Warrior_GloryPlugin.Toggle.On,
            "Controls crafting availability for this content group. Requires game restart.");
        RegisterGroup("WarriorForge", () => WarriorForge.Value == Warrior_GloryPlugin.Toggle.On,
            pieces: new[] { "WarriorForge_DO" });

        ConfigEntry<Warrior_GloryPlugin.Toggle> WarriorForgeExtensions = bind("Content - Building", "Enable Warrior Forge Extensions", Warrior_GloryPlugin.Toggle.On,
            "Controls crafting availability for this content group. Requires game restart.");
        RegisterGroup("WarriorForgeExtensions", () => WarriorForgeExtensions.Value == Warrior_GloryPlugin.Toggle.On,
            pieces: new[] { "WarriorForgeExt1_DO", "WarriorForgeExt2_DO", "WarriorForgeExt3_DO" });

        ConfigEntry<Warrior_GloryPlugin.Toggle> Javelins = bind("Content - Weapons", "Enable Javelins", Warrior_GloryPlugin.Toggle.On,
            "Controls crafting availability for this content group. Requires game restart.");
        RegisterGroup("Javelins", () => Javelins.Value == Warrior_GloryPlugin.Toggle.On,
            items: new[] { "OffhandThrowingJavelinWood_DO", "OffhandThrowingJavelinIron_DO", "OffhandThrowingJavelinSilver_DO", "OffhandThrowingJavelinBlackmetal_DO", "OffhandThrowingJavelinFlametal_DO", "OffhandThrowingJavelinBloodgold_DO" });

        ConfigEntry<Warrior_GloryPlugin.Toggle> Gladius = bind("Content - Weapons", "Enable Gladius", Warrior_GloryPlugin.Toggle.On,
            "Controls crafting availability for this content group. Requires game restart.");
        RegisterGroup("Gladius", () => Gladius.Value == Warrior_GloryPlugin.Toggle.On,
            items: new[] { "GladiusBronze_DO", "GladiusIron_DO", "GladiusSilver_DO", "GladiusBlackmetal_DO", "GladiusMist_DO", "GladiusFlametal_DO", "GladiusBloodgold_DO" });

        ConfigEntry<Warrior_GloryPlugin.Toggle> LegionarySet = bind("Content - Armor", "Enable Legionary Set", Warrior_GloryPlugin.Toggle.On,
            "Controls crafting availability for this content group. Requires game restart.");
        RegisterGroup("LegionarySet", () => LegionarySet.Value == Warrior_GloryPlugin.Toggle.On,
            items: new[] { "ArmorLegionaryChest_DO", "ArmorLegionaryLegs_DO", "ArmorLegionaryHelmet_DO", "ArmorLegionaryBelt_DO" });

        ConfigEntry<Warrior_GloryPlugin.Toggle> BlackJuggernautSet = bind("Content - Armor", "Enable Black Juggernaut Set", Warrior_GloryPlugin.Toggle.On,
            "Controls crafting availability for this content group. Requires game restart.");
        RegisterGroup("BlackJuggernautSet", () => BlackJuggernautSet.Value == Warrior_GloryPlugin.Toggle.On,
            items: new[] { "ArmorBlackJuggernautChest_DO", "ArmorBlackJuggernautLegs_DO", "ArmorBlackJuggernautHelmet_DO", "ArmorBlackJuggernautCape_DO" });

        ConfigEntry<Warrior_GloryPlugin.Toggle> CharredWarlordSet = bind("Content - Armor", "Enable Charred Warlord Set", Warrior_GloryPlugin.Toggle.On,
            "Controls crafting availability for this content group. Requires game restart.");
        RegisterGroup("CharredWarlordSet", () => CharredWarlordSet.Value == Warrior_GloryPlugin.Toggle.On,
            items: new[] { "ArmorCharredWarlordChest_DO", "ArmorCharredWarlordLegs_DO", "ArmorCharredWarlordHelmet_DO", "ArmorCharredWarlordCape_DO" });
    }

    /// <summary>
    /// Returns true if any disabled group lists the name among its items, otherwise falls through
    /// to the plugin-dependent rules. For example, with "Enable Oni Set" set to Off,
    /// "ArmorOniHelmet_DO" matches the OniSet group and returns true before any plugin rule is
    /// consulted.
    /// </summary>
    private static bool IsItemDisabled(string prefabName)
    {
        // An empty or null name is never treated as disabled, so unnamed prefabs pass through
        // untouched.
        if (string.IsNullOrEmpty(prefabName))
        {
            return false;
        }

        foreach (ContentGroup group in Groups.Values)
        {
            if (!group.Enabled() && group.Items.Contains(prefabName))
            {
                return true;
            }
        }

        // Short-circuits: the present-plugin rules are checked only when no missing-plugin rule
        // has already disabled the name.
        return IsConditionallyDisabled(prefabName, ConditionalItems) || IsDisabledWhenModPresent(prefabName, DisabledWhenModPresentItems);
    }

    /// <summary>
    /// Same lookup as IsItemDisabled but against the Pieces sets and the piece rule maps, so item
    /// and piece names never cross-match.
    /// </summary>
    private static bool IsPieceDisabled(string prefabName)
    {
        if (string.IsNullOrEmpty(prefabName))
        {
            return false;
        }

        foreach (ContentGroup group in Groups.Values)
        {
            if (!group.Enabled() && group.Pieces.Contains(prefabName))
            {
                return true;
            }
        }

        return IsConditionallyDisabled(prefabName, ConditionalPieces) || IsDisabledWhenModPresent(prefabName, DisabledWhenModPresentPieces);
    }

    /// <summary>
    /// A name listed under several GUIDs is disabled as soon as any one of those plugins is
    /// missing; names under no rule return false.
    /// </summary>
    private static bool IsConditionallyDisabled(string prefabName, Dictionary<string, HashSet<string>> rules)
    {
        foreach (KeyValuePair<string, HashSet<string>> rule in rules)
        {
            if (!rule.Value.Contains(prefabName))
            {
                continue;
            }

            // Chainloader.PluginInfos is keyed by plugin GUID, so each rule key must be a GUID
            // rather than a display name.
            if (!Chainloader.PluginInfos.ContainsKey(rule.Key))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Mirror of IsConditionallyDisabled: a name is disabled if any GUID listing it belongs to a
    /// loaded plugin.
    /// </summary>
    private static bool IsDisabledWhenModPresent(string prefabName, Dictionary<string, HashSet<string>> rules)
    {
        foreach (KeyValuePair<string, HashSet<string>> rule in rules)
        {
            if (!rule.Value.Contains(prefabName))
            {
                continue;
            }

            if (Chainloader.PluginInfos.ContainsKey(rule.Key))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Filters the database once it has finished initialising.
    /// </summary>
    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    private static class ObjectDBAwakePatch
    {
        [HarmonyPostfix]
        [HarmonyAfter("org.bepinex.helpers.PieceManager", "org.bepinex.helpers.ItemManager")]
        private static void Postfix(ObjectDB __instance)
        {
            ApplyObjectDBRestrictions(__instance);
        }
    }

    /// <summary>
    /// Runs the same filter after CopyOtherDB as well, so whatever that method leaves in the recipe
    /// and piece lists is also checked.
    /// </summary>
    [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
    private static class ObjectDBCopyOtherDBPatch
    {
        [HarmonyPostfix]
        [HarmonyAfter("org.bepinex.helpers.PieceManager", "org.bepinex.helpers.ItemManager")]
        private static void Postfix(ObjectDB __instance)
        {
            ApplyObjectDBRestrictions(__instance);
        }
    }

    /// <summary>
    /// Filters the trader's returned stock on every call; because toggles are read live, a changed
    /// setting applies here the next time stock is listed.
    /// </summary>
    [HarmonyPatch(typeof(Trader), "GetAvailableItems")]
    private static class TraderGetAvailableItemsPatch
    {
        [HarmonyPostfix]
        private static void Postfix(ref List<Trader.TradeItem> __result)
        {
            FilterTraderItems(__result);
        }
    }

    /// <summary>
    /// Filters generated loot after the drop list is built, so disabled items never spawn from
    /// creatures.
    /// </summary>
    [HarmonyPatch(typeof(CharacterDrop), "GenerateDropList")]
    private static class CharacterDropGenerateDropListPatch
    {
        [HarmonyPostfix]
        private static void Postfix(ref List<KeyValuePair<GameObject, int>> __result)
        {
            FilterCharacterDrops(__result);
        }
    }

    /// <summary>
    /// Pieces are filtered before recipes; the two passes touch separate lists, so the order does
    /// not change the result.
    /// </summary>
    private static void ApplyObjectDBRestrictions(ObjectDB? db)
    {
        if (db == null)
        {
            return;
        }

        ApplyPieceRestrictions(db);
        ApplyRecipeRestrictions(db);
    }

    /// <summary>
    /// Collects the piece tables referenced by items in the database, then strips disabled prefabs
    /// from each table's piece list.
    /// </summary>
    private static void ApplyPieceRestrictions(ObjectDB db)
    {
        // A set is used because several items can share one piece table; each table is filtered
        // once, so removals are not counted twice.
        HashSet<PieceTable> tables = new HashSet<PieceTable>();

        foreach (GameObject item in db.m_items)
        {
            if (item == null)
            {
                continue;
            }

            ItemDrop itemDrop = item.GetComponent<ItemDrop>();
            // Items without an ItemDrop or without shared data cannot reference a piece table and
            // are skipped.
            if (itemDrop == null || itemDrop.m_itemData?.m_shared == null)
            {
                continue;
            }

            // Only items whose shared data points to a build-piece table contribute a table; most
            // items leave this null.
            PieceTable table = itemDrop.m_itemData.m_shared.m_buildPieces;
            if (table != null)
            {
                tables.Add(table);
            }
        }

        int removedPieces = 0;
        foreach (PieceTable table in tables)
        {
            // RemoveAll returns how many entries it dropped, which is summed across tables; null
            // slots in a table are kept, not removed.
            removedPieces += table.m_pieces.RemoveAll(prefab => prefab != null && IsPieceDisabled(Utils.GetPrefabName(prefab)));
        }

        Log($"Removed {removedPieces} disabled piece entries");
    }

    private static void ApplyRecipeRestrictions(ObjectDB db)
    {
        // A recipe is matched by the name of the item it produces, so the item stays in the
        // database while its crafting recipe disappears. Recipes with no result item are left
        // alone.
        int removedRecipes = db.m_recipes.RemoveAll(recipe => recipe != null && recipe.m_item != null && IsItemDisabled(Utils.GetPrefabName(recipe.m_item.gameObject)));
        Log($"Removed {removedRecipes} disabled recipes");
    }

    private static void FilterTraderItems(List<Trader.TradeItem>? items)
    {
        if (items is null)
        {
            return;
        }

        // Only the trade entry is removed; the item prefab itself stays registered in the
        // database.
        items.RemoveAll(entry => entry is not null && entry.m_prefab != null && IsItemDisabled(Utils.GetPrefabName(entry.m_prefab.gameObject)));
    }

    private static void FilterCharacterDrops(List<KeyValuePair<GameObject, int>>? drops)
    {
        if (drops is null)
        {
            return;
        }

        // KeyValuePair is a struct, so entries themselves cannot be null; only a null prefab key
        // is guarded before the lookup.
        drops.RemoveAll(entry => entry.Key != null && IsItemDisabled(Utils.GetPrefabName(entry.Key)));
    }

    private static void Log(string message)
    {
    }
}
