using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace Warrior_Glory
{
    // =========================================================
    // PLAYERANIMATIONSYSTEM LOCAL
    // Unified profile + sync registry
    // Supports optional external offhand profile provider
    // =========================================================
    public static class PlayerAnimationSystem
    {
        // Profiles are stored in a shared app-domain registry so multiple mods
        // can use the system without overwriting each other's profiles.
        public static Func<Player, string> ResolveExternalAnimationProfile
        {
            get => s_localExternalAnimationProfile;
            set
            {
                // Assigning stores the delegate locally and also adds it to the shared provider
                // list. Assigning null only clears the local field:
                // RegisterExternalProfileProvider ignores null and nothing removes entries, so an
                // earlier provider stays in the shared list.
                s_localExternalAnimationProfile = value;
                RegisterExternalProfileProvider(value);
            }
        }

        /// <summary>
        /// InitializeSharedSystemInfrastructure registers this field again, so a provider assigned
        /// before Initialize still reaches the shared list. The Contains check in
        /// RegisterExternalProfileProvider keeps it from being added twice.
        /// </summary>
        private static Func<Player, string> s_localExternalAnimationProfile;
        private const bool DebugLogging = false;
        private const bool RuntimeEventLogging = false;
        /// <summary>
        /// Identity written under the shared owner key; IsSystemOwner compares against this exact
        /// string. It also prefixes the ids of profiles this copy publishes, so the third
        /// RegisterProfile call in Initialize publishes under 'Warrior_Glory::3'.
        /// </summary>
        private const string LocalSystemId = "Warrior_Glory";


        private const string SystemPrefix = "WG";
        private const string LogPrefix = "[" + SystemPrefix + ":PlayerAnimationSystem]";
        private const string OverrideControllerName = SystemPrefix + "_PlayerAnimationSystem_OverrideController";
        /// <summary>
        /// AppDomain data key shared by every copy of this class loaded in the process, as are the
        /// registry and API keys below. Copies find each other only through these exact strings, so
        /// changing one splits owner and followers apart.
        /// </summary>
        private const string SharedOwnerKey = "DO_" + nameof(PlayerAnimationSystem) + "_Owner";
        /// <summary>
        /// ZDO key holding the external profile prefab name the local player publishes each tick;
        /// ResolveExternalProfilePrefabName reads it for remote players and trusts it only if it
        /// matches their left-hand item.
        /// </summary>
        private const string NetworkOffhandProfileKey = "DO_PAS_OffhandProfile_v1";
        /// <summary>
        /// RPC name registered on each ZSyncAnimation's ZNetView; the RPC carries the external
        /// profile name and the animator trigger name together, so receivers can switch clips
        /// before firing the trigger.
        /// </summary>
        private const string NetworkOffhandTriggerRpc = "DO_PAS_OffhandTrigger_v1";
        /// <summary>
        /// How long, in Time.time seconds, a profile received with a trigger RPC overrides the ZDO
        /// lookup for that remote player.
        /// </summary>
        private const float NetworkTriggerProfileHoldSeconds = 1.5f;
        private const string SharedProfileRegistryKey = "DO_" + nameof(PlayerAnimationSystem) + "_Profiles";
        private const string SharedExternalProviderRegistryKey = "DO_" + nameof(PlayerAnimationSystem) + "_ExternalProviders";
        private const string SharedForceRefreshApiKey = "DO_" + nameof(PlayerAnimationSystem) + "_ForceRefresh";
        private const string SharedExpectedTriggerCountApiKey = "DO_" + nameof(PlayerAnimationSystem) + "_ExpectedTriggerCount";
        private const string SharedCurrentAttackAnimationApiKey = "DO_" + nameof(PlayerAnimationSystem) + "_CurrentAttackAnimation";

        // Core combat/state keys
        private const string AttackChain_1 = "DualAxes Attack 1";
        /// <summary>
        /// Vanilla clip names used as keys; ApplyProfile compares them by exact string with
        /// AnimationClip.name of the upstream controller's clips, so a misspelt name leaves the
        /// vanilla clip in place without any error.
        /// </summary>
        private const string AttackChain_2 = "DualAxes Attack 2 2";
        private const string AttackChain_3 = "DualAxes Attack 3 2";
        private const string AttackChain_4 = "DualAxes Attack 4";
        private const string AttackSecondary = "Sword-Attack-R4";

        // Movement / state keys
        private const string Idle = "IdleTweaked";
        private const string Walk = "Walk New";
        private const string Jog = "Jog New";
        private const string JogFast = "Jog New Fast";
        private const string Run = "Run New";
        private const string Jump = "JumpTweaked";
        private const string JumpLoop = "Jump Loop";
        private const string Block = "fight idle";
        private const string JogStrafeLeft = "Jog Strafe Left";
        private const string JogStrafeRight = "Jog Strafe Left mirrored";
        private const string JogBackward = "Jog backward";

        // Sword + shield
        private const string OneHandedWalk = "Walk New Sword Right";
        private const string OneHandedJog = "Jog New Sword Right";
        private const string OneHandedJogFast = "Jog New Sword Right Fast";
        private const string OneHandedRun = "Run New Sword Right";
        private const string BlockOneHanded = "Block Idle";

        // Dual wield / off-hand
        private const string KnifeIdle = "Knife Idle";
        private const string KnifeWalk = "Walk New Dual Wield";
        private const string KnifeJog = "Jog New Dual Wield";
        private const string KnifeJogFast = "Jog New Dual Wield Fast";
        private const string KnifeRun = "Run New Dual Wield";

        // 2-hand club occupying both hands
        private const string ClubIdle = "2-hand-pickaxe-Idle";
        private const string ClubJog = KnifeJogFast;
        private const string ClubRun = KnifeRun;

        /// <summary>
        /// HitFreezeDefault is the freeze duration the FreezeFrame patch treats as a normal
        /// hit-stop (any duration within HitFreezeEpsilon of 0.15 s). HitFreezeMin floors the
        /// shortened duration. HitFreezeEpsilon also serves as the lowest allowed clip speed and as
        /// the minimum blend weight for a clip to count as active.
        /// </summary>
        private const float HitFreezeDefault = 0.15f;
        private const float HitFreezeEpsilon = 0.01f;
        private const float HitFreezeMin = 0.03f;
        /// <summary>
        /// Per remote player instance id: the profile name received with a trigger RPC and the
        /// Time.time at which it expires. The RPC handler writes entries, and
        /// ResolveExternalProfilePrefabName reads them and removes stale ones.
        /// </summary>
        private static readonly Dictionary<int, KeyValuePair<string, float>> s_networkTriggerProfiles = new Dictionary<int, KeyValuePair<string, float>>();
        /// <summary>
        /// Cleaned prefab name to profile. Several names can point at the same profile object,
        /// which is why BuildEffectiveProfile uses ReferenceEquals to spot that base and off-hand
        /// resolve to the same profile.
        /// </summary>
        private static readonly Dictionary<string, WeaponAnimationProfile> s_profiles = new Dictionary<string, WeaponAnimationProfile>();
        /// <summary>
        /// Keyed by Player.GetInstanceID. Entries are removed only when a new player's state is
        /// created and a stored Animator has become null.
        /// </summary>
        private static readonly Dictionary<int, PlayerAnimatorState> s_playerStates = new Dictionary<int, PlayerAnimatorState>();
        /// <summary>
        /// Ids of shared registry entries already merged into s_profiles, so each snapshot is
        /// imported once. The owner adds its own ids at publish time because it has already placed
        /// those profiles into s_profiles directly.
        /// </summary>
        private static readonly HashSet<string> s_importedSharedProfileIds = new HashSet<string>();

        private static bool s_initialized;
        /// <summary>
        /// Pre-incremented before use, so the ids this copy publishes start at 1 and never repeat
        /// within the process.
        /// </summary>
        private static int s_localProfileRegistrationIndex;

        /// <summary>
        /// Harmony field accessors for Character.m_body and Humanoid.m_currentAttack. They stay
        /// null if EnsureReflection fails, and every user checks for null first.
        /// </summary>
        private static AccessTools.FieldRef<Character, Rigidbody> s_bodyRef;
        private static AccessTools.FieldRef<Humanoid, Attack> s_currentAttackRef;
        private static bool s_reflectionInitialized;
        private const bool ControllerDiagnosticLogs = false;

        /// <summary>
        /// Window in the clip's normalized time (0..1) during which the local player is turned
        /// toward the look yaw at RotationSpeed degrees per second.
        /// </summary>
        private sealed class RotateTowardsLookDef
        {
            public bool Enabled;
            public float StartNormalizedTime;
            public float EndNormalizedTime = 0.95f;
            public float RotationSpeed = 720f;
        }

        /// <summary>
        /// Moves the player Distance units over the Start..End window of normalized time; a
        /// negative Distance moves backward. LastNormalizedTime is progress through the window for
        /// the current play, with -1 meaning not yet sampled, so each tick adds only the progress
        /// gained.
        /// </summary>
        private sealed class HorizontalRootMotionDef
        {
            public bool Enabled;
            public float StartNormalizedTime;
            public float Distance;
            public float EndNormalizedTime = 1f;
            public bool UseLookDirection = true;
            public float LastNormalizedTime = -1f;
        }

        /// <summary>
        /// Trapezoid height curve: rises from 0 to Height between Start and PeakStart, holds until
        /// PeakEnd, then falls back to 0 by End. LastHeight is NaN until the first sample and turns
        /// the curve into per-tick deltas.
        /// </summary>
        private sealed class VerticalRootMotionDef
        {
            public bool Enabled;
            public float StartNormalizedTime;
            public float Height;
            public float PeakStartNormalizedTime = 0.5f;
            public float PeakEndNormalizedTime = 0.5f;
            public float EndNormalizedTime = 1f;
            public float LastHeight = float.NaN;
        }

        /// <summary>
        /// One attack clip replacement. The fluent setters return this so they chain after
        /// NewOverride. The nested motion defs hold runtime progress, and that progress is shared
        /// by every player whose effective profile contains this same instance.
        /// </summary>
        private sealed class ClipOverrideDef
        {
            public string VanillaClipName;
            public string CustomClipName;
            public AnimationClip CustomClip;
            public float Speed = 1f;
            public float DamageMultiplier = 1f;
            public float AnimationRotationOffsetX;
            public float AnimationRotationOffsetZ;
            public RotateTowardsLookDef RotateTowardsLook = new RotateTowardsLookDef();
            public HorizontalRootMotionDef HorizontalRootMotion = new HorizontalRootMotionDef();
            public VerticalRootMotionDef VerticalRootMotion = new VerticalRootMotionDef();

            public ClipOverrideDef SetDamageMultiplier(float damageMultiplier)
            {
                DamageMultiplier = Mathf.Max(0f, damageMultiplier);
                return this;
            }

            /// <summary>
            /// Clamps both times into 0..1 and swaps them if reversed, so (0.9, 0.2) becomes a
            /// 0.2–0.9 window. A negative speed becomes 0, which UpdateRotateTowardsLook treats as
            /// disabled.
            /// </summary>
            public ClipOverrideDef SetRotateTowardsLook(
                float startNormalizedTime = 0f,
                float endNormalizedTime = 0.95f,
                float rotationSpeed = 720f)
            {
                RotateTowardsLook.Enabled = true;
                RotateTowardsLook.StartNormalizedTime = Mathf.Clamp01(startNormalizedTime);
                RotateTowardsLook.EndNormalizedTime = Mathf.Clamp01(endNormalizedTime);
                RotateTowardsLook.RotationSpeed = Mathf.Max(0f, rotationSpeed);

                if (RotateTowardsLook.EndNormalizedTime < RotateTowardsLook.StartNormalizedTime)
                {
                    float temp = RotateTowardsLook.StartNormalizedTime;
                    RotateTowardsLook.StartNormalizedTime = RotateTowardsLook.EndNormalizedTime;
                    RotateTowardsLook.EndNormalizedTime = temp;
                }

                return this;
            }

            /// <summary>
            /// Distance is not clamped, so its sign chooses the direction along the look or forward
            /// vector. Clears LastNormalizedTime so the next play samples from scratch; reversed
            /// times are swapped as in SetRotateTowardsLook.
            /// </summary>
            public ClipOverrideDef SetHorizontalRootMotion(
                float distance,
                float startNormalizedTime,
                float endNormalizedTime,
                bool useLookDirection = true)
            {
                HorizontalRootMotion.Enabled = true;
                HorizontalRootMotion.Distance = distance;
                HorizontalRootMotion.StartNormalizedTime = Mathf.Clamp01(startNormalizedTime);
                HorizontalRootMotion.EndNormalizedTime = Mathf.Clamp01(endNormalizedTime);
                HorizontalRootMotion.UseLookDirection = useLookDirection;
                HorizontalRootMotion.LastNormalizedTime = -1f;

                if (HorizontalRootMotion.EndNormalizedTime < HorizontalRootMotion.StartNormalizedTime)
                {
                    float temp = HorizontalRootMotion.StartNormalizedTime;
                    HorizontalRootMotion.StartNormalizedTime = HorizontalRootMotion.EndNormalizedTime;
                    HorizontalRootMotion.EndNormalizedTime = temp;
                }

                return this;
            }

            public ClipOverrideDef SetVerticalRootMotion(
                float height,
                float startNormalizedTime,
                float peakStartNormalizedTime,
                float peakEndNormalizedTime,
                float endNormalizedTime)
            {
                VerticalRootMotion.Enabled = true;
                VerticalRootMotion.StartNormalizedTime = Mathf.Clamp01(startNormalizedTime);
                VerticalRootMotion.PeakStartNormalizedTime = Mathf.Clamp01(peakStartNormalizedTime);
                VerticalRootMotion.PeakEndNormalizedTime = Mathf.Clamp01(peakEndNormalizedTime);
                VerticalRootMotion.EndNormalizedTime = Mathf.Clamp01(endNormalizedTime);
                VerticalRootMotion.Height = Mathf.Max(0f, height);
                VerticalRootMotion.LastHeight = float.NaN;

                if (VerticalRootMotion.PeakStartNormalizedTime < VerticalRootMotion.StartNormalizedTime)
                {
                    VerticalRootMotion.PeakStartNormalizedTime = VerticalRootMotion.StartNormalizedTime;
                }

                if (VerticalRootMotion.PeakEndNormalizedTime < VerticalRootMotion.PeakStartNormalizedTime)
                {
                    VerticalRootMotion.PeakEndNormalizedTime = VerticalRootMotion.PeakStartNormalizedTime;
                }

                if (VerticalRootMotion.EndNormalizedTime < VerticalRootMotion.PeakEndNormalizedTime)
                {
                    VerticalRootMotion.EndNormalizedTime = VerticalRootMotion.PeakEndNormalizedTime;
                }

                return this;
            }

            public ClipOverrideDef SetAnimationRotationOffset(float x = 0f, float z = 0f)
            {
                AnimationRotationOffsetX = x;
                AnimationRotationOffsetZ = z;
                return this;
            }

            /// <summary>
            /// Called when a def starts or stops being the active attack and when a profile is
            /// applied or cleared. This makes a replayed attack begin its root motion from the
            /// start rather than continuing from the previous play's progress.
            /// </summary>
            public void ResetRuntimeState()
            {
                HorizontalRootMotion.LastNormalizedTime = -1f;
                VerticalRootMotion.LastHeight = float.NaN;
            }
        }

        /// <summary>
        /// Replacement for a locomotion clip: only the clip and its speed, with no turning, root
        /// motion or damage effects. It applies outside attacks and only when no state clip is
        /// playing.
        /// </summary>
        private sealed class MovementOverrideDef
        {
            public string VanillaClipName;
            public string CustomClipName;
            public AnimationClip CustomClip;
            public float Speed = 1f;
        }

        /// <summary>
        /// Same shape as a movement def, but outside attacks it is searched first, so a state
        /// clip's speed wins over a movement clip's.
        /// </summary>
        private sealed class StateOverrideDef
        {
            public string VanillaClipName;
            public string CustomClipName;
            public AnimationClip CustomClip;
            public float Speed = 1f;
        }

        /// <summary>
        /// RegisterProfile rewrites WeaponPrefabName to the first cleaned name, and that value is
        /// what ApplyProfile stores in CurrentProfileKey.
        /// </summary>
        private sealed class WeaponAnimationProfile
        {
            public string WeaponPrefabName;
            public string[] WeaponPrefabNames = Array.Empty<string>();
            public readonly List<ClipOverrideDef> Overrides = new List<ClipOverrideDef>();
            public readonly List<MovementOverrideDef> MovementOverrides = new List<MovementOverrideDef>();
            public readonly List<StateOverrideDef> StateOverrides = new List<StateOverrideDef>();
        }

        /// <summary>
        /// UpstreamController is the controller PAS wrapped. OverrideController is its own layer,
        /// which counts as installed only while Animator.runtimeAnimatorController is that same
        /// instance. The Current*Prefab strings record which names produced the current effective
        /// profile, so UpdatePlayer can detect changes.
        /// </summary>
        private sealed class PlayerAnimatorState
        {
            public Animator Animator;
            public RuntimeAnimatorController UpstreamController;
            public AnimatorOverrideController OverrideController;
            public string CurrentResolvedProfilePrefab = "";
            public string CurrentProfileKey = "";
            public string CurrentBaseProfilePrefab = "";
            public string CurrentExternalProfilePrefab = "";
            public string CurrentOffhandStateProfilePrefab = "";
            public WeaponAnimationProfile CurrentEffectiveProfile;
            public ClipOverrideDef CurrentActiveDef;
            public ClipOverrideDef PreviousActiveDef;
            public float CurrentActiveNormalizedTime;
            public StateOverrideDef CurrentActiveStateDef;
            public MovementOverrideDef CurrentActiveMovementDef;
            /// <summary>
            /// True from the first ApplyOwnedAnimatorSpeed until ReleaseOwnedSpeed.
            /// SpeedBeforeCustom is the animator speed captured when ownership began, and it is the
            /// value release restores.
            /// </summary>
            public bool OwnsAnimatorSpeed;
            public float SpeedBeforeCustom = 1f;
            public float CurrentOwnedSpeed = 1f;
            /// <summary>
            /// Time.frameCount of the last rotation offset applied, so repeated IK calls in one
            /// frame do not stack the offset.
            /// </summary>
            public int LastAnimationRotationOffsetFrame = -1;
            public RuntimeAnimatorController LastObservedController;
            public bool HasObservedController;
            public Attack LastLoggedPrematureRestartAttack;
        }

        // =========================
        #region Shared app-domain runtime
        // =========================

        private static Dictionary<string, Dictionary<string, object>> GetSharedProfileRegistry()
        {
            // Lazily creates the registry and stores it in AppDomain data, so later copies reuse
            // the same instance. If the key holds something of another type, it is replaced with a
            // new empty registry.
            if (AppDomain.CurrentDomain.GetData(SharedProfileRegistryKey) is Dictionary<string, Dictionary<string, object>> registry)
            {
                return registry;
            }

            registry = new Dictionary<string, Dictionary<string, object>>();
            AppDomain.CurrentDomain.SetData(SharedProfileRegistryKey, registry);
            return registry;
        }

        private static List<Func<Player, string>> GetSharedExternalProviderRegistry()
        {
            // Same lazy pattern as the profile registry. Order in this list is the order
            // GetExternalProfileFromProviders asks providers, so earlier registrations take
            // priority.
            if (AppDomain.CurrentDomain.GetData(SharedExternalProviderRegistryKey) is List<Func<Player, string>> providers)
            {
                return providers;
            }

            providers = new List<Func<Player, string>>();
            AppDomain.CurrentDomain.SetData(SharedExternalProviderRegistryKey, providers);
            return providers;
        }

        private static void RegisterExternalProfileProvider(Func<Player, string> provider)
        {
            if (provider == null)
            {
                return;
            }

            List<Func<Player, string>> providers = GetSharedExternalProviderRegistry();
            // Delegate equality (same target and method) decides duplicates, so setting the same
            // method twice adds it once.
            if (!providers.Contains(provider))
            {
                providers.Add(provider);
            }
        }

        private static void TryClaimSystemOwner()
        {
            object currentOwner = AppDomain.CurrentDomain.GetData(SharedOwnerKey);
            // First come, first served: any non-blank string already under the key is kept, so
            // this copy becomes owner only if no copy has claimed it before.
            if (currentOwner is string existingOwner && !string.IsNullOrWhiteSpace(existingOwner))
            {
                Log($"{nameof(PlayerAnimationSystem)} owner already exists: {existingOwner}. Local system is follower: {LocalSystemId}");
                return;
            }

            AppDomain.CurrentDomain.SetData(SharedOwnerKey, LocalSystemId);
            Log($"{nameof(PlayerAnimationSystem)} owner claimed by: {LocalSystemId}");
        }

        private static bool IsSystemOwner()
        {
            // Reads the AppDomain value on every call, so each patch and API entry checks
            // ownership against the current shared state.
            return AppDomain.CurrentDomain.GetData(SharedOwnerKey) is string owner && owner == LocalSystemId;
        }

        private static void RegisterOwnerApi()
        {
            if (!IsSystemOwner())
            {
                return;
            }

            // These delegates let follower copies reach the owner's state. Followers look them up
            // on each call, so the calls do nothing until the owner has initialized and published
            // them.
            AppDomain.CurrentDomain.SetData(SharedForceRefreshApiKey, new Action<Player>(ForceRefreshPlayer));
            AppDomain.CurrentDomain.SetData(SharedExpectedTriggerCountApiKey, new Func<Player, int>(GetExpectedAttackTriggerCount));
            AppDomain.CurrentDomain.SetData(SharedCurrentAttackAnimationApiKey, new Func<Player, Dictionary<string, object>>(GetCurrentAttackAnimationInfoOwner));
        }

        private static void InitializeSharedSystemInfrastructure()
        {
            // The local provider is registered before ownership is decided, so the owner's
            // provider list also contains providers from followers that initialized earlier.
            // RegisterOwnerApi writes nothing unless the claim below succeeded.
            RegisterExternalProfileProvider(s_localExternalAnimationProfile);
            TryClaimSystemOwner();

            if (IsSystemOwner())
            {
                RegisterOwnerApi();
                Log($"Shared {nameof(PlayerAnimationSystem)} runtime active. Owner={LocalSystemId}");
            }
            else
            {
                object owner = AppDomain.CurrentDomain.GetData(SharedOwnerKey);
                Log($"Shared {nameof(PlayerAnimationSystem)} follower active. Local={LocalSystemId}, Owner={owner}");
            }
        }

        /// <summary>
        /// Flattens a profile into dictionaries of plain values and AnimationClip references. A
        /// copy of this class from another assembly has different nested types, so this is the only
        /// form it can rebuild. The key strings here must match those read in ImportSharedProfile.
        /// </summary>
        private static Dictionary<string, object> CreateSharedProfileSnapshot(WeaponAnimationProfile profile, List<string> prefabNames)
        {
            Dictionary<string, object> snapshot = new Dictionary<string, object>
            {
                ["weaponPrefabName"] = profile.WeaponPrefabName ?? "",
                ["weaponPrefabNames"] = prefabNames.ToArray()
            };

            List<Dictionary<string, object>> attackSnapshots = new List<Dictionary<string, object>>();
            foreach (ClipOverrideDef def in profile.Overrides)
            {
                // Null defs are skipped, so a snapshot list can be shorter than the profile's
                // list.
                if (def == null) continue;

                attackSnapshots.Add(new Dictionary<string, object>
                {
                    ["vanillaClipName"] = def.VanillaClipName ?? "",
                    ["customClipName"] = def.CustomClipName ?? "",
                    ["customClip"] = def.CustomClip,
                    ["speed"] = def.Speed,
                    ["damageMultiplier"] = def.DamageMultiplier,
                    ["rotationOffsetX"] = def.AnimationRotationOffsetX,
                    ["rotationOffsetZ"] = def.AnimationRotationOffsetZ,
                    ["rotateEnabled"] = def.RotateTowardsLook.Enabled,
                    ["rotateStart"] = def.RotateTowardsLook.StartNormalizedTime,
                    ["rotateEnd"] = def.RotateTowardsLook.EndNormalizedTime,
                    ["rotateSpeed"] = def.RotateTowardsLook.RotationSpeed,
                    ["horizontalEnabled"] = def.HorizontalRootMotion.Enabled,
                    ["horizontalStart"] = def.HorizontalRootMotion.StartNormalizedTime,
                    ["horizontalEnd"] = def.HorizontalRootMotion.EndNormalizedTime,
                    ["horizontalDistance"] = def.HorizontalRootMotion.Distance,
                    ["horizontalUseLook"] = def.HorizontalRootMotion.UseLookDirection,
                    ["verticalEnabled"] = def.VerticalRootMotion.Enabled,
                    ["verticalStart"] = def.VerticalRootMotion.StartNormalizedTime,
                    ["verticalPeakStart"] = def.VerticalRootMotion.PeakStartNormalizedTime,
                    ["verticalPeakEnd"] = def.VerticalRootMotion.PeakEndNormalizedTime,
                    ["verticalEnd"] = def.VerticalRootMotion.EndNormalizedTime,
                    ["verticalHeight"] = def.VerticalRootMotion.Height
                });
            }

            List<Dictionary<string, object>> movementSnapshots = new List<Dictionary<string, object>>();
            foreach (MovementOverrideDef def in profile.MovementOverrides)
            {
                if (def == null) continue;

                movementSnapshots.Add(new Dictionary<string, object>
                {
                    ["vanillaClipName"] = def.VanillaClipName ?? "",
                    ["customClipName"] = def.CustomClipName ?? "",
                    ["customClip"] = def.CustomClip,
                    ["speed"] = def.Speed
                });
            }

            List<Dictionary<string, object>> stateSnapshots = new List<Dictionary<string, object>>();
            foreach (StateOverrideDef def in profile.StateOverrides)
            {
                if (def == null) continue;

                stateSnapshots.Add(new Dictionary<string, object>
                {
                    ["vanillaClipName"] = def.VanillaClipName ?? "",
                    ["customClipName"] = def.CustomClipName ?? "",
                    ["customClip"] = def.CustomClip,
                    ["speed"] = def.Speed
                });
            }

            snapshot["attackOverrides"] = attackSnapshots;
            snapshot["movementOverrides"] = movementSnapshots;
            snapshot["stateOverrides"] = stateSnapshots;
            return snapshot;
        }

        /// <summary>
        /// Returns fallback when the dictionary is null, the key is missing, or the stored value
        /// has another type. For example, a speed stored as a boxed double rather than a float
        /// falls back to 1.
        /// </summary>
        private static T GetSharedValue<T>(Dictionary<string, object> data, string key, T fallback = default)
        {
            if (data != null && data.TryGetValue(key, out object value) && value is T typedValue)
            {
                return typedValue;
            }

            return fallback;
        }

        private static void RegisterProfileIntoSharedRegistry(WeaponAnimationProfile profile, List<string> prefabNames)
        {
            // Expects the cleaned, de-duplicated name list that RegisterProfile builds. Each call
            // publishes under a new id, even for content identical to an earlier profile.
            if (profile == null || prefabNames == null || prefabNames.Count == 0)
            {
                return;
            }

            string sharedProfileId = $"{LocalSystemId}::{++s_localProfileRegistrationIndex}";
            GetSharedProfileRegistry()[sharedProfileId] = CreateSharedProfileSnapshot(profile, prefabNames);

            // The owner already holds this profile in s_profiles, so marking its own id here stops
            // SyncSharedProfilesIntoLocalRegistry from importing it a second time and reporting
            // every name as a duplicate.
            if (IsSystemOwner())
            {
                s_importedSharedProfileIds.Add(sharedProfileId);
            }

            Log($"Published animation profile to shared registry: {sharedProfileId}");
        }

        /// <summary>
        /// Only the owner imports; followers keep only their own profiles locally. Every owner
        /// entry point calls this first, so profiles published by copies that initialize later are
        /// picked up on the next call.
        /// </summary>
        private static void SyncSharedProfilesIntoLocalRegistry()
        {
            if (!IsSystemOwner())
            {
                return;
            }

            foreach (KeyValuePair<string, Dictionary<string, object>> sharedEntry in GetSharedProfileRegistry())
            {
                if (s_importedSharedProfileIds.Contains(sharedEntry.Key))
                {
                    continue;
                }

                ImportSharedProfile(sharedEntry.Key, sharedEntry.Value);
                s_importedSharedProfileIds.Add(sharedEntry.Key);
            }
        }

        /// <summary>
        /// Rebuilds a profile from a snapshot using the same defaults as the def classes. The
        /// setters' clamping and ordering are not re-run, so values are taken as published.
        /// </summary>
        private static void ImportSharedProfile(string sharedProfileId, Dictionary<string, object> snapshot)
        {
            if (snapshot == null)
            {
                return;
            }

            // A snapshot without any prefab name cannot be reached through s_profiles, so it is
            // skipped entirely.
            string[] prefabNames = GetSharedValue(snapshot, "weaponPrefabNames", Array.Empty<string>());
            if (prefabNames == null || prefabNames.Length == 0)
            {
                LogWarning($"Shared profile '{sharedProfileId}' has no prefab names.");
                return;
            }

            WeaponAnimationProfile importedProfile = new WeaponAnimationProfile
            {
                WeaponPrefabName = GetSharedValue(snapshot, "weaponPrefabName", ""),
                WeaponPrefabNames = prefabNames
            };

            // The snapshot stores List<Dictionary<string, object>>; any other type under this key
            // leaves the attack category empty rather than failing.
            if (GetSharedValue(snapshot, "attackOverrides", (List<Dictionary<string, object>>)null) is List<Dictionary<string, object>> attackOverrides)
            {
                foreach (Dictionary<string, object> overrideData in attackOverrides)
                {
                    ClipOverrideDef clipDef = new ClipOverrideDef
                    {
                        VanillaClipName = GetSharedValue(overrideData, "vanillaClipName", ""),
                        CustomClipName = GetSharedValue(overrideData, "customClipName", ""),
                        CustomClip = GetSharedValue<AnimationClip>(overrideData, "customClip"),
                        Speed = GetSharedValue(overrideData, "speed", 1f),
                        DamageMultiplier = GetSharedValue(overrideData, "damageMultiplier", 1f),
                        AnimationRotationOffsetX = GetSharedValue(overrideData, "rotationOffsetX", 0f),
                        AnimationRotationOffsetZ = GetSharedValue(overrideData, "rotationOffsetZ", 0f)
                    };

                    clipDef.RotateTowardsLook.Enabled = GetSharedValue(overrideData, "rotateEnabled", false);
                    clipDef.RotateTowardsLook.StartNormalizedTime = GetSharedValue(overrideData, "rotateStart", 0f);
                    clipDef.RotateTowardsLook.EndNormalizedTime = GetSharedValue(overrideData, "rotateEnd", 0.95f);
                    clipDef.RotateTowardsLook.RotationSpeed = GetSharedValue(overrideData, "rotateSpeed", 720f);

                    clipDef.HorizontalRootMotion.Enabled = GetSharedValue(overrideData, "horizontalEnabled", false);
                    clipDef.HorizontalRootMotion.StartNormalizedTime = GetSharedValue(overrideData, "horizontalStart", 0f);
                    clipDef.HorizontalRootMotion.EndNormalizedTime = GetSharedValue(overrideData, "horizontalEnd", 1f);
                    clipDef.HorizontalRootMotion.Distance = GetSharedValue(overrideData, "horizontalDistance", 0f);
                    clipDef.HorizontalRootMotion.UseLookDirection = GetSharedValue(overrideData, "horizontalUseLook", true);
                    clipDef.HorizontalRootMotion.LastNormalizedTime = -1f;

                    clipDef.VerticalRootMotion.Enabled = GetSharedValue(overrideData, "verticalEnabled", false);
                    clipDef.VerticalRootMotion.StartNormalizedTime = GetSharedValue(overrideData, "verticalStart", 0f);
                    clipDef.VerticalRootMotion.PeakStartNormalizedTime = GetSharedValue(overrideData, "verticalPeakStart", 0.5f);
                    clipDef.VerticalRootMotion.PeakEndNormalizedTime = GetSharedValue(overrideData, "verticalPeakEnd", 0.5f);
                    clipDef.VerticalRootMotion.EndNormalizedTime = GetSharedValue(overrideData, "verticalEnd", 1f);
                    clipDef.VerticalRootMotion.Height = GetSharedValue(overrideData, "verticalHeight", 0f);
                    clipDef.VerticalRootMotion.LastHeight = float.NaN;

                    importedProfile.Overrides.Add(clipDef);
                }
            }

            if (GetSharedValue(snapshot, "movementOverrides", (List<Dictionary<string, object>>)null) is List<Dictionary<string, object>> movementOverrides)
            {
                foreach (Dictionary<string, object> overrideData in movementOverrides)
                {
                    importedProfile.MovementOverrides.Add(new MovementOverrideDef
                    {
                        VanillaClipName = GetSharedValue(overrideData, "vanillaClipName", ""),
                        CustomClipName = GetSharedValue(overrideData, "customClipName", ""),
                        CustomClip = GetSharedValue<AnimationClip>(overrideData, "customClip"),
                        Speed = GetSharedValue(overrideData, "speed", 1f)
                    });
                }
            }

            if (GetSharedValue(snapshot, "stateOverrides", (List<Dictionary<string, object>>)null) is List<Dictionary<string, object>> stateOverrides)
            {
                foreach (Dictionary<string, object> overrideData in stateOverrides)
                {
                    importedProfile.StateOverrides.Add(new StateOverrideDef
                    {
                        VanillaClipName = GetSharedValue(overrideData, "vanillaClipName", ""),
                        CustomClipName = GetSharedValue(overrideData, "customClipName", ""),
                        CustomClip = GetSharedValue<AnimationClip>(overrideData, "customClip"),
                        Speed = GetSharedValue(overrideData, "speed", 1f)
                    });
                }
            }

            for (int i = 0; i < prefabNames.Length; i++)
            {
                string cleanPrefabName = CleanPrefabName(prefabNames[i]);
                if (string.IsNullOrEmpty(cleanPrefabName))
                {
                    continue;
                }

                // First registration wins here: a name already held by a local or earlier-imported
                // profile keeps its definition, and the imported profile is reachable only through
                // its other names.
                if (s_profiles.ContainsKey(cleanPrefabName))
                {
                    LogWarning($"Shared profile '{sharedProfileId}' tried to register duplicate prefab '{cleanPrefabName}'. Existing definition kept.");
                    continue;
                }

                s_profiles[cleanPrefabName] = importedProfile;
            }

            // Fills the key from the first listed name when the snapshot's weaponPrefabName is
            // empty. This runs after the loop, so it can pick a name that was skipped above as a
            // duplicate.
            if (string.IsNullOrEmpty(importedProfile.WeaponPrefabName))
            {
                importedProfile.WeaponPrefabName = CleanPrefabName(prefabNames[0]);
            }

            Log(
                $"Imported shared animation profile '{sharedProfileId}'." +
                $" Prefabs={prefabNames.Length}," +
                $" Attack={importedProfile.Overrides.Count}," +
                $" Movement={importedProfile.MovementOverrides.Count}," +
                $" State={importedProfile.StateOverrides.Count}.");
        }


        #endregion
        // =========================
        #region Core helpers
        // =========================

        public static void Initialize(AssetBundle bundle)
        {
            // Runs once per copy; a second call is ignored even if it passes another bundle.
            if (s_initialized)
            {
                Log("Initialize skipped: already initialized.");
                return;
            }

            // Returns before s_initialized is set, so a later call with a valid bundle can still
            // initialize.
            if (bundle == null)
            {
                LogWarning("Initialize failed: AssetBundle is null.");
                return;
            }

            // The reflection accessors are prepared before anything can call UpdatePlayer or the
            // StartAttack guard. Ownership is decided before registration, so
            // RegisterProfileIntoSharedRegistry knows whether to mark its own ids as imported.
            EnsureReflection();
            s_initialized = true;
            InitializeSharedSystemInfrastructure();
            // The DualWield type may load after this runs, so patching is tried again on each
            // Player.Start through Player_Start_DualWieldCompatibility_Patch.
            if (IsSystemOwner())
            {
                DualWieldCompatibility.EnsurePatched();
            }

            // Each profile lists prefab names that share one set of overrides. Speeds are animator
            // speed multipliers. The turn window ends at 0.95 for chain attacks but at 1 for the
            // secondary, so turning lasts to the end of that clip.
            RegisterProfile(bundle, new WeaponAnimationProfile
            {
                WeaponPrefabNames = new[]
                {
                    "SaberEmir_DO",
                    "SaberCaptain_DO"
                },
                Overrides =
                {
                    NewOverride(AttackChain_1, "saber_chain_01_DO", 1.05f).SetRotateTowardsLook(0f, 0.95f, 720f),
                    NewOverride(AttackChain_2, "saber_chain_02_DO", 1.05f).SetRotateTowardsLook(0f, 0.95f, 720f),
                    NewOverride(AttackChain_3, "saber_chain_03_DO", 1.05f).SetRotateTowardsLook(0f, 0.95f, 720f),
                    NewOverride(AttackSecondary, "saber_secondary_DO", 1.05f).SetRotateTowardsLook(0f, 1f, 720f)
                },
                MovementOverrides =
                {
                    NewMovementOverride(Idle, "saber_idle_DO")
                }
            });

            // Spear chain attacks run at 0.85 speed, slower than the 1.0 animator default. The
            // movement overrides replace the plain idle and jump clips, not the one-handed
            // locomotion clips.
            RegisterProfile(bundle, new WeaponAnimationProfile
            {
                WeaponPrefabNames = new[]
                {
                    "SpearBlackmetal_DO",
                    "SpearBronze_DO",
                    "SpearMist_DO",
                    "SpearFlametal_DO",
                    "SpearSilver_DO",
                    "SpearStone_DO"
                },
                Overrides =
                {
                    NewOverride(AttackChain_1, "spear_chain_01_DO", 0.85f).SetRotateTowardsLook(0f, 0.95f, 720f),
                    NewOverride(AttackChain_2, "spear_chain_02_DO", 0.85f).SetRotateTowardsLook(0f, 0.95f, 720f),
                    NewOverride(AttackChain_3, "spear_chain_03_DO", 0.85f).SetRotateTowardsLook(0f, 0.95f, 720f),
                    NewOverride(AttackSecondary, "spear_secondary_DO", 0.9f).SetRotateTowardsLook(0f, 1f, 720f)
                },
                MovementOverrides =
                {
                    NewMovementOverride(Idle, "spear_idle_DO"),
                    NewMovementOverride(Jump, "spear_jump_DO"),
                    NewMovementOverride(JumpLoop, "spear_jump_loop_DO")
                }
            });

            // Gladius reuses the spear chain, idle and jump clip names with its own secondary
            // clip. RegisterProfile loads these clips again for this profile's own def objects.
            RegisterProfile(bundle, new WeaponAnimationProfile
            {
                WeaponPrefabNames = new[]
                {
                    "GladiusBronze_DO",
                    "GladiusIron_DO",
                    "GladiusSilver_DO",
                    "GladiusBlackmetal_DO",
                    "GladiusMist_DO",
                    "GladiusFlametal_DO",
                    "GladiusBloodgold_DO"
                },
                Overrides =
                {
                    NewOverride(AttackChain_1, "spear_chain_01_DO", 0.85f).SetRotateTowardsLook(0f, 0.95f, 720f),
                    NewOverride(AttackChain_2, "spear_chain_02_DO", 0.85f).SetRotateTowardsLook(0f, 0.95f, 720f),
                    NewOverride(AttackChain_3, "spear_chain_03_DO", 0.85f).SetRotateTowardsLook(0f, 0.95f, 720f),
                    NewOverride(AttackSecondary, "gladius_secondary_DO", 1.1f).SetRotateTowardsLook(0f, 1f, 720f)
                },
                MovementOverrides =
                {
                    NewMovementOverride(Idle, "spear_idle_DO"),
                    NewMovementOverride(Jump, "spear_jump_DO"),
                    NewMovementOverride(JumpLoop, "spear_jump_loop_DO")
                }
            });

            // Chakram maps only the first two chain clips and the secondary, and adds no movement
            // overrides, so its locomotion stays vanilla.
            RegisterProfile(bundle, new WeaponAnimationProfile
            {
                WeaponPrefabNames = new[]
                {
                    "ChakramBronze_DO",
                    "ChakramIron_DO",
                    "ChakramBlackmetal_DO",
                    "ChakramFlametal_DO"
                },
                Overrides =
                {
                    NewOverride(AttackChain_1, "chakram_chain_01_DO", 1.15f).SetRotateTowardsLook(0f, 0.95f, 720f),
                    NewOverride(AttackChain_2, "chakram_chain_02_DO", 1.15f).SetRotateTowardsLook(0f, 0.95f, 720f),
                    NewOverride(AttackSecondary, "chakram_secondary_DO", 1.15f).SetRotateTowardsLook(0f, 1f, 720f)
                }
            });

            // Heavy katana also replaces the one-handed walk, jog and run clips. The fast jog
            // reuses the normal jog clip, and walk runs at 1.3 speed.
            RegisterProfile(bundle, new WeaponAnimationProfile
            {
                WeaponPrefabNames = new[]
                {
                    "KatanaHeavyBronze_DO",
                    "KatanaHeavySilver_DO",
                    "KatanaHeavyBlackmetal_DO",
                    "KatanaHeavyFlametal_DO",
                    "KatanaHeavyPetal_DO"
                },
                Overrides =
                {
                    NewOverride(AttackChain_1, "katana_heavy_chain_01_DO", 1.1f).SetRotateTowardsLook(0f, 0.95f, 720f),
                    NewOverride(AttackChain_2, "katana_heavy_chain_02_DO", 1.1f).SetRotateTowardsLook(0f, 0.95f, 720f),
                    NewOverride(AttackChain_3, "katana_heavy_chain_03_DO", 1.1f).SetRotateTowardsLook(0f, 0.95f, 720f),
                    NewOverride(AttackChain_4, "katana_heavy_chain_04_DO", 1.1f).SetRotateTowardsLook(0f, 0.95f, 720f),
                    NewOverride(AttackSecondary, "katana_heavy_secondary_DO", 1f).SetRotateTowardsLook(0f, 1f, 720f)
                },
                MovementOverrides =
                {
                    NewMovementOverride(Idle, "katana_heavy_idle_DO"),
                    NewMovementOverride(OneHandedWalk, "katana_heavy_walk_DO", 1.3f),
                    NewMovementOverride(OneHandedJog, "katana_heavy_jogging_DO"),
                    NewMovementOverride(OneHandedJogFast, "katana_heavy_jogging_DO"),
                    NewMovementOverride(OneHandedRun, "katana_heavy_run_DO", 0.95f),
                    NewMovementOverride(Jump, "katana_heavy_jump_DO"),
                    NewMovementOverride(JumpLoop, "katana_heavy_jump_loop_DO")
                }
            });

            // The club secondary adds 4 units of forward root motion over normalized time
            // 0.18993–0.29977, about 11% of the clip. Strafe and backward jogs reuse the club jog
            // clip at 1.1 speed.
            RegisterProfile(bundle, new WeaponAnimationProfile
            {
                WeaponPrefabNames = new[]
                {
                    "ClubHeavyBoneDO",
                    "ClubHeavyIronDO",
                    "ClubHeavySilverDO",
                    "ClubHeavyWukongDO",
                    "ClubHeavyFlametalDO"
                },
                Overrides =
                {
                    NewOverride(
                        AttackChain_1,
                        "club_heavy_chain_01_DO",
                        0.95f)
                            .SetRotateTowardsLook(0f, 0.95f, 720f),

                    NewOverride(
                        AttackChain_2,
                        "club_heavy_chain_02_DO",
                        0.95f)
                            .SetRotateTowardsLook(0f, 0.95f, 720f),

                    NewOverride(
                        AttackChain_3,
                        "club_heavy_chain_03_DO",
                        1f)
                            .SetRotateTowardsLook(0f, 0.95f, 720f),

                    NewOverride(AttackSecondary, "club_heavy_secondary_DO", 0.85f)
                    .SetRotateTowardsLook(0f, 1f, 720f)
                    .SetHorizontalRootMotion(4f, 0.18993f, 0.29977f, true)
                },
                MovementOverrides =
                {
                    NewMovementOverride(Idle, "club_heavy_idle_DO"),
                    NewMovementOverride(OneHandedWalk, "club_heavy_walk_DO", 1.3f),
                    NewMovementOverride(OneHandedJog, "club_heavy_jogging_DO"),
                    NewMovementOverride(OneHandedJogFast, "club_heavy_jogging_DO"),
                    NewMovementOverride(OneHandedRun, "club_heavy_run_DO"),
                    NewMovementOverride(Jump, "club_heavy_jump_DO"),
                    NewMovementOverride(JumpLoop, "club_heavy_jump_loop_DO"),
                    NewMovementOverride(JogStrafeLeft, "club_heavy_jogging_DO", 1.1f),
                    NewMovementOverride(JogStrafeRight, "club_heavy_jogging_DO", 1.1f),
                    NewMovementOverride(JogBackward, "club_heavy_jogging_DO", 1.1f)
                }
            });

            // Scythe reuses the heavy katana run clip for one-handed running; idle and jump run at
            // 0.8 speed.
            RegisterProfile(bundle, new WeaponAnimationProfile
            {
                WeaponPrefabNames = new[]
                {
                    "ScytheHeavyBronze_DO",
                    "ScytheHeavyIron_DO",
                    "ScytheHeavyBlackmetal_DO",
                    "ScytheHeavyFlametal_DO"
                },
                Overrides =
                {
                    NewOverride(AttackChain_1, "scythe_heavy_chain_01_DO", 0.85f).SetRotateTowardsLook(0f, 0.95f, 720f),
                    NewOverride(AttackChain_2, "scythe_heavy_chain_02_DO", 0.85f).SetRotateTowardsLook(0f, 0.95f, 720f),
                    NewOverride(AttackChain_3, "scythe_heavy_chain_03_DO", 0.85f).SetRotateTowardsLook(0f, 0.95f, 720f),
                    NewOverride(AttackChain_4, "scythe_heavy_chain_04_DO", 0.85f).SetRotateTowardsLook(0f, 0.95f, 720f),
                    NewOverride(AttackSecondary, "scythe_heavy_secondary_DO", 0.9f).SetRotateTowardsLook(0f, 1f, 720f)
                },
                MovementOverrides =
                {
                    NewMovementOverride(Idle, "scythe_heavy_idle_DO", 0.8f),
                    NewMovementOverride(OneHandedRun, "katana_heavy_run_DO", 0.95f),
                    NewMovementOverride(Jump, "scythe_heavy_jump_DO", 0.8f),
                    NewMovementOverride(JumpLoop, "scythe_heavy_jump_loop_DO")
                }
            });

            // The dual dagger secondary moves -5 units, backward along the look direction, over
            // 0.234375–0.59375. Its movement overrides key on the dual-wield locomotion clip
            // names; two are given as literals equal to KnifeJogFast and KnifeRun.
            RegisterProfile(bundle, new WeaponAnimationProfile
            {
                WeaponPrefabNames = new[]
                {
                    "DaggerDualBone_DO",
                    "DaggerDualBronze_DO",
                    "DaggerDualIron_DO",
                    "DaggerDualBlackmetal_DO",
                    "DaggerDualFlametal_DO"
                },
                Overrides =
                {
                    NewOverride(AttackChain_1, "dagger_dual_chain_01_DO", 1.1f).SetRotateTowardsLook(0f, 0.95f, 720f),
                    NewOverride(AttackChain_2, "dagger_dual_chain_02_DO", 1.1f).SetRotateTowardsLook(0f, 0.95f, 720f),
                    NewOverride(AttackChain_3, "dagger_dual_chain_03_DO", 1.1f).SetRotateTowardsLook(0f, 0.95f, 720f),
                    NewOverride(AttackChain_4, "dagger_dual_chain_04_DO", 1.1f).SetRotateTowardsLook(0f, 0.95f, 720f),
                    NewOverride(AttackSecondary, "dagger_dual_secondary_DO", 0.6f)
                        .SetRotateTowardsLook(0f, 1f, 720f)
                        .SetHorizontalRootMotion(-5f, 0.234375f, 0.59375f, true)
                },
                MovementOverrides =
                {
                    NewMovementOverride(KnifeIdle, "dagger_dual_idle_DO", 0.7f),
                    NewMovementOverride(KnifeWalk, "dagger_dual_walk_DO", 1.1f),
                    NewMovementOverride(KnifeJog, "dagger_dual_jogging_DO"),
                    NewMovementOverride("Jog New Dual Wield Fast", "dagger_dual_jogging_DO"),
                    NewMovementOverride("Run New Dual Wield", "dagger_dual_run_DO"),
                    NewMovementOverride(Jump, "dagger_dual_jump_DO"),
                    NewMovementOverride(JumpLoop, "dagger_dual_jump_loop_DO")
                }
            });

            // The claw secondary moves +5 units over 0.375–0.4375, a 0.0625 slice of the clip, so
            // the whole lunge lands in a short burst.
            RegisterProfile(bundle, new WeaponAnimationProfile
            {
                WeaponPrefabNames = new[]
                {
                    "ClawDualBoneDO",
                    "ClawDualIronDO",
                    "ClawDualSilverDO",
                    "ClawDualBlackmetalDO",
                    "ClawDualFlametalDO"
                },
                Overrides =
                {
                    NewOverride(AttackChain_1, "claws_chain_01_DO", 1.35f).SetRotateTowardsLook(0f, 0.95f, 720f),
                    NewOverride(AttackChain_2, "claws_chain_02_DO", 1.35f).SetRotateTowardsLook(0f, 0.95f, 720f),
                    NewOverride(AttackSecondary, "claws_secondary_DO", 1f)
                        .SetRotateTowardsLook(0f, 1f, 720f)
                        .SetHorizontalRootMotion(5f, 0.375f, 0.4375f, true)
                },
                MovementOverrides =
                {
                    NewMovementOverride(Idle, "claws_idle_DO", 0.9f)
                }
            });

            // Both chain slots map to one throwing clip, with no secondary and no movement
            // overrides.
            RegisterProfile(bundle, new WeaponAnimationProfile
            {
                WeaponPrefabNames = new[]
                {
                    "OffhandThrowingKnifeBronze_DO",
                    "OffhandThrowingKnifeFlint_DO",
                    "OffhandThrowingKnifeSilver_DO",
                    "OffhandThrowingShurikenBlackmetal_DO",
                    "OffhandThrowingShurikenFlametal_DO",
                    "OffhandThrowingShurikenIron_DO"
                },
                Overrides =
                {
                    NewOverride(AttackChain_1, "offhand_throwing_knife_chain_01_DO", 1.7f).SetRotateTowardsLook(0f, 0.95f, 720f),
                    NewOverride(AttackChain_2, "offhand_throwing_knife_chain_01_DO", 1.7f).SetRotateTowardsLook(0f, 0.95f, 720f)
                }
            });

            RegisterProfile(bundle, new WeaponAnimationProfile
            {
                WeaponPrefabNames = new[]
                {
                    "OffhandThrowingJavelinBlackmetal_DO",
                    "OffhandThrowingJavelinBloodgold_DO",
                    "OffhandThrowingJavelinFlametal_DO",
                    "OffhandThrowingJavelinIron_DO",
                    "OffhandThrowingJavelinSilver_DO",
                    "OffhandThrowingJavelinWood_DO"
                },
                Overrides =
                {
                    NewOverride(AttackChain_1, "offhand_throwing_javelin_DO", 1.1f).SetRotateTowardsLook(0f, 0.95f, 720f),
                    NewOverride(AttackChain_2, "offhand_throwing_javelin_DO", 1.1f).SetRotateTowardsLook(0f, 0.95f, 720f)
                }
            });

            Log("Initialization complete.");
        }

        /// <summary>
        /// The flag is set before trying, so a failure is not retried. On failure the accessors
        /// stay null, and TrySyncBodyRotation and the StartAttack guard skip their work.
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
                s_bodyRef = AccessTools.FieldRefAccess<Character, Rigidbody>("m_body");
                s_currentAttackRef = AccessTools.FieldRefAccess<Humanoid, Attack>("m_currentAttack");
            }
            catch (Exception e)
            {
                LogWarning($"Failed to initialize reflection refs: {e}");
            }
        }

        /// <summary>
        /// Speed is floored at HitFreezeEpsilon so a zero or negative value cannot stop the
        /// animator; for example, speed 0 becomes 0.01.
        /// </summary>
        private static ClipOverrideDef NewOverride(string vanillaClipName, string customClipName, float speed = 1.0f)
        {
            return new ClipOverrideDef
            {
                VanillaClipName = vanillaClipName,
                CustomClipName = customClipName,
                Speed = Mathf.Max(HitFreezeEpsilon, speed),
                DamageMultiplier = 1f
            };
        }

        /// <summary>
        /// Same 0.01 speed floor as NewOverride. The clip is loaded later by RegisterProfile.
        /// </summary>
        private static MovementOverrideDef NewMovementOverride(string vanillaClipName, string customClipName, float speed = 1.0f)
        {
            return new MovementOverrideDef
            {
                VanillaClipName = vanillaClipName,
                CustomClipName = customClipName,
                Speed = Mathf.Max(HitFreezeEpsilon, speed)
            };
        }

        private static StateOverrideDef NewStateOverride(string vanillaClipName, string customClipName, float speed = 1.0f)
        {
            return new StateOverrideDef
            {
                VanillaClipName = vanillaClipName,
                CustomClipName = customClipName,
                Speed = Mathf.Max(HitFreezeEpsilon, speed)
            };
        }

        private static void RegisterProfile(AssetBundle bundle, WeaponAnimationProfile profile)
        {
            if (profile == null)
            {
                LogWarning("Tried to register null profile.");
                return;
            }

            // Builds a de-duplicated list of cleaned names, with WeaponPrefabName first if set.
            // For example, WeaponPrefabName 'A(Clone)' and names ['A', 'B'] give ['A', 'B'].
            List<string> prefabNames = new List<string>();

            if (!string.IsNullOrWhiteSpace(profile.WeaponPrefabName))
            {
                prefabNames.Add(CleanPrefabName(profile.WeaponPrefabName));
            }

            if (profile.WeaponPrefabNames != null)
            {
                for (int i = 0; i < profile.WeaponPrefabNames.Length; i++)
                {
                    string prefabName = profile.WeaponPrefabNames[i];
                    if (string.IsNullOrWhiteSpace(prefabName)) continue;
                    prefabName = CleanPrefabName(prefabName);
                    if (!prefabNames.Contains(prefabName)) prefabNames.Add(prefabName);
                }
            }

            if (prefabNames.Count == 0)
            {
                LogWarning("Tried to register profile without weapon prefab names.");
                return;
            }

            // The first name becomes the profile's key, used for CurrentProfileKey and as
            // weaponPrefabName in the shared snapshot.
            profile.WeaponPrefabName = prefabNames[0];
            string label = string.Join(", ", prefabNames);

            foreach (ClipOverrideDef def in profile.Overrides)
            {
                if (def == null || string.IsNullOrWhiteSpace(def.VanillaClipName) || string.IsNullOrWhiteSpace(def.CustomClipName))
                {
                    LogWarning($"Invalid override definition in profile '{label}'.");
                    continue;
                }

                // A def whose clip fails to load stays in the list with CustomClip null.
                // ApplyProfile and the active-clip searches pass over such defs, and the snapshot
                // still publishes the def with a null clip.
                def.CustomClip = bundle.LoadAsset<AnimationClip>(def.CustomClipName);
                if (def.CustomClip == null)
                {
                    LogWarning($"Failed to load AnimationClip '{def.CustomClipName}' for profile '{label}'.");
                    continue;
                }

                Log(
                    $"Loaded clip '{def.CustomClipName}' for profile '{label}'" +
                    $" | {def.VanillaClipName} -> {def.CustomClip.name}" +
                    $" | speed={def.Speed:0.###}" +
                    $" | damage={def.DamageMultiplier:0.###}" +
                    $" | rotate={def.RotateTowardsLook.Enabled}" +
                    $" | horizontalRootMotion={def.HorizontalRootMotion.Enabled}" +
                    $" | verticalRootMotion={def.VerticalRootMotion.Enabled}");
            }

            foreach (MovementOverrideDef def in profile.MovementOverrides)
            {
                if (def == null || string.IsNullOrWhiteSpace(def.VanillaClipName) || string.IsNullOrWhiteSpace(def.CustomClipName))
                {
                    LogWarning($"Invalid movement override definition in profile '{label}'.");
                    continue;
                }

                def.CustomClip = bundle.LoadAsset<AnimationClip>(def.CustomClipName);
                if (def.CustomClip == null)
                {
                    LogWarning($"Failed to load movement AnimationClip '{def.CustomClipName}' for profile '{label}'.");
                    continue;
                }

                Log(
                    $"Loaded movement clip '{def.CustomClipName}' for profile '{label}'" +
                    $" | {def.VanillaClipName} -> {def.CustomClip.name}" +
                    $" | speed={def.Speed:0.###}");
            }

            foreach (StateOverrideDef def in profile.StateOverrides)
            {
                if (def == null || string.IsNullOrWhiteSpace(def.VanillaClipName) || string.IsNullOrWhiteSpace(def.CustomClipName))
                {
                    LogWarning($"Invalid state override definition in profile '{label}'.");
                    continue;
                }

                def.CustomClip = bundle.LoadAsset<AnimationClip>(def.CustomClipName);
                if (def.CustomClip == null)
                {
                    LogWarning($"Failed to load state AnimationClip '{def.CustomClipName}' for profile '{label}'.");
                    continue;
                }

                Log(
                    $"Loaded state clip '{def.CustomClipName}' for profile '{label}'" +
                    $" | {def.VanillaClipName} -> {def.CustomClip.name}" +
                    $" | speed={def.Speed:0.###}");
            }

            // Later local registrations overwrite earlier ones for the same name, unlike
            // ImportSharedProfile, which keeps the first.
            for (int i = 0; i < prefabNames.Count; i++)
            {
                s_profiles[prefabNames[i]] = profile;
            }

            // Published after the clips are loaded, so the snapshot carries the AnimationClip
            // references.
            RegisterProfileIntoSharedRegistry(profile, prefabNames);

            Log(
                $"Registered shared profile for {prefabNames.Count} weapon prefab(s):" +
                $" {label}." +
                $" Attack overrides: {profile.Overrides.Count}." +
                $" Movement overrides: {profile.MovementOverrides.Count}." +
                $" State overrides: {profile.StateOverrides.Count}.");
        }
        #endregion
        #region Runtime sync

        public static void ForceRefreshPlayer(Player player)
        {
            if (player == null)
            {
                return;
            }
            // A follower forwards to the owner's published delegate if there is one; without it
            // the call does nothing.
            if (!IsSystemOwner())
            {
                if (AppDomain.CurrentDomain.GetData(SharedForceRefreshApiKey) is Action<Player> forceRefresh)
                {
                    forceRefresh(player);
                }

                return;
            }

            SyncSharedProfilesIntoLocalRegistry();
            UpdatePlayer(player);

            // Animator.Update(0) re-evaluates the graph without advancing time, so the new clip
            // mappings take effect now instead of on the animator's next regular update.
            Animator animator = player.GetComponentInChildren<Animator>();
            if (animator != null)
            {
                animator.Update(0f);
            }
        }

        private static string DescribeController(RuntimeAnimatorController controller)
        {
            if (controller == null)
            {
                return "<null>";
            }

            string name = string.IsNullOrEmpty(controller.name) ? "<unnamed>" : controller.name;
            string typeName = controller.GetType().Name;
            string description = $"{name} | type={typeName} | id={controller.GetInstanceID()}";

            if (controller is AnimatorOverrideController overrideController)
            {
                RuntimeAnimatorController baseController = overrideController.runtimeAnimatorController;
                if (baseController == null)
                {
                    description += " | base=<null>";
                }
                else
                {
                    string baseName = string.IsNullOrEmpty(baseController.name) ? "<unnamed>" : baseController.name;
                    description += $" | base={baseName} | baseType={baseController.GetType().Name} | baseId={baseController.GetInstanceID()}";
                }
            }

            return description;
        }

        private static void ObserveControllerChange(Player player, PlayerAnimatorState state, string resolvedProfilePrefab)
        {
        }

        private static void UpdatePlayer(Player player)
        {
            // Runs only on the owner after Initialize, so follower copies never touch animators.
            if (!s_initialized || !IsSystemOwner() || player == null)
            {
                return;
            }

            SyncSharedProfilesIntoLocalRegistry();

            Animator animator = player.GetComponentInChildren<Animator>();
            // Without an animator or controller, any stored state is left as it is until a later
            // call.
            if (animator == null || animator.runtimeAnimatorController == null)
            {
                return;
            }

            // Instance ids belong to one object, so a recreated Player object gets a fresh state
            // entry.
            int playerId = player.GetInstanceID();

            if (!s_playerStates.TryGetValue(playerId, out PlayerAnimatorState state))
            {
                // States of players that have left (their Animator is destroyed) are dropped here.
                foreach (KeyValuePair<int, PlayerAnimatorState> left in new List<KeyValuePair<int, PlayerAnimatorState>>(s_playerStates))
                {
                    if (left.Value.Animator == null)
                    {
                        s_playerStates.Remove(left.Key);
                    }
                }

                state = new PlayerAnimatorState { Animator = animator };
                s_playerStates[playerId] = state;

                Log(
                    $"Created animator state for player '{SafePlayerName(player)}'." +
                    $" Current controller: '{animator.runtimeAnimatorController.name}'.");
            }

            // If Valheim replaced the Animator / controller structure underneath us,
            // restart cleanly instead of trying to reuse stale references.
            if (state.Animator != animator)
            {
                // Speed is released before the Animator reference is replaced, so the restore is
                // written to the old animator if it still exists. All profile fields are cleared,
                // and the rebuild below then counts as a profile change.
                ReleaseOwnedSpeed(player, state);
                state.Animator = animator;
                state.UpstreamController = null;
                state.OverrideController = null;
                state.CurrentResolvedProfilePrefab = "";
                state.CurrentProfileKey = "";
                state.CurrentBaseProfilePrefab = "";
                state.CurrentExternalProfilePrefab = "";
                state.CurrentOffhandStateProfilePrefab = "";
                state.CurrentEffectiveProfile = null;
                state.CurrentActiveDef = null;
                state.PreviousActiveDef = null;
                state.CurrentActiveNormalizedTime = 0f;
                state.CurrentActiveStateDef = null;
                state.CurrentActiveMovementDef = null;
                state.LastObservedController = null;
                state.HasObservedController = false;

                Log(
                    $"Animator changed for player '{SafePlayerName(player)}'." +
                    $" Runtime animation ownership reset.");
            }

            // Only the local player publishes its external profile to its ZDO; remote players'
            // copies read it in ResolveExternalProfilePrefabName.
            if (player == Player.m_localPlayer)
            {
                PublishLocalExternalProfile(player);
            }

            // Priority is an external provider's profile, then the held weapon's profile, then an
            // off-hand profile that has state clips. For example, a local player holding a spear
            // while a provider returns a throwing knife name resolves to the knife, and
            // BuildEffectiveProfile layers the spear's remaining overrides beneath it.
            string externalPrefab = ResolveExternalProfilePrefabName(player);
            string basePrefab = ResolveBaseProfilePrefabName(player, externalPrefab);
            string offhandStatePrefab = ResolveOffhandStateProfilePrefabName(player);
            string resolvedProfilePrefab = !string.IsNullOrEmpty(externalPrefab)
                ? externalPrefab
                : (!string.IsNullOrEmpty(basePrefab) ? basePrefab : offhandStatePrefab);

            ObserveControllerChange(player, state, resolvedProfilePrefab);

            // With nothing resolved, a previously applied profile is cleared once; after that,
            // each call returns here without work.
            if (string.IsNullOrEmpty(resolvedProfilePrefab))
            {
                if (!string.IsNullOrEmpty(state.CurrentProfileKey) || !string.IsNullOrEmpty(state.CurrentResolvedProfilePrefab))
                {
                    ClearProfile(player, state);
                }

                return;
            }

            // The three inputs are compared rather than only the resolved name, so an off-hand
            // change under the same main weapon still triggers a rebuild.
            bool offhandStateChanged = offhandStatePrefab != state.CurrentOffhandStateProfilePrefab;
            bool profileChanged =
                basePrefab != state.CurrentBaseProfilePrefab ||
                externalPrefab != state.CurrentExternalProfilePrefab ||
                offhandStateChanged;
            // If any other code replaced the animator's controller since the last apply, the layer
            // counts as not installed and is rebuilt on top of that new controller.
            bool layerIsInstalled =
                state.OverrideController != null &&
                ReferenceEquals(state.Animator.runtimeAnimatorController, state.OverrideController);

            // Rebuild only when the resolved profile changes or PAS has not
            // installed its override controller yet.
            if (profileChanged || !layerIsInstalled)
            {
                // When true, ApplyProfile reads base mappings from a fresh temporary controller
                // instead of restoring the live layer in place. It is true whenever an external
                // profile is or was involved, or the off-hand state profile changed.
                bool externalTransition =
                    !string.IsNullOrEmpty(externalPrefab) ||
                    !string.IsNullOrEmpty(state.CurrentExternalProfilePrefab) ||
                    offhandStateChanged;
                WeaponAnimationProfile effectiveProfile = BuildEffectiveProfile(basePrefab, externalPrefab, offhandStatePrefab);
                // Returning here leaves the Current*Prefab fields unchanged, so the rebuild is
                // attempted again on the next call.
                if (effectiveProfile == null)
                {
                    return;
                }

                state.CurrentResolvedProfilePrefab = resolvedProfilePrefab;
                state.CurrentBaseProfilePrefab = basePrefab;
                state.CurrentExternalProfilePrefab = externalPrefab;
                state.CurrentOffhandStateProfilePrefab = offhandStatePrefab;
                ApplyProfile(player, state, effectiveProfile, externalTransition);
            }

            // If PAS could not install its own controller, it must not change animation
            // speed or apply movement overrides. This prevents foreign controllers
            // from being affected by the shared animation system.
            if (state.OverrideController == null || !ReferenceEquals(state.Animator.runtimeAnimatorController, state.OverrideController))
            {
                ReleaseOwnedSpeed(player, state);
                state.CurrentActiveDef = null;
                state.PreviousActiveDef = null;
                state.CurrentActiveNormalizedTime = 0f;
                state.CurrentActiveStateDef = null;
                state.CurrentActiveMovementDef = null;
                return;
            }

            // The active clip is detected first, because speed, turning and root motion all read
            // CurrentActiveDef and CurrentActiveNormalizedTime set there.
            UpdateActiveCustomClipState(player, state);

            // Animator speed is written only for the local player. The three motion helpers below
            // also return early for anyone else.
            if (player == Player.m_localPlayer)
            {
                UpdateAnimationSpeed(player, state);
            }

            UpdateRotateTowardsLook(player, state);
            UpdateHorizontalRootMotion(player, state);
            UpdateVerticalRootMotion(player, state);
        }

        private static void DebugOffhandAnimator(Player player, Animator animator, string phase)
        {
        }

        private static void ApplyProfile(Player player, PlayerAnimatorState state, WeaponAnimationProfile profile, bool externalTransition)
        {
            if (state == null || state.Animator == null || profile == null)
            {
                return;
            }

            RuntimeAnimatorController currentController = state.Animator.runtimeAnimatorController;
            if (currentController == null)
            {
                return;
            }

            // Custom animation window has changed entirely. Start every
            // one-shot action from a clean state.
            ResetProfileRuntimeState(profile);

            // Releasing here is what stops interrupted attack clips from leaving
            // the player and other clients locked in the old fire-rate speed.
            ReleaseOwnedSpeed(player, state);

            // Reuse requires that PAS's own layer is the animator's current controller and that
            // the upstream controller is known. Otherwise a new override controller wraps whatever
            // controller is active now, which may itself belong to other code.
            bool reusesInstalledLayer =
                state.OverrideController != null &&
                ReferenceEquals(currentController, state.OverrideController) &&
                state.UpstreamController != null;

            // Reuse PAS's own layered controller for profile switches. Build
            // fresh mappings from the current upstream controller so weapon
            // switching from spear to katana cannot carry old spear overrides.
            RuntimeAnimatorController sourceController = reusesInstalledLayer
                ? state.UpstreamController
                : currentController;
            if (sourceController == null)
            {
                return;
            }
            // A new layer gets a recognisable name. A reused layer is first reset to upstream
            // mappings so clips from the previous profile do not linger, except on external
            // transitions, which read fresh mappings below instead.
            AnimatorOverrideController overrideController = reusesInstalledLayer
                ? state.OverrideController
                : new AnimatorOverrideController(sourceController);
            if (!reusesInstalledLayer)
            {
                overrideController.name = OverrideControllerName;
            }
            else if (!externalTransition)
            {
                RestoreLayeredControllerToUpstream(overrideController, sourceController);
            }

            List<KeyValuePair<AnimationClip, AnimationClip>> overrides = new List<KeyValuePair<AnimationClip, AnimationClip>>();
            // GetOverrides yields one pair per original clip in the controller. On an external
            // transition, the pairs come from a throwaway controller built on upstream, so every
            // value starts as an unreplaced upstream mapping.
            if (reusesInstalledLayer && externalTransition)
            {
                // Unity APIs do not expose a reliable clean reset for an existing override controller.
                // Create a temporary fresh controller only to read vanilla base mappings, then discard it.
                AnimatorOverrideController freshControllerForBaseMappings = new AnimatorOverrideController(sourceController);
                freshControllerForBaseMappings.GetOverrides(overrides);
                UnityEngine.Object.Destroy(freshControllerForBaseMappings);
            }
            else
            {
                overrideController.GetOverrides(overrides);
            }
            int appliedCount = 0;

            // For each original clip, an attack def with the same vanilla name wins, then a
            // movement def, then a state def. Pairs with no matching def keep the value read
            // above.
            for (int i = 0; i < overrides.Count; i++)
            {
                AnimationClip original = overrides[i].Key;
                if (original == null)
                {
                    continue;
                }

                ClipOverrideDef def = FindOverride(profile, original.name);
                if (def != null && def.CustomClip != null)
                {
                    overrides[i] = new KeyValuePair<AnimationClip, AnimationClip>(original, def.CustomClip);
                    appliedCount++;
                    continue;
                }

                MovementOverrideDef movementDef = FindMovementOverride(profile, original.name);
                if (movementDef != null && movementDef.CustomClip != null)
                {
                    overrides[i] = new KeyValuePair<AnimationClip, AnimationClip>(original, movementDef.CustomClip);
                    appliedCount++;
                    continue;
                }

                StateOverrideDef stateDef = FindStateOverride(profile, original.name);
                if (stateDef != null && stateDef.CustomClip != null)
                {
                    overrides[i] = new KeyValuePair<AnimationClip, AnimationClip>(original, stateDef.CustomClip);
                    appliedCount++;
                }
            }

            if (externalTransition)
            {
                DebugOffhandAnimator(player, state.Animator, "BEFORE ApplyOverrides");
            }

            // Writes the whole list back in one call, so replaced and untouched pairs are updated
            // together.
            overrideController.ApplyOverrides(overrides);

            if (externalTransition)
            {
                DebugOffhandAnimator(player, state.Animator, "AFTER ApplyOverrides");
            }

            // The animator's controller is assigned only for a new layer. A reused layer is
            // already the live controller and is updated in place by ApplyOverrides.
            state.UpstreamController = sourceController;
            state.OverrideController = overrideController;
            if (!reusesInstalledLayer)
            {
                state.Animator.runtimeAnimatorController = overrideController;
            }
            state.CurrentProfileKey = profile.WeaponPrefabName;
            state.CurrentEffectiveProfile = profile;
            // Active markers are cleared so the next detection starts from nothing. With
            // PreviousActiveDef null, the first def detected afterwards has its runtime progress
            // reset by HandleActiveDefChanged.
            state.CurrentActiveDef = null;
            state.PreviousActiveDef = null;
            state.CurrentActiveNormalizedTime = 0f;
            state.CurrentActiveStateDef = null;
            state.CurrentActiveMovementDef = null;

            Log(
                $"Applied profile '{profile.WeaponPrefabName}' to player '{SafePlayerName(player)}'." +
                $" Overrides applied: {appliedCount}." +
                $" Upstream controller: '{sourceController.name}'." +
                $" Reused installed layer: {reusesInstalledLayer}.");
        }

        private static void ClearProfile(Player player, PlayerAnimatorState state)
        {
            if (state == null || state.Animator == null)
            {
                return;
            }

            // Restore the original animation speed before dropping the profile.
            ReleaseOwnedSpeed(player, state);

            // Weapon trails are switched off only for the local player, through its VisEquipment.
            if (player == Player.m_localPlayer)
            {
                ForceDisableWeaponTrail(player);
            }

            // Resets motion progress of the profile being dropped before CurrentEffectiveProfile
            // is nulled below.
            ResetProfileRuntimeState(state.CurrentEffectiveProfile);

            bool restoredFirstPartyLayer = false;

            if (state.OverrideController != null &&
                ReferenceEquals(state.Animator.runtimeAnimatorController, state.OverrideController) &&
                state.UpstreamController != null)
            {
                // Restore vanilla mappings while preserving the override controller instance.
                RestoreLayeredControllerToUpstream(state.OverrideController, state.UpstreamController);
                restoredFirstPartyLayer = true;
            }
            else
            {
                // We never owned the active controller, do not apply or restore anything.
                state.UpstreamController = null;
                state.OverrideController = null;
            }

            state.CurrentResolvedProfilePrefab = "";
            state.CurrentProfileKey = "";
            state.CurrentBaseProfilePrefab = "";
            state.CurrentExternalProfilePrefab = "";
            state.CurrentOffhandStateProfilePrefab = "";
            state.CurrentEffectiveProfile = null;
            state.CurrentActiveDef = null;
            state.PreviousActiveDef = null;
            state.CurrentActiveNormalizedTime = 0f;
            state.CurrentActiveStateDef = null;
            state.CurrentActiveMovementDef = null;

            Log(
                $"Cleared animation profile for player '{SafePlayerName(player)}'." +
                (restoredFirstPartyLayer
                    ? " Layered controller retained; upstream mappings restored in-place."
                    : " Foreign controller already active; PAS layer released."));
        }

        private static void RestoreLayeredControllerToUpstream(AnimatorOverrideController layeredController, RuntimeAnimatorController upstreamController)
        {
            if (layeredController == null || upstreamController == null)
            {
                return;
            }

            // A new override controller on the upstream controller reports pairs that carry no
            // replacements. Applying that list to the layer removes every earlier replacement
            // while keeping the same layer instance installed, and the temporary controller is
            // then destroyed.
            AnimatorOverrideController freshController = new AnimatorOverrideController(upstreamController);
            List<KeyValuePair<AnimationClip, AnimationClip>> clearedOverrides = new List<KeyValuePair<AnimationClip, AnimationClip>>();
            freshController.GetOverrides(clearedOverrides);
            layeredController.ApplyOverrides(clearedOverrides);
            UnityEngine.Object.Destroy(freshController);
        }

        /// <summary>
        /// Only attack defs carry runtime progress; movement and state defs have none to reset.
        /// </summary>
        private static void ResetProfileRuntimeState(WeaponAnimationProfile profile)
        {
            if (profile == null)
            {
                return;
            }

            foreach (ClipOverrideDef def in profile.Overrides)
            {
                def?.ResetRuntimeState();
            }
        }

        /// <summary>
        /// Linear search by exact vanilla name. The first match wins, so a later def for the same
        /// name is never used. BuildEffectiveProfile also calls it to detect names already taken.
        /// </summary>
        private static ClipOverrideDef FindOverride(WeaponAnimationProfile profile, string vanillaClipName)
        {
            foreach (ClipOverrideDef def in profile.Overrides)
            {
                if (def != null && def.VanillaClipName == vanillaClipName)
                {
                    return def;
                }
            }

            return null;
        }

        private static MovementOverrideDef FindMovementOverride(WeaponAnimationProfile profile, string vanillaClipName)
        {
            foreach (MovementOverrideDef def in profile.MovementOverrides)
            {
                if (def != null && def.VanillaClipName == vanillaClipName)
                {
                    return def;
                }
            }

            return null;
        }

        private static StateOverrideDef FindStateOverride(WeaponAnimationProfile profile, string vanillaClipName)
        {
            foreach (StateOverrideDef def in profile.StateOverrides)
            {
                if (def != null && def.VanillaClipName == vanillaClipName)
                {
                    return def;
                }
            }

            return null;
        }

        private static void UpdateActiveCustomClipState(Player player, PlayerAnimatorState state)
        {
            if (state == null)
            {
                return;
            }

            // All markers are cleared first, so a call that finds no matching clip leaves nothing
            // active, and UpdateAnimationSpeed then releases the owned speed.
            state.CurrentActiveDef = null;
            state.CurrentActiveStateDef = null;
            state.CurrentActiveMovementDef = null;
            state.CurrentActiveNormalizedTime = 0f;

            if (player == null || state.Animator == null || string.IsNullOrEmpty(state.CurrentProfileKey))
            {
                HandleActiveDefChanged(player, state);
                return;
            }

            WeaponAnimationProfile profile = state.CurrentEffectiveProfile;
            if (profile == null)
            {
                HandleActiveDefChanged(player, state);
                return;
            }

            // During an attack only attack defs are searched. Otherwise state defs take
            // precedence, and movement defs are searched only if no state clip is playing.
            if (player.InAttack())
            {
                if (TryGetActiveCustomDef(state.Animator, profile, out ClipOverrideDef activeDef, out float normalizedTime))
                {
                    state.CurrentActiveDef = activeDef;
                    state.CurrentActiveNormalizedTime = normalizedTime;
                }
            }
            else
            {
                if (!TryGetActiveStateDef(state.Animator, profile, out state.CurrentActiveStateDef))
                {
                    TryGetActiveMovementDef(state.Animator, profile, out state.CurrentActiveMovementDef);
                }
            }

            // Called on every path, including the early returns, so a def that stopped playing
            // still gets its progress reset.
            HandleActiveDefChanged(player, state);
        }

        private static void HandleActiveDefChanged(Player player, PlayerAnimatorState state)
        {
            if (state == null)
            {
                return;
            }

            // A change resets both the old and the new def. For example, chain 1 followed by chain
            // 2 resets both, and replaying chain 1 later starts its root motion from zero. A def
            // that stays active across calls keeps its progress.
            if (!ReferenceEquals(state.PreviousActiveDef, state.CurrentActiveDef))
            {
                state.PreviousActiveDef?.ResetRuntimeState();
                state.CurrentActiveDef?.ResetRuntimeState();
                state.PreviousActiveDef = state.CurrentActiveDef;
            }
        }

        private static bool TryGetActiveCustomDef(Animator animator, WeaponAnimationProfile profile, out ClipOverrideDef activeDef, out float normalizedTime)
        {
            activeDef = null;
            normalizedTime = 0f;

            if (animator == null || profile == null)
            {
                return false;
            }

            // For each layer, the clip with the highest blend weight is picked, and layers whose
            // top weight is 0.01 or less are skipped. The first layer whose top clip is one of the
            // profile's custom attack clips, matched by name, decides the result.
            for (int layer = 0; layer < animator.layerCount; layer++)
            {
                AnimatorClipInfo[] clipInfo = animator.GetCurrentAnimatorClipInfo(layer);
                if (clipInfo == null || clipInfo.Length == 0)
                {
                    continue;
                }

                AnimationClip activeClip = null;
                float activeWeight = 0f;

                foreach (AnimatorClipInfo info in clipInfo)
                {
                    if (info.clip == null)
                    {
                        continue;
                    }

                    if (info.weight > activeWeight)
                    {
                        activeClip = info.clip;
                        activeWeight = info.weight;
                    }
                }

                if (activeClip == null || activeWeight <= HitFreezeEpsilon)
                {
                    continue;
                }

                foreach (ClipOverrideDef def in profile.Overrides)
                {
                    if (def?.CustomClip == null)
                    {
                        continue;
                    }

                    if (activeClip.name != def.CustomClip.name)
                    {
                        continue;
                    }

                    AnimatorStateInfo animState = animator.GetCurrentAnimatorStateInfo(layer);
                    activeDef = def;
                    // normalizedTime counts loops, so 1.3 means 30% into the second loop. Repeat
                    // keeps only the fraction, giving 0.3, which is what every window check
                    // expects.
                    normalizedTime = Mathf.Repeat(animState.normalizedTime, 1f);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike the attack search, this compares every clip on every layer and keeps the matching
        /// def with the greatest weight. A clip weighing exactly the current best is ignored, so
        /// ties go to the first one found.
        /// </summary>
        private static bool TryGetActiveMovementDef(Animator animator, WeaponAnimationProfile profile, out MovementOverrideDef activeDef)
        {
            activeDef = null;

            if (animator == null || profile == null)
            {
                return false;
            }

            float bestWeight = 0f;

            for (int layer = 0; layer < animator.layerCount; layer++)
            {
                AnimatorClipInfo[] clipInfo = animator.GetCurrentAnimatorClipInfo(layer);
                if (clipInfo == null || clipInfo.Length == 0)
                {
                    continue;
                }

                foreach (AnimatorClipInfo info in clipInfo)
                {
                    if (info.clip == null)
                    {
                        continue;
                    }

                    if (info.weight <= bestWeight)
                    {
                        continue;
                    }

                    foreach (MovementOverrideDef def in profile.MovementOverrides)
                    {
                        if (def?.CustomClip == null)
                        {
                            continue;
                        }

                        if (info.clip.name != def.CustomClip.name)
                        {
                            continue;
                        }

                        activeDef = def;
                        bestWeight = info.weight;
                        break;
                    }
                }
            }

            return activeDef != null;
        }

        /// <summary>
        /// Same search pattern as TryGetActiveMovementDef, applied to the profile's state defs.
        /// </summary>
        private static bool TryGetActiveStateDef(Animator animator, WeaponAnimationProfile profile, out StateOverrideDef activeDef)
        {
            activeDef = null;

            if (animator == null || profile == null)
            {
                return false;
            }

            float bestWeight = 0f;

            for (int layer = 0; layer < animator.layerCount; layer++)
            {
                AnimatorClipInfo[] clipInfo = animator.GetCurrentAnimatorClipInfo(layer);
                if (clipInfo == null || clipInfo.Length == 0)
                {
                    continue;
                }

                foreach (AnimatorClipInfo info in clipInfo)
                {
                    if (info.clip == null)
                    {
                        continue;
                    }

                    if (info.weight <= bestWeight)
                    {
                        continue;
                    }

                    foreach (StateOverrideDef def in profile.StateOverrides)
                    {
                        if (def?.CustomClip == null)
                        {
                            continue;
                        }

                        if (info.clip.name != def.CustomClip.name)
                        {
                            continue;
                        }

                        activeDef = def;
                        bestWeight = info.weight;
                        break;
                    }
                }
            }

            return activeDef != null;
        }

        private static void UpdateAnimationSpeed(Player player, PlayerAnimatorState state)
        {
            if (state == null || state.Animator == null)
            {
                return;
            }

            // Priority is attack def speed, then state def, then movement def. While InMinorAction
            // is true, movement speed is not applied and the owned speed is released instead.
            if (state.CurrentActiveDef != null)
            {
                ApplyOwnedAnimatorSpeed(player, state, state.CurrentActiveDef.Speed);
                return;
            }

            if (state.CurrentActiveStateDef != null)
            {
                ApplyOwnedAnimatorSpeed(player, state, state.CurrentActiveStateDef.Speed);
                return;
            }

            if (state.CurrentActiveMovementDef != null && !player.InMinorAction())
            {
                ApplyOwnedAnimatorSpeed(player, state, state.CurrentActiveMovementDef.Speed);
                return;
            }

            // If there is no active custom clip, restore the speed that existed before PAS applied its own speed.
            ReleaseOwnedSpeed(player, state);
        }

        private static void ApplyOwnedAnimatorSpeed(Player player, PlayerAnimatorState state, float targetSpeed)
        {
            if (player == null || state == null || state.Animator == null)
            {
                return;
            }

            targetSpeed = Mathf.Max(HitFreezeEpsilon, targetSpeed);

            // On first take, the animator's current speed (for example 1) is saved for
            // ReleaseOwnedSpeed. Later calls keep that saved value and change only the speed.
            if (!state.OwnsAnimatorSpeed)
            {
                state.SpeedBeforeCustom = state.Animator.speed;
                state.OwnsAnimatorSpeed = true;
                state.CurrentOwnedSpeed = targetSpeed;
                state.Animator.speed = targetSpeed;

                Log($"Animation speed owned for '{SafePlayerName(player)}': before={state.SpeedBeforeCustom:0.###}, custom={targetSpeed:0.###}");
                return;
            }

            // Writes again if the target changed or if other code altered Animator.speed, such as
            // a freeze frame. Differences within 0.001 are ignored, so a steady speed is not
            // rewritten every tick.
            if (Mathf.Abs(state.CurrentOwnedSpeed - targetSpeed) > 0.001f || Mathf.Abs(state.Animator.speed - targetSpeed) > 0.001f)
            {
                state.CurrentOwnedSpeed = targetSpeed;
                state.Animator.speed = targetSpeed;
            }
        }

        private static void ReleaseOwnedSpeed(Player player, PlayerAnimatorState state)
        {
            if (state == null || state.Animator == null)
            {
                return;
            }

            if (!state.OwnsAnimatorSpeed)
            {
                return;
            }

            float restoredSpeed = state.SpeedBeforeCustom;

            // A saved speed that is zero, negative, NaN or infinite is restored as 1. This covers
            // ownership that began during a freeze frame with speed 0, which would otherwise leave
            // the player stopped.
            if (restoredSpeed <= 0f || float.IsNaN(restoredSpeed) || float.IsInfinity(restoredSpeed))
            {
                restoredSpeed = 1f;
            }

            // Only the local player's animator is written; for remote players only the bookkeeping
            // is reset.
            if (player == Player.m_localPlayer)
            {
                state.Animator.speed = restoredSpeed;
            }

            state.CurrentOwnedSpeed = restoredSpeed;
            state.OwnsAnimatorSpeed = false;
            state.SpeedBeforeCustom = 1f;
        }

        private static void UpdateRotateTowardsLook(Player player, PlayerAnimatorState state)
        {
            if (player == null || state == null || state.CurrentActiveDef == null)
            {
                return;
            }

            // Remote players / animals / npcs keep synced transforms,
            // so manually turning them locally creates jitter.
            if (Player.m_localPlayer != player)
            {
                return;
            }

            RotateTowardsLookDef rotateDef = state.CurrentActiveDef.RotateTowardsLook;

            if (rotateDef == null || !rotateDef.Enabled || rotateDef.RotationSpeed <= 0f)
            {
                return;
            }

            // Rotation applies only inside the def's window, inclusive at both ends.
            float t = state.CurrentActiveNormalizedTime;

            if (t < rotateDef.StartNormalizedTime || t > rotateDef.EndNormalizedTime)
            {
                return;
            }

            Quaternion lookYaw = player.GetLookYaw();

            // Each call turns by at most RotationSpeed × fixedDeltaTime; with a fixed step of 0.02
            // s, 720 gives 14.4 degrees per call, so a 90-degree turn takes about seven calls.
            player.transform.rotation = Quaternion.RotateTowards(
                player.transform.rotation,
                lookYaw,
                rotateDef.RotationSpeed * Time.fixedDeltaTime);

            // Copies the new transform rotation onto the Rigidbody and clears its angular
            // velocity, so the body matches the turned transform.
            TrySyncBodyRotation(player);
        }

        private static void UpdateHorizontalRootMotion(Player player, PlayerAnimatorState state)
        {
            if (player == null || state == null || state.CurrentActiveDef == null)
            {
                return;
            }

            // Remote players / boars / enemies run their position from Transform + ZNetView sync.
            // Calling Character.AddRootMotion for every FixedUpdate creates jitter and backwards rubberbanding.
            if (Player.m_localPlayer != player)
            {
                return;
            }

            HorizontalRootMotionDef motionDef = state.CurrentActiveDef.HorizontalRootMotion;

            if (motionDef == null || !motionDef.Enabled || Mathf.Abs(motionDef.Distance) <= 0.001f)
            {
                return;
            }

            float t = state.CurrentActiveNormalizedTime;

            float startT = motionDef.StartNormalizedTime;
            float endT = motionDef.EndNormalizedTime;

            if (t < startT || t > endT)
            {
                return;
            }

            // Progress within the window: for the claw window 0.375–0.4375, t = 0.40625 gives
            // phase 0.5. The 0.001 floor keeps a zero-length window from dividing by zero.
            float range = Mathf.Max(0.001f, endT - startT);
            float currentPhase = Mathf.Clamp01((t - startT) / range);

            // The first sample of a play only records progress, so travel counts from the first
            // call inside the window. Any part of the window before that sample adds no movement.
            if (motionDef.LastNormalizedTime < 0f)
            {
                motionDef.LastNormalizedTime = currentPhase;
                return;
            }

            float phaseDelta = currentPhase - motionDef.LastNormalizedTime;

            // A progress value that does not increase, such as after a restart, only resyncs, so
            // motion never runs backward.
            if (phaseDelta <= 0f)
            {
                motionDef.LastNormalizedTime = currentPhase;
                return;
            }

            motionDef.LastNormalizedTime = currentPhase;

            Vector3 direction = motionDef.UseLookDirection ? player.GetLookDir() : player.transform.forward;
            direction.y = 0f;

            // When looking almost straight up or down, the flattened look vector is nearly zero,
            // so the horizontal forward vector is used instead.
            if (direction.sqrMagnitude < 0.001f)
            {
                direction = player.transform.forward;
                direction.y = 0f;
            }

            direction.Normalize();

            // Each call adds Distance × progress gained. With Distance 5 and phase going from 0.5
            // to 0.75, the player moves 1.25 units along the flattened direction.
            Vector3 moveDelta = direction * (motionDef.Distance * phaseDelta);

            player.AddRootMotion(moveDelta);
        }

        private static void UpdateVerticalRootMotion(Player player, PlayerAnimatorState state)
        {
            if (player == null || state == null || state.CurrentActiveDef == null)
            {
                return;
            }

            // Remote players are synced through ZNetView.
            // Manually changing their Y every frame creates vibration.
            if (Player.m_localPlayer != player)
            {
                return;
            }

            VerticalRootMotionDef motionDef = state.CurrentActiveDef.VerticalRootMotion;

            if (motionDef == null || !motionDef.Enabled || motionDef.Height <= 0.001f)
            {
                return;
            }

            float t = state.CurrentActiveNormalizedTime;

            if (t < motionDef.StartNormalizedTime || t > motionDef.EndNormalizedTime)
            {
                return;
            }

            // Height becomes deltas, as with horizontal progress: the first sample is only
            // recorded, and later ones add the change. Rising and falling therefore cancel out
            // over a full play.
            float currentHeight = EvaluateVerticalRootMotionHeight(motionDef, t);

            if (float.IsNaN(motionDef.LastHeight))
            {
                motionDef.LastHeight = currentHeight;
                return;
            }

            float deltaHeight = currentHeight - motionDef.LastHeight;
            motionDef.LastHeight = currentHeight;

            if (Mathf.Abs(deltaHeight) <= 0.001f)
            {
                return;
            }

            Vector3 moveDelta = Vector3.up * deltaHeight;
            player.AddRootMotion(moveDelta);
        }

        /// <summary>
        /// Applies the active def's X/Z tilt to Animator.bodyRotation from the IK callback, which
        /// changes only the rendered body, not the player transform.
        /// </summary>
        private static void ApplyAnimationRotationOffset(Player player, PlayerAnimatorState state)
        {
            if (player == null || state == null || state.Animator == null)
            {
                return;
            }

            // CharacterAnimEvent.OnAnimatorIK can run more than once per render frame.
            // Because bodyRotation is persistent, applying the offset repeatedly compounds it.
            if (state.LastAnimationRotationOffsetFrame == Time.frameCount)
            {
                return;
            }

            // Re-detects the active clip here instead of reusing the result from the last
            // UpdatePlayer.
            UpdateActiveCustomClipState(player, state);

            ClipOverrideDef def = state.CurrentActiveDef;

            if (def == null)
            {
                return;
            }

            float rotateX = def.AnimationRotationOffsetX;
            float rotateZ = def.AnimationRotationOffsetZ;

            if (Mathf.Abs(rotateX) <= 0.001f && Mathf.Abs(rotateZ) <= 0.001f)
            {
                return;
            }

            // The frame is stamped only when an offset is actually applied, so frames without an
            // offset leave the guard open.
            state.LastAnimationRotationOffsetFrame = Time.frameCount;

            // Important:
            // DualWield uses this same Animator.bodyRotation + quaternion multiply pattern.
            // This affects only the visual character model.
            Quaternion rotationOffset = Quaternion.Euler(rotateX, 0f, rotateZ);
            // Euler(x, 0, z) tilts around the pitch and roll axes and leaves yaw unchanged.
            state.Animator.bodyRotation *= rotationOffset;
        }

        /// <summary>
        /// Example with start 0.2, peak 0.4–0.6, end 0.8 and height 2: t = 0.3 gives 1, t = 0.5
        /// gives 2, t = 0.7 gives 1. At or outside the start and end it gives 0.
        /// </summary>
        private static float EvaluateVerticalRootMotionHeight(VerticalRootMotionDef motionDef, float t)
        {
            if (motionDef == null)
            {
                return 0f;
            }

            if (t <= motionDef.StartNormalizedTime || t >= motionDef.EndNormalizedTime)
            {
                return 0f;
            }

            if (t < motionDef.PeakStartNormalizedTime)
            {
                float upRange = Mathf.Max(0.001f, motionDef.PeakStartNormalizedTime - motionDef.StartNormalizedTime);
                float upT = Mathf.Clamp01((t - motionDef.StartNormalizedTime) / upRange);
                return Mathf.Lerp(0f, motionDef.Height, upT);
            }

            if (t <= motionDef.PeakEndNormalizedTime)
            {
                return motionDef.Height;
            }

            float downRange = Mathf.Max(0.001f, motionDef.EndNormalizedTime - motionDef.PeakEndNormalizedTime);
            float downT = Mathf.Clamp01((t - motionDef.PeakEndNormalizedTime) / downRange);
            return Mathf.Lerp(motionDef.Height, 0f, downT);
        }

        private static void ForceDisableWeaponTrail(Player player)
        {
            if (player == null)
            {
                return;
            }

            VisEquipment visEquipment = player.GetComponent<VisEquipment>();
            if (visEquipment == null)
            {
                return;
            }

            visEquipment.SetWeaponTrails(false);
        }

        /// <summary>
        /// Exceptions are swallowed; a null accessor or a missing body leaves only the transform
        /// turned.
        /// </summary>
        private static void TrySyncBodyRotation(Player player)
        {
            try
            {
                Rigidbody body = s_bodyRef != null ? s_bodyRef(player) : null;
                if (body != null)
                {
                    body.rotation = player.transform.rotation;
                    body.angularVelocity = Vector3.zero;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Null unless the player has a ZNetView that is valid.
        /// </summary>
        private static ZDO GetPlayerZDO(Player player)
        {
            if (player == null) return null;
            var view = player.GetComponent<ZNetView>();
            return view != null && view.IsValid() ? view.GetZDO() : null;
        }

        /// <summary>
        /// Asks each shared provider in registration order and returns the first answer that cleans
        /// to a known profile name. Unknown names and thrown exceptions fall through to the next
        /// provider, and '' means no external profile.
        /// </summary>
        private static string GetExternalProfileFromProviders(Player player)
        {
            List<Func<Player, string>> providers = GetSharedExternalProviderRegistry();
            for (int i = 0; i < providers.Count; i++)
            {
                Func<Player, string> provider = providers[i];
                if (provider == null)
                {
                    continue;
                }

                try
                {
                    string externalPrefab = CleanPrefabName(provider(player));
                    if (!string.IsNullOrEmpty(externalPrefab) && s_profiles.ContainsKey(externalPrefab))
                    {
                        return externalPrefab;
                    }
                }
                catch (Exception e)
                {
                    LogWarning($"External animation profile provider failed: {e}");
                }
            }

            return "";
        }

        /// <summary>
        /// Runs only on the ZDO owner and writes only when the value differs, so the ZDO is not
        /// changed every tick. When no provider applies, '' is written, which remote readers treat
        /// as no external profile.
        /// </summary>
        private static void PublishLocalExternalProfile(Player player)
        {
            var view = player != null ? player.GetComponent<ZNetView>() : null;
            if (view == null || !view.IsValid() || !view.IsOwner()) return;
            ZDO zdo = view.GetZDO();
            if (zdo == null) return;
            string external = GetExternalProfileFromProviders(player);
            if (!string.Equals(zdo.GetString(NetworkOffhandProfileKey, ""), external, StringComparison.Ordinal)) zdo.Set(NetworkOffhandProfileKey, external);
        }

        private static string ResolveExternalProfilePrefabName(Player player)
        {
            if (player == null) return "";
            // The local player asks providers directly; remote players rely on network data.
            if (player == Player.m_localPlayer)
            {
                string external = GetExternalProfileFromProviders(player);
                if (!string.IsNullOrEmpty(external)) return external;
            }
            else
            {
                int playerId = player.GetInstanceID();
                // A trigger RPC entry wins while Time.time has not passed its expiry and the
                // profile is known. Otherwise the entry is removed and the ZDO path is tried.
                if (s_networkTriggerProfiles.TryGetValue(playerId, out var trigger))
                {
                    if (Time.time <= trigger.Value && s_profiles.ContainsKey(trigger.Key)) return trigger.Key;
                    s_networkTriggerProfiles.Remove(playerId);
                }
                ZDO zdo = GetPlayerZDO(player);
                if (zdo != null)
                {
                    string external = CleanPrefabName(zdo.GetString(NetworkOffhandProfileKey, ""));
                    // The ZDO name counts only if it is a known profile and equals, ignoring case,
                    // the prefab in the remote player's left-hand slot. For example, a knife name
                    // left over after the knife is unequipped is ignored.
                    if (!string.IsNullOrEmpty(external) && s_profiles.ContainsKey(external) && string.Equals(GetNetworkItemPrefabName(zdo.GetInt(ZDOVars.s_leftItem, 0)), external, StringComparison.OrdinalIgnoreCase)) return external;
                }
            }
            return "";
        }

        /// <summary>
        /// Same priority as UpdatePlayer, used by the DualWield hook. Passing '' as the external
        /// name does not change the outcome, because an external match returns before the base
        /// lookup runs.
        /// </summary>
        private static string ResolveProfilePrefabName(Player player)
        {
            string external = ResolveExternalProfilePrefabName(player);
            if (!string.IsNullOrEmpty(external)) return external;
            string resolved = ResolveBaseProfilePrefabName(player, "");
            if (!string.IsNullOrEmpty(resolved)) return resolved;
            return ResolveOffhandStateProfilePrefabName(player);
        }

        private static string ResolveBaseProfilePrefabName(Player player, string externalPrefab)
        {
            if (player == null)
            {
                return "";
            }

            string currentWeaponPrefabName = GetCurrentWeaponPrefabName(player);
            if (!string.IsNullOrEmpty(currentWeaponPrefabName))
            {
                // If any weapon is held, the off-hand item is not considered, even when that
                // weapon has no profile. A weapon equal to the external prefab yields '', so the
                // same profile is not layered twice.
                return currentWeaponPrefabName != externalPrefab && s_profiles.ContainsKey(currentWeaponPrefabName) ? currentWeaponPrefabName : "";
            }

            string offhandPrefabName = GetEquippedOffhandPrefabName(player);
            return !string.IsNullOrEmpty(offhandPrefabName) && offhandPrefabName != externalPrefab && s_profiles.ContainsKey(offhandPrefabName)
                ? offhandPrefabName
                : "";
        }

        /// <summary>
        /// Counts an off-hand item only if its profile has at least one state def with a loaded
        /// clip.
        /// </summary>
        private static string ResolveOffhandStateProfilePrefabName(Player player)
        {
            string prefabName = GetEquippedOffhandPrefabName(player);
            if (!string.IsNullOrEmpty(prefabName) && s_profiles.TryGetValue(prefabName, out WeaponAnimationProfile profile))
            {
                foreach (StateOverrideDef def in profile.StateOverrides)
                {
                    if (def?.CustomClip != null)
                    {
                        return prefabName;
                    }
                }
            }
            return "";
        }

        private static WeaponAnimationProfile BuildEffectiveProfile(string basePrefab, string externalPrefab, string offhandStatePrefab)
        {
            // Empty names simply miss in TryGetValue. With no external profile and no off-hand
            // state profile distinct from the base, the base profile object is returned as is,
            // possibly null.
            s_profiles.TryGetValue(basePrefab, out WeaponAnimationProfile baseProfile);
            s_profiles.TryGetValue(externalPrefab, out WeaponAnimationProfile externalProfile);
            s_profiles.TryGetValue(offhandStatePrefab, out WeaponAnimationProfile offhandStateProfile);
            if (externalProfile == null && (offhandStateProfile == null || ReferenceEquals(offhandStateProfile, baseProfile))) return baseProfile;

            WeaponAnimationProfile primaryProfile = externalProfile ?? baseProfile ?? offhandStateProfile;
            if (primaryProfile == null) return null;

            // Merge order sets precedence: external attack defs first, then base attack defs for
            // vanilla names not yet taken, then all base movement and state defs, then off-hand
            // state defs whose name is unused. For example, an external knife (chain 1–2) over a
            // base spear (chain 1–3, secondary) yields the knife for chain 1–2 and the spear for
            // chain 3 and the secondary.
            WeaponAnimationProfile combined = new WeaponAnimationProfile { WeaponPrefabName = primaryProfile.WeaponPrefabName };
            if (externalProfile != null) foreach (ClipOverrideDef def in externalProfile.Overrides) if (def?.CustomClip != null) combined.Overrides.Add(def);
            if (baseProfile != null)
            {
                foreach (ClipOverrideDef def in baseProfile.Overrides) if (def != null && FindOverride(combined, def.VanillaClipName) == null) combined.Overrides.Add(def);
                combined.MovementOverrides.AddRange(baseProfile.MovementOverrides);
                combined.StateOverrides.AddRange(baseProfile.StateOverrides);
            }
            if (offhandStateProfile != null && !ReferenceEquals(offhandStateProfile, baseProfile))
            {
                foreach (StateOverrideDef def in offhandStateProfile.StateOverrides)
                {
                    if (def?.CustomClip != null && FindOverride(combined, def.VanillaClipName) == null && FindMovementOverride(combined, def.VanillaClipName) == null && FindStateOverride(combined, def.VanillaClipName) == null)
                    {
                        combined.StateOverrides.Add(def);
                    }
                }
            }
            return combined;
        }

        /// <summary>
        /// Maps a ZDO item hash to a cleaned prefab name through ObjectDB; 0 or an unknown hash
        /// gives ''.
        /// </summary>
        private static string GetNetworkItemPrefabName(int hash)
        {
            if (hash == 0 || ObjectDB.instance == null)
            {
                return "";
            }

            GameObject prefab = ObjectDB.instance.GetItemPrefab(hash);
            return prefab != null ? CleanPrefabName(prefab.name) : "";
        }

        /// <summary>
        /// True only when the hash resolves to a prefab whose ItemDrop item data reports IsWeapon.
        /// </summary>
        private static bool IsNetworkWeapon(int hash)
        {
            if (hash == 0 || ObjectDB.instance == null)
            {
                return false;
            }

            GameObject prefab = ObjectDB.instance.GetItemPrefab(hash);
            ItemDrop item = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            return item != null && item.m_itemData != null && item.m_itemData.IsWeapon();
        }

        /// <summary>
        /// The left hand is checked before the right on both the remote path (ZDO hashes) and the
        /// local path (LeftItem and RightItem), so a weapon in the left hand decides the base
        /// profile.
        /// </summary>
        private static string GetCurrentWeaponPrefabName(Player player)
        {
            if (player == null)
            {
                return "";
            }

            if (player != Player.m_localPlayer)
            {
                ZDO zdo = GetPlayerZDO(player);
                if (zdo == null)
                {
                    return "";
                }

                int leftHash = zdo.GetInt(ZDOVars.s_leftItem, 0);
                int rightHash = zdo.GetInt(ZDOVars.s_rightItem, 0);

                if (IsNetworkWeapon(leftHash))
                {
                    return GetNetworkItemPrefabName(leftHash);
                }

                if (IsNetworkWeapon(rightHash))
                {
                    return GetNetworkItemPrefabName(rightHash);
                }

                return "";
            }

            ItemDrop.ItemData leftItem = player.LeftItem;
            ItemDrop.ItemData rightItem = player.RightItem;

            ItemDrop.ItemData selected = null;

            if (leftItem != null && leftItem.IsWeapon())
            {
                selected = leftItem;
            }
            else if (rightItem != null && rightItem.IsWeapon())
            {
                selected = rightItem;
            }

            return selected?.m_dropPrefab != null ? CleanPrefabName(selected.m_dropPrefab.name) : "";
        }

        /// <summary>
        /// Returns whatever item is in the left hand, weapon or not; callers decide whether a
        /// profile exists for it.
        /// </summary>
        private static string GetEquippedOffhandPrefabName(Player player)
        {
            if (player == null)
            {
                return "";
            }

            if (player != Player.m_localPlayer)
            {
                ZDO zdo = GetPlayerZDO(player);
                if (zdo == null)
                {
                    return "";
                }
                return GetNetworkItemPrefabName(zdo.GetInt(ZDOVars.s_leftItem, 0));
            }

            ItemDrop.ItemData visibleLeftHandItem = player.LeftItem;
            return visibleLeftHandItem?.m_dropPrefab != null
                ? CleanPrefabName(visibleLeftHandItem.m_dropPrefab.name)
                : "";
        }

        private static PlayerAnimatorState GetStateForPlayer(Player player)
        {
            if (player == null)
            {
                return null;
            }

            s_playerStates.TryGetValue(player.GetInstanceID(), out PlayerAnimatorState state);
            return state;
        }

        /// <summary>
        /// Owner-side implementation behind the shared current-attack delegate. It returns a plain
        /// dictionary so callers in other assemblies need no shared types, and it re-detects the
        /// active clip at call time.
        /// </summary>
        private static Dictionary<string, object> GetCurrentAttackAnimationInfoOwner(Player player)
        {
            if (player == null)
            {
                return null;
            }

            SyncSharedProfilesIntoLocalRegistry();

            PlayerAnimatorState state = GetStateForPlayer(player);
            if (state == null || state.Animator == null)
            {
                return null;
            }

            UpdateActiveCustomClipState(player, state);

            if (state.CurrentActiveDef?.CustomClip == null)
            {
                return null;
            }

            float speed = state.CurrentActiveDef.Speed;
            // Non-positive, NaN or infinite speeds are reported as 1.
            if (speed <= 0f || float.IsNaN(speed) || float.IsInfinity(speed))
            {
                speed = 1f;
            }

            return new Dictionary<string, object>
            {
                ["clip"] = state.CurrentActiveDef.CustomClip,
                ["normalizedTime"] = state.CurrentActiveNormalizedTime,
                ["speed"] = speed
            };
        }

        /// <summary>
        /// Behaves the same on owner and follower: the owner calls its own implementation, a
        /// follower the published delegate. It returns false when neither is available or no custom
        /// attack clip is active. normalizedTime stays 0 and speed stays 1 when their entries are
        /// missing or have the wrong type.
        /// </summary>
        public static bool TryGetCurrentAttackAnimation(Player player, out AnimationClip clip, out float normalizedTime, out float speed)
        {
            clip = null;
            normalizedTime = 0f;
            speed = 1f;

            if (player == null)
            {
                return false;
            }

            Dictionary<string, object> info = null;

            if (IsSystemOwner())
            {
                info = GetCurrentAttackAnimationInfoOwner(player);
            }
            else if (AppDomain.CurrentDomain.GetData(SharedCurrentAttackAnimationApiKey) is Func<Player, Dictionary<string, object>> api)
            {
                info = api(player);
            }

            if (info == null)
            {
                return false;
            }

            if (!info.TryGetValue("clip", out object clipValue) || !(clipValue is AnimationClip resolvedClip) || resolvedClip == null)
            {
                return false;
            }

            clip = resolvedClip;

            if (info.TryGetValue("normalizedTime", out object normalizedTimeValue) && normalizedTimeValue is float resolvedNormalizedTime)
            {
                normalizedTime = resolvedNormalizedTime;
            }

            if (info.TryGetValue("speed", out object speedValue) && speedValue is float resolvedSpeed && resolvedSpeed > 0f && !float.IsNaN(resolvedSpeed) && !float.IsInfinity(resolvedSpeed))
            {
                speed = resolvedSpeed;
            }

            return true;
        }

        /// <summary>
        /// Uses the def from the most recent detection rather than detecting again; an unusable
        /// speed gives 1.
        /// </summary>
        private static float GetCurrentAnimationSpeedForPlayer(Player player)
        {
            PlayerAnimatorState state = GetStateForPlayer(player);

            if (state == null || state.CurrentActiveDef == null)
            {
                return 1f;
            }

            float speed = state.CurrentActiveDef.Speed;

            if (speed <= 0f || float.IsNaN(speed) || float.IsInfinity(speed))
            {
                return 1f;
            }

            return speed;
        }

        private static bool IsUsingActiveCustomClip(Player player)
        {
            PlayerAnimatorState state = GetStateForPlayer(player);

            // If we have an active def for the current frame window,
            // then the player is currently inside one of our custom clips.
            return state != null && state.CurrentActiveDef != null;
        }

        /// <summary>
        /// Counts 'Hit' and 'OnAttackTrigger' animation events on the active custom attack clip;
        /// for example, two Hit events plus one other event give 2. Any case without a clip or
        /// matching event gives 1, and follower results are also floored at 1.
        /// </summary>
        public static int GetExpectedAttackTriggerCount(Player player)
        {
            if (player == null)
            {
                return 1;
            }

            if (!IsSystemOwner())
            {
                if (AppDomain.CurrentDomain.GetData(SharedExpectedTriggerCountApiKey) is Func<Player, int> api)
                {
                    return Mathf.Max(1, api(player));
                }

                return 1;
            }

            SyncSharedProfilesIntoLocalRegistry();

            PlayerAnimatorState state = GetStateForPlayer(player);
            if (state == null || state.Animator == null)
            {
                return 1;
            }

            UpdateActiveCustomClipState(player, state);

            if (state.CurrentActiveDef?.CustomClip == null)
            {
                return 1;
            }

            AnimationEvent[] events = state.CurrentActiveDef.CustomClip.events;

            if (events == null || events.Length == 0)
            {
                return 1;
            }

            int hitCount = 0;

            for (int i = 0; i < events.Length; i++)
            {
                AnimationEvent ev = events[i];

                if (ev == null)
                {
                    continue;
                }

                if (ev.functionName == "Hit" || ev.functionName == "OnAttackTrigger")
                {
                    hitCount++;
                }
            }

            return Mathf.Max(1, hitCount);
        }

        /// <summary>
        /// Removes every '(Clone)' and trims whitespace, so 'SpearBronze_DO(Clone)' matches the
        /// registered 'SpearBronze_DO'. Null gives ''.
        /// </summary>
        private static string CleanPrefabName(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName))
            {
                return "";
            }

            return prefabName.Replace("(Clone)", "").Trim();
        }

        /// <summary>
        /// Falls back to the GameObject name if GetPlayerName throws.
        /// </summary>
        private static string SafePlayerName(Player player)
        {
            if (player == null)
            {
                return "NULL";
            }

            try
            {
                return player.GetPlayerName();
            }
            catch
            {
                return player.name;
            }
        }

        private static void Log(string message)
        {
        }

        private static void LogWarning(string message)
        {
        }

        #endregion


        #region DualWield compatibility

        /// <summary>
        /// Adds a Harmony prefix to the DualWield type's FastReplaceRAC(Player,
        /// RuntimeAnimatorController). The type is found by name through reflection, so this class
        /// needs no compile-time reference to it.
        /// </summary>
        private static class DualWieldCompatibility
        {
            private const string HarmonyId = "Solrirex.PlayerAnimationSystem.DualWieldCompatibility";
            private const string DualWieldTypeName = "DualWield.DualWield";
            private const string ControllersFieldName = "CustomRuntimeControllers";

            /// <summary>
            /// s_patchAttempted only limits the not-found message to once. s_patched is what stops
            /// further attempts after a successful patch.
            /// </summary>
            private static bool s_patchAttempted;
            private static bool s_patched;
            private static FieldInfo s_controllersField;

            public static void EnsurePatched()
            {
                if (!IsSystemOwner() || s_patched)
                {
                    return;
                }

                // Type.GetType with a name that is not assembly-qualified searches only the
                // calling assembly and the core library, so every loaded assembly is scanned next.
                Type dualWieldType = Type.GetType(DualWieldTypeName, false);

                if (dualWieldType == null)
                {
                    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        dualWieldType = assembly.GetType(DualWieldTypeName, false);

                        if (dualWieldType != null)
                        {
                            break;
                        }
                    }
                }

                if (dualWieldType == null)
                {
                    if (!s_patchAttempted)
                    {
                        Log("DualWield compatibility not installed yet: DualWield type not found.");
                    }

                    s_patchAttempted = true;
                    return;
                }

                MethodInfo method = AccessTools.Method(
                    dualWieldType,
                    "FastReplaceRAC",
                        new[]
                    {
                        typeof(Player),
                        typeof(RuntimeAnimatorController)
                    });

                MethodInfo prefix = AccessTools.Method(
                    typeof(DualWieldCompatibility),
                    nameof(BeforeDualWieldFastReplaceRAC));

                s_controllersField = AccessTools.Field(dualWieldType, ControllersFieldName);

                // All three lookups must succeed. The field is needed at call time to find the
                // controller that DualWield restores.
                if (method == null || prefix == null || s_controllersField == null)
                {
                    LogWarning("DualWield compatibility not installed: FastReplaceRAC or CustomRuntimeControllers not found.");

                    s_patchAttempted = true;
                    return;
                }

                try
                {
                    Harmony harmony = new Harmony(HarmonyId);
                    harmony.Patch(method, prefix: new HarmonyMethod(prefix));

                    s_patched = true;
                    s_patchAttempted = true;

                    Log("DualWield compatibility installed on FastReplaceRAC.");
                }
                catch (Exception e)
                {
                    s_patchAttempted = true;
                    LogWarning($"DualWield compatibility patch failed: {e}");
                }
            }

            /// <summary>
            /// Steps in only when DualWield swaps back to its stored 'Original' controller; other
            /// swaps go ahead. If a known profile resolves for the player, returning false skips
            /// DualWield's swap so PAS's layer stays installed; otherwise DualWield runs as usual.
            /// </summary>
            private static bool BeforeDualWieldFastReplaceRAC(Player player, RuntimeAnimatorController replace)
            {
                if (!IsSystemOwner() || player == null || replace == null)
                {
                    return true;
                }

                RuntimeAnimatorController originalController = GetDualWieldOriginalController();

                if (originalController == null)
                {
                    return true;
                }

                if (!ReferenceEquals(replace, originalController))
                {
                    return true;
                }

                SyncSharedProfilesIntoLocalRegistry();

                string resolvedProfilePrefab = ResolveProfilePrefabName(player);

                // Let PAS handle weapon/external profiles and let DualWield handle off-hand-only visuals.
                if (!string.IsNullOrEmpty(resolvedProfilePrefab) && s_profiles.ContainsKey(resolvedProfilePrefab))
                {
                    return false;
                }

                return true;
            }

            private static RuntimeAnimatorController GetDualWieldOriginalController()
            {
                if (s_controllersField == null)
                {
                    return null;
                }

                try
                {
                    // The field is read as static and must hold an IDictionary<string,
                    // RuntimeAnimatorController>. Any other shape, or a reflection error, yields
                    // null, which lets DualWield's swap run.
                    if (!(s_controllersField.GetValue(null) is IDictionary<string, RuntimeAnimatorController> controllers))
                    {
                        return null;
                    }

                    return controllers.TryGetValue("Original", out RuntimeAnimatorController original)
                        ? original
                        : null;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        #endregion

        // =========================
        #region Harmony patches
        // =========================

        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.StartAttack), new Type[] { typeof(Character), typeof(bool) })]
        private static class Humanoid_StartAttack_PlayerAnimationSystem_ChainGuard_Patch
        {
            // When ShouldBlockPrematureAttackRestart returns true, setting __result to false and
            // returning false skips Humanoid.StartAttack and reports that no attack started.
            // Secondary attacks and non-player humanoids pass straight through.
            [HarmonyPrefix]
            private static bool Prefix(Humanoid __instance, bool secondaryAttack, ref bool __result)
            {
                if (!IsSystemOwner())
                {
                    return true;
                }

                Player player = __instance as Player;
                if (player == null)
                {
                    return true;
                }

                if (!ShouldBlockPrematureAttackRestart(player, secondaryAttack))
                {
                    return true;
                }

                __result = false;
                return false;
            }
        }

        [HarmonyPatch(typeof(Player), "Start")]
        private static class Player_Start_DualWieldCompatibility_Patch
        {
            /// <summary>
            /// Retries DualWield patching after a player starts, in case the DualWield type loaded
            /// after Initialize.
            /// </summary>
            private static void Postfix()
            {
                if (!IsSystemOwner())
                {
                    return;
                }

                DualWieldCompatibility.EnsurePatched();
            }
        }

        [HarmonyPatch(typeof(ZSyncAnimation), "Awake")]
        private static class ZSyncAnimation_Awake_PAS_Network_Patch
        {
            /// <summary>
            /// Registers the off-hand trigger RPC on the ZNetView of each player's ZSyncAnimation.
            /// The handler closes over this player and this ZSyncAnimation instance.
            /// </summary>
            [HarmonyPostfix]
            private static void Postfix(ZSyncAnimation __instance)
            {
                if (!IsSystemOwner() || __instance == null)
                {
                    return;
                }

                Player player = __instance.GetComponentInParent<Player>();
                ZNetView view = __instance.GetComponent<ZNetView>();

                if (player == null || view == null)
                {
                    return;
                }

                view.Register<string, string>(NetworkOffhandTriggerRpc, (sender, profile, trigger) =>
                {
                    if (string.IsNullOrEmpty(trigger))
                    {
                        return;
                    }

                    // On other clients, the sender's profile is held for
                    // NetworkTriggerProfileHoldSeconds (received at Time.time 100, it lasts until
                    // 101.5). UpdatePlayer then rebuilds the layer at once, so the trigger below
                    // fires into an animator already using that profile's clips.
                    if (player != Player.m_localPlayer && !string.IsNullOrEmpty(profile))
                    {
                        SyncSharedProfilesIntoLocalRegistry();
                        string cleanProfile = CleanPrefabName(profile);

                        if (s_profiles.ContainsKey(cleanProfile))
                        {
                            s_networkTriggerProfiles[player.GetInstanceID()] =
                                new KeyValuePair<string, float>(cleanProfile, Time.time + NetworkTriggerProfileHoldSeconds);
                            UpdatePlayer(player);
                        }
                    }

                    // Fires the trigger on every receiver, including the sender, because the RPC
                    // goes to everybody and the SetTrigger prefix skipped the normal call.
                    Animator animator = __instance.GetComponentInChildren<Animator>();
                    if (animator != null)
                    {
                        animator.SetTrigger(trigger);
                    }
                });
            }
        }

        [HarmonyPatch(typeof(ZSyncAnimation), nameof(ZSyncAnimation.SetTrigger))]
        private static class ZSyncAnimation_SetTrigger_PAS_Network_Patch
        {
            /// <summary>
            /// For the local player with an active external profile, replaces the normal synced
            /// trigger with the custom RPC carrying the profile name; returning false skips
            /// ZSyncAnimation.SetTrigger. Without an external profile or ZDO ownership, the game's
            /// own path runs.
            /// </summary>
            [HarmonyPrefix]
            private static bool Prefix(ZSyncAnimation __instance, string name)
            {
                if (!IsSystemOwner() || __instance == null || string.IsNullOrEmpty(name))
                {
                    return true;
                }

                Player player = __instance.GetComponentInParent<Player>();

                if (player == null || player != Player.m_localPlayer)
                {
                    return true;
                }

                SyncSharedProfilesIntoLocalRegistry();

                string externalProfile = GetExternalProfileFromProviders(player);
                if (string.IsNullOrEmpty(externalProfile))
                {
                    return true;
                }

                ZNetView view = __instance.GetComponent<ZNetView>();
                if (view == null || !view.IsValid() || !view.IsOwner())
                {
                    return true;
                }

                view.InvokeRPC(ZNetView.Everybody, NetworkOffhandTriggerRpc, externalProfile, name);
                return false;
            }
        }

        [HarmonyPatch(typeof(ZSyncAnimation), "RPC_SetTrigger")]
        private static class ZSyncAnimation_RPC_SetTrigger_PAS_Patch
        {
            /// <summary>
            /// Before a remote player's normal trigger is applied, refreshes that player's profile
            /// so the trigger plays against current clip mappings.
            /// </summary>
            [HarmonyPrefix]
            private static void Prefix(ZSyncAnimation __instance)
            {
                if (!IsSystemOwner() || __instance == null)
                {
                    return;
                }

                Player player = __instance.GetComponentInParent<Player>();
                if (player != null && player != Player.m_localPlayer)
                {
                    UpdatePlayer(player);
                }
            }
        }

        [HarmonyPatch(typeof(Player), "FixedUpdate")]
        private static class Player_FixedUpdate_PlayerAnimationSystem_Patch
        {
            /// <summary>
            /// Main per-tick driver: runs after Player.FixedUpdate for every Player instance, local
            /// and remote, on the owner copy only.
            /// </summary>
            [HarmonyPostfix]
            private static void Postfix(Player __instance)
            {
                if (!IsSystemOwner())
                {
                    return;
                }

                UpdatePlayer(__instance);
            }
        }

        [HarmonyPatch(typeof(Character), "FreezeFrame")]
        private static class Character_FreezeFrame_PlayerAnimationSystem_Patch
        {
            /// <summary>
            /// Shortens the hit-stop in proportion to a custom speed above 1. Duration 0.15 at
            /// speed 1.15 becomes about 0.130 s; at speed 10 it would be 0.015 and is raised to
            /// 0.03. Speeds at or below 1.001 leave the duration unchanged, so slower clips do not
            /// lengthen it.
            /// </summary>
            [HarmonyPrefix]
            private static void Prefix(Character __instance, ref float duration)
            {
                if (!IsSystemOwner())
                {
                    return;
                }

                try
                {
                    Player player = __instance as Player;

                    if (player == null)
                    {
                        return;
                    }

                    if (!IsUsingActiveCustomClip(player))
                    {
                        return;
                    }

                    // Do not touch normal freeze frames: blocks, parries, damage reactions, etc.
                    // Only adjust the vanilla hit/attack freeze duration.
                    if (Mathf.Abs(duration - HitFreezeDefault) > HitFreezeEpsilon)
                    {
                        return;
                    }

                    float speed = GetCurrentAnimationSpeedForPlayer(player);

                    // If animation speed is vanilla / unknown, keep normal Valheim behavior.
                    if (speed <= 1.001f)
                    {
                        return;
                    }

                    // The actual Animator freeze is scaled by Animator.speed.
                    // Counter that here so the visual hit-stop stays close to vanilla timing.
                    float adjustedDuration = duration / speed;

                    if (adjustedDuration < HitFreezeMin)
                    {
                        adjustedDuration = HitFreezeMin;
                    }

                    duration = adjustedDuration;
                }
                catch (Exception e)
                {
                    LogWarning($"Exception in FreezeFrame patch: {e}");
                }
            }
        }

        [HarmonyPatch(typeof(CharacterAnimEvent), "OnAnimatorIK")]
        private static class CharacterAnimEvent_OnAnimatorIK_PlayerAnimationSystem_Patch
        {
            /// <summary>
            /// Applies the active def's body tilt during IK for any player that has a PAS state,
            /// remote players included.
            /// </summary>
            [HarmonyPrefix]
            private static void Prefix(CharacterAnimEvent __instance)
            {
                if (!IsSystemOwner())
                {
                    return;
                }

                try
                {
                    if (__instance == null)
                    {
                        return;
                    }

                    // CharacterAnimEvent lives on the character body/model side.
                    // GetComponentInParent is enough to find the owning Player.
                    Player player = __instance.GetComponentInParent<Player>();

                    if (player == null)
                    {
                        return;
                    }

                    PlayerAnimatorState state = GetStateForPlayer(player);

                    if (state == null || state.Animator == null)
                    {
                        return;
                    }

                    // OnAnimatorIK is the safe place to add a tiny body-only visual offset.
                    // This does NOT rotate Player.transform, so collider, parent, weapons and follow camera stay stable.
                    ApplyAnimationRotationOffset(player, state);
                }
                catch (Exception e)
                {
                    LogWarning($"Exception in OnAnimatorIK rotation offset patch: {e}");
                }
            }
        }

        [HarmonyPatch(typeof(CharacterAnimEvent), "UpdateFreezeFrame")]
        private static class CharacterAnimEvent_UpdateFreezeFrame_PlayerAnimationSystem_Patch
        {
            /// <summary>
            /// Runs after the game's freeze-frame update. Re-detecting the clip and calling
            /// UpdateAnimationSpeed lets ApplyOwnedAnimatorSpeed's mismatch check put the custom
            /// speed back, or release it if no custom clip is active.
            /// </summary>
            [HarmonyPostfix]
            private static void Postfix(CharacterAnimEvent __instance, float dt)
            {
                if (!IsSystemOwner())
                {
                    return;
                }

                try
                {
                    if (__instance == null)
                    {
                        return;
                    }

                    // CharacterAnimEvent lives on the character body/model side.
                    // GetComponentInParent is enough to find the owning Player.
                    Player player = __instance.GetComponentInParent<Player>();

                    if (player == null)
                    {
                        return;
                    }

                    PlayerAnimatorState state = GetStateForPlayer(player);

                    if (state == null || state.Animator == null)
                    {
                        return;
                    }

                    // Restore speed after the freeze-frame slow-motion update. Like UpdatePlayer, only
                    // the local player's Animator speed is written.
                    UpdateActiveCustomClipState(player, state);
                    if (player == Player.m_localPlayer)
                    {
                        UpdateAnimationSpeed(player, state);
                    }
                }
                catch (Exception e)
                {
                    LogWarning($"Exception in UpdateFreezeFrame patch: {e}");
                }
            }
        }

        [HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyAttack))]
        private static class SEMan_ModifyAttack_PlayerAnimationSystem_DamagePatch
        {
            /// <summary>
            /// Scales damage and push force of the local player's hits by the active attack def's
            /// DamageMultiplier. For example, 1.5 turns 40 damage and push 10 into 60 and 15.
            /// Multipliers within 0.001 of 1 are left alone.
            /// </summary>
            [HarmonyPostfix]
            private static void Postfix(SEMan __instance, Skills.SkillType skill, ref HitData hitData)
            {
                if (!IsSystemOwner())
                {
                    return;
                }

                try
                {
                    if (hitData == null)
                    {
                        return;
                    }

                    Player player = hitData.GetAttacker() as Player;

                    if (player == null || player != Player.m_localPlayer)
                    {
                        return;
                    }

                    PlayerAnimatorState state = GetStateForPlayer(player);

                    if (state == null || state.Animator == null)
                    {
                        return;
                    }

                    UpdateActiveCustomClipState(player, state);

                    ClipOverrideDef def = state.CurrentActiveDef;

                    if (def == null)
                    {
                        return;
                    }

                    float damageMultiplier = Mathf.Max(0f, def.DamageMultiplier);

                    // A multiplier of 1 leaves damage unchanged.
                    if (Mathf.Abs(damageMultiplier - 1f) < 0.001f)
                    {
                        return;
                    }

                    // This runs on the local client only.
                    // The final effective damage still goes through Valheim's normal Character.Damage/networking flow.
                    hitData.m_damage.Modify(damageMultiplier);
                    hitData.m_pushForce *= damageMultiplier;
                }
                catch (Exception e)
                {
                    LogWarning($"Exception in ModifyAttack damage patch: {e}");
                }
            }
        }

        /// <summary>
        /// Blocks a primary attack start only for the local player whose PAS layer is live with a
        /// base or external profile. The previous Attack must also not be done, InAttack must be
        /// false, and that attack must not allow a chain. If any check fails, the attack may start
        /// and LastLoggedPrematureRestartAttack is cleared.
        /// </summary>
        private static bool ShouldBlockPrematureAttackRestart(Player player, bool secondaryAttack)
        {
            if (!IsSystemOwner() || player == null || player != Player.m_localPlayer || secondaryAttack || s_currentAttackRef == null)
            {
                return false;
            }

            PlayerAnimatorState state = GetStateForPlayer(player);
            if (state == null || state.Animator == null || state.OverrideController == null ||
                !ReferenceEquals(state.Animator.runtimeAnimatorController, state.OverrideController) ||
                (string.IsNullOrEmpty(state.CurrentBaseProfilePrefab) && string.IsNullOrEmpty(state.CurrentExternalProfilePrefab)) ||
                string.IsNullOrEmpty(state.CurrentProfileKey))
            {
                return false;
            }

            // For example, when the custom clip has left the attack state so InAttack is false,
            // but the Attack object still reports not done and offers no chain window, a press in
            // that gap is refused.
            Attack currentAttack = s_currentAttackRef(player);
            if (currentAttack == null || currentAttack.IsDone())
            {
                state.LastLoggedPrematureRestartAttack = null;
                return false;
            }

            if (player.InAttack())
            {
                state.LastLoggedPrematureRestartAttack = null;
                return false;
            }

            if (currentAttack.CanStartChainAttack())
            {
                state.LastLoggedPrematureRestartAttack = null;
                return false;
            }

            return true;
        }
        #endregion
    }
}
