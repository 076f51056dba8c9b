/*
 * Gives dual weapons a second copy in the left hand, on item stands and in the back slot. Harmony
 * postfixes on VisEquipment and ItemStand run after the game methods and call the refresh methods
 * here. The left-hand copy is tracked in a per-VisEquipment State, so re-equipping the same hash
 * does nothing and any change destroys the old copy first. Trail on/off calls for the right weapon
 * are forwarded to that copy. Stand and back copies are not tracked; a fixed child name under the
 * game's visual object keeps them from being added twice.
 */
using BepInEx.Logging;
using HarmonyLib;
using System;
using System.Runtime.CompilerServices;
using System.Reflection;
using UnityEngine;

namespace Warrior_Glory
{
    internal static class WeaponAttachMirror
    {
        private static readonly ManualLogSource LogSource = BepInEx.Logging.Logger.CreateLogSource("WG:WeaponAttachMirror");
        private const string SystemPrefix = "WG";
        /// <summary>
        /// While this constant is false, LogInfo, LogWarning and LogError return at once, so the
        /// patches still swallow exceptions but report nothing.
        /// </summary>
        private const bool EnableLogs = false;
        /// <summary>
        /// Each entry is matched exactly and case-sensitively against the item prefab name from
        /// ObjectDB. None passes a second argument, so all use the default mirror child name
        /// "attach_mirror".
        /// </summary>
        private static readonly Def[] Definitions = new[]
        {
            new Def("DaggerDualBone_DO"),
            new Def("DaggerDualBronze_DO"),
            new Def("DaggerDualIron_DO"),
            new Def("DaggerDualBlackmetal_DO"),
            new Def("DaggerDualFlametal_DO"),
            new Def("ClawDualBoneDO"),
            new Def("ClawDualIronDO"),
            new Def("ClawDualSilverDO"),
            new Def("ClawDualBlackmetalDO"),
            new Def("ClawDualFlametalDO"),
            new Def("SaberDualCaptain_DO"),
            new Def("SaberDualEmir_DO")
        };

        /// <summary>
        /// A weak table keyed on the component, so a State does not keep its VisEquipment alive.
        /// Entries are created by RefreshMirrorVisual and only read by SetMirrorTrails.
        /// </summary>
        private static readonly ConditionalWeakTable<VisEquipment, State> States =
            new ConditionalWeakTable<VisEquipment, State>();

        [HarmonyPatch(typeof(VisEquipment), "SetRightHandEquipped")]
        private static class VisEquipment_SetRightHandEquipped_Patch
        {
            /// <summary>
            /// Refreshes the mirror before registering the right-hand trail fix. The try block
            /// keeps a failure here from escaping into the game's own equip call.
            /// </summary>
            private static void Postfix(VisEquipment __instance, int hash)
            {
                try
                {
                    WeaponAttachMirror.RefreshMirrorVisual(__instance, hash);
                    WeaponAttachMirror.RegisterRightHandTrailFix(__instance, hash);
                }
                catch (Exception ex)
                {
                    WeaponAttachMirror.LogError("Patch", $"SetRightHandEquipped Postfix failed | hash={hash} | character={WeaponAttachMirror.GetCharacterName(__instance)} | exception={ex}");
                }
            }
        }

        [HarmonyPatch(typeof(VisEquipment), "SetWeaponTrails")]
        private static class VisEquipment_SetWeaponTrails_Patch
        {
            /// <summary>
            /// Only forwards the flag. Characters that never got a State entry are ignored further
            /// down.
            /// </summary>
            private static void Postfix(VisEquipment __instance, bool enabled)
            {
                try
                {
                    WeaponAttachMirror.SetMirrorTrails(__instance, enabled);
                }
                catch (Exception ex)
                {
                    WeaponAttachMirror.LogError("Patch", $"SetWeaponTrails Postfix failed | enabled={enabled} | character={WeaponAttachMirror.GetCharacterName(__instance)} | exception={ex}");
                }
            }
        }

        [HarmonyPatch(typeof(ItemStand), "SetVisualItem")]
        private static class ItemStand_SetVisualItem_Patch
        {
            /// <summary>
            /// The stand's variant is later passed as the Setup style for the copy; quality is used
            /// only in the log line.
            /// </summary>
            private static void Postfix(ItemStand __instance, int itemHash, int variant, int quality)
            {
                try
                {
                    WeaponAttachMirror.RefreshItemStandMirror(__instance, itemHash, variant, quality);
                }
                catch (Exception ex)
                {
                    WeaponAttachMirror.LogError("ItemStand", $"SetVisualItem Postfix failed | hash={itemHash} | exception={ex}");
                }
            }
        }

