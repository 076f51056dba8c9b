using System;
using System.Collections.Generic;
using System.Linq;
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
/// hammer's piece table with its requirements, category and crafting station.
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

	public BuildPiece(string assetBundleFileName, string prefabName, string folderName = "assets")
	{
		AssetBundle bundle = ItemManager.PrefabManager.RegisterAssetBundle(assetBundleFileName, folderName);
		Prefab = ItemManager.PrefabManager.RegisterPrefab(bundle, prefabName);
		RegisteredPieces.Add(this);
		if (_harmony != null) return;
		_harmony = new Harmony(HarmonyId);
		_harmony.Patch(AccessTools.DeclaredMethod(typeof(ObjectDB), "Awake"), postfix: new HarmonyMethod(AccessTools.DeclaredMethod(typeof(BuildPiece), nameof(Patch_ObjectDBInit))));
		_harmony.Patch(AccessTools.DeclaredMethod(typeof(ObjectDB), "CopyOtherDB"), postfix: new HarmonyMethod(AccessTools.DeclaredMethod(typeof(BuildPiece), nameof(Patch_ObjectDBInit))));
	}

	private static void Patch_ObjectDBInit(ObjectDB __instance)
	{
		PieceTable? table = __instance.GetItemPrefab(Hammer)?.GetComponent<ItemDrop>()?.m_itemData.m_shared.m_buildPieces;
		if (table == null) return;
		foreach (BuildPiece buildPiece in RegisteredPieces)
		{
			Piece piece = buildPiece.Prefab.GetComponent<Piece>();
			// Requirements that name the same item after the resolver become one, with their amounts added.
			piece.m_resources = buildPiece.RequiredItems.Requirements.Select(Resolve).GroupBy(r => r.itemName)
				.Select(g => new Piece.Requirement { m_resItem = __instance.GetItemPrefab(g.Key)?.GetComponent<ItemDrop>(), m_amount = g.Sum(r => r.amount), m_recover = g.First().recover })
				.ToArray();
			if (buildPiece.Category.Category == BuildPieceCategory.Custom && buildPiece.Category.custom != "")
			{
				piece.m_category = GetCategory(table, buildPiece.Category.custom);
			}
			CraftingStationConfig? station = buildPiece.Crafting.Stations.FirstOrDefault();
			if (station != null)
			{
				string stationName = station.Table == CraftingTable.Forge ? "forge" : station.custom!;
				piece.m_craftingStation = ZNetScene.instance?.GetPrefab(stationName)?.GetComponent<CraftingStation>();
			}
			if (!table.m_pieces.Contains(buildPiece.Prefab)) table.m_pieces.Add(buildPiece.Prefab);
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
