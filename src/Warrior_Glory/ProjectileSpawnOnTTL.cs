/*
 * Suppresses the on-impact spawn of whitelisted throwing-javelin projectiles configured to stay in
 * place and spawn on TTL, while every other projectile spawns on hit as before. A Harmony
 * transpiler rewrites Projectile.OnHit so its single SpawnOnHit call goes to SpawnOnImpact, which
 * either returns early or forwards to the original method through a cached delegate. If OnHit does
 * not contain exactly one such call, the method is left unpatched and a warning is logged.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace Warrior_Glory
{
    internal static class ProjectileSpawnOnTTL
    {
        private const bool EnableLogs = false;
        private static readonly ManualLogSource Log = BepInEx.Logging.Logger.CreateLogSource("WG:ProjectileSpawnOnTTL");

        private static readonly HashSet<string> ProjectileWhitelist =
            new HashSet<string>(StringComparer.Ordinal)
            {
                "projectile_throwing_javelin_wood_DO",
                "projectile_throwing_javelin_iron_DO",
                "projectile_throwing_javelin_silver_DO",
                "projectile_throwing_javelin_blackmetal_DO",
                "projectile_throwing_javelin_flametal_DO",
                "projectile_throwing_javelin_bloodgold_DO"
            };


        /// <summary>
        /// Open-instance delegate: with a null target the projectile is passed as the first
        /// argument, and virtualCall keeps overrides of SpawnOnHit in effect.
        /// </summary>
        private static readonly Action<Projectile, GameObject, Collider, Vector3> OriginalSpawnOnHit =
            AccessTools.MethodDelegate<Action<Projectile, GameObject, Collider, Vector3>>(
                AccessTools.Method(typeof(Projectile), "SpawnOnHit", new[] { typeof(GameObject), typeof(Collider), typeof(Vector3) }),
                instance: null,
                virtualCall: true);

        /// <summary>
        /// All five settings must hold before the name is checked; for example a whitelisted
        /// javelin whose m_stayTTL is 0 still spawns on hit.
        /// </summary>
        private static bool ShouldDefer(Projectile projectile)
        {
            if (!projectile.m_spawnOnTtl || projectile.m_stayTTL <= 0f || !projectile.m_stayAfterHitStatic || !projectile.m_stayAfterHitDynamic || projectile.m_onlyStopOnTerrain)
                return false;

            string prefabName = projectile.gameObject.name;
            // Instantiated objects carry Unity's "(Clone)" suffix, so
            // "projectile_throwing_javelin_iron_DO(Clone)" is trimmed to
            // "projectile_throwing_javelin_iron_DO" before the whitelist lookup.
            if (prefabName.EndsWith("(Clone)", StringComparison.Ordinal))
                prefabName = prefabName.Substring(0, prefabName.Length - "(Clone)".Length);

            return ProjectileWhitelist.Contains(prefabName);
        }

        /// <summary>
        /// Its parameters match SpawnOnHit with the instance first, so the arguments OnHit pushes
        /// for the original call fit this static method unchanged.
        /// </summary>
        private static void SpawnOnImpact(Projectile instance, GameObject go, Collider collider, Vector3 normal)
        {
            if (ShouldDefer(instance))
                return;

            OriginalSpawnOnHit(instance, go, collider, normal);
        }

        [HarmonyPatch(typeof(Projectile), nameof(Projectile.OnHit))]
        private static class OnHitPatch
        {
            private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
            {
                var code = new List<CodeInstruction>(instructions);

                var spawnOnHit = AccessTools.Method(
                    typeof(Projectile),
                    "SpawnOnHit",
                    new[] { typeof(GameObject), typeof(Collider), typeof(Vector3) });

                var replacement = AccessTools.Method(
                    typeof(ProjectileSpawnOnTTL),
                    nameof(SpawnOnImpact));

                // Counting before rewriting makes the patch all-or-nothing: zero or several
                // matches leave OnHit unmodified.
                int call_sites = 0;
                foreach (var instruction in code)
                {
                    if ((instruction.opcode == OpCodes.Call || instruction.opcode == OpCodes.Callvirt) && Equals(instruction.operand, spawnOnHit))
                        call_sites++;
                }

                if (spawnOnHit == null || replacement == null || call_sites != 1)
                {
                    ProjectileSpawnOnTTL.Log.LogWarning("Projectile.OnHit structure changed; deferred spawn patch skipped.");
                    return code;
                }

                foreach (var instruction in code)
                {
                    if ((instruction.opcode == OpCodes.Call || instruction.opcode == OpCodes.Callvirt) && Equals(instruction.operand, spawnOnHit))
                    {
                        // Call replaces Callvirt because the replacement is a static method.
                        instruction.opcode = OpCodes.Call;
                        instruction.operand = replacement;
                    }
                }

                return code;
            }
        }
    }

}