        [HarmonyPatch(typeof(VisEquipment), "SetBackEquipped")]
        private static class VisEquipment_SetBackEquipped_Patch
        {
            /// <summary>
            /// rightItem is the back-slot item hash; rightQuality is later handed to the copy's
            /// particle intensity scalers.
            /// </summary>
            private static void Postfix(VisEquipment __instance, int rightItem, int rightQuality)
            {
                try
                {
                    WeaponAttachMirror.RefreshBackMirror(__instance, rightItem, rightQuality);
                }
                catch (Exception ex)
                {
                    WeaponAttachMirror.LogError("Back", $"SetBackEquipped Postfix failed | hash={rightItem} | character={WeaponAttachMirror.GetCharacterName(__instance)} | exception={ex}");
                }
            }
        }

        /// <summary>
        /// Linear scan over Definitions returning the first exact ordinal match. On a miss def is
        /// null and the result is false, so callers must check the result before using def.
        /// </summary>
        private static bool TryGetDef(string prefabName, out Def def)
        {
            for (int i = 0; i < Definitions.Length; i++)
            {
                Def candidate = Definitions[i];
                if (string.Equals(candidate.PrefabName, prefabName, StringComparison.Ordinal))
                {
                    def = candidate;
                    return true;
                }
            }

            def = null;
            return false;
        }

        /// <summary>
        /// Keeps at most one left-hand copy per VisEquipment, matching the current right-hand item
        /// hash.
        /// </summary>
        private static void RefreshMirrorVisual(VisEquipment visEquipment, int rightItemHash)
        {
            if (visEquipment == null)
            {
                return;
            }

            State state = States.GetOrCreateValue(visEquipment);
            // Skips rebuilding when the same nonzero hash is equipped again and the copy still
            // exists. A copy destroyed elsewhere compares equal to null under Unity, so it is
            // rebuilt.
            if (rightItemHash != 0 &&
                state.CurrentRightItemHash == rightItemHash &&
                state.MirrorInstance != null)
            {
                return;
            }

            // Clearing happens before the item is looked up, so any change removes the old copy.
            // For example, going from a listed dagger to an unlisted sword destroys the copy,
            // TryGetDef then fails, and the State stays empty.
            ClearMirrorVisual(visEquipment, state, rightItemHash == 0 ? "RightItemRemoved" : "RightItemChanged");

            if (rightItemHash == 0)
            {
                return;
            }

            // Every early return from here on leaves no copy, because the old one was already
            // cleared.
            if (ObjectDB.instance == null)
            {
                LogWarning("Visual", $"ObjectDB is not available | hash={rightItemHash} | character={GetCharacterName(visEquipment)}");
                return;
            }

            GameObject itemPrefab = ObjectDB.instance.GetItemPrefab(rightItemHash);
            if (itemPrefab == null)
            {
                LogWarning("Visual", $"Item prefab was not found | hash={rightItemHash} | character={GetCharacterName(visEquipment)}");
                return;
            }

            string prefabName = itemPrefab.name;
            if (!TryGetDef(prefabName, out Def def))
            {
                return;
            }

            if (visEquipment.m_leftHand == null)
            {
                LogWarning("Visual", $"Left-hand joint is missing | prefab={prefabName} | character={GetCharacterName(visEquipment)}");
                return;
            }

            // Looks up the mirror child on the prefab by name, so the copy comes from the prefab
            // asset rather than the live right-hand instance.
            Transform expectedMirror = itemPrefab.transform.Find(def.MirrorAttachName);
            if (expectedMirror == null)
            {
                LogWarning("Visual", $"Mirror attach was not found | prefab={prefabName} | expectedChild={def.MirrorAttachName}");
                return;
            }

            GameObject instance;
            try
            {
                // Instantiating only the child copies that subtree without the rest of the weapon;
                // the clone starts with no parent.
                instance = UnityEngine.Object.Instantiate(expectedMirror.gameObject);
            }
            catch (Exception ex)
            {
                LogError("Visual", $"Failed to instantiate mirror visual | prefab={prefabName} | exception={ex}");
                return;
            }

            if (instance == null)
            {
                LogWarning("Visual", $"Instantiate returned null | prefab={prefabName}");
                return;
            }

            instance.name = "WG_WeaponAttachMirror_" + prefabName;
            // Parents without keeping world position, then resets to identity. The copy therefore
            // sits exactly on the left-hand joint, whatever offset the mirror child had inside the
            // prefab.
            instance.transform.SetParent(visEquipment.m_leftHand, false);
            instance.transform.localPosition = Vector3.zero;
            instance.transform.localRotation = Quaternion.identity;
            instance.transform.localScale = Vector3.one;
            // Activates the copy whatever its active state was in the prefab. Colliders are then
            // turned off, and style 0 is used for Setup.
            instance.SetActive(true);
            DisableColliders(instance);
            EnableEquippedEffects(instance);
            SetupEquipmentVisuals(instance, 0);
            DirectionalTrailFix.RegisterVisual(instance, prefabName);

            // The three State fields are written only after every step succeeded. A failure above
            // leaves them as ClearMirrorVisual set them.
            state.MirrorInstance = instance;
            state.CurrentRightItemHash = rightItemHash;
            state.CurrentPrefabName = prefabName;

            int trailCount = instance.GetComponentsInChildren<MeleeWeaponTrail>(true).Length;
            LogInfo("Visual", $"Mirror visual created | prefab={prefabName} | hash={rightItemHash} | character={GetCharacterName(visEquipment)} | trails={trailCount}");
        }

