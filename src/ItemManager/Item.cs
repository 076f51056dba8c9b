using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace ItemManager;

public enum CraftingTable
{
	Workbench,
	Custom
}

[PublicAPI]
public class CraftingStationList
{
	public readonly List<CraftingStationConfig> Stations = new();

	public void Add(CraftingTable table, int level) => Stations.Add(new CraftingStationConfig { Table = table, level = level });

	public void Add(string customTable, int level) => Stations.Add(new CraftingStationConfig { Table = CraftingTable.Custom, level = level, custom = customTable });
}

public class CraftingStationConfig
{
	public CraftingTable Table;
	public int level;
	public string? custom;
}

[PublicAPI]
public class RequiredResourceList
{
	public readonly List<Requirement> Requirements = new();

	public void Add(string itemName, int amount) => Requirements.Add(new Requirement { itemName = itemName, amount = amount });
}

public struct Requirement
{
	public string itemName;
	public int amount;
}

/// <summary>
/// An item from the plug-in's bundle. When the object database awakes, its prefab joins the item
/// list with one recipe per crafting station.
/// </summary>
[PublicAPI]
public class Item
{
	private static readonly List<Item> RegisteredItems = new();

	/// <summary>
	/// Maps each resource name and amount when a recipe is built, e.g. to replace a material whose
	/// add-on is absent.
	/// </summary>
	public static Func<string, int, (string, int)>? RequirementResolver;

	public readonly GameObject Prefab;
	public readonly CraftingStationList Crafting = new();
	public readonly RequiredResourceList RequiredItems = new();
	public readonly RequiredResourceList RequiredUpgradeItems = new();
	public int CraftAmount = 1;

	public Item(string assetBundleFileName, string prefabName, string folderName = "assets")
	{
		Prefab = PrefabManager.RegisterPrefab(PrefabManager.RegisterAssetBundle(assetBundleFileName, folderName), prefabName);
		RegisteredItems.Add(this);
	}

	internal static void Patch_ObjectDBInit(ObjectDB __instance)
	{
		foreach (Item item in RegisteredItems.Where(item => !__instance.m_items.Contains(item.Prefab)))
		{
			__instance.m_items.Add(item.Prefab);
		}
		__instance.UpdateRegisters();
		foreach (Item item in RegisteredItems)
		{
			foreach (CraftingStationConfig station in item.Crafting.Stations)
			{
				string stationName = station.Table == CraftingTable.Workbench ? "piece_workbench" : station.custom!;
				string recipeName = $"{item.Prefab.name}_Recipe_{stationName}";
				CraftingStation? craftingStation = ZNetScene.instance?.GetPrefab(stationName)?.GetComponent<CraftingStation>();
				// Without its station a recipe would be crafted anywhere by hand; a database copied
				// from one that holds the content (CopyOtherDB) has its recipes already.
				if (craftingStation == null || __instance.m_recipes.Any(r => r.name == recipeName)) continue;
				Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
				recipe.name = recipeName;
				recipe.m_item = item.Prefab.GetComponent<ItemDrop>();
				recipe.m_amount = item.CraftAmount;
				recipe.m_craftingStation = craftingStation;
				recipe.m_minStationLevel = station.level;
				recipe.m_resources = item.GetRequirements(__instance);
				__instance.m_recipes.Add(recipe);
			}
		}
	}

	/// <summary>
	/// Requirements that name the same item after the resolver become one, with their amounts and
	/// upgrade amounts added.
	/// </summary>
	private Piece.Requirement[] GetRequirements(ObjectDB objectDB) =>
		RequiredItems.Requirements.Select(r => Resolve(r, false)).Concat(RequiredUpgradeItems.Requirements.Select(r => Resolve(r, true)))
			.GroupBy(r => r.name)
			.Select(g => new Piece.Requirement
			{
				m_resItem = objectDB.GetItemPrefab(g.Key)?.GetComponent<ItemDrop>(),
				m_amount = g.Sum(r => r.amount),
				m_amountPerLevel = g.Sum(r => r.amountPerLevel),
			}).ToArray();

	private static (string name, int amount, int amountPerLevel) Resolve(Requirement requirement, bool upgrade)
	{
		(string name, int amount) = RequirementResolver?.Invoke(requirement.itemName, requirement.amount) ?? (requirement.itemName, requirement.amount);
		return (name, upgrade ? 0 : amount, upgrade ? amount : 0);
	}
}
