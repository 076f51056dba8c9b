/*
 * Adds the mod's status effects to ObjectDB each time it wakes. For each listed name missing from
 * m_StatusEffects, it tries ObjectDB's own hash lookup, then the mod's asset bundle, then a
 * case-insensitive scan of every loaded StatusEffect object, and appends the first hit. A failing
 * stage is caught and the next stage or name is tried.
 */
using BepInEx.Logging;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Warrior_Glory
{
    [HarmonyPatch]
    public static class StatusEffectRegister
    {
        /// <summary>
        /// While this is false, LogInfo and LogWarning return immediately, so every message from
        /// this class is discarded.
        /// </summary>
        private const bool EnableLogs = false;
        private static readonly ManualLogSource Log = BepInEx.Logging.Logger.CreateLogSource("StatusEffectRegister");

        private const string ASSET_BUNDLE_NAME = "warrior_glory";

        private static readonly List<string> SE_NAMES = new List<string>
        {
            "SE_CrusaderTrinket_DO",
            "SE_LegionaryArmor_DO",
            "SE_NocturneBladeArmor_DO"
        };


        [HarmonyPostfix]
        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        public static void ObjectDB_Awake_Postfix(ObjectDB __instance)
        {
            if (__instance == null)
                return;

            // Holds name hashes already present. A listed name whose hash is here counts as
            // skipped, and each added effect's hash is recorded too, so a name repeated in
            // SE_NAMES is added once.
            var existingHashes = new HashSet<int>();
            if (__instance.m_StatusEffects != null)
            {
                for (int i = 0; i < __instance.m_StatusEffects.Count; i++)
                {
                    var existing = __instance.m_StatusEffects[i];
                    if (existing)
                        existingHashes.Add(existing.name.GetStableHashCode());
                }
            }

            AssetBundle? bundle = null;
            try
            {
                // If registration throws, bundle stays null and the bundle stage is skipped for
                // every name.
                bundle = ItemManager.PrefabManager.RegisterAssetBundle(ASSET_BUNDLE_NAME, "assets");
            }
            catch (Exception ex)
            {
                LogWarning($"[SERegister] Failed to register/get bundle '{ASSET_BUNDLE_NAME}': {ex}");
            }

            int added = 0;
            int skipped = 0;

            for (int i = 0; i < SE_NAMES.Count; i++)
            {
                string seName = SE_NAMES[i];
                int hash = seName.GetStableHashCode();

                if (existingHashes.Contains(hash))
                {
                    skipped++;
                    continue;
                }

                StatusEffect? se = null;

                try { se = __instance.GetStatusEffect(hash); } catch (Exception) { /* ignore */ }

                if (!se && bundle != null)
                {
                    try
                    {
                        se = bundle.LoadAsset<StatusEffect>(seName);
                    }
                    catch (Exception ex)
                    {
                        LogWarning($"[SERegister] Load '{seName}' from bundle '{ASSET_BUNDLE_NAME}' failed: {ex}");
                    }
                }

                if (!se)
                {
                    try
                    {
                        foreach (var cand in Resources.FindObjectsOfTypeAll<StatusEffect>())
                        {
                            if (!cand) continue;
                            // Unlike the hash check, this comparison ignores case, so an asset
                            // whose name differs only in casing is accepted; the first match wins.
                            if (string.Equals(cand.name, seName, StringComparison.OrdinalIgnoreCase))
                            {
                                se = cand;
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWarning($"[SERegister] Resources scan failed for '{seName}': {ex}");
                    }
                }

                if (!se)
                {
                    LogWarning($"[SERegister] Not found: '{seName}' (ObjectDB + bundle + resources).");
                    continue;
                }

                // The hash recorded next comes from seName, not from the found object's own name.
                __instance.m_StatusEffects.Add(se);
                existingHashes.Add(hash);
                added++;
                LogInfo($"[SERegister] Registered SE '{seName}' into ObjectDB.");
            }

            // Added plus Skipped can be less than SE_NAMES.Count, because names no stage found
            // count in neither.
            LogInfo($"[SERegister] Done. Added={added}, Skipped={skipped}, TotalInDB={(__instance.m_StatusEffects != null ? __instance.m_StatusEffects.Count : 0)}.");
        }

        private static void LogInfo(string message)
        {
            if (!EnableLogs) return;
            Log.LogInfo(message);
        }

        private static void LogWarning(string message)
        {
            if (!EnableLogs) return;
            Log.LogWarning(message);
        }
    }
}
