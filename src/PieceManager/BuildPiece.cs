using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;

namespace PieceManager;

public enum CraftingTable
{
	None,
	Forge,
	Custom
}

public enum BuildPieceCategory
{
	Custom
}

public class ExtensionConfig
{
	public CraftingTable Table;
	public string? custom;
	public int maxStationDistance;
}

public class CraftingStationConfig
{
	public CraftingTable Table;
	public string? custom;
}

public struct Requirement
{
	public string itemName;
	public int amount;
	public bool recover;
}

/// <summary>
/// A build piece from the plug-in's bundle. When the object database awakes, the piece joins the
/// hammer's piece table with its requirements, category and crafting station (with generated
/// configs, the values of its entries).
/// </summary>
[PublicAPI]
public class BuildPiece
{
	private const string HarmonyId = "org.bepinex.helpers.PieceManager";
	private const string Hammer = "Hammer";

	private static readonly List<BuildPiece> RegisteredPieces = new();
	private static Harmony? _harmony;

	/// <summary>
	/// Generated configuration entries for pieces; only pieces made after it is set see it.
	/// </summary>
	public static bool ConfigurationEnabled = true;

	/// <summary>
	/// Maps each resource name and amount when the piece's requirements are built.
	/// </summary>
	public static Func<string, int, (string, int)>? RequirementResolver;

	public readonly GameObject Prefab;
	public readonly RequiredResourcesList RequiredItems = new();
	public readonly BuildingPieceCategory Category = new();
	public readonly CraftingStationList Crafting = new();

	private readonly bool _generatedConfig = ConfigurationEnabled;
	private ConfigEntry<string>? _requiredItemsConfig;
	private ConfigEntry<string>? _craftingConfig;
	private ConfigEntry<string>? _categoryConfig;

	public BuildPiece(string assetBundleFileName, string prefabName, string folderName = "assets")
	{
		AssetBundle bundle = ItemManager.PrefabManager.RegisterAssetBundle(assetBundleFileName, folderName);
		Prefab = ItemManager.PrefabManager.RegisterPrefab(bundle, prefabName);
		RegisteredPieces.Add(this);
		if (_harmony != null) return;
		_harmony = new Harmony(HarmonyId);
		_harmony.Patch(AccessTools.DeclaredMethod(typeof(ObjectDB), "Awake"), postfix: new HarmonyMethod(AccessTools.DeclaredMethod(typeof(BuildPiece), nameof(Patch_ObjectDBInit))));
		_harmony.Patch(AccessTools.DeclaredMethod(typeof(ObjectDB), "CopyOtherDB"), postfix: new HarmonyMethod(AccessTools.DeclaredMethod(typeof(BuildPiece), nameof(Patch_ObjectDBInit))));
		_harmony.Patch(AccessTools.DeclaredMethod(typeof(FejdStartup), "Awake"), postfix: new HarmonyMethod(AccessTools.DeclaredMethod(typeof(BuildPiece), nameof(Patch_FejdStartupAwake))));
	}

	/// <summary>
	/// The plug-in gives a piece its costs, category and station only after making it, so the
	/// defaults are known once the game's start-up begins: after every plug-in's Awake and before the
	/// object database registers the pieces. A repeated start-up binds the same entries again.
	/// </summary>
	private static void Patch_FejdStartupAwake()
	{
		foreach (BuildPiece buildPiece in RegisteredPieces.Where(p => p._generatedConfig))
		{
			ConfigFile config = Chainloader.PluginInfos.Values.First(p => p.Instance?.GetType().Assembly == typeof(BuildPiece).Assembly).Instance.Config;
			string section = buildPiece.Prefab.name;
			buildPiece._requiredItemsConfig = config.Bind(section, "RequiredItems", string.Join(",", buildPiece.RequiredItems.Requirements.Select(r => $"{r.itemName}:{r.amount}:{r.recover}")),
				"Crafting costs, item:amount:recover, separated by commas.");
			buildPiece._craftingConfig = config.Bind(section, "Crafting", StationName(buildPiece.Crafting.Stations.FirstOrDefault()) ?? "", "Prefab name of the crafting station, empty for none.");
			buildPiece._categoryConfig = config.Bind(section, "Category", buildPiece.Category.custom, "Build category.");
		}
	}

