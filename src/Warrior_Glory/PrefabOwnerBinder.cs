/*
 * Fills in a missing m_owner on Aoe and Projectile components of a short allow list of chakram
 * projectile prefabs, but only on the peer that owns their network view. Three Harmony postfixes
 * share one config class: one on ZNetView.Awake, one on Aoe.Awake and one on Projectile.Awake.
 * That class supplies the allow-list test, the prefab-name lookup and the choice of owner. Each
 * postfix writes only where m_owner is still null. Whichever Awake binds first therefore wins, and
 * later passes leave that owner in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace Warrior_Glory
{
    /// <summary>
    /// 허용 목록에 있는 프리팹의 Aoe/Projectile 컴포넌트에서 m_owner 가 비어 있으면
    /// 소유 클라이언트 쪽에서 owner 를 채워 attacker == null 상태를 막는다.
    /// 허용 목록 밖의 프리팹은 건드리지 않는다.
    /// </summary>
    internal static class PrefabOwnerBinderConfig
    {
        /// <summary>
        /// Compile-time switch for the fill-count log in the ZNetView postfix; the Aoe and
        /// Projectile postfixes never log.
        /// </summary>
        internal const bool DEBUG_LOG = false;

        private static ManualLogSource _log;

        /// <summary>
        /// Created on first access and cached in _log, so no log source is registered until
        /// something actually logs.
        /// </summary>
        internal static ManualLogSource Log =>
            _log ?? (_log = BepInEx.Logging.Logger.CreateLogSource("PrefabOwnerBinder"));

        /// <summary>바인더가 owner 를 채우는 프리팹 목록.
        /// 이 목록에 없는 프리팹은 바인더가 일체 건드리지 않는다.</summary>
        internal static readonly HashSet<string> AllowList =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "projectile_chakram_bronze_DO",
            "projectile_chakram_iron_DO",
            "projectile_chakram_blackmetal_DO",
            "projectile_chakram_flametal_DO",
        };

        /// <summary>화이트리스트 단일 판정 지점.</summary>
        internal static bool IsAllowed(string prefabName)
        {
            // Lookup ignores case, so 'Projectile_Chakram_Iron_DO' also matches; the empty string
            // GetPrefabName returns for a null object never matches.
            return AllowList.Contains(prefabName);
        }

        /// <summary>Utils.GetPrefabName 으로 프리팹 이름을 얻고,
        /// 실패하면 GameObject 이름에서 '(' 앞부분을 사용한다.</summary>
        internal static string GetPrefabName(GameObject go)
        {
            if (go == null) return string.Empty;
            try { return Utils.GetPrefabName(go); }
            catch
            {
                // Fallback when Utils.GetPrefabName throws: cut at the first '(', so
                // 'projectile_chakram_iron_DO(Clone)' gives 'projectile_chakram_iron_DO'; a '(' at
                // index 0 fails parenIndex > 0 and the whole name is returned.
                var name = go.name;
                var parenIndex = name.IndexOf('(');
                if (parenIndex > 0) return name.Substring(0, parenIndex);
                return name;
            }
        }

        /// <summary>owner 후보를 결정한다.
        /// (a) 부모의 Character 우선
        /// (b) 없으면 부모 Projectile 의 m_owner
        /// (c) 둘 다 없으면 Player.m_localPlayer 폴백.</summary>
        internal static Character ResolveOwnerCandidate(GameObject contextGO)
        {
            if (contextGO == null)
                return null;

            // Unity's GetComponentInParent also checks contextGO itself, so a Character on the
            // same object counts as the 'parent' here.
            var parentCharacter = contextGO.GetComponentInParent<Character>();
            if (parentCharacter != null) return parentCharacter;

            // For a Projectile context this finds that component itself first; the Awake postfix
            // only calls here when its m_owner is null, so this branch falls through to the local
            // player unless another Projectile higher up has an owner.
            var parentProjectile = contextGO.GetComponentInParent<Projectile>();
            if (parentProjectile != null && parentProjectile.m_owner != null)
                return parentProjectile.m_owner;

            // Last resort; when Player.m_localPlayer is null every caller sees a null owner and
            // skips binding.
            return Player.m_localPlayer;
        }

        /// <summary>owner 후보가 어느 경로에서 나왔는지 나타내는 진단용 태그.</summary>
        internal static string OwnerSourceTag(GameObject contextGO)
        {
            // Repeats ResolveOwnerCandidate's checks in the same order so the tag names the branch
            // it would take; the two must be changed together.
            if (contextGO == null) return "None";
            if (contextGO.GetComponentInParent<Character>() != null) return "ParentCharacter";
            var p = contextGO.GetComponentInParent<Projectile>();
            if (p != null && p.m_owner != null) return "ProjectileOwner";
            return "LocalPlayer";
        }
    }

    [HarmonyPatch(typeof(ZNetView), nameof(ZNetView.Awake))]
    internal static class PrefabOwnerBinder_ZNetView_Awake
    {
        private static void Postfix(ZNetView __instance)
        {
            if (__instance == null)
                return;

            var go = __instance.gameObject;
            var prefabName = PrefabOwnerBinderConfig.GetPrefabName(go);
            // The allow-list test runs before the ownership check, so every other spawned network
            // object exits after one name lookup.
            if (!PrefabOwnerBinderConfig.IsAllowed(prefabName))
                return;

            // Only the owning peer binds; on other peers m_owner is not written by this postfix.
            if (!__instance.IsOwner())
                return;

            var owner = PrefabOwnerBinderConfig.ResolveOwnerCandidate(go);
            if (owner == null)
                return;

            // Claims the ZDO for this session before owners are filled; skipped when the view has
            // no ZDO.
            var zdo = __instance.GetZDO();
            if (zdo != null)
                zdo.SetOwner(ZDOMan.GetSessionID());

            var aoeFilled = 0;
            var projectileFilled = 0;

            // includeInactive is true so disabled child components are bound too; components that
            // already have an owner are left as they are.
            foreach (var aoe in go.GetComponentsInChildren<Aoe>(true))
            {
                if (aoe != null && aoe.m_owner == null)
                {
                    aoe.m_owner = owner;
                    aoeFilled++;
                }
            }

            foreach (var proj in go.GetComponentsInChildren<Projectile>(true))
            {
                if (proj != null && proj.m_owner == null)
                {
                    proj.m_owner = owner;
                    projectileFilled++;
                }
            }

            if (PrefabOwnerBinderConfig.DEBUG_LOG && (aoeFilled > 0 || projectileFilled > 0))
            {
                PrefabOwnerBinderConfig.Log.LogInfo(
                    $"[PrefabOwnerBinder] prefab={prefabName}, owner={owner.name}, aoe={aoeFilled}, projectile={projectileFilled}");
            }
        }
    }

    [HarmonyPatch(typeof(Aoe), nameof(Aoe.Awake))]
    internal static class PrefabOwnerBinder_Aoe_Awake
    {
        /// <summary>
        /// Two paths: if this object's own prefab is listed, it binds only when the object carries
        /// an owned ZNetView, then returns either way; otherwise it binds when the nearest ZNetView
        /// up the hierarchy is owned and belongs to a listed prefab.
        /// </summary>
        private static void Postfix(Aoe __instance)
        {
            if (__instance == null)
                return;

            if (__instance.m_owner != null)
                return;

            var go = __instance.gameObject;
            var netView = go.GetComponent<ZNetView>();
            var prefabName = PrefabOwnerBinderConfig.GetPrefabName(go);

            if (PrefabOwnerBinderConfig.IsAllowed(prefabName))
            {
                if (netView != null && netView.IsOwner())
                {
                    var owner = PrefabOwnerBinderConfig.ResolveOwnerCandidate(go);
                    if (owner != null)
                    {
                        __instance.m_owner = owner;
                    }
                }
                return;
            }

            // GetComponentInParent checks this object first, so an object with its own unlisted
            // ZNetView resolves to that same view and is rejected; only components without a view
            // of their own can reach a listed parent.
            var parentNetView = go.GetComponentInParent<ZNetView>();
            if (parentNetView != null && parentNetView.IsOwner())
            {
                var parentPrefab = PrefabOwnerBinderConfig.GetPrefabName(
                    parentNetView.gameObject);
                if (PrefabOwnerBinderConfig.IsAllowed(parentPrefab))
                {
                    var owner = PrefabOwnerBinderConfig.ResolveOwnerCandidate(go);
                    if (owner != null)
                    {
                        __instance.m_owner = owner;
                    }
                }
            }
        }
    }

    [HarmonyPatch(typeof(Projectile), nameof(Projectile.Awake))]
    internal static class PrefabOwnerBinder_Projectile_Awake
    {
        /// <summary>
        /// Same two-path rule as the Aoe postfix, applied to Projectile; the two bodies mirror each
        /// other and should be kept in step.
        /// </summary>
        private static void Postfix(Projectile __instance)
        {
            if (__instance == null)
                return;

            if (__instance.m_owner != null)
                return;

            var go = __instance.gameObject;
            var netView = go.GetComponent<ZNetView>();
            var prefabName = PrefabOwnerBinderConfig.GetPrefabName(go);

            if (PrefabOwnerBinderConfig.IsAllowed(prefabName))
            {
                if (netView != null && netView.IsOwner())
                {
                    var owner = PrefabOwnerBinderConfig.ResolveOwnerCandidate(go);
                    if (owner != null)
                    {
                        __instance.m_owner = owner;
                    }
                }
                return;
            }

            var parentNetView = go.GetComponentInParent<ZNetView>();
            if (parentNetView != null && parentNetView.IsOwner())
            {
                var parentPrefab = PrefabOwnerBinderConfig.GetPrefabName(
                    parentNetView.gameObject);
                if (PrefabOwnerBinderConfig.IsAllowed(parentPrefab))
                {
                    var owner = PrefabOwnerBinderConfig.ResolveOwnerCandidate(go);
                    if (owner != null)
                    {
                        __instance.m_owner = owner;
                    }
                }
            }
        }
    }
}
