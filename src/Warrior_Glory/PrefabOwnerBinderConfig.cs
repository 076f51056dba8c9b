/*
 * Provides the shared helpers that the owner-binding patches call: a case-insensitive allow list
 * of projectile prefab names, a prefab-name lookup with a fallback, and the rule for choosing an
 * owner. The allow list alone decides which objects get owners bound. The owner rule prefers a
 * Character above the object, then a parent Projectile's owner, then the local player.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;
using Logger = BepInEx.Logging.Logger;

namespace Warrior_Glory
{
    internal static class PrefabOwnerBinderConfig
    {
        internal const bool DEBUG_LOG = false;

        internal static readonly HashSet<string> AllowList = new(StringComparer.OrdinalIgnoreCase)
        {
            "projectile_chakram_bronze_DO",
            "projectile_chakram_iron_DO",
            "projectile_chakram_blackmetal_DO",
            "projectile_chakram_flametal_DO"
        };

        private static ManualLogSource? _log;
        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        internal static ManualLogSource Log => _log ??= Logger.CreateLogSource("PrefabOwnerBinder");

        internal static bool IsAllowed(string prefabName) => AllowList.Contains(prefabName);

        internal static string GetPrefabName(GameObject go)
        {
            // A destroyed or null object yields an empty name, which never matches the allow list.
            if (!go) return string.Empty;
            try
            {
                return Utils.GetPrefabName(go);
            }
            catch
            {
                // This fallback runs only if Utils.GetPrefabName throws, and cuts the name at the
                // first '('. Example: "projectile_chakram_iron_DO(Clone)" becomes
                // "projectile_chakram_iron_DO". A name without '(' or starting with '(' is
                // returned whole.
                var name = go.name;
                var idx = name.IndexOf('(');
                return idx > 0 ? name.Substring(0, idx) : name;
            }
        }

        internal static Character? ResolveOwnerCandidate(GameObject contextGo)
        {
            if (!contextGo) return null;
            var parentChar = contextGo.GetComponentInParent<Character>();
            if (parentChar != null) return parentChar;
            var parentProj = contextGo.GetComponentInParent<Projectile>();
            if (parentProj != null && parentProj.m_owner != null) return parentProj.m_owner;
            return Player.m_localPlayer;
        }

        /// <summary>
        /// Follows the same branches as ResolveOwnerCandidate and returns a label for the branch
        /// that would be chosen.
        /// </summary>
        internal static string OwnerSourceTag(GameObject contextGo)
        {
            if (!contextGo) return "None";
            if (contextGo.GetComponentInParent<Character>() != null) return "ParentCharacter";
            var proj = contextGo.GetComponentInParent<Projectile>();
            if (proj != null && proj.m_owner != null) return "ProjectileOwner";
            return "LocalPlayer";
        }
    }
}
