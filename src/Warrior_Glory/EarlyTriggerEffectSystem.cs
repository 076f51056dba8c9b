/*
 * Plays a weapon's trigger effect a set number of seconds before the animation event that would
 * normally fire it, then mutes the normal effect when that event arrives. A Harmony postfix on
 * Humanoid.StartAttack records whether the local player's new attack is main or secondary. A
 * postfix on Player.FixedUpdate then runs UpdatePlayer every physics tick. UpdatePlayer reads the
 * current clip time, finds the clip's sorted trigger events and spawns each configured effect once
 * its advanced start time is reached, recording the event index in a per-source fired set. When
 * the game later calls Attack.OnAttackTrigger, a prefix swaps in empty effect lists for indices
 * already fired early, and a finalizer puts the originals back; all of this shares static state
 * keyed by player instance ID, Attack and AnimationClip.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Warrior_Glory
{
    /// <summary>
    /// Early trigger effect system for attack animations.
    ///
    /// Each configured trigger is advanced independently instead of forcing one
    /// global animation speed. The system suppresses the vanilla trigger effect
    /// if it already happened, and replays the same effect list near the
    /// configured advance point.
    /// </summary>
    public static class EarlyTriggerEffectSystem
    {
        /// <summary>
        /// Gates every log call: while this is false, Log and LogWarning return at once and nothing
        /// is written.
        /// </summary>
        private const bool DebugLogging = false;
        private const string LogPrefix = "[WG:EarlyTriggerEffect]";

        /// <summary>
        /// Each entry pairs a trigger source and an advance time in seconds with exact prefab
        /// names. FindDefinition returns the first entry matching both name and source. Shared
        /// entries replay the weapon-level trigger effect, while Main entries replay the attack's
        /// own effect, and only for non-secondary attacks.
        /// </summary>
        private static readonly EarlyTriggerEffectDef[] Definitions =
        {
            new EarlyTriggerEffectDef(TriggerSource.Shared, 0.18f,
                "ScytheHeavyBronze_DO",
                "ScytheHeavyIron_DO",
                "ScytheHeavyBlackmetal_DO",
                "ScytheHeavyFlametal_DO"),

            new EarlyTriggerEffectDef(TriggerSource.Shared, 0.10f,
                "KatanaHeavyBronze_DO",
                "KatanaHeavySilver_DO",
                "KatanaHeavyBlackmetal_DO",
                "KatanaHeavyPetal_DO",
                "KatanaHeavyFlametal_DO"),

            new EarlyTriggerEffectDef(TriggerSource.Main, 0.55f,
                "ClawDualBoneDO",
                "ClawDualIronDO",
                "ClawDualSilverDO",
                "ClawDualBlackmetalDO",
                "ClawDualFlametalDO"),

            new EarlyTriggerEffectDef(TriggerSource.Main, 0.40f,
                "ClubHeavyBoneDO",
                "ClubHeavyIronDO",
                "ClubHeavySilverDO",
                "ClubHeavyWukongDO",
                "ClubHeavyFlametalDO")
        };

        /// <summary>
        /// Per-player progress through the current attack clip, keyed by the Unity instance ID of
        /// the player object. It is removed whenever the player has no running attack or the weapon
        /// has no definition.
        /// </summary>
        private static readonly Dictionary<int, AttackRuntimeState> s_playerStates =
            new Dictionary<int, AttackRuntimeState>();
        /// <summary>
        /// Main or secondary flag per Attack object, filled by the StartAttack postfix and read by
        /// ResolveAttackSource. The whole map is cleared once the local player's attack is null or
        /// done.
        /// </summary>
        private static readonly Dictionary<Attack, TriggerSource> s_attackSources =
            new Dictionary<Attack, TriggerSource>();
        /// <summary>
        /// Sorted trigger events per clip, built once by GetTriggerEvents; clips with no trigger
        /// events are cached as an empty array.
        /// </summary>
        private static readonly Dictionary<AnimationClip, AnimationEvent[]> s_triggerEventCache =
            new Dictionary<AnimationClip, AnimationEvent[]>();

        /// <summary>
        /// Set before any lookup runs, so the reflection handles are resolved at most once; a
        /// failed lookup leaves its handle null for good, and callers check for that.
        /// </summary>
        private static bool s_reflectionInitialized;
        private static AccessTools.FieldRef<Humanoid, Attack> s_currentAttackRef;
        private static AccessTools.FieldRef<Attack, ItemDrop.ItemData> s_weaponRef;
        private static System.Reflection.MethodInfo s_getAttackOriginMethod;
        private static System.Reflection.MethodInfo s_getMeleeAttackDirMethod;
        private static System.Reflection.MethodInfo s_getProjectileSpawnPointMethod;

        /// <summary>
        /// Main and Secondary describe which attack was started; Shared selects the weapon-level
        /// trigger effect and its own fired set.
        /// </summary>
        public enum TriggerSource
        {
            Main,
            Secondary,
            Shared
        }

        /// <summary>
        /// Runs after the game's StartAttack so m_currentAttack already holds the new attack when
        /// it is read.
        /// </summary>
        [HarmonyPatch(typeof(Humanoid), "StartAttack", typeof(Character), typeof(bool))]
        private static class Humanoid_StartAttack_EarlyTrigger_Patch
        {
            /// <summary>
            /// Returns early unless the attack actually started and the attacker is the local
            /// player.
            /// </summary>
            private static void Postfix(Humanoid __instance, bool secondaryAttack, bool __result)
            {
                if (!__result)
                {
                    return;
                }

                Player player = __instance as Player;
                if (player == null || player != Player.m_localPlayer)
                {
                    return;
                }

                EnsureReflection();
                if (s_currentAttackRef == null)
                {
                    return;
                }

                Attack attack = s_currentAttackRef(player);
                if (attack == null)
                {
                    return;
                }

                // Recorded here because the secondaryAttack flag is only available at this call;
                // ResolveAttackSource falls back to comparing animation names when no entry
                // exists.
                s_attackSources[attack] = secondaryAttack ? TriggerSource.Secondary : TriggerSource.Main;
            }
        }

        /// <summary>
        /// Drives the whole early-trigger pass once per physics tick; any exception is caught so a
        /// failure here cannot break the player's own update.
        /// </summary>
        [HarmonyPatch(typeof(Player), "FixedUpdate")]
        private static class Player_FixedUpdate_EarlyTrigger_Patch
        {
            private static void Postfix(Player __instance)
            {
                try
                {
                    UpdatePlayer(__instance);
                }
                catch (Exception e)
                {
                    LogWarning($"Exception during update: {e}");
                }
            }
        }

        /// <summary>
        /// Brackets the game's real trigger call: the prefix may mute effects already played early,
        /// and the finalizer undoes that.
        /// </summary>
        [HarmonyPatch(typeof(Attack), "OnAttackTrigger")]
        private static class Attack_OnAttackTrigger_EarlyTrigger_Patch
        {
            /// <summary>
            /// Harmony hands __state from this prefix to the finalizer; it stays null when nothing
            /// is suppressed or preparation throws, and RestoreSuppression then does nothing.
            /// </summary>
            private static void Prefix(Attack __instance, out SuppressionState __state)
            {
                __state = null;
                try
                {
                    __state = PrepareSuppression(__instance);
                }
                catch (Exception e)
                {
                    LogWarning($"Suppression prefix failed: {e}");
                }
            }

            /// <summary>
            /// A finalizer runs even if OnAttackTrigger throws, so swapped-out effect lists are
            /// always put back.
            /// </summary>
            private static Exception Finalizer(Exception __exception, SuppressionState __state)
            {
                try
                {
                    RestoreSuppression(__state);
                }
                catch (Exception e)
                {
                    LogWarning($"Suppression restore failed: {e}");
                }

                // Returning the incoming exception, or null when there was none, leaves the
                // original call's outcome unchanged.
                return __exception;
            }
        }

        /// <summary>
        /// Resolves private game members by name through HarmonyLib. Each lookup has its own try,
        /// so one missing member does not prevent the others from resolving.
        /// </summary>
        private static void EnsureReflection()
        {
            if (s_reflectionInitialized)
            {
                return;
            }

            s_reflectionInitialized = true;
            try
            {
                s_currentAttackRef = AccessTools.FieldRefAccess<Humanoid, Attack>("m_currentAttack");
            }
            catch (Exception e)
            {
                LogWarning($"Failed to access Humanoid.m_currentAttack: {e}");
            }

            try
            {
                s_weaponRef = AccessTools.FieldRefAccess<Attack, ItemDrop.ItemData>("m_weapon");
            }
            catch (Exception e)
            {
                LogWarning($"Failed to access Attack.m_weapon: {e}");
            }

            try
            {
                s_getAttackOriginMethod = AccessTools.Method(typeof(Attack), "GetAttackOrigin");
            }
            catch (Exception e)
            {
                LogWarning($"Failed to find Attack.GetAttackOrigin: {e}");
            }

            try
            {
                s_getMeleeAttackDirMethod = AccessTools.Method(typeof(Attack), "GetMeleeAttackDir");
            }
            catch (Exception e)
            {
                LogWarning($"Failed to find Attack.GetMeleeAttackDir: {e}");
            }

            try
            {
                s_getProjectileSpawnPointMethod = AccessTools.Method(typeof(Attack), "GetProjectileSpawnPoint");
            }
            catch (Exception e)
            {
                LogWarning($"Failed to find Attack.GetProjectileSpawnPoint: {e}");
            }
        }

        /// <summary>
        /// Per-tick pass for the local player. It decides whether the current attack is configured,
        /// locates the current point in the clip, and for each trigger event not yet reached by the
        /// game tries both the attack's own source and the shared source.
        /// </summary>
        private static void UpdatePlayer(Player player)
        {
            if (player == null || player != Player.m_localPlayer)
            {
                return;
            }

            EnsureReflection();
            if (s_currentAttackRef == null)
            {
                return;
            }

            Attack attack = s_currentAttackRef(player);
            // State and the recorded attack sources are dropped as soon as no attack is running,
            // so fired sets never carry over into the next swing.
            if (attack == null || attack.IsDone())
            {
                ClearPlayerState(player);
                s_attackSources.Clear();
                return;
            }

            // A missing weapon or drop prefab drops the player state but keeps the recorded attack
            // sources, which are only cleared once the attack ends.
            ItemDrop.ItemData weapon = GetAttackWeapon(attack);
            if (weapon?.m_dropPrefab == null)
            {
                ClearPlayerState(player);
                return;
            }

            // Instantiated objects carry a "(Clone)" suffix, so the name is cleaned before the
            // exact match against the definitions.
            string prefabName = CleanPrefabName(weapon.m_dropPrefab.name);
            if (!HasAnyDefinition(prefabName))
            {
                ClearPlayerState(player);
                return;
            }

            // If the current animation can't be read this tick, existing state is kept untouched
            // and the next tick tries again.
            if (!PlayerAnimationSystem.TryGetCurrentAttackAnimation(
                    player,
                    out AnimationClip clip,
                    out float normalizedTime,
                    out float speed))
            {
                return;
            }

            if (clip == null || clip.length <= 0f)
            {
                return;
            }

            // Index i in this sorted array is matched against the i-th real OnAttackTrigger call
            // counted in ActualTriggerCount.
            AnimationEvent[] triggerEvents = GetTriggerEvents(clip);
            if (triggerEvents == null || triggerEvents.Length == 0)
            {
                return;
            }

            // A zero, negative, NaN or infinite speed would break the advance calculation, so it
            // falls back to normal speed.
            if (speed <= 0f || float.IsNaN(speed) || float.IsInfinity(speed))
            {
                speed = 1f;
            }

            // Clamping keeps clip time inside the clip, e.g. normalized 1.3 on a 1.2 s clip
            // becomes 1.0 and gives 1.2 s rather than 1.56 s.
            normalizedTime = Mathf.Clamp01(normalizedTime);
            AttackRuntimeState state = GetOrCreateRuntimeState(player, attack, clip, normalizedTime, prefabName);
            if (state == null)
            {
                return;
            }

            // Converts to seconds of clip time to compare against event times, e.g. normalized 0.5
            // on a 1.2 s clip gives 0.6 s.
            float currentClipTime = normalizedTime * clip.length;
            for (int i = 0; i < triggerEvents.Length; i++)
            {
                // Events the game has already fired for real are not replayed early;
                // ActualTriggerCount is only raised in PrepareSuppression.
                if (i < state.ActualTriggerCount)
                {
                    continue;
                }

                AnimationEvent triggerEvent = triggerEvents[i];
                if (triggerEvent == null)
                {
                    continue;
                }

                // First pass uses the attack's own source (Main or Secondary); it does nothing
                // unless a definition exists for that exact source.
                ProcessSource(
                    player,
                    attack,
                    weapon,
                    prefabName,
                    state,
                    triggerEvent,
                    i,
                    currentClipTime,
                    speed,
                    state.AttackSource);

                // Second pass covers weapon-level effects; both passes keep separate fired sets,
                // so one event can fire both kinds of effect once each.
                ProcessSource(
                    player,
                    attack,
                    weapon,
                    prefabName,
                    state,
                    triggerEvent,
                    i,
                    currentClipTime,
                    speed,
                    TriggerSource.Shared);
            }

            // Stored after the loop so the next tick can detect the clip rewinding in
            // GetOrCreateRuntimeState.
            state.LastNormalizedTime = normalizedTime;
            state.HasNormalizedTime = true;
        }

        /// <summary>
        /// Fires one early effect for one event and source at most once. The fired index is
        /// recorded only after a successful spawn, so a failed spawn is retried on the next tick.
        /// </summary>
        private static void ProcessSource(
            Player player,
            Attack attack,
            ItemDrop.ItemData weapon,
            string prefabName,
            AttackRuntimeState state,
            AnimationEvent animationEvent,
            int eventIndex,
            float currentClipTime,
            float speed,
            TriggerSource source)
        {
            EarlyTriggerEffectDef def = FindDefinition(prefabName, source);
            if (def == null)
            {
                return;
            }

            HashSet<int> firedSet = GetFiredSet(state, source);
            if (firedSet == null || firedSet.Contains(eventIndex))
            {
                return;
            }

            // The advance is given in real seconds and scaled into clip time by playback speed,
            // e.g. 0.18 s at speed 1.5 gives 0.27 s of clip time.
            float advanceClipTime = def.AdvanceSeconds * speed;
            float triggerStart = Mathf.Max(0f, animationEvent.time - advanceClipTime);
            // With an event at 0.5 s and 0.27 s of advance, the effect becomes due at 0.23 s; an
            // event earlier than the advance clamps to 0 and fires on the first tick. The 0.0001
            // margin absorbs float rounding right at the boundary.
            if (currentClipTime + 0.0001f < triggerStart)
            {
                return;
            }

            // Recording happens only on success; this set is what PrepareSuppression checks before
            // muting the real trigger.
            if (!SpawnEarlyTriggerEffect(player, attack, weapon, source))
            {
                return;
            }

            firedSet.Add(eventIndex);
        }

        /// <summary>
        /// Reuses the player's state while the same clip keeps playing forward. It starts fresh,
        /// with empty fired sets, on first use, on a clip change or on a rewind of the same clip.
        /// </summary>
        private static AttackRuntimeState GetOrCreateRuntimeState(
            Player player,
            Attack attack,
            AnimationClip clip,
            float normalizedTime,
            string prefabName)
        {
            int playerId = player.GetInstanceID();
            if (!s_playerStates.TryGetValue(playerId, out AttackRuntimeState state) || state == null)
            {
                return CreateRuntimeState(playerId, attack, clip, normalizedTime, prefabName, "initial");
            }

            // Clips are compared by reference, so a different clip object always resets the fired
            // sets.
            if (state.Clip != clip)
            {
                return CreateRuntimeState(playerId, attack, clip, normalizedTime, prefabName, "clip changed");
            }

            // A drop of more than 0.05 normalized time counts as a restart, e.g. last 0.9 and now
            // 0.1; smaller backward jitter keeps the state.
            if (state.HasNormalizedTime && normalizedTime + 0.05f < state.LastNormalizedTime)
            {
                return CreateRuntimeState(playerId, attack, clip, normalizedTime, prefabName, "same clip restarted");
            }

            // A new Attack on the same, still-advancing clip keeps the fired sets and the trigger
            // count but takes the new attack's source.
            if (state.Attack != attack)
            {
                TriggerSource attackSource = ResolveAttackSource(attack, GetAttackWeapon(attack));
                state.Attack = attack;
                state.AttackSource = attackSource;
            }

            return state;
        }

        /// <summary>
        /// Builds and stores a fresh state; the reason string names why a reset happened but is not
        /// read here.
        /// </summary>
        private static AttackRuntimeState CreateRuntimeState(
            int playerId,
            Attack attack,
            AnimationClip clip,
            float normalizedTime,
            string prefabName,
            string reason)
        {
            TriggerSource attackSource = ResolveAttackSource(attack, GetAttackWeapon(attack));
            var state = new AttackRuntimeState
            {
                Attack = attack,
                Clip = clip,
                AttackSource = attackSource,
                ActualTriggerCount = 0,
                LastNormalizedTime = normalizedTime,
                HasNormalizedTime = true
            };

            s_playerStates[playerId] = state;
            return state;
        }

        private static void ClearPlayerState(Player player)
        {
            if (player == null)
            {
                return;
            }

            int playerId = player.GetInstanceID();
            s_playerStates.Remove(playerId);
        }

        /// <summary>
        /// Returns only the clip's "Hit" and "OnAttackTrigger" events, sorted by time and cached
        /// per clip.
        /// </summary>
        private static AnimationEvent[] GetTriggerEvents(AnimationClip clip)
        {
            // A null clip gets an empty result that is not cached.
            if (clip == null)
            {
                return Array.Empty<AnimationEvent>();
            }

            if (s_triggerEventCache.TryGetValue(clip, out AnimationEvent[] cached))
            {
                return cached;
            }

            AnimationEvent[] clipEvents = clip.events;
            if (clipEvents == null || clipEvents.Length == 0)
            {
                AnimationEvent[] empty = Array.Empty<AnimationEvent>();
                s_triggerEventCache[clip] = empty;
                return empty;
            }

            var triggerEvents = new List<AnimationEvent>();
            for (int i = 0; i < clipEvents.Length; i++)
            {
                AnimationEvent e = clipEvents[i];
                if (e == null)
                {
                    continue;
                }

                if (e.functionName == "Hit" || e.functionName == "OnAttackTrigger")
                {
                    triggerEvents.Add(e);
                }
            }

            // Sorting makes the index order follow playback order even if the clip lists its
            // events out of order.
            triggerEvents.Sort((a, b) => a.time.CompareTo(b.time));
            AnimationEvent[] result = triggerEvents.ToArray();
            s_triggerEventCache[clip] = result;
            return result;
        }

        /// <summary>
        /// Cheap gate that checks all definitions regardless of source, so unconfigured weapons
        /// drop out before any animation work.
        /// </summary>
        private static bool HasAnyDefinition(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName))
            {
                return false;
            }

            for (int i = 0; i < Definitions.Length; i++)
            {
                EarlyTriggerEffectDef def = Definitions[i];
                if (def != null && def.Matches(prefabName))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike HasAnyDefinition, the source must match too; the first matching entry wins when
        /// several do.
        /// </summary>
        private static EarlyTriggerEffectDef FindDefinition(string prefabName, TriggerSource source)
        {
            if (string.IsNullOrEmpty(prefabName))
            {
                return null;
            }

            for (int i = 0; i < Definitions.Length; i++)
            {
                EarlyTriggerEffectDef def = Definitions[i];
                if (def != null && def.Source == source && def.Matches(prefabName))
                {
                    return def;
                }
            }

            return null;
        }

        /// <summary>
        /// Maps a source to its fired set in the state; null state or an unknown source returns
        /// null, which ProcessSource treats as nothing to do.
        /// </summary>
        private static HashSet<int> GetFiredSet(AttackRuntimeState state, TriggerSource source)
        {
            if (state == null)
            {
                return null;
            }

            switch (source)
            {
                case TriggerSource.Main:
                    return state.FiredMain;
                case TriggerSource.Secondary:
                    return state.FiredSecondary;
                case TriggerSource.Shared:
                    return state.FiredShared;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Decides whether an attack is main or secondary, defaulting to Main whenever it can't
        /// tell.
        /// </summary>
        private static TriggerSource ResolveAttackSource(Attack attack, ItemDrop.ItemData weapon)
        {
            if (attack == null)
            {
                return TriggerSource.Main;
            }

            // The flag recorded at StartAttack wins over any name comparison.
            if (s_attackSources.TryGetValue(attack, out TriggerSource tracked))
            {
                return tracked;
            }

            // Secondary is chosen only when the attack's animation equals the weapon's secondary
            // animation and differs from its main one; if both share a name, this can't tell them
            // apart and Main is returned. Any exception in the comparison also falls through to
            // Main.
            if (weapon?.m_shared != null)
            {
                try
                {
                    string animName = attack.m_attackAnimation;
                    string secondaryName = weapon.m_shared.m_secondaryAttack?.m_attackAnimation;
                    string mainName = weapon.m_shared.m_attack?.m_attackAnimation;
                    if (!string.IsNullOrEmpty(secondaryName)
                        && animName == secondaryName
                        && animName != mainName)
                    {
                        return TriggerSource.Secondary;
                    }
                }
                catch
                {
                }
            }

            return TriggerSource.Main;
        }

        /// <summary>
        /// Creates one trigger effect at the attack's trigger transform and reports whether it was
        /// created, which decides if ProcessSource marks the event as fired.
        /// </summary>
        private static bool SpawnEarlyTriggerEffect(
            Player player,
            Attack attack,
            ItemDrop.ItemData weapon,
            TriggerSource source)
        {
            if (player == null || attack == null || weapon?.m_shared == null)
            {
                return false;
            }

            // Main and Secondary read the attack's own effect list, Shared reads the weapon's
            // shared-data effect list; these are the same two lists PrepareSuppression swaps out.
            EffectList effect;
            switch (source)
            {
                case TriggerSource.Main:
                case TriggerSource.Secondary:
                    effect = attack.m_triggerEffect;
                    break;
                case TriggerSource.Shared:
                    effect = weapon.m_shared.m_triggerEffect;
                    break;
                default:
                    return false;
            }

            if (effect == null)
            {
                return false;
            }

            // A failure to compute the transform or create the effect returns false, so the event
            // stays unfired and is retried next tick.
            try
            {
                GetTriggerTransform(player, attack, out Vector3 position, out Quaternion rotation, out Transform parent);
                effect.Create(position, rotation, parent, 1f, -1, player.GetZDOID());
                return true;
            }
            catch (Exception e)
            {
                LogWarning($"Failed to spawn early trigger effect: {e}");
                return false;
            }
        }

        /// <summary>
        /// Starts from the player's position and rotation with no parent, then refines by attack
        /// type.
        /// </summary>
        private static void GetTriggerTransform(
            Player player,
            Attack attack,
            out Vector3 position,
            out Quaternion rotation,
            out Transform parent)
        {
            position = player.transform.position;
            rotation = player.transform.rotation;
            parent = null;

            // The attack type is compared by its enum name string.
            string attackType = attack.m_attackType.ToString();
            // Projectile attacks use the game's spawn point and aim direction; a near-zero aim
            // keeps the player's rotation. If the reflective call fails, the effect is placed on
            // and parented to the attack origin.
            if (attackType == "Projectile")
            {
                if (TryGetProjectileSpawnPoint(attack, out Vector3 spawnPoint, out Vector3 aimDir))
                {
                    position = spawnPoint;
                    if (aimDir.sqrMagnitude > 0.0001f)
                    {
                        rotation = Quaternion.LookRotation(aimDir);
                    }
                    return;
                }

                Transform origin = GetAttackOrigin(attack);
                if (origin != null)
                {
                    position = origin.position;
                    parent = origin;
                }

                return;
            }

            // Melee swings place and parent the effect at the origin joint and face the swing
            // direction with world up; a failed call falls back to the attack origin.
            if (attackType == "Horizontal" || attackType == "Vertical")
            {
                if (TryGetMeleeAttackDir(attack, out Transform originJoint, out Vector3 attackDir))
                {
                    if (originJoint != null)
                    {
                        position = originJoint.position;
                        parent = originJoint;
                    }

                    if (attackDir.sqrMagnitude > 0.0001f)
                    {
                        rotation = Quaternion.LookRotation(attackDir, Vector3.up);
                    }
                    return;
                }

                Transform origin = GetAttackOrigin(attack);
                if (origin != null)
                {
                    position = origin.position;
                    parent = origin;
                }

                return;
            }

            // Area attacks keep the character's rotation, and move only if an attack origin
            // exists.
            if (attackType == "Area")
            {
                Transform origin = GetAttackOrigin(attack);
                Transform character = player.transform;
                if (origin != null)
                {
                    parent = origin;
                    // e.g. origin at (0,1,0) with height 0.5, range 2 and offset 0, facing +Z,
                    // gives (0,1.5,2).
                    position = origin.position
                               + Vector3.up * attack.m_attackHeight
                               + character.forward * attack.m_attackRange
                               + character.right * attack.m_attackOffset;
                }

                rotation = character.rotation;
                return;
            }

            // Any other attack type uses the attack origin when available and the player's
            // rotation.
            Transform fallbackOrigin = GetAttackOrigin(attack);
            if (fallbackOrigin != null)
            {
                position = fallbackOrigin.position;
                parent = fallbackOrigin;
            }

            rotation = player.transform.rotation;
        }

        private static Transform GetAttackOrigin(Attack attack)
        {
            if (attack == null || s_getAttackOriginMethod == null)
            {
                return null;
            }

            try
            {
                return s_getAttackOriginMethod.Invoke(attack, null) as Transform;
            }
            catch (Exception e)
            {
                LogWarning($"GetAttackOrigin invocation failed: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Calls the game's method whose two results come back as out parameters. Returns true
        /// whenever the call doesn't throw, even if a slot holds no Vector3, in which case the
        /// default stays.
        /// </summary>
        private static bool TryGetMeleeAttackDir(Attack attack, out Transform originJoint, out Vector3 attackDir)
        {
            originJoint = null;
            attackDir = Vector3.forward;

            if (attack == null || s_getMeleeAttackDirMethod == null)
            {
                return false;
            }

            try
            {
                // MethodInfo.Invoke writes out-parameter values back into this array, so the
                // results are read from args after the call.
                object[] args = { null, Vector3.forward };
                s_getMeleeAttackDirMethod.Invoke(attack, args);
                originJoint = args[0] as Transform;
                if (args[1] is Vector3 dir)
                {
                    attackDir = dir;
                }
                return true;
            }
            catch (Exception e)
            {
                LogWarning($"GetMeleeAttackDir invocation failed: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Same out-parameter pattern as TryGetMeleeAttackDir, for the spawn point and aim
        /// direction; defaults are zero and forward.
        /// </summary>
        private static bool TryGetProjectileSpawnPoint(Attack attack, out Vector3 spawnPoint, out Vector3 aimDir)
        {
            spawnPoint = Vector3.zero;
            aimDir = Vector3.forward;

            if (attack == null || s_getProjectileSpawnPointMethod == null)
            {
                return false;
            }

            try
            {
                object[] args = { Vector3.zero, Vector3.forward };
                s_getProjectileSpawnPointMethod.Invoke(attack, args);
                if (args[0] is Vector3 point)
                {
                    spawnPoint = point;
                }
                if (args[1] is Vector3 dir)
                {
                    aimDir = dir;
                }
                return true;
            }
            catch (Exception e)
            {
                LogWarning($"GetProjectileSpawnPoint invocation failed: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Runs just before the game's real trigger. It uses ActualTriggerCount as the index of the
        /// event now firing, swaps out every effect list already played early for that index, and
        /// advances the count.
        /// </summary>
        private static SuppressionState PrepareSuppression(Attack attack)
        {
            if (attack == null)
            {
                return null;
            }

            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return null;
            }

            int playerId = player.GetInstanceID();
            if (!s_playerStates.TryGetValue(playerId, out AttackRuntimeState state) || state == null)
            {
                return null;
            }

            EnsureReflection();
            if (s_currentAttackRef == null)
            {
                return null;
            }

            Attack current = s_currentAttackRef(player);
            // Only the local player's current attack is handled; any other attack gets no
            // suppression and does not move the count.
            if (!ReferenceEquals(current, attack))
            {
                return null;
            }

            state.Attack = attack;
            // The count equals the number of real triggers already seen, so e.g. the second real
            // call uses index 1.
            int triggerIndex = state.ActualTriggerCount;
            var suppression = new SuppressionState
            {
                Attack = attack,
                Weapon = GetAttackWeapon(attack)
            };

            // The two checks below are exclusive, since AttackSource holds one value; only the
            // list matching the attack's own source is swapped.
            if (state.AttackSource == TriggerSource.Main && state.FiredMain.Contains(triggerIndex))
            {
                suppression.OriginalAttackTrigger = attack.m_triggerEffect;
                attack.m_triggerEffect = new EffectList();
                suppression.RestoreAttackTrigger = true;
            }

            if (state.AttackSource == TriggerSource.Secondary && state.FiredSecondary.Contains(triggerIndex))
            {
                suppression.OriginalAttackTrigger = attack.m_triggerEffect;
                attack.m_triggerEffect = new EffectList();
                suppression.RestoreAttackTrigger = true;
            }

            // Weapon-level effects are checked on their own, so a single real trigger can have
            // both lists swapped.
            if (state.FiredShared.Contains(triggerIndex)
                && suppression.Weapon?.m_shared != null)
            {
                suppression.OriginalSharedTrigger = suppression.Weapon.m_shared.m_triggerEffect;
                suppression.Weapon.m_shared.m_triggerEffect = new EffectList();
                suppression.RestoreSharedTrigger = true;
            }

            // Advances even when nothing was suppressed, keeping the count aligned with the sorted
            // event indices used by UpdatePlayer.
            state.ActualTriggerCount++;
            return suppression;
        }

        /// <summary>
        /// Puts back each list the prefix replaced, on the same Attack and weapon objects it
        /// captured.
        /// </summary>
        private static void RestoreSuppression(SuppressionState state)
        {
            if (state == null)
            {
                return;
            }

            if (state.RestoreAttackTrigger && state.Attack != null)
            {
                state.Attack.m_triggerEffect = state.OriginalAttackTrigger;
            }

            if (state.RestoreSharedTrigger)
            {
                if (state.Weapon?.m_shared != null)
                {
                    state.Weapon.m_shared.m_triggerEffect = state.OriginalSharedTrigger;
                }
            }
        }

        /// <summary>
        /// Reads the attack's private weapon field; it returns null when the accessor couldn't be
        /// built or the read throws.
        /// </summary>
        private static ItemDrop.ItemData GetAttackWeapon(Attack attack)
        {
            if (attack == null)
            {
                return null;
            }

            EnsureReflection();
            if (s_weaponRef == null)
            {
                return null;
            }

            try
            {
                return s_weaponRef(attack);
            }
            catch (Exception e)
            {
                LogWarning($"Failed to read Attack.m_weapon: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Null or empty names become an empty string, which no definition lookup will match.
        /// </summary>
        private static string CleanPrefabName(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName))
            {
                return "";
            }

            // e.g. "ClubHeavyIronDO(Clone)" becomes "ClubHeavyIronDO"; Trim drops any leftover
            // surrounding spaces.
            return prefabName.Replace("(Clone)", "").Trim();
        }

        /// <summary>
        /// Both log helpers prefix the message with LogPrefix and write nothing while DebugLogging
        /// is false.
        /// </summary>
        private static void Log(string message)
        {
            if (!DebugLogging)
            {
                return;
            }

            Debug.Log($"{LogPrefix} {message}");
        }

        private static void LogWarning(string message)
        {
            if (!DebugLogging)
            {
                return;
            }

            Debug.LogWarning($"{LogPrefix} {message}");
        }

        /// <summary>
        /// One configured group of prefabs sharing a source and advance time; the name list is
        /// never null, since a null argument becomes an empty array.
        /// </summary>
        private sealed class EarlyTriggerEffectDef
        {
            public readonly string[] PrefabNames;
            public readonly TriggerSource Source;
            public readonly float AdvanceSeconds;

            public EarlyTriggerEffectDef(TriggerSource source, float advanceSeconds, params string[] prefabNames)
            {
                PrefabNames = prefabNames ?? Array.Empty<string>();
                Source = source;
                // Negative advances are clamped to zero, which makes the effect due exactly at the
                // event time.
                AdvanceSeconds = Mathf.Max(0f, advanceSeconds);
            }

            public bool Matches(string prefabName)
            {
                for (int i = 0; i < PrefabNames.Length; i++)
                {
                    if (string.Equals(PrefabNames[i], prefabName, StringComparison.Ordinal))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Mutable per-player progress through one attack clip; the fired sets live as long as the
        /// state and are emptied only by replacing it.
        /// </summary>
        private sealed class AttackRuntimeState
        {
            public Attack Attack;
            public AnimationClip Clip;
            public TriggerSource AttackSource;
            public float LastNormalizedTime;
            public bool HasNormalizedTime;
            /// <summary>
            /// Counts real OnAttackTrigger calls seen for this clip; both the UpdatePlayer loop and
            /// PrepareSuppression index events by it.
            /// </summary>
            public int ActualTriggerCount;
            public readonly HashSet<int> FiredMain = new HashSet<int>();
            public readonly HashSet<int> FiredSecondary = new HashSet<int>();
            public readonly HashSet<int> FiredShared = new HashSet<int>();
        }

        /// <summary>
        /// Carries the swapped-out effect lists and their owners from the OnAttackTrigger prefix to
        /// its finalizer.
        /// </summary>
        private sealed class SuppressionState
        {
            public bool RestoreAttackTrigger;
            public bool RestoreSharedTrigger;
            public EffectList OriginalAttackTrigger;
            public EffectList OriginalSharedTrigger;
            public Attack Attack;
            public ItemDrop.ItemData Weapon;
        }
    }
}
