// The loader's part and the game's start-up, in the stand-in host: the plug-in starts through the
// BepInEx loader stand-in (config under the working directory), the game makes its own start-up
// calls, and what the plug-in registered is printed. Destroying the plug-in saves its config.
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using UnityEngine;
using Warrior_Glory;

string configPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
Warrior_GloryPlugin plugin = Chainloader.LoadPlugin<Warrior_GloryPlugin>(configPath);

// The game's own world, as far as the start-up calls read it: the hammer with its piece table,
// and the vanilla crafting stations.
GameObject hammer = new("Hammer");
hammer.AddComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = new GameObject("_HammerPieceTable").AddComponent<PieceTable>();
GameObject workbench = new("piece_workbench");
workbench.AddComponent<CraftingStation>().m_name = "$piece_workbench";
GameObject forge = new("forge");
forge.AddComponent<CraftingStation>().m_name = "$piece_forge";

// As in a scene, each object is filled before it is active, and wakes when it becomes active.
GameObject main = new("_GameMain");
main.SetActive(false);
main.AddComponent<FejdStartup>();
ZNetScene zNetScene = main.AddComponent<ZNetScene>();
zNetScene.m_prefabs.AddRange(new[] { workbench, forge });
ObjectDB objectDB = main.AddComponent<ObjectDB>();
objectDB.m_items.Add(hammer);
main.SetActive(true);

PieceTable table = hammer.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
Console.WriteLine($"Config file: {plugin.Config.ConfigFilePath} ({plugin.Config.Entries.Count()} entries)");
Console.WriteLine($"Prefabs in the scene: {ZNetScene.instance.m_prefabs.Count}");
Console.WriteLine($"Items in the object database: {ObjectDB.instance.m_items.Count}");
Console.WriteLine($"Recipes: {ObjectDB.instance.m_recipes.Count}");
Console.WriteLine($"Status effects: {string.Join(", ", ObjectDB.instance.m_StatusEffects.Select(se => se.name))}");
Console.WriteLine($"Pieces on the hammer: {string.Join(", ", table.m_pieces.Select(p => p.name))}");
foreach (Recipe recipe in ObjectDB.instance.m_recipes.Where(r => r.m_item.name == "ArmorLegionaryChest_DO"))
{
    Console.WriteLine($"Recipe {recipe.name}: station {recipe.m_craftingStation?.name ?? "none"} level {recipe.m_minStationLevel}, makes {recipe.m_amount}");
}

Chainloader.UnloadPlugin(plugin);
Console.WriteLine($"Config saved: {File.Exists(plugin.Config.ConfigFilePath)}");
