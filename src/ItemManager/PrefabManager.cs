/*
 * Loads asset bundles embedded in the plug-in's assembly and hooks registered prefabs into the
 * game through Harmony. The first RegisterPrefab call patches ZNetScene.Awake with a postfix that
 * appends Prefabs to the scene's prefab list. It also patches ObjectDB.Awake and CopyOtherDB with
 * Item.Patch_ObjectDBInit. A prefab registered after a ZNetScene has awoken only reaches the next
 * one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace ItemManager;

/// <summary>
/// Loads the plug-in's embedded asset bundles and puts the registered prefabs into the game's
/// prefab list when ZNetScene awakes.
/// </summary>
public static class PrefabManager
{
	internal const string HarmonyId = "org.bepinex.helpers.ItemManager";

	private static readonly Dictionary<string, AssetBundle> Bundles = new();
	internal static readonly List<GameObject> Prefabs = new();
	private static Harmony? _harmony;

	/// <summary>
	/// The bundle is read from the embedded resource "&lt;folder&gt;.&lt;file&gt;" once; later callers get
	/// the same bundle.
	/// </summary>
	public static AssetBundle RegisterAssetBundle(string assetBundleFileName, string folderName = "assets")
	{
		// The cache key is the file name alone, so asking again with another folder returns the
		// bundle loaded first.
		if (Bundles.TryGetValue(assetBundleFileName, out AssetBundle bundle)) return bundle;
		Assembly assembly = typeof(PrefabManager).Assembly;
		// The resource is matched by suffix, so whatever precedes the folder in the manifest name
		// is accepted. Single throws if no resource, or more than one, ends with it.
		string resource = assembly.GetManifestResourceNames().Single(name => name.EndsWith(folderName + "." + assetBundleFileName, StringComparison.Ordinal));
		using Stream stream = assembly.GetManifestResourceStream(resource)!;
		bundle = AssetBundle.LoadFromStream(stream);
		Bundles[assetBundleFileName] = bundle;
		return bundle;
	}

	public static GameObject RegisterPrefab(AssetBundle assets, string prefabName)
	{
		GameObject prefab = assets.LoadAsset<GameObject>(prefabName);
		if (prefab == null) throw new ArgumentException($"Prefab {prefabName} is not in the asset bundle {assets.name}.");
		Prefabs.Add(prefab);
		PatchOnce();
		return prefab;
	}

	internal static void PatchOnce()
	{
		if (_harmony != null) return;
		_harmony = new Harmony(HarmonyId);
		_harmony.Patch(AccessTools.DeclaredMethod(typeof(ZNetScene), "Awake"), postfix: new HarmonyMethod(AccessTools.DeclaredMethod(typeof(PrefabManager), nameof(Patch_ZNetSceneAwake))));
		_harmony.Patch(AccessTools.DeclaredMethod(typeof(ObjectDB), "Awake"), postfix: new HarmonyMethod(AccessTools.DeclaredMethod(typeof(Item), nameof(Item.Patch_ObjectDBInit))));
		_harmony.Patch(AccessTools.DeclaredMethod(typeof(ObjectDB), "CopyOtherDB"), postfix: new HarmonyMethod(AccessTools.DeclaredMethod(typeof(Item), nameof(Item.Patch_ObjectDBInit))));
	}

	private static void Patch_ZNetSceneAwake(ZNetScene __instance)
	{
		// Contains is checked lazily for each prefab while adding, so a prefab registered twice,
		// or already in the scene's list, goes in once.
		foreach (GameObject prefab in Prefabs.Where(prefab => !__instance.m_prefabs.Contains(prefab)))
		{
			__instance.m_prefabs.Add(prefab);
		}
	}
}
