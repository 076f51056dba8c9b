/*
 * After each ObjectDB.Awake, appends three named StatusEffect assets to ObjectDB.m_StatusEffects
 * when they are not already listed. For each name it compares a stable hash against a set built
 * from the existing entries' names. It then looks the effect up in ObjectDB, next in the
 * 'warrior_glory' asset bundle, and finally across all loaded StatusEffect objects. The first
 * match found is appended. A name found nowhere is skipped, and the other names are still
 * processed.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace Warrior_Glory
{
    /// <summary>
    /// 프리팹이 아닌 ScriptableObject 형태의 StatusEffect SO 들을
    /// ObjectDB.m_StatusEffects 에 수동 등록하여 GetStatusEffect(hash) 조회를 보장.
    /// 대상: SE_CrusaderTrinket_DO / SE_LegionaryArmor_DO / SE_NocturneBladeArmor_DO
    /// AssetBundle: "warrior_glory"
    /// </summary>
    [HarmonyPatch]
    public static class StatusEffectRegister
    {
        private const bool EnableLogs = false;
        private const string ASSET_BUNDLE_NAME = "warrior_glory";
        private static readonly ManualLogSource Log =
            BepInEx.Logging.Logger.CreateLogSource("StatusEffectRegister");

        /// <summary>
        /// Names are matched through GetStableHashCode of the entry name, so assets must be named
        /// exactly as written here; the hash is case-sensitive, unlike the resource scan below.
        /// </summary>
        private static readonly List<string> SE_NAMES = new List<string>
        {
            "SE_CrusaderTrinket_DO",
            "SE_LegionaryArmor_DO",
            "SE_NocturneBladeArmor_DO",
        };

        [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.Awake))]
        [HarmonyPostfix]
        public static void ObjectDB_Awake_Postfix(ObjectDB __instance)
        {
            if (__instance == null) return;

            // 이미 등록된 해시를 HashSet으로 관리 (중복 Add 방지)
            var existingHashes = new HashSet<int>();
            if (__instance.m_StatusEffects != null)
            {
                for (int i = 0; i < __instance.m_StatusEffects.Count; i++)
                {
                    var existing = __instance.m_StatusEffects[i];
                    // Unity's implicit bool test skips destroyed entries as well as null ones.
                    if (existing)
                    {
                        existingHashes.Add(StringExtensionMethods.GetStableHashCode(existing.name));
                    }
                }
            }

            AssetBundle bundle = null;
            try
            {
                // A failure is caught and leaves bundle null, which only skips the bundle step;
                // the ObjectDB lookup and the resource scan still run.
                bundle = ItemManager.PrefabManager.RegisterAssetBundle(ASSET_BUNDLE_NAME, "assets");
            }
            catch (Exception ex)
            {
                LogWarning($"[SERegister] Failed to register/get bundle '{ASSET_BUNDLE_NAME}': {ex}");
            }

            var added = 0;
            var skipped = 0;

            for (int i = 0; i < SE_NAMES.Count; i++)
            {
                var seName = SE_NAMES[i];
                // Same hash as used for existing entries, so an effect already present, for
                // example after a second ObjectDB.Awake, is counted as skipped rather than added
                // twice.
                var hash = StringExtensionMethods.GetStableHashCode(seName);

                // 이미 해시가 등록되어 있는지 확인
                if (existingHashes.Contains(hash))
                {
                    skipped++;
                    continue;
                }

                StatusEffect se = null;

                // 1) ObjectDB에서 직접 조회 시도
                try
                {
                    // Exceptions are swallowed so the bundle and resource steps still get a
                    // chance.
                    se = __instance.GetStatusEffect(hash);
                }
                catch (Exception)
                {
                    // GetStatusEffect 실패 시 다음 경로로 시도
                }

                // 2) AssetBundle에서 이름으로 로드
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

                // 3) 마지막 보루: 씬 리소스 전체 스캔
                if (!se)
                {
                    try
                    {
                        // Searches every loaded StatusEffect object, not just those in a scene;
                        // the first case-insensitive name match wins.
                        var all = Resources.FindObjectsOfTypeAll<StatusEffect>();
                        for (int j = 0; j < all.Length; j++)
                        {
                            var cand = all[j];
                            if (!cand) continue;
                            if (String.Equals(cand.name, seName, StringComparison.OrdinalIgnoreCase))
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

                __instance.m_StatusEffects.Add(se);
                // Recording the hash keeps a repeated name in SE_NAMES from being added twice in
                // the same pass.
                existingHashes.Add(hash);
                added++;
                LogInfo($"[SERegister] Registered SE '{seName}' into ObjectDB.");
            }

            // TotalInDB reports 0 when the list is null.
            LogInfo($"[SERegister] Done. Added={added}, Skipped={skipped}, TotalInDB={__instance.m_StatusEffects?.Count ?? 0}.");
        }

        private static void LogInfo(string message)
        {
            if (!EnableLogs) return;
        }

        private static void LogWarning(string message)
        {
            if (!EnableLogs) return;
        }
    }
}
