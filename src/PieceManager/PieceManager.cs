/*
 * Small configuration holders for build pieces. Each one collects settings through Add or Set
 * calls into a public list, set, flag field or category pair. InternalName is an attribute that
 * stores one string.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace PieceManager;
public class InternalName : Attribute {
	public readonly string internalName;

	public InternalName(string internalName) => this.internalName = internalName;
}
[PublicAPI]
public class ExtensionList {
	public readonly List<ExtensionConfig> ExtensionStations = new();

	/// <summary>
	/// Appends rather than replaces, so each call adds one more extension entry. The distance
	/// defaults to 5.
	/// </summary>
	public void Set(CraftingTable table, int maxStationDistance = 5) {
		ExtensionStations.Add(new ExtensionConfig { Table = table, maxStationDistance = maxStationDistance });
	}

	public void Set(string customTable, int maxStationDistance = 5) {
		// A named table is recorded as CraftingTable.Custom together with its name.
		ExtensionStations.Add(new ExtensionConfig { Table = CraftingTable.Custom, custom = customTable, maxStationDistance = maxStationDistance });
	}
}
[PublicAPI]
public class CraftingStationList {
	public readonly List<CraftingStationConfig> Stations = new();

	public void Set(CraftingTable table) {
		Stations.Add(new CraftingStationConfig { Table = table});
	}

	public void Set(string customTable) {
		Stations.Add(new CraftingStationConfig { Table = CraftingTable.Custom, custom = customTable});
	}
}
[PublicAPI]
public class PieceUsage {
	public Piece.UsageTagFlags Tags;

	/// <summary>
	/// ORs the flag into Tags and keeps earlier flags, whereas Set overwrites them all.
	/// </summary>
	public void Add(Piece.UsageTagFlags tag) => Tags |= tag;

	public void Set(Piece.UsageTagFlags tags) => Tags = tags;
}
[PublicAPI]
public class RequiredResourcesList
{
	public readonly List<Requirement> Requirements = new();
	
	public void Add(string item, int amount, bool recover)
	{
		Requirements.Add(new Requirement{itemName = item, amount = amount, recover = recover});
	}
}

[PublicAPI]
public class BuildingPieceCategory
{
	public string custom = "";

	public BuildPieceCategory Category;

	public void Set(BuildPieceCategory category) => Category = category;

	/// <summary>
	/// Switches Category to Custom and stores the name. The enum overload leaves custom as it was.
	/// </summary>
	public void Set(string customCategory)
	{
		Category = BuildPieceCategory.Custom;
		custom = customCategory;
	}
}
[PublicAPI]
public class PieceTool {
	/// <summary>
	/// A hash set, so adding the same tool twice keeps a single entry.
	/// </summary>
	public readonly HashSet<string> Tools = new();

	public void Add(string tool) => Tools.Add(tool);
}