        /// <summary>
        /// Unregisters the copy from DirectionalTrailFix before destroying it. Object.Destroy takes
        /// effect at the end of the frame, but the State fields are cleared now.
        /// </summary>
        private static void ClearMirrorVisual(VisEquipment visEquipment, State state, string reason)
        {
            if (state == null)
            {
                return;
            }

            if (state.MirrorInstance != null)
            {
                string instanceName = state.MirrorInstance.name;
                string prefabName = state.CurrentPrefabName ?? "none";

                DirectionalTrailFix.UnregisterVisual(state.MirrorInstance);
                UnityEngine.Object.Destroy(state.MirrorInstance);
                LogInfo(
                    "Visual",
                    $"Mirror visual destroyed | prefab={prefabName} | instance={instanceName} | reason={reason} | character={GetCharacterName(visEquipment)}");
            }

            // Fields are reset even when there was no copy, so a stale hash can never block a
            // later rebuild.
            state.MirrorInstance = null;
            state.CurrentRightItemHash = 0;
            state.CurrentPrefabName = null;
        }

        /// <summary>
        /// Registers the live right-hand instance with DirectionalTrailFix under its prefab name,
        /// so the real weapon and its left-hand copy both get the trail fix. It does nothing when
        /// the hand was emptied or the instance is missing.
        /// </summary>
        private static void RegisterRightHandTrailFix(VisEquipment visEquipment, int rightItemHash)
        {
            if (visEquipment == null ||
                rightItemHash == 0 ||
                visEquipment.m_rightItemInstance == null ||
                ObjectDB.instance == null)
            {
                return;
            }

            GameObject itemPrefab = ObjectDB.instance.GetItemPrefab(rightItemHash);
            if (itemPrefab == null)
            {
                return;
            }

            DirectionalTrailFix.RegisterVisual(visEquipment.m_rightItemInstance, itemPrefab.name);
        }

        /// <summary>
        /// Includes inactive children, so colliders on objects switched on later are also off.
        /// </summary>
        private static void DisableColliders(GameObject instance)
        {
            Collider[] colliders = instance.GetComponentsInChildren<Collider>(true);
            for (int i = 0; i < colliders.Length; i++)
            {
                Collider collider = colliders[i];
                if (collider != null)
                {
                    collider.enabled = false;
                }
            }

            LogInfo("Visual", $"Mirror colliders disabled | instance={instance.name} | count={colliders.Length}");
        }