	private static void Patch_ObjectDBInit(ObjectDB __instance)
	{
		PieceTable? table = __instance.GetItemPrefab(Hammer)?.GetComponent<ItemDrop>()?.m_itemData.m_shared.m_buildPieces;
		if (table == null) return;
		foreach (BuildPiece buildPiece in RegisteredPieces)
		{
			Piece piece = buildPiece.Prefab.GetComponent<Piece>();
			// Requirements that name the same item after the resolver become one, with their amounts added.
			IEnumerable<Requirement> costs = buildPiece._requiredItemsConfig == null ? buildPiece.RequiredItems.Requirements.Select(Resolve) : buildPiece.ConfiguredCosts(__instance);
			piece.m_resources = costs.GroupBy(r => r.itemName)
				.Select(g => new Piece.Requirement { m_resItem = __instance.GetItemPrefab(g.Key)?.GetComponent<ItemDrop>(), m_amount = g.Sum(r => r.amount), m_recover = g.First().recover })
				.ToArray();
			string category = buildPiece._categoryConfig?.Value ?? buildPiece.Category.custom;
			if (buildPiece.Category.Category == BuildPieceCategory.Custom && category != "")
			{
				piece.m_category = GetCategory(table, category);
			}
			string? stationName = buildPiece._craftingConfig?.Value ?? StationName(buildPiece.Crafting.Stations.FirstOrDefault());
			if (stationName != null)
			{
				piece.m_craftingStation = stationName == "" ? null : ZNetScene.instance?.GetPrefab(stationName)?.GetComponent<CraftingStation>();
			}
			if (!table.m_pieces.Contains(buildPiece.Prefab)) table.m_pieces.Add(buildPiece.Prefab);
		}
	}

	private static string? StationName(CraftingStationConfig? station) => station == null ? null : station.Table == CraftingTable.Forge ? "forge" : station.custom!;

	/// <summary>
	/// The costs in the piece's entry, resolved; a part that is malformed or names an item the game
	/// does not have is left out with a warning.
	/// </summary>
	private IEnumerable<Requirement> ConfiguredCosts(ObjectDB objectDB)
	{
		foreach (string part in _requiredItemsConfig!.Value.Split(',', StringSplitOptions.RemoveEmptyEntries))
		{
			string[] fields = part.Trim().Split(':');
			if (fields.Length != 3 || !int.TryParse(fields[1], out int amount) || !bool.TryParse(fields[2], out bool recover))
			{
				Debug.LogWarning($"{Prefab.name}: the cost '{part}' is not item:amount:recover and is left out.");
				continue;
			}
			Requirement cost = Resolve(new Requirement { itemName = fields[0], amount = amount, recover = recover });
			if (objectDB.GetItemPrefab(cost.itemName) == null) Debug.LogWarning($"{Prefab.name}: the game has no item {cost.itemName}; the cost '{part}' is left out.");
			else yield return cost;
		}
	}

	private static Requirement Resolve(Requirement requirement)
	{
		(string name, int amount) = RequirementResolver?.Invoke(requirement.itemName, requirement.amount) ?? (requirement.itemName, requirement.amount);
		return new Requirement { itemName = name, amount = amount, recover = requirement.recover };
	}

	/// <summary>
	/// A custom category takes the next free value after the game's own and joins the table's tabs
	/// under its name.
	/// </summary>
	private static Piece.PieceCategory GetCategory(PieceTable table, string name)
	{
		int index = table.m_categoryLabels.IndexOf(name);
		if (index >= 0) return table.m_categories[index];
		Piece.PieceCategory category = (Piece.PieceCategory)Math.Max((int)Piece.PieceCategory.Max, table.m_categories.Select(c => (int)c + 1).DefaultIfEmpty(0).Max());
		table.m_categories.Add(category);
		table.m_categoryLabels.Add(name);
		return category;
	}
}
