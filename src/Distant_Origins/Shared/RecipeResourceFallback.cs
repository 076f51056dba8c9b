/*
 * Replaces this mod's own crafting materials with vanilla items when the plugin that supplies them
 * is not loaded, or when custom resources are switched off. A Harmony prefix on the main menu's
 * Awake installs Resolve, once, as the requirement resolver of both the item and build-piece
 * managers. Resolve then maps each requested ingredient name and amount to the item and amount
 * actually required.
 */
using System.Collections.Generic;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;
using Warrior_Glory;

namespace Distant_Origins.Shared;

internal static class RecipeResourceFallback
{
	private const string HunterLegacyGuid = "Solrirex.Hunter_Legacy";

	private const string WarriorGloryGuid = "Solrirex.Warrior_Glory";

	private const string ArtisanMasteryGuid = "Solrirex.Artisan_Mastery";

	private const string MagicSupremacyGuid = "Solrirex.Magic_Supremacy";

	private readonly struct Fallback
	{
		internal readonly string ItemName;

		/// <summary>
		/// Custom units per fallback unit. The fallback amount is the custom amount divided by this
		/// value, rounded up.
		/// </summary>
		internal readonly float Ratio;

		/// <summary>
		/// Plugin GUID whose presence in the BepInEx chainloader lets the custom material be kept.
		/// </summary>
		internal readonly string OwnerGuid;

		internal Fallback(string itemName, float ratio, string ownerGuid)
		{
			ItemName = itemName;
			Ratio = ratio;
			OwnerGuid = ownerGuid;
		}
	}

	/// <summary>
	/// Keyed by custom item name. Names not listed here always pass through Resolve unchanged.
	/// </summary>
	private static readonly Dictionary<string, Fallback> Fallbacks = new Dictionary<string, Fallback>
	{
		{
			"CoarseThread_DO",
			new Fallback("LeatherScraps", 2f, HunterLegacyGuid)
		},
		{
			"FittingsBronze_DO",
			new Fallback("Bronze", 5f, WarriorGloryGuid)
		},
		{
			"FittingsIron_DO",
			new Fallback("Iron", 5f, WarriorGloryGuid)
		},
		{
			"FittingsSilver_DO",
			new Fallback("Silver", 5f, WarriorGloryGuid)
		},
		{
			"FittingsBlackmetal_DO",
			new Fallback("BlackMetal", 5f, WarriorGloryGuid)
		},
		{
			"FittingsFlametal_DO",
			new Fallback("FlametalNew", 5f, WarriorGloryGuid)
		},
		{
			"GemstoneCelestine_DO",
			new Fallback("GemstoneGreen", 1f, HunterLegacyGuid)
		},
		{
			"GemstoneCryolite_DO",
			new Fallback("GemstoneBlue", 1f, HunterLegacyGuid)
		},
		{
			"LeatherResined_DO",
			new Fallback("DeerHide", 2f, HunterLegacyGuid)
		},
		{
			"LeatherGreased_DO",
			new Fallback("TrollHide", 2f, HunterLegacyGuid)
		},
		{
			"LeatherFrosted_DO",
			new Fallback("WolfPelt", 2f, HunterLegacyGuid)
		},
		{
			"LeatherTarred_DO",
			new Fallback("LoxPelt", 2f, HunterLegacyGuid)
		},
		{
			"LeatherSapped_DO",
			new Fallback("ScaleHide", 2f, HunterLegacyGuid)
		},
		{
			"LeatherCharred_DO",
			new Fallback("AskHide", 1f, HunterLegacyGuid)
		},
		{
			"WoodResined_DO",
			new Fallback("Wood", 1f, ArtisanMasteryGuid)
		},
		{
			"WoodTarred_DO",
			new Fallback("FineWood", 1f, ArtisanMasteryGuid)
		},
		{
			"DimEitr_DO",
			new Fallback("GreydwarfEye", 0.33333334f, MagicSupremacyGuid)
		}
	};

	/// <summary>
	/// When false, every listed material falls back, even if its owning plugin is loaded.
	/// </summary>
	internal static bool UseCustomResources = true;

	[HarmonyPatch(typeof(FejdStartup), "Awake")]
	private static class FejdStartupAwakePatch
	{
		private static void Prefix()
		{
			Initialize();
		}
	}

	private static bool _initialized;

	private static void Initialize()
	{
		// Guards against repeated Awake calls so the resolvers are assigned only once.
		if (!_initialized)
		{
			_initialized = true;
			ItemManager.Item.RequirementResolver = Resolve;
			PieceManager.BuildPiece.RequirementResolver = Resolve;
		}
	}

	private static (string, int) Resolve(string itemName, int amount)
	{
		if (!Fallbacks.TryGetValue(itemName, out var fallback))
		{
			return (itemName, amount);
		}
		if (UseCustomResources && Chainloader.PluginInfos.ContainsKey(fallback.OwnerGuid))
		{
			return (itemName, amount);
		}
		// E.g. CoarseThread_DO x3 with ratio 2 gives 3 / 2 = 1.5, rounded up to 2 LeatherScraps.
		// Rounding up keeps any positive request at a minimum of 1.
		return (fallback.ItemName, Mathf.CeilToInt(amount / fallback.Ratio));
	}
}
