/*
 * Copies a weapon's extra "attach_*" child objects onto the matching bones of a player's visible
 * model, and lets an item supply its own item-stand pose. A Harmony postfix on
 * VisEquipment.UpdateEquipmentVisuals reads the four hand and back item slots into a State kept
 * for each VisEquipment. It returns early when nothing changed since a complete pass; otherwise
 * Reconcile reuses, moves, destroys or creates Visual copies built from a per-ObjectDB cache of
 * Source children. A transpiler on ItemStand.SetVisualItem routes its prefab lookup through
 * GetStandAttachPrefab. Both caches are reset when ObjectDB.instance changes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using BepInEx.Logging;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;

namespace Warrior_Glory;

[UsedImplicitly]
internal static class WeaponExtraAttachments
{
    private const bool EnableLogs = false;

    private static readonly ManualLogSource Log =
        BepInEx.Logging.Logger.CreateLogSource("WG:WeaponExtraAttachments");

    /// <summary>
    /// The body is empty, so every Report call below produces no output.
    /// </summary>
    private static void Report(string message) { }

    /// <summary>
    /// Pairs a direct child of an item prefab with the bone name taken from the text after the
    /// 7-character "attach_" prefix.
    /// </summary>
    private sealed class Source
    {
        internal Transform Attach = null!;
        internal string Bone = null!;
    }

    /// <summary>
    /// Being a record struct, Slot compares all four fields, Held included, wherever == is used;
    /// SameItem compares only the first three.
    /// </summary>
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    private readonly record struct Slot(int Hash, int Variant, int Quality, bool Held);

    /// <summary>
    /// Objects and OriginalEffects are parallel lists: entry i of OriginalEffects records whether
    /// object i's "equiped" child was active when it was copied. CreateVisual appends to both in
    /// the same iteration to keep them aligned.
    /// </summary>
    private sealed class Visual
    {
        internal Slot Slot;
        internal readonly List<GameObject> Objects = new();
        internal readonly List<bool> OriginalEffects = new();
    }

    /// <summary>
    /// Each four-element array is indexed 0 left hand, 1 right hand, 2 left back, 3 right back, as
    /// filled by the postfix. Next is scratch space for Reconcile and is left all null between
    /// calls.
    /// </summary>
    private sealed class State
    {
        internal ObjectDB Database = null!;
        /// <summary>
        /// True only when the last Reconcile found a prefab for every non-empty slot; while false,
        /// the postfix cannot take its early return.
        /// </summary>
        internal bool Ready;
        internal readonly Slot[] Previous = new Slot[4];
        internal readonly Slot[] Desired = new Slot[4];
        internal readonly Visual?[] Current = new Visual?[4];
        internal readonly Visual?[] Next = new Visual?[4];
        internal readonly Dictionary<string, Transform> Bones = new(StringComparer.Ordinal);
    }

    /// <summary>
    /// State lives as long as its VisEquipment key and is never removed explicitly.
    /// </summary>
    private static readonly ConditionalWeakTable<VisEquipment, State> States = new();
    private static ObjectDB cachedDatabase = null!;
    /// <summary>
    /// Keyed by item hash, and valid only for cachedDatabase; the postfix clears it when
    /// ObjectDB.instance changes.
    /// </summary>
    private static readonly Dictionary<int, Source[]> Cache = new();

    /// <summary>
    /// AccessTools.Method yields null if the method is not found, which the ?.Invoke calls in
    /// Reconcile tolerate.
    /// </summary>
    private static readonly MethodInfo UpdateLod =
        AccessTools.Method(typeof(VisEquipment), "UpdateLodgroup");
    private static readonly MethodInfo RefreshSnow =
        AccessTools.Method(typeof(VisEquipment), "RefreshSnowLevel");

    /// <summary>
    /// Returns false only when the prefab is missing, and that result is not cached, so Reconcile
    /// marks the pass incomplete and a later update retries. Any other item type caches an empty
    /// array, meaning "no extras".
    /// </summary>
    private static bool TryGetSources(int hash, out Source[] sources)
    {
        if (Cache.TryGetValue(hash, out sources))
        {
            return true;
        }

        GameObject? prefab = ObjectDB.instance.GetItemPrefab(hash);
        if (prefab == null)
        {
            return false;
        }

        ItemDrop item = prefab.GetComponent<ItemDrop>();
        // An item without ItemDrop gets "", which matches none of the five types below and so is
        // cached as empty.
        string type = item == null ? "" : item.m_itemData.m_shared.m_itemType.ToString();
        if (type is not ("OneHandedWeapon" or "TwoHandedWeapon" or "TwoHandedWeaponLeft" or "Bow" or "Shield"))
        {
            Cache[hash] = sources = Array.Empty<Source>();
            return true;
        }

        List<Source> result = new();
        // Only direct children are scanned; deeper descendants named "attach_*" are ignored.
        for (int i = 0; i < prefab.transform.childCount; ++i)
        {
            Transform child = prefab.transform.GetChild(i);
            string name = child.name;
            // A name must have text after "attach_" (length over 7), and the five listed names are
            // never copied.
            if (!name.StartsWith("attach_", StringComparison.Ordinal) ||
                name.Length <= 7 ||
                name is "attach_skin" or "attach_back" or "attach_mirror" or "attach_mirror_back" or "attach_stand")
            {
                continue;
            }

            // For example "attach_Spine2" becomes bone "Spine2".
            result.Add(new Source { Attach = child, Bone = name.Substring(7) });
        }

        Cache[hash] = sources = result.ToArray();
        return true;
    }

    private static void SetupVisual(GameObject instance, int variant, int quality)
    {
        foreach (Collider collider in instance.GetComponentsInChildren<Collider>(true))
        {
            collider.enabled = false;
        }

        foreach (ParticleIntensityScaler scaler in instance.GetComponentsInChildren<ParticleIntensityScaler>(true))
        {
            scaler.SetQuality(quality);
        }

        foreach (MonoBehaviour behaviour in instance.GetComponentsInChildren<MonoBehaviour>(true))
        {
            if (behaviour == null)
            {
                continue;
            }

            // The interface is matched by name rather than by type, and Setup is invoked by
            // reflection with the variant. Only the first matching interface per behaviour is
            // used.
            foreach (Type iface in behaviour.GetType().GetInterfaces())
            {
                if (iface.Name != "IEquipmentVisual")
                {
                    continue;
                }

                MethodInfo? setup = iface.GetMethod("Setup");
                setup?.Invoke(behaviour, new object[] { variant });
                break;
            }
        }
    }

    /// <summary>
    /// A held copy always shows its "equiped" child; a copy on the back falls back to the state
    /// recorded at creation.
    /// </summary>
    private static void SetHeld(Visual visual, bool held)
    {
        for (int i = 0; i < visual.Objects.Count; ++i)
        {
            GameObject? instance = visual.Objects[i];
            if (instance == null)
            {
                continue;
            }

            Transform? effect = instance.transform.Find("equiped");
            if (effect != null)
            {
                effect.gameObject.SetActive(held || visual.OriginalEffects[i]);
            }
        }
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so deactivating first hides the copy at once.
    /// </summary>
    private static void DestroyVisual(Visual? visual)
    {
        if (visual == null)
        {
            return;
        }

        foreach (GameObject? instance in visual.Objects)
        {
            if (instance == null)
            {
                continue;
            }

            instance.SetActive(false);
            UnityEngine.Object.Destroy(instance);
        }
    }

    private static Visual CreateVisual(State state, GameObject root, Slot slot, Source[] sources)
    {
        Visual result = new() { Slot = slot };
        try
        {
            foreach (Source source in sources)
            {
                // A cached bone that Unity has destroyed compares equal to null, which sends it
                // back to a fresh search under root.
                if (!state.Bones.TryGetValue(source.Bone, out Transform? bone) ||
                    bone == null)
                {
                    bone = Utils.FindChild(root.transform, source.Bone);
                    if (bone == null)
                    {
                        Report($"Missing joint {source.Bone} | hash={slot.Hash}");
                        // A missing bone skips only this source; the other copies are still
                        // created.
                        continue;
                    }

                    state.Bones[source.Bone] = bone;
                }

                GameObject instance = UnityEngine.Object.Instantiate(source.Attach.gameObject);
                result.Objects.Add(instance);
                // Parented keeping world position, then zeroed locally, so the copy sits exactly
                // at the bone's origin.
                instance.transform.SetParent(bone, true);
                Transform? originalEffect = instance.transform.Find("equiped");
                // Recorded before SetActive and SetupVisual can change the "equiped" child.
                result.OriginalEffects.Add(originalEffect != null && originalEffect.gameObject.activeSelf);
                instance.name = "WG_Extra_" + source.Attach.name;
                instance.transform.localPosition = Vector3.zero;
                instance.transform.localRotation = Quaternion.identity;
                instance.SetActive(true);
                SetupVisual(instance, slot.Variant, slot.Quality);
            }

            SetHeld(result, slot.Held);
            return result;
        }
        catch
        {
            // A partly built Visual is destroyed before rethrowing; Reconcile catches the error
            // and leaves the slot empty.
            DestroyVisual(result);
            throw;
        }
    }

    /// <summary>
    /// Held is left out so a copy can be reused when an item moves between hand and back slots.
    /// </summary>
    private static bool SameItem(Slot a, Slot b) =>
        a.Hash == b.Hash && a.Variant == b.Variant && a.Quality == b.Quality;

    /// <summary>
    /// Runs in passes: same-slot reuse, cross-slot reuse, destruction of leftovers, then Held
    /// updates and creation. Because every unmatched Visual is destroyed before creation, each copy
    /// is owned by exactly one slot afterwards.
    /// </summary>
    private static void Reconcile(VisEquipment equipment, GameObject root, State state)
    {
        bool changed = false;
        bool complete = true;
        Array.Clear(state.Next, 0, 4);

        // Exact visual reuse is tried first. A reused family still receives
        // the current Held flag, making repeated exchanges a flag-only update.
        for (int slotIndex = 0; slotIndex < 4; ++slotIndex)
        {
            Slot slot = state.Desired[slotIndex];
            if (slot.Hash == 0) continue;

            Visual? previous = state.Current[slotIndex];
            if (previous != null && SameItem(previous.Slot, slot))
            {
                state.Next[slotIndex] = previous;
                state.Current[slotIndex] = null;
            }
        }

        // A two-handed item may legitimately move between left/right hands.
        // Reuse the already-loaded family instead of recreating it in a new
        // slot. Its Held boolean is then corrected in the assignment pass.
        for (int slotIndex = 0; slotIndex < 4; ++slotIndex)
        {
            Slot slot = state.Desired[slotIndex];
            if (slot.Hash == 0 || state.Next[slotIndex] != null) continue;

            for (int sourceIndex = 0; sourceIndex < 4; ++sourceIndex)
            {
                Visual? previous = state.Current[sourceIndex];
                if (previous != null && SameItem(previous.Slot, slot))
                {
                    state.Next[slotIndex] = previous;
                    state.Current[sourceIndex] = null;
                    break;
                }
            }
        }

        // Anything still in Current matched no desired slot. Its objects are destroyed and Next
        // becomes the new Current, which leaves Next all null again.
        for (int i = 0; i < 4; ++i)
        {
            if (state.Current[i] != null)
            {
                DestroyVisual(state.Current[i]);
                changed = true;
            }

            state.Current[i] = state.Next[i];
            state.Next[i] = null;
        }

        for (int slotIndex = 0; slotIndex < 4; ++slotIndex)
        {
            Slot slot = state.Desired[slotIndex];
            if (slot.Hash == 0)
            {
                continue;
            }

            Visual? current = state.Current[slotIndex];
            if (current != null)
            {
                // A flag-only change calls SetHeld but does not set changed, so the LOD and snow
                // refresh is skipped.
                if (current.Slot.Held != slot.Held)
                {
                    SetHeld(current, slot.Held);
                }

                current.Slot = slot;
                continue;
            }

            if (!TryGetSources(slot.Hash, out Source[] sources))
            {
                // A missing prefab makes the pass incomplete; an item with no extras (empty array)
                // still counts as complete.
                complete = false;
                continue;
            }

            if (sources.Length == 0)
            {
                continue;
            }

            try
            {
                // If creation throws, the slot stays empty and complete is unaffected. Previous
                // then matches Desired, so no retry happens until the slots change or another pass
                // is incomplete.
                state.Current[slotIndex] = CreateVisual(state, root, slot, sources);
                changed = true;
            }
            catch (Exception error)
            {
                Report(error.ToString());
            }
        }

        // Previous and Ready together drive the early return in the postfix.
        Array.Copy(state.Desired, state.Previous, 4);
        state.Ready = complete;

        // The two private VisEquipment methods run only when copies were added or destroyed.
        if (changed)
        {
            UpdateLod?.Invoke(equipment, null);
            RefreshSnow?.Invoke(equipment, null);
        }
    }

    /// <summary>
    /// Returns the item's own attach_stand child when its "attachobj" child is active, or when it
    /// has no "attachobj" and is itself active. Every other case, including a null item, falls back
    /// to ItemStand.GetAttachPrefab.
    /// </summary>
    private static GameObject? GetStandAttachPrefab(GameObject? item)
    {
        if (item != null)
        {
            Transform? stand = item.transform.Find("attach_stand");
            if (stand != null)
            {
                Transform? standAttachment = stand.Find("attachobj");
                if (standAttachment != null && standAttachment.gameObject.activeSelf)
                {
                    return stand.gameObject;
                }

                if (standAttachment == null && stand.gameObject.activeSelf)
                {
                    return stand.gameObject;
                }

                Report("Invalid attach_stand setup | prefab=" + item.name);
            }
        }

        return ItemStand.GetAttachPrefab(item);
    }

    [UsedImplicitly]
    [HarmonyPatch(typeof(ItemStand), "SetVisualItem")]
    private static class ItemStandVisualPatch
    {
        [UsedImplicitly]
        private static System.Collections.Generic.IEnumerable<CodeInstruction> Transpiler(
            System.Collections.Generic.IEnumerable<CodeInstruction> instructions)
        {
            MethodInfo? original = AccessTools.Method(
                typeof(ItemStand),
                nameof(ItemStand.GetAttachPrefab),
                new[] { typeof(GameObject) });
            MethodInfo? replacement = AccessTools.Method(
                typeof(WeaponExtraAttachments),
                nameof(GetStandAttachPrefab));
            // Call sites are counted first so the rewrite happens only when exactly one exists.
            // Otherwise the method is returned unchanged with a warning.
            List<CodeInstruction> code = new(instructions);
            int matches = 0;
            foreach (CodeInstruction instruction in code)
            {
                if (instruction.opcode == OpCodes.Call && Equals(instruction.operand, original))
                {
                    ++matches;
                }
            }

            if (original == null || replacement == null || matches != 1)
            {
                Log.LogWarning("ItemStand source selection changed; attach_stand support skipped.");
                return code;
            }

            foreach (CodeInstruction instruction in code)
            {
                if (instruction.opcode == OpCodes.Call && Equals(instruction.operand, original))
                {
                    // GetAttachPrefab is called statically with a GameObject and returns one, like
                    // the replacement, so swapping the operand keeps the stack unchanged.
                    instruction.operand = replacement;
                }
            }

            return code;
        }
    }

    [HarmonyPatch(typeof(VisEquipment), "UpdateEquipmentVisuals")]
    [UsedImplicitly]
    private static class UpdateEquipmentVisualsPatch
    {
        /// <summary>
        /// Harmony fills the triple-underscore parameters from the private VisEquipment fields of
        /// the same names.
        /// </summary>
        [UsedImplicitly]
        private static void Postfix(
            VisEquipment __instance,
            bool ___m_isPlayer,
            bool ___m_isArmorStand,
            GameObject ___m_visual,
            int ___m_currentLeftItemHash,
            int ___m_currentRightItemHash,
            int ___m_currentLeftBackItemHash,
            int ___m_currentRightBackItemHash,
            int ___m_currentLeftItemVariant,
            int ___m_currentLeftBackItemVariant,
            int ___m_currentLeftItemQuality,
            int ___m_currentRightItemQuality,
            int ___m_currentLeftBackItemQuality,
            int ___m_currentRightBackItemQuality)
        {
            // Only player models that are not armor stands and have a visual root get extras.
            if (!___m_isPlayer || ___m_isArmorStand || ___m_visual == null || ObjectDB.instance == null)
            {
                return;
            }

            try
            {
                ObjectDB database = ObjectDB.instance;
                if (cachedDatabase != database)
                {
                    Cache.Clear();
                    cachedDatabase = database;
                }

                State state = States.GetOrCreateValue(__instance);
                // A new State has a null Database, so this branch also runs on first use, when
                // there is nothing to destroy. Cached bones are cleared because they belong to the
                // old model.
                if (state.Database != database)
                {
                    foreach (Visual? visual in state.Current)
                    {
                        DestroyVisual(visual);
                    }

                    Array.Clear(state.Current, 0, 4);
                    state.Bones.Clear();
                    state.Database = database;
                    state.Ready = false;
                }

                // Slot order intentionally matches the vanilla item attachments.
                state.Desired[0] = new Slot(
                    ___m_currentLeftItemHash,
                    ___m_currentLeftItemVariant,
                    ___m_currentLeftItemQuality,
                    true);
                // The right-hand and right-back slots always use variant 0.
                state.Desired[1] = new Slot(
                    ___m_currentRightItemHash,
                    0,
                    ___m_currentRightItemQuality,
                    true);
                state.Desired[2] = new Slot(
                    ___m_currentLeftBackItemHash,
                    ___m_currentLeftBackItemVariant,
                    ___m_currentLeftBackItemQuality,
                    false);
                state.Desired[3] = new Slot(
                    ___m_currentRightBackItemHash,
                    0,
                    ___m_currentRightBackItemQuality,
                    false);

                // Skips the work only after a complete pass with all four slots unchanged, Held
                // included.
                if (state.Ready &&
                    state.Previous[0] == state.Desired[0] &&
                    state.Previous[1] == state.Desired[1] &&
                    state.Previous[2] == state.Desired[2] &&
                    state.Previous[3] == state.Desired[3])
                {
                    return;
                }

                Reconcile(__instance, ___m_visual, state);
            }
            catch (Exception error)
            {
                Report(error.ToString());
            }
        }
    }
}