        /// <summary>
        /// Only a direct child named "equiped" is switched on; copies without it are left as they
        /// are.
        /// </summary>
        private static void EnableEquippedEffects(GameObject instance)
        {
            Transform equipped = instance.transform.Find("equiped");
            if (equipped == null)
            {
                LogInfo("Visual", $"No equiped child found | instance={instance.name}");
                return;
            }

            equipped.gameObject.SetActive(true);
            LogInfo("Visual", $"Equipped effects enabled | instance={instance.name}");
        }
        /// <summary>
        /// Calls Setup(style) through reflection on every component, active or not, that implements
        /// an interface named IEquipmentVisual. A component whose call throws is logged and
        /// skipped, and the rest are still set up.
        /// </summary>
        private static void SetupEquipmentVisuals(GameObject instance, int style)
        {
            MonoBehaviour[] behaviours = instance.GetComponentsInChildren<MonoBehaviour>(true);
            int configuredCount = 0;

            for (int i = 0; i < behaviours.Length; i++)
            {
                MonoBehaviour behaviour = behaviours[i];
                if (behaviour == null)
                {
                    continue;
                }

                Type behaviourType = behaviour.GetType();
                Type visualInterface = FindEquipmentVisualInterface(behaviourType);
                if (visualInterface == null)
                {
                    continue;
                }

                // The method is looked up on the interface type, so the call dispatches to the
                // component's implementation.
                MethodInfo setup = visualInterface.GetMethod("Setup", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (setup == null)
                {
                    LogWarning("Visual", $"IEquipmentVisual.Setup was not found | component={behaviourType.FullName}");
                    continue;
                }

                try
                {
                    setup.Invoke(behaviour, new object[] { style });
                    configuredCount++;
                }
                catch (Exception ex)
                {
                    LogWarning("Visual", $"IEquipmentVisual.Setup failed | component={behaviourType.FullName} | exception={ex}");
                }
            }

            if (configuredCount > 0)
            {
                LogInfo("Visual", $"Equipment visuals configured | instance={instance.name} | style={style} | count={configuredCount}");
            }
        }

        /// <summary>
        /// Matches on the simple interface name only, whatever its namespace or assembly. Returns
        /// the first match, or null when none is found.
        /// </summary>
        private static Type FindEquipmentVisualInterface(Type componentType)
        {
            Type[] interfaces = componentType.GetInterfaces();
            for (int i = 0; i < interfaces.Length; i++)
            {
                Type candidate = interfaces[i];
                if (candidate.Name == "IEquipmentVisual")
                {
                    return candidate;
                }
            }

            return null;
        }

        /// <summary>
        /// Sets Emit on every MeleeWeaponTrail under the left-hand copy, including inactive ones,
        /// so the copy's trails follow the right weapon's state.
        /// </summary>
        private static void SetMirrorTrails(VisEquipment visEquipment, bool enabled)
        {
            if (visEquipment == null)
            {
                return;
            }

            // TryGetValue instead of GetOrCreateValue, so toggling trails never creates a State
            // for a character without a mirror.
            if (!States.TryGetValue(visEquipment, out State state))
            {
                return;
            }

            if (state.MirrorInstance == null)
            {
                return;
            }

            MeleeWeaponTrail[] trails = state.MirrorInstance.GetComponentsInChildren<MeleeWeaponTrail>(true);
            for (int i = 0; i < trails.Length; i++)
            {
                MeleeWeaponTrail trail = trails[i];
                if (trail != null)
                {
                    trail.Emit = enabled;
                }
            }

            LogInfo("Trail", $"Mirror trails updated | prefab={state.CurrentPrefabName ?? "none"} | enabled={enabled} | count={trails.Length} | character={GetCharacterName(visEquipment)}");
        }
        /// <summary>
        /// Adds the mirror half under the stand's visual item for listed weapons. Nothing is
        /// tracked; the copy goes away only along with its parent object.
        /// </summary>
        private static void RefreshItemStandMirror(ItemStand itemStand, int itemHash, int variant, int quality)
        {
            if (itemStand == null || itemHash == 0 || ObjectDB.instance == null)
            {
                return;
            }

            GameObject prefab = ObjectDB.instance.GetItemPrefab(itemHash);
            if (prefab == null ||
                !TryGetDef(prefab.name, out Def def))
            {
                return;
            }

            // Both attach children are required, because the copy's pose is computed relative to
            // the attach child.
            Transform attach = prefab.transform.Find("attach");
            Transform mirrorAttach = prefab.transform.Find(def.MirrorAttachName);
            if (attach == null || mirrorAttach == null)
            {
                LogWarning("ItemStand", $"Missing attach | prefab={prefab.name}");
                return;
            }

            // Reads the stand's private m_visualItem field through a Harmony field accessor.
            GameObject visualItem = AccessTools.FieldRefAccess<ItemStand, GameObject>("m_visualItem").Invoke(itemStand);
            // The fixed child name is the only guard against adding a second copy when
            // SetVisualItem runs again for the same visual object.
            if (visualItem == null ||
                visualItem.transform.Find("WG_ItemStandMirror") != null)
            {
                return;
            }

            // Uses ItemStand.GetAttachGameObject on the mirror child, so the copy follows the same
            // rule the stand uses to pick its displayed object.
            GameObject mirrorVisualRoot = ItemStand.GetAttachGameObject(mirrorAttach.gameObject);
            if (mirrorVisualRoot == null)
            {
                return;
            }

            GameObject visual = UnityEngine.Object.Instantiate(mirrorVisualRoot, visualItem.transform);
            visual.name = "WG_ItemStandMirror";

            Transform actualAttach = ItemStand.GetAttachGameObject(attach.gameObject).transform;
            Transform source = mirrorVisualRoot.transform;
            // Expresses the mirror root's pose in the attach root's local space, measured inside
            // the prefab. For example, an unrotated, unscaled attach at the origin and a mirror
            // root at (0.2, 0, 0) give a translation of (0.2, 0, 0).
            Matrix4x4 relativeToAttach = actualAttach.worldToLocalMatrix * source.localToWorldMatrix;

            // Column 3 holds the translation part of the relative matrix.
            Vector3 localPosition = relativeToAttach.GetColumn(3);
            // MultiplyVector ignores translation. LookRotation rebuilds the rotation from the
            // mapped forward and up axes and normalizes them, so scale in the matrix does not skew
            // the result.
            Vector3 localForward = relativeToAttach.MultiplyVector(Vector3.forward);
            Vector3 localUp = relativeToAttach.MultiplyVector(Vector3.up);
            Quaternion localRotation = Quaternion.LookRotation(localForward, localUp);

            // Local scale is the ratio of world scales on each axis; for example, a source of 0.5
            // over an attach of 2 gives 0.25. An axis whose attach scale is within 0.00001 of zero
            // falls back to 1 instead of dividing.
            Vector3 attachScale = actualAttach.lossyScale;
            Vector3 sourceScale = source.lossyScale;
            Vector3 localScale = new Vector3(
                Mathf.Abs(attachScale.x) > 0.00001f ? sourceScale.x / attachScale.x : 1f,
                Mathf.Abs(attachScale.y) > 0.00001f ? sourceScale.y / attachScale.y : 1f,
                Mathf.Abs(attachScale.z) > 0.00001f ? sourceScale.z / attachScale.z : 1f);

            visual.transform.localPosition = localPosition;
            visual.transform.localRotation = localRotation;
            visual.transform.localScale = localScale;
            visual.SetActive(true);

            DisableColliders(visual);
            // Stand copies have their trail components disabled outright, so a static display
            // never draws a trail.
            MeleeWeaponTrail[] trails = visual.GetComponentsInChildren<MeleeWeaponTrail>(true);
            for (int i = 0; i < trails.Length; i++)
            {
                if (trails[i] != null)
                {
                    trails[i].enabled = false;
                }
            }

            SetupEquipmentVisuals(visual, variant);

            LogInfo("ItemStand", $"Mirror created | prefab={prefab.name} | quality={quality}");
        }

        /// <summary>
        /// Adds the mirror half under the character's back-slot weapon object. Like the stand copy,
        /// it is untracked and guarded only by its child name.
        /// </summary>
        private static void RefreshBackMirror(VisEquipment visEquipment, int rightItemHash, int quality)
        {
            if (visEquipment == null ||
                rightItemHash == 0 ||
                ObjectDB.instance == null)
            {
                return;
            }

            GameObject prefab = ObjectDB.instance.GetItemPrefab(rightItemHash);
            if (prefab == null ||
                !TryGetDef(prefab.name, out Def def))
            {
                return;
            }

            // Reads the private m_rightBackItemInstance field through a Harmony field accessor.
            GameObject backParent = AccessTools.FieldRefAccess<VisEquipment, GameObject>("m_rightBackItemInstance").Invoke(visEquipment);
            if (backParent == null ||
                backParent.transform.Find("WG_BackMirror") != null)
            {
                return;
            }

            Transform attach = prefab.transform.Find("attach");
            Transform mirrorAttach = prefab.transform.Find(def.MirrorAttachName);
            if (attach == null || mirrorAttach == null)
            {
                LogWarning("Back", $"Missing attach | prefab={prefab.name}");
                return;
            }

            // The back-specific pair is used only when both children exist; otherwise the hand
            // pair is used. For example, a prefab with "attach_back" but no "attach_mirror_back"
            // falls back to "attach" and the mirror attach.
            Transform backAttach = prefab.transform.Find("attach_back");
            Transform backMirrorAttach = prefab.transform.Find("attach_mirror_back");
            Transform actualBackAttach = backAttach != null && backMirrorAttach != null ? backAttach : attach;
            Transform sourceMirrorAttach = backAttach != null && backMirrorAttach != null
                ? backMirrorAttach
                : mirrorAttach;

            // Unlike the stand path, this clones the attach child itself rather than the result of
            // GetAttachGameObject.
            GameObject visual = UnityEngine.Object.Instantiate(sourceMirrorAttach.gameObject, backParent.transform);
            if (visual == null)
            {
                return;
            }

            visual.name = "WG_BackMirror";

            // Same relative pose computation as the stand copy, taken between whichever attach
            // pair was chosen above.
            Matrix4x4 relativeToActualAttach = actualBackAttach.worldToLocalMatrix * sourceMirrorAttach.localToWorldMatrix;

            Vector3 localPosition = relativeToActualAttach.GetColumn(3);
            Vector3 localForward = relativeToActualAttach.MultiplyVector(Vector3.forward);
            Vector3 localUp = relativeToActualAttach.MultiplyVector(Vector3.up);
            Quaternion localRotation = Quaternion.LookRotation(localForward, localUp);

            Vector3 attachScale = actualBackAttach.lossyScale;
            Vector3 sourceScale = sourceMirrorAttach.lossyScale;
            Vector3 localScale = new Vector3(
                Mathf.Abs(attachScale.x) > 0.00001f ? sourceScale.x / attachScale.x : 1f,
                Mathf.Abs(attachScale.y) > 0.00001f ? sourceScale.y / attachScale.y : 1f,
                Mathf.Abs(attachScale.z) > 0.00001f ? sourceScale.z / attachScale.z : 1f);

            visual.transform.localPosition = localPosition;
            visual.transform.localRotation = localRotation;
            visual.transform.localScale = localScale;
            visual.SetActive(true);

            DisableColliders(visual);
            // Both stops emission and disables each trail, so a sheathed copy shows no trail.
            MeleeWeaponTrail[] trails = visual.GetComponentsInChildren<MeleeWeaponTrail>(true);
            for (int i = 0; i < trails.Length; i++)
            {
                if (trails[i] != null)
                {
                    trails[i].Emit = false;
                    trails[i].enabled = false;
                }
            }

            SetupEquipmentVisuals(visual, 0);

            // Passes the back-slot quality to every particle intensity scaler in the copy, after
            // Setup has run with style 0.
            ParticleIntensityScaler[] scalers = visual.GetComponentsInChildren<ParticleIntensityScaler>(true);
            for (int i = 0; i < scalers.Length; i++)
            {
                if (scalers[i] != null)
                {
                    scalers[i].SetQuality(quality);
                }
            }

            LogInfo("Back", $"Mirror created | prefab={prefab.name} | quality={quality} | character={GetCharacterName(visEquipment)}");
        }

        /// <summary>
        /// Returns the name of the top-level object in the hierarchy, used only in log text. A
        /// missing component yields the literal "null".
        /// </summary>
        private static string GetCharacterName(VisEquipment visEquipment)
        {
            if (visEquipment == null)
            {
                return "null";
            }

            Transform root = visEquipment.transform.root;
            return root != null ? root.name : visEquipment.gameObject.name;
        }

        /// <summary>
        /// Messages take the form "[WG:section] message".
        /// </summary>
        private static void LogInfo(string section, string message)
        {
            if (!EnableLogs)
            {
                return;
            }

            LogSource.LogInfo($"[{SystemPrefix}:{section}] {message}");
        }

        private static void LogWarning(string section, string message)
        {
            if (!EnableLogs)
            {
                return;
            }

            LogSource.LogWarning($"[{SystemPrefix}:{section}] {message}");
        }

        private static void LogError(string section, string message)
        {
            if (!EnableLogs)
            {
                return;
            }

            LogSource.LogError($"[{SystemPrefix}:{section}] {message}");
        }

        /// <summary>
        /// One supported weapon: its exact prefab name and the name of its mirror child on the
        /// prefab.
        /// </summary>
        private sealed class Def
        {
            internal readonly string PrefabName;
            internal readonly string MirrorAttachName;

            internal Def(string prefabName, string mirrorAttachName = "attach_mirror")
            {
                PrefabName = prefabName;
                MirrorAttachName = mirrorAttachName;
            }
        }

        /// <summary>
        /// Per-character left-hand mirror bookkeeping. The three fields are set together at the end
        /// of RefreshMirrorVisual and reset together by ClearMirrorVisual.
        /// </summary>
        private sealed class State
        {
            internal GameObject MirrorInstance;
            internal int CurrentRightItemHash;
            internal string CurrentPrefabName;
        }
    }
}
