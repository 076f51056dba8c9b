/*
 * Adds extra stats to named gear and status effects, and applies them through Harmony patches on
 * the game's own methods. ExtraStatsConfig is the single table: lookup helpers scan it by equipped
 * item prefab name or by normalized status-effect name, and sum the matching entries per stat
 * type. Food-value, tooltip, wet-blocking and block-attack patches call those helpers on demand.
 * Attack speed keeps per-humanoid state: StartAttack sets a multiplier, fixed-update and
 * freeze-frame patches reapply it, and stop, stagger and death patches clear it. Skill-level
 * bonuses are patched in only when Initialize is called with the asset bundle that holds the
 * configured status effects.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Text;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

/// <summary>
/// Holds the stat table, the lookup helpers and every patch class. The nested classes carry
/// [HarmonyPatch] attributes, while the skill-level patches are attached by hand in Initialize.
/// </summary>
public static class ExtraStats
{
    // Toggle detailed logs for this file
    public static bool DEBUG = false;

    /// <summary>
    /// These helper bodies are empty, so each LogInfo, LogError and DLog* call in this class
    /// discards its message, including the exception text passed from catch blocks.
    /// </summary>
    private static void LogInfo(string msg) { /* no-op normally */ }
    private static void LogError(string msg) { /* silent */ }

    // Per-file debug helpers
    private static void DLogAttackSpeed(string msg) { /* no-op normally */ }
    private static void DLogWet(string msg) { /* no-op normally */ }
    private static void DLogTooltip(string msg) { /* no-op normally */ }
    private static void DLogFood(string msg) { /* no-op normally */ }

    private static class DevLog {
        public const bool Enabled = false;
        public const bool AttackSpeed = false;
        public const bool WetImmune   = false;
        public const bool Tooltips    = false;
        public const bool FoodStats = false;
        public const bool BlockReturn = false;
        public const bool SkillLevelBonus = false;
    }

    /// <summary>
    /// Selects how an entry is matched. ItemDrop entries are compared with an equipped item's
    /// m_dropPrefab name. StatusEffect entries are compared with an active effect's name after
    /// Utils.GetPrefabName.
    /// </summary>
    public enum ExtraSourceType { ItemDrop, StatusEffect }

    /// <summary>
    /// Health, Stamina and Eitr feed the food totals. AttackSpeed is a percent, WetImmune is a flag
    /// that ignores Value, the three Block*Return types pay out after a successful block, and
    /// SkillLevelBonus is read only by Initialize.
    /// </summary>
    public enum ExtraStatType { Health, Stamina, Eitr, AttackSpeed, WetImmune, BlockStaminaReturn, BlockHealthReturn, BlockEitrReturn, SkillLevelBonus }

    /// <summary>
    /// One configured bonus. Several entries may share a PrefabName, and the lookups add them
    /// together per stat type.
    /// </summary>
    public class ExtraStatEntry
    {
        public string PrefabName;
        public ExtraStatType StatType;
        public float Value;
        /// <summary>
        /// When set, tooltips show this attack-speed percent in place of Value, while gameplay
        /// still uses Value.
        /// </summary>
        public float? DisplayValue;
        public ExtraSourceType SourceType;
        /// <summary>
        /// Initialize uses this name when it is non-null and falls back to Skill otherwise, so the
        /// string constructor wins over the enum one.
        /// </summary>
        public string CustomSkillName;
        public Skills.SkillType Skill;
        /// <summary>
        /// Chains to the four-argument constructor first, then stores the skill name, so
        /// DisplayValue stays null.
        /// </summary>
        public ExtraStatEntry(string prefab, ExtraStatType stat, string skill, float value, ExtraSourceType source) : this(prefab, stat, value, source) { CustomSkillName = skill; }
        /// <summary>
        /// Same chaining as above, but it stores an enum skill and leaves CustomSkillName null.
        /// </summary>
        public ExtraStatEntry(string prefab, ExtraStatType stat, Skills.SkillType skill, float value, ExtraSourceType source) : this(prefab, stat, value, source) { Skill = skill; }
        public ExtraStatEntry(string prefab, ExtraStatType stat, float value, ExtraSourceType source)
        {
            PrefabName = prefab;
            StatType = stat;
            Value = value;
            DisplayValue = null;
            SourceType = source;
        }

        /// <summary>
        /// The only constructor that sets DisplayValue. It leaves Skill at its default and
        /// CustomSkillName null.
        /// </summary>
        public ExtraStatEntry(string prefab, ExtraStatType stat, float value, float? displayValue, ExtraSourceType source)
        {
            PrefabName = prefab;
            StatType = stat;
            Value = value;
            DisplayValue = displayValue;
            SourceType = source;
        }
    }

    // Make PrefabName carry the *unique* asset name of your StatusEffect/ItemDrop
    public static readonly List<ExtraStatEntry> ExtraStatsConfig = new List<ExtraStatEntry>()
    {
        // Juggernaut: 5 stamina returned on successful block
        new ExtraStatEntry("ArmorBlackJuggernautCape_DO", ExtraStatType.BlockStaminaReturn, 5f, ExtraSourceType.ItemDrop),
        // Cape of the Warlord: 3 HP on successful block
        new ExtraStatEntry("ArmorCharredWarlordCape_DO", ExtraStatType.BlockHealthReturn, 3f, ExtraSourceType.ItemDrop),
        //Cape of the Warlord: 30 Max HP
        new ExtraStatEntry("ArmorCharredWarlordCape_DO", ExtraStatType.Health, 30f, ExtraSourceType.ItemDrop),
        //Legionary Belt: 15 extra Max STamina
        new ExtraStatEntry("ArmorLegionaryBelt_DO", ExtraStatType.Stamina, 15f, ExtraSourceType.ItemDrop),
        //Captain Cape: 15 extra Max Stamina
        new ExtraStatEntry("ArmorCaptainCape_DO", ExtraStatType.Stamina, 15f, ExtraSourceType.ItemDrop),
        //Night Cape: 20 extra max stamina
        new ExtraStatEntry("ArmorNocturneBladeCape_DO", ExtraStatType.Stamina, 20f, ExtraSourceType.ItemDrop),
        // Legionary Armor: +2 to Throwing skill
        new ExtraStatEntry("SE_LegionaryArmor_DO", ExtraStatType.SkillLevelBonus, "Throwing", 2f, ExtraSourceType.StatusEffect),
        // Silent Thorn Armor: +2 to Throwing skill
        new ExtraStatEntry("SE_SilentThornArmor_DO", ExtraStatType.SkillLevelBonus, "Throwing", 2f, ExtraSourceType.StatusEffect),
        // Nocturne Blade Armor: +10 to Throwing skill
        new ExtraStatEntry("SE_NocturneBladeArmor_DO", ExtraStatType.SkillLevelBonus, "Throwing", 10f, ExtraSourceType.StatusEffect)
    };
    /// <summary>Sum all food-stat bonuses for a given item prefab (non-percent).</summary>
    private static void GetItemDropBonusesForPrefab(
        string prefabName,
        out float extraHp,
        out float extraStamina,
        out float extraEitr,
        out float extraAttackSpeedPercent,
        out float displayAttackSpeedPercent,
        out bool wetImmune)
    {
        // Every out value is assigned before the early return, so callers get zeros and false for
        // an empty name or a prefab with no entries.
        extraHp = 0f;
        extraStamina = 0f;
        extraEitr = 0f;
        extraAttackSpeedPercent = 0f;
        displayAttackSpeedPercent = 0f;
        wetImmune = false;

        // A null or empty prefab name matches nothing.
        if (string.IsNullOrEmpty(prefabName))
            return;

        // This is a linear scan with no early exit, so repeated entries add up. Two Stamina
        // entries of 15 and 20 on one prefab would give 35.
        for (int i = 0; i < ExtraStatsConfig.Count; i++)
        {
            var e = ExtraStatsConfig[i];
            if (e.SourceType != ExtraSourceType.ItemDrop)
                continue;

            // Case-insensitive compare to avoid subtle name issues
            if (!string.Equals(prefabName, e.PrefabName, StringComparison.OrdinalIgnoreCase))
                continue;

            // Block-return and SkillLevelBonus types have no case here, so those entries add
            // nothing to these outputs.
            switch (e.StatType)
            {
                case ExtraStatType.Health:
                    extraHp += e.Value;
                    break;
                case ExtraStatType.Stamina:
                    extraStamina += e.Value;
                    break;
                case ExtraStatType.Eitr:
                    extraEitr += e.Value;
                    break;
                case ExtraStatType.AttackSpeed:
                    extraAttackSpeedPercent += e.Value;
                    // For example, Value 10 with DisplayValue 15 gives a gameplay percent of 10
                    // and a tooltip percent of 15. With no DisplayValue, both are 10.
                    displayAttackSpeedPercent += e.DisplayValue ?? e.Value;
                    break;
                case ExtraStatType.WetImmune:
                    // A single WetImmune entry is enough, and its Value is never read.
                    wetImmune = true;
                    break;
            }
        }
    }

    /// <summary>
    /// Convenience overload for callers that don't need the display percent. It forwards to the
    /// full version and drops that value.
    /// </summary>
    private static void GetItemDropBonusesForPrefab(
        string prefabName,
        out float extraHp,
        out float extraStamina,
        out float extraEitr,
        out float extraAttackSpeedPercent,
        out bool wetImmune)
    {
        float displayAttackSpeedPercent;
        GetItemDropBonusesForPrefab(prefabName, out extraHp, out extraStamina, out extraEitr, out extraAttackSpeedPercent, out displayAttackSpeedPercent, out wetImmune);
    }

    /// <summary>Sum all food-stat bonuses for a given StatusEffect name (as SE asset name).</summary>
    private static void GetStatusEffectBonuses(
        string seRawName,
        out float extraHp,
        out float extraStamina,
        out float extraEitr,
        out float extraAttackSpeedPercent,
        out float displayAttackSpeedPercent,
        out bool wetImmune)
    {
        // Same zeroing rule as the item lookup: all outputs are defined even when the name is
        // empty or nothing matches.
        extraHp = 0f;
        extraStamina = 0f;
        extraEitr = 0f;
        extraAttackSpeedPercent = 0f;
        displayAttackSpeedPercent = 0f;
        wetImmune = false;

        if (string.IsNullOrEmpty(seRawName))
            return;

        // Normalize to "SE_XYZ_DO" in case of suffixes / instance markers
        string cleanSeName = Utils.GetPrefabName(seRawName);

        // Only StatusEffect entries are considered, and they are compared case-insensitively
        // against the normalized name, not the raw instance name.
        for (int i = 0; i < ExtraStatsConfig.Count; i++)
        {
            var e = ExtraStatsConfig[i];
            if (e.SourceType != ExtraSourceType.StatusEffect)
                continue;

            if (!string.Equals(cleanSeName, e.PrefabName, StringComparison.OrdinalIgnoreCase))
                continue;

            // Same accumulation as the item lookup. Entries that fall outside these cases add
            // nothing.
            switch (e.StatType)
            {
                case ExtraStatType.Health:
                    extraHp += e.Value;
                    break;
                case ExtraStatType.Stamina:
                    extraStamina += e.Value;
                    break;
                case ExtraStatType.Eitr:
                    extraEitr += e.Value;
                    break;
                case ExtraStatType.AttackSpeed:
                    extraAttackSpeedPercent += e.Value;
                    displayAttackSpeedPercent += e.DisplayValue ?? e.Value;
                    break;
                case ExtraStatType.WetImmune:
                    wetImmune = true;
                    break;
            }
        }
    }

    /// <summary>
    /// Overload that drops the display percent, for gameplay checks that only need the real values.
    /// </summary>
    private static void GetStatusEffectBonuses(
        string seRawName,
        out float extraHp,
        out float extraStamina,
        out float extraEitr,
        out float extraAttackSpeedPercent,
        out bool wetImmune)
    {
        float displayAttackSpeedPercent;
        GetStatusEffectBonuses(seRawName, out extraHp, out extraStamina, out extraEitr, out extraAttackSpeedPercent, out displayAttackSpeedPercent, out wetImmune);
    }

    // ---- Tooltip formatting ----

    private static string BuildExtraStatsTooltipBlock(
        float extraHp,
        float extraStamina,
        float extraEitr,
        float displayAttackSpeedPercent,
        bool wetImmune)
    {
        // Returns an empty string when there is nothing to show. Both tooltip patches also test
        // this same set of conditions themselves.
        if (extraHp == 0f && extraStamina == 0f && extraEitr == 0f && displayAttackSpeedPercent == 0f && !wetImmune)
            return string.Empty;

        var sb = new StringBuilder();

        // Use localization where available, fallback to raw keys
        string healthKey = "$health_DO";
        // Each key is replaced by its localized text only when a Localization instance exists.
        // Otherwise the raw key text appears in the tooltip.
        string staminaKey = "$stamina_DO";
        string eitrKey = "$eitr_DO";
        string attackSpeedKey = "$attackspeed_DO";
        string wetImmuneKey = "$immune_DO";
        string wetKey = "$wet_DO";

        if (Localization.instance != null)
        {
            healthKey = Localization.instance.Localize(healthKey);
            staminaKey = Localization.instance.Localize(staminaKey);
            eitrKey = Localization.instance.Localize(eitrKey);
            attackSpeedKey = Localization.instance.Localize(attackSpeedKey);
            wetImmuneKey = Localization.instance.Localize(wetImmuneKey);
            wetKey = Localization.instance.Localize(wetKey);
        }

        // Each stat line starts with "\n", so callers can insert the block straight after existing
        // text.
        if (extraHp != 0f)
        {
            // Negative numbers already print their own "-", so only non-negative values get "+".
            // F0 rounds, so 15.6 prints as "+16".
            string sign = extraHp >= 0f ? "+" : "";
            sb.Append($"\n{healthKey}: <color=#f27979>{sign}{extraHp:F0}</color>");
        }

        if (extraStamina != 0f)
        {
            string sign = extraStamina >= 0f ? "+" : "";
            sb.Append($"\n{staminaKey}: <color=#ffff80>{sign}{extraStamina:F0}</color>");
        }

        if (extraEitr != 0f)
        {
            string sign = extraEitr >= 0f ? "+" : "";
            sb.Append($"\n{eitrKey}: <color=#8686ee>{sign}{extraEitr:F0}</color>");
        }

        if (displayAttackSpeedPercent != 0f)
        {
            // The sign is taken from the rounded value. For example, 7.4 shows "+7%", and -0.3
            // rounds to 0 and shows "+0%".
            int percent = Mathf.RoundToInt(displayAttackSpeedPercent);
            string sign = percent >= 0 ? "+" : "";
            sb.Append($"\n{attackSpeedKey}: <color=orange>{sign}{percent}%</color>");
        }

        if (wetImmune)
        {
            // Shows the localized immune label with the localized wet name as its value.
            sb.Append($"\n{wetImmuneKey}: <color=orange>{wetKey}</color>");
        }

        return sb.ToString();
    }

    // ---- WetImmune check (ItemDrop + SE) ----

    private static bool HasWetImmune(Character c)
    {
        // A null character is never immune.
        if (c == null)
            return false;

        // Any exception during the scan is swallowed and the method reports not immune.
        try
        {
            // A) ItemDrop-based WetImmune from equipped gear
            if (c is Player p)
            {
                // Gear is checked only for players. Other characters can be immune only through
                // status effects.
                var inv = p.GetInventory();
                if (inv != null)
                {
                    var equipped = inv.GetEquippedItems();
                    for (int i = 0; i < equipped.Count; i++)
                    {
                        var item = equipped[i];
                        if (item == null || item.m_dropPrefab == null)
                            continue;

                        var prefabName = item.m_dropPrefab.name;

                        float _hp;
                        float _stam;
                        float _eitr;
                        float _ap;
                        bool itemWetImmune;

                        GetItemDropBonusesForPrefab(
                            prefabName,
                            out _hp,
                            out _stam,
                            out _eitr,
                            out _ap,
                            out itemWetImmune);

                        // The first matching item ends the search, and the status-effect scan is
                        // skipped.
                        if (itemWetImmune)
                        {
                            DLogWet($"WetImmune from ItemDrop: {prefabName}");
                            return true;
                        }
                    }
                }
            }

            // B) SE-based WetImmune from status effects
            var seman = c.m_seman;
            // Status effects are checked for any Character, player or not.
            if (seman != null && seman.m_statusEffects != null)
            {
                var effects = seman.m_statusEffects;
                for (int i = 0; i < effects.Count; i++)
                {
                    var se = effects[i];
                    if (se == null)
                        continue;

                    var rawName = se.name;

                    float _hp;
                    float _stam;
                    float _eitr;
                    float _ap;
                    bool seWetImm;

                    GetStatusEffectBonuses(
                        rawName,
                        out _hp,
                        out _stam,
                        out _eitr,
                        out _ap,
                        out seWetImm);

                    // Returns on the first immune effect. The cleaned name is recomputed only for
                    // the log message.
                    if (seWetImm)
                    {
                        string cleanAfterBonuses = Utils.GetPrefabName(rawName);
                        DLogWet($"WetImmune from StatusEffect: {rawName} (clean={cleanAfterBonuses})");
                        return true;
                    }
                }
            }
        }
        catch (Exception e)
        {
            LogError("Exception in HasWetImmune: " + e);
        }

        return false;
    }

    // Cache FieldRef once to avoid repeated reflections
    private static AccessTools.FieldRef<Character, ZSyncAnimation> _zanimRef;
    /// <summary>
    /// Field accessor for the character's Animator. ApplyAnimSpeed reads it to see whether the game
    /// has changed the speed since the last write.
    /// </summary>
    private static AccessTools.FieldRef<Character, Animator> _animatorRef;
    /// <summary>
    /// Guards the one-time creation of both field accessors. It is set before they are created.
    /// </summary>
    private static bool _attackInit;

    #region Per-Humanoid State + UpdateAttack dt-scaling
    
    // Per-creature attack-speed state (replaces static globals)
    // Uses ConditionalWeakTable so we don't leak when Humanoid are unloaded
    private static readonly ConditionalWeakTable<Humanoid, HumanoidState> _attackState =
        new ConditionalWeakTable<Humanoid, HumanoidState>();

    /// <summary>
    /// Per-humanoid attack-speed state, created lazily by GetAttackState and shared by all
    /// attack-speed patches.
    /// </summary>
    private sealed class HumanoidState
    {
        /// <summary>
        /// The animation speed multiplier to hold while attacking. It is meaningful only while
        /// HasDesiredSpeed is true.
        /// </summary>
        public float DesiredSpeed = 1f;
        public bool HasDesiredSpeed;

        /// <summary>
        /// The last value written through ZSyncAnimation.SetSpeed. It starts at 1, so a first
        /// request for speed 1 is skipped as already applied.
        /// </summary>
        public float LastAppliedSpeed = 1f;
        /// <summary>
        /// InAttack() as seen on the previous fixed update. It is used to detect the attack-to-idle
        /// transition once.
        /// </summary>
        public bool WasInAttack;

        // Counts nested/duplicate StartAttack calls that did NOT get cancelled.
        public int ActiveAttackDepth;

        // The ONLY thing we should scale in UpdateAttack dt (prevents "fast then normal").
        public float ActiveAttackMul = 1f;
    }

    /// <summary>
    /// Every patch calls this before using the field accessors, because the order in which the
    /// patches first run is not fixed.
    /// </summary>
    private static void EnsureAttackInit()
    {
        if (_attackInit) return;
        _attackInit = true;
        _zanimRef = AccessTools.FieldRefAccess<Character, ZSyncAnimation>("m_zanim");
        _animatorRef = AccessTools.FieldRefAccess<Character, Animator>("m_animator");
    }

    private static HumanoidState GetAttackState(Humanoid h)
    {
        // Creates the state on first use for each humanoid. The table holds its keys weakly, so
        // the state goes away with the humanoid.
        return _attackState.GetValue(h, _ => new HumanoidState());
    }

    /// <summary>
    /// Writes a speed to the humanoid's ZSyncAnimation, but skips repeats. Any failure or missing
    /// component leaves the speed unchanged.
    /// </summary>
    private static void ApplyAnimSpeed(Humanoid h, HumanoidState state, float speed)
    {
        ZSyncAnimation anim = null;
        try { anim = _zanimRef(h); }
        catch (Exception) { return; }

        if (anim == null)
            return;

        // Avoid hammering the animator every frame. A bonus speed that the game has reset since
        // (e.g. when a hit-stop ends) is applied again, while a running hit-stop is left to finish.
        Animator animator = _animatorRef(h);
        // The write is skipped only when the speed equals the last one applied and one of these
        // holds: no bonus is wanted, no animator exists, the animator already runs at that speed,
        // or a pause timer is running. For example, last applied 1.25, request 1.25, animator at
        // 1.0 and no pause gives a rewrite.
        if (Mathf.Approximately(state.LastAppliedSpeed, speed)
            && (!state.HasDesiredSpeed || animator == null || Mathf.Approximately(animator.speed, speed) || h.GetComponentInChildren<CharacterAnimEvent>()?.GetPauseTimer() > 0f))
            return;

        // LastAppliedSpeed is updated only after a real write, so a skipped or failed write is
        // retried on the next call.
        anim.SetSpeed(speed);
        state.LastAppliedSpeed = speed;
    }

    /// <summary>
    /// Reset state and reset anim speed for the given Humanoid.
    /// Used by Character.RPC_Stagger / Character.OnDeath / Attack.Stop patches
    /// so attack-speed does not linger.
    /// </summary>
    private static void ResetForHumanoid(Humanoid h)
    {
        // Null-safe entry point for the stop, stagger and death patches.
        if (h == null)
            return;

        EnsureAttackInit();
        var state = GetAttackState(h);

        // The speed is reset before the flags are cleared. While HasDesiredSpeed is still true,
        // ApplyAnimSpeed also rewrites 1 when the last value was 1 but the animator has drifted
        // from it.
        ApplyAnimSpeed(h, state, 1f);

        state.HasDesiredSpeed = false;
        // Clears the requested bonus so the fixed-update patch no longer reapplies it.
        state.DesiredSpeed    = 1f;
        state.WasInAttack     = false;

        // Reset attack-speed dt scaling as well
        state.ActiveAttackDepth = 0;
        // With depth 0, the UpdateAttack prefix stops scaling dt until the next successful
        // StartAttack.
        state.ActiveAttackMul   = 1f;
    }


    /// <summary>
    /// Apply the attack-speed multiplier when an attack successfully starts.
    /// </summary>
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.StartAttack), new[] { typeof(Character), typeof(bool) })]
    public static class Humanoid_StartAttack_AttackSpeedPatch
    {
        // Runs after the original, so __result shows whether an attack actually began.
        [HarmonyPostfix]
        private static void Postfix(Humanoid __instance, Character target, bool secondaryAttack, ref bool __result)
        {
            EnsureAttackInit();

            // A refused attack leaves the existing state untouched.
            if (!__result)
                return;

            var state = GetAttackState(__instance);

            // Same stacking math as before, just per-creature
            float total = ComputeTotalAttackSpeedPercentForHumanoid(__instance);
            // No bonus means normal speed. The depth is cleared, so dt scaling from an earlier
            // attack does not carry over.
            if (total == 0f)
            {
                state.DesiredSpeed = 1f;
                state.HasDesiredSpeed = false;
                ApplyAnimSpeed(__instance, state, 1f);
                // This invocation did NOT become an active attack
                state.ActiveAttackDepth = 0;
                state.ActiveAttackMul = 1f;
                return;
            }

            // The percent becomes a multiplier: 25 gives 1.25, -50 gives 0.5, and -100 or lower
            // gives 0 or less, which the next check rejects.
            float mul = 1f + total / 100f;
            // A zero, negative, NaN or infinite multiplier is treated like no bonus, so neither
            // the animator nor dt can be stopped or reversed.
            if (mul <= 0f || float.IsNaN(mul) || float.IsInfinity(mul))
            {
                state.DesiredSpeed = 1f;
                state.HasDesiredSpeed = false;
                ApplyAnimSpeed(__instance, state, 1f);
                state.ActiveAttackDepth = 0;
                state.ActiveAttackMul = 1f;
                return;
            }

            // The multiplier is stored before it is applied, so the fixed-update and freeze-frame
            // patches can restore it later.
            state.DesiredSpeed = mul;
            state.HasDesiredSpeed = true;
            ApplyAnimSpeed(__instance, state, mul);

            // --- dt-scaling: increment depth and cache mul only at the actual start ---
            state.ActiveAttackDepth++;
            // Stores the multiplier that the UpdateAttack prefix applies to dt for the rest of
            // this attack.
            state.ActiveAttackMul = mul;

            DLogAttackSpeed($"StartAttack: total AttackSpeed%={total} → mul={mul} (activeDepth={state.ActiveAttackDepth})");
        }
    }

    // Reset attack-speed animation correctly if Attack is cancelled mid-way (e.g. fishing pull / throw weapon / cancellations).
    [HarmonyPatch(typeof(Attack), nameof(Attack.Stop))]
    public static class Attack_Stop_AttackSpeedResetPatch
    {
        /// <summary>
        /// Runs after every Attack.Stop, whether the attack finished or was cancelled.
        /// </summary>
        [HarmonyPostfix]
        private static void Postfix(Attack __instance)
        {
            try
            {
                EnsureAttackInit();

                if (__instance == null)
                    return;

                Humanoid owner = __instance.m_character;
                // Attacks without an owning character have no state to reset.
                if (owner == null)
                    return;

                // Reset attack-speed state so next use can re-apply cleanly.
                ResetForHumanoid(owner);
                DLogAttackSpeed("Attack.Stop: ResetForHumanoid");
            }
            catch (Exception)
            {
                // Silent safety
            }
        }
    }

    /// <summary>
    /// UpdateAttack dt scaling: counteracts vanilla SetSpeed() bumps without double-scaling home attacks and without multi-attack lock-ins.
    /// </summary>
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.UpdateAttack))]
    public static class Humanoid_UpdateAttack_AttackSpeedDtPatch
    {
        /// <summary>
        /// A prefix with ref dt, so the original UpdateAttack runs with the scaled time step.
        /// </summary>
        [HarmonyPrefix]
        private static void Prefix(Humanoid __instance, ref float dt)
        {
            try
            {
                EnsureAttackInit();
                // A null instance is left for the original method to handle.
                if (__instance == null)
                    return;

                // This may create state for a humanoid that never started an attack. That state
                // has depth 0 and leaves dt alone.
                var state = GetAttackState(__instance);

                // Not in an attack chain -> do nothing
                if (state.ActiveAttackDepth <= 0)
                    return;

                // Only scale while a valid, active attack is being updated
                float mul = state.ActiveAttackMul;
                // Guards against a bad multiplier even though StartAttack only stores valid ones.
                if (mul <= 0f || float.IsNaN(mul) || float.IsInfinity(mul))
                    return;

                // IMPORTANT: scale ONLY vanilla dt (do NOT touch Attack.m_attackTimer)
                dt = dt * mul;
            }
            catch (Exception e)
            {
                // On an exception, dt keeps whatever value it had reached and the original still
                // runs.
                LogError("Exception in Humanoid_UpdateAttack_AttackSpeedDtPatch: " + e);
            }
        }
    }

    /// <summary>
    /// Returns the summed attack-speed percent from a player's equipped gear plus all active status
    /// effects. It returns 0 for null.
    /// </summary>
    private static float ComputeTotalAttackSpeedPercentForHumanoid(Humanoid h)
    {
        // On an exception, the part of the sum gathered so far is still returned.
        float total = 0f;

        if (h == null)
            return 0f;

        try
        {
            // A) Item drop– based AttackSpeed from equipped gear (Player only)
            if (h is Player p)
            {
                // Gear contributes only for players.
                var inv = p.GetInventory();
                if (inv != null)
                {
                    var equipped = inv.GetEquippedItems();
                    for (int i = 0; i < equipped.Count; i++)
                    {
                        var item = equipped[i];
                        if (item == null || item.m_dropPrefab == null)
                            continue;

                        var prefabName = item.m_dropPrefab.name;

                        float _hp;
                        float _stam;
                        float _eitr;
                        float ap;
                        bool _wet;

                        GetItemDropBonusesForPrefab(
                            prefabName,
                            out _hp,
                            out _stam,
                            out _eitr,
                            out ap,
                            out _wet);

                        // Zero contributions are skipped only to keep the debug log quiet. Adding
                        // 0 would not change the total.
                        if (ap != 0f)
                        {
                            total += ap;
                            DLogAttackSpeed($"AttackSpeed from ItemDrop: {prefabName} → {ap}%");
                        }
                    }
                }
            }

            // B) SE-based AttackSpeed from status effects
            var seman = h.m_seman;
            // Status effects count for every Humanoid, including non-players.
            if (seman != null && seman.m_statusEffects != null)
            {
                var effects = seman.m_statusEffects;
                for (int i = 0; i < effects.Count; i++)
                {
                    var se = effects[i];
                    if (se == null)
                        continue;

                    var rawName = se.name;

                    float _hp;
                    float _stam;
                    float _eitr;
                    float seAp;
                    bool _wet;

                    GetStatusEffectBonuses(
                        rawName,
                        out _hp,
                        out _stam,
                        out _eitr,
                        out seAp,
                        out _wet);

                    // For example, +10 from gear and +15 from a status effect give 25, which
                    // StartAttack turns into a 1.25 multiplier.
                    if (seAp != 0f)
                    {
                        total += seAp;
                        var cleanAfterBonuses = Utils.GetPrefabName(rawName);
                        DLogAttackSpeed($"AttackSpeed from StatusEffect: {rawName} (clean={cleanAfterBonuses}) → {seAp}%");
                    }
                }
            }
        }
        catch (Exception e)
        {
            LogError("Exception in ComputeTotalAttackSpeedPercentForHumanoid: " + e);
        }

        return total;
    }

    /// <summary>
    /// Clamp resets when cancelled/dead so attack speed doesn't linger.
    /// </summary>
    [HarmonyPatch(typeof(Character), nameof(Character.RPC_Stagger))]
    public static class Character_RPC_Stagger_AttackSpeedResetPatch
    {
        /// <summary>
        /// A stagger interrupts the attack, so the bonus and the dt scaling are cleared at once
        /// instead of waiting for Attack.Stop.
        /// </summary>
        [HarmonyPostfix]
        private static void Postfix(Character __instance, long sender, Vector3 forceDirection)
        {
            try
            {
                EnsureAttackInit();
                // Non-humanoid characters have no attack state.
                var humanoid = __instance as Humanoid;
                if (humanoid == null)
                    return;

                ResetForHumanoid(humanoid);
            }
            catch (Exception)
            {
                // silent safety
            }
        }
    }

    [HarmonyPatch(typeof(Character), nameof(Character.OnDeath))]
    public static class Character_OnDeath_AttackSpeedResetPatch
    {
        /// <summary>
        /// Clears attack-speed state when a character dies, so nothing stays applied to the dead
        /// humanoid.
        /// </summary>
        [HarmonyPostfix]
        private static void Postfix(Character __instance)
        {
            try
            {
                EnsureAttackInit();
                var humanoid = __instance as Humanoid;
                if (humanoid == null)
                    return;

                ResetForHumanoid(humanoid);
            }
            catch (Exception)
            {
                // silent safety
            }
        }
    }

    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.CustomFixedUpdate))]
    public static class Humanoid_CustomFixedUpdate_AttackSpeedPatch
    {
        /// <summary>
        /// Runs every fixed step and keeps the animator speed in line with the state.
        /// ApplyAnimSpeed's repeat check keeps most of these calls from writing.
        /// </summary>
        [HarmonyPostfix]
        private static void Postfix(Humanoid __instance, float fixedDeltaTime)
        {
            // Ensure FieldRef is ready
            EnsureAttackInit();

            var state = GetAttackState(__instance);

            // InAttack() drives the choice each step, independently of ActiveAttackDepth.
            bool inAttack = __instance.InAttack();

            if (inAttack)
            {
                // While attacking, the requested speed is held against other changes. Without a
                // request, speed 1 is enforced.
                if (state.HasDesiredSpeed)
                    ApplyAnimSpeed(__instance, state, state.DesiredSpeed);
                else
                    ApplyAnimSpeed(__instance, state, 1f);
            }
            else if (state.WasInAttack)
            {
                // Just transitioned from attack -> idle
                ApplyAnimSpeed(__instance, state, 1f);
                // Leaving an attack clears the requested speed here, but ActiveAttackDepth and
                // ActiveAttackMul stay until ResetForHumanoid runs.
                state.HasDesiredSpeed = false;
                state.DesiredSpeed = 1f;
            }

            // Stored after the branch, so the transition case fires on exactly one step.
            state.WasInAttack = inAttack;
        }
    }

    #endregion

    #region Hit-stop Scaling break
    /// <summary>
    /// The hit-freeze duration this patch expects, with the tolerance used to recognize it and the
    /// shortest result it will produce.
    /// </summary>
    const float HitFreeze_Default = 0.15f;
    const float HitFreeze_Epsilon = 0.01f;
    const float HitFreeze_Min     = 0.03f;

    [HarmonyPatch(typeof(Character), nameof(Character.FreezeFrame))]
    public static class Character_FreezeFrame_AttackSpeedScalePatch
    {
        /// <summary>
        /// A prefix with ref duration, so the original FreezeFrame uses the shortened value.
        /// </summary>
        [HarmonyPrefix]
        private static void Prefix(Character __instance, ref float duration)
        {
            try
            {
                EnsureAttackInit();
                
                if (__instance == null)
                    return;

                // 0.15 is the default hit-freeze
                if (Mathf.Abs(duration - HitFreeze_Default) > HitFreeze_Epsilon)
                    return;

                // Only humanoids have attack state to scale by.
                var humanoid = __instance as Humanoid;
                if (humanoid == null)
                    return;

                var state = GetAttackState(humanoid);
                // With no active bonus, the freeze keeps its full length.
                if (!state.HasDesiredSpeed)
                    return;

                float mul = state.DesiredSpeed;
                // Only speed-ups shorten the freeze. A multiplier at or below about 1 never
                // lengthens it.
                if (mul <= 1.001f || float.IsNaN(mul) || float.IsInfinity(mul))
                    return;

                // Shorten the hit-stop in proportion to the attack-speed multiplier, with a lower bound.
                float mulDur = duration / mul;
                // For example, 0.15 / 1.25 gives 0.12. A multiplier of 6 gives 0.025, which is
                // raised to the 0.03 floor.
                if (mulDur < HitFreeze_Min)
                    mulDur = HitFreeze_Min;

                DLogAttackSpeed($"FreezeFrame scale: {duration:F3} -> {mulDur:F3} (mul={mul:F3})");
                // Writing duration back is what changes the freeze, since it is a ref parameter.
                duration = mulDur;
            }
            catch (Exception e)
            {
                LogError("Exception in Character_FreezeFrame_AttackSpeedScalePatch: " + e);
            }
        }
    }
    #endregion

    #region Hit-stop Attack speed break
    [HarmonyPatch(typeof(CharacterAnimEvent), nameof(CharacterAnimEvent.UpdateFreezeFrame))]
    public static class CharacterAnimEvent_UpdateFreezeFrame_ReapplySpeedPatch
    {
        /// <summary>
        /// Runs after every freeze-frame update, so the attack speed can take effect again once a
        /// freeze lets go of the animator.
        /// </summary>
        [HarmonyPostfix]
        private static void Postfix(CharacterAnimEvent __instance, float dt)
        {
            try
            {
                EnsureAttackInit();

                if (__instance == null)
                    return;

                // The owning Character is found among the parents of the CharacterAnimEvent.
                var humanoid = __instance.GetComponentInParent<Character>() as Humanoid;
                // Anim events whose parent character is not a Humanoid are ignored.
                if (humanoid == null)
                    return;

                var state = GetAttackState(humanoid);

                // Counts as still attacking if a started attack with a bonus has not been reset,
                // or if the game reports an attack.
                bool stillInAttack =
                    (state.HasDesiredSpeed && state.ActiveAttackDepth > 0) ||
                    humanoid.InAttack();

                // While a freeze's pause timer runs, ApplyAnimSpeed skips an unchanged speed. Once
                // the timer ends and the animator differs, the bonus is written again.
                if (state.HasDesiredSpeed && stillInAttack)
                    ApplyAnimSpeed(humanoid, state, state.DesiredSpeed);
                else
                    ApplyAnimSpeed(humanoid, state, 1f);
            }
            catch (Exception e)
            {
                LogError("Exception in CharacterAnimEvent_UpdateFreezeFrame_ReapplySpeedPatch: " + e);
            }
        }
    }
    #endregion

    #region Wet Status Block (hash path)
    /// <summary>
    /// Patches the AddStatusEffect overload that takes a name hash, so Wet can be refused before it
    /// is created.
    /// </summary>
    [HarmonyPatch(typeof(SEMan), nameof(SEMan.AddStatusEffect), new[] { typeof(int), typeof(bool), typeof(int), typeof(float), typeof(short) })]
    public static class SEMan_AddStatusEffect_ByHash_WetImmunePatch
    {
        // Lazily built accessor for the SEMan's character field, shared by every call of this
        // prefix.
        static AccessTools.FieldRef<SEMan, Character> _semanCharacterRef; // SEMan.m_character
        static bool _wetInit;

        static void EnsureWetInit()
        {
            if (_wetInit) return;
            _wetInit = true;
            _semanCharacterRef = AccessTools.FieldRefAccess<SEMan, Character>("m_character");
        }

        // Returning false skips the original AddStatusEffect. Returning true lets it run as usual.
        [HarmonyPrefix]
        static bool Prefix(SEMan __instance, int nameHash, bool resetTime, int itemLevel, float skillLevel, short variant)
        {
            try
            {
                EnsureWetInit();

                // Only the Wet hash is examined. Every other effect passes straight through.
                if (nameHash != SEMan.s_statusEffectWet)
                    return true;

                Character ch = null;
                // If the character can't be read, ch stays null and Wet is allowed.
                try { ch = _semanCharacterRef(__instance); }
                catch (Exception) { ch = null; }

                // Immunity comes from gear or status effects, as checked by HasWetImmune.
                if (ch != null && HasWetImmune(ch))
                {
                    DLogWet($"Blocked Wet (AddStatusEffect by hash) due to WetImmune | variant={variant}");
                    return false;
                }
            }
            catch (Exception e)
            {
                LogError("Exception in SEMan_AddStatusEffect_ByHash_WetImmunePatch: " + e);
            }
            // Errors fall through to running the original, so a failure never blocks an effect.
            return true;
        }
    }
    #endregion

    #region Wet Status Block (SE path)
    /// <summary>
    /// Same Wet block for the overload that receives a StatusEffect object.
    /// </summary>
    [HarmonyPatch(typeof(SEMan), nameof(SEMan.AddStatusEffect), new[] { typeof(StatusEffect), typeof(bool), typeof(int), typeof(float), typeof(short) })]
    public static class SEMan_AddStatusEffect_BySE_WetImmunePatch
    {
        [HarmonyPrefix]
        static bool Prefix(SEMan __instance, StatusEffect statusEffect, bool resetTime, int itemLevel, float skillLevel, short variant,
            ref StatusEffect __result)
        {
            try
            {
                // A null effect is left for the original method to handle.
                if (statusEffect == null)
                    return true;

                if (statusEffect.NameHash() != SEMan.s_statusEffectWet)
                    return true;

                // This overload reads the character field directly on each call instead of caching
                // an accessor.
                var ch = AccessTools.FieldRefAccess<SEMan, Character>(__instance, "m_character");
                if (ch != null && HasWetImmune(ch))
                {
                    DLogWet($"Blocked Wet (AddStatusEffect by SE) due to WetImmune | variant={variant}");
                    // Skipping the original returns null to the caller, the same as when no effect
                    // was added.
                    __result = null;
                    return false;
                }
            }
            catch (Exception e)
            {
                LogError("Exception in SEMan_AddStatusEffect_BySE_WetImmunePatch: " + e);
            }
            return true;
        }
    }
    #endregion

    #region Food Value
    /// <summary>
    /// Adds gear and status-effect bonuses to the totals the game computes from food.
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.GetTotalFoodValue))]
    public static class Player_GetTotalFoodValue_ExtraStatsPatch
    {
        // Postfix runs after vanilla sums food values
        // hp, stamina, eitr are passed by ref – we modify in place
        [HarmonyPostfix]
        private static void Postfix(Player __instance, ref float hp, ref float stamina, ref float eitr)
        {
            // Returns before touching hp, stamina or eitr when there is no player.
            if (__instance == null)
                return;

            // Gear and status-effect sums are kept apart and combined only after the try block, so
            // whatever was gathered before an exception is still applied.
            float extraHpFromItems      = 0f;
            float extraStaminaFromItems = 0f;
            float extraEitrFromItems    = 0f;

            float extraHpFromSE         = 0f;
            float extraStaminaFromSE    = 0f;
            float extraEitrFromSE       = 0f;

            try
            {
                // ---- ItemDrop-based extra stats from equipped gear ----
                var inv = __instance.GetInventory();
                if (inv != null)
                {
                    var equippedItems = inv.GetEquippedItems();
                    foreach (var item in equippedItems)
                    {
                        // Items with no drop prefab have no name to match.
                        if (item == null || item.m_dropPrefab == null) continue;

                        string itemPrefabName = item.m_dropPrefab.name;

                        ExtraStats.GetItemDropBonusesForPrefab(
                            itemPrefabName,
                            out float hpItem,
                            out float staItem,
                            out float eitrItem,
                            out float _ap,
                            out bool _w);

                        // Zero rows are skipped only so the debug log is not filled.
                        if (hpItem != 0f || staItem != 0f || eitrItem != 0f)
                        {
                            extraHpFromItems      += hpItem;
                            extraStaminaFromItems += staItem;
                            extraEitrFromItems    += eitrItem;

                            DLogFood($"ItemDrop matched for food stats: {itemPrefabName} → +HP {hpItem}, +Stamina {staItem}, +Eitr {eitrItem}");
                        }
                    }
                }

                // ---- SE-based extra stats from active StatusEffects ----
                var seman = __instance.m_seman;
                // Status-effect bonuses stack with gear bonuses. The same asset name can match
                // both kinds of entry only if it is configured as both.
                if (seman != null && seman.m_statusEffects != null)
                {
                    foreach (var se in seman.m_statusEffects)
                    {
                        if (se == null) continue;

                        string raw = se.name;

                        ExtraStats.GetStatusEffectBonuses(
                            raw,
                            out float hpSE,
                            out float staSE,
                            out float eitrSE,
                            out float _ap,
                            out bool _w);

                        if (hpSE != 0f || staSE != 0f || eitrSE != 0f)
                        {
                            extraHpFromSE      += hpSE;
                            extraStaminaFromSE += staSE;
                            extraEitrFromSE    += eitrSE;

                            string clean = Utils.GetPrefabName(raw);
                            DLogFood($"StatusEffect matched for food stats: {raw} (clean={clean}) → +HP {hpSE}, +Stamina {staSE}, +Eitr {eitrSE}");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The bonuses gathered before the failure are still added below.
                LogError("Exception in ExtraStats Player.GetTotalFoodValue Postfix: " + e);
            }

            // Combine all sources
            float extraHp      = extraHpFromItems      + extraHpFromSE;
            float extraStamina = extraStaminaFromItems + extraStaminaFromSE;
            float extraEitr    = extraEitrFromItems    + extraEitrFromSE;

            // Logging only. The additions below always run, even when they add zero.
            if (extraHp != 0f || extraStamina != 0f || extraEitr != 0f)
            {
                DLogFood($"Total food bonuses applied to player: +HP {extraHp}, +Stamina {extraStamina}, +Eitr {extraEitr}");
            }

            // For example, vanilla hp 80 with the Warlord cape equipped comes back as 110, and the
            // Legionary belt adds 15 to stamina.
            hp      += extraHp;
            stamina += extraStamina;
            eitr    += extraEitr;
        }
    }
    #endregion

    #region ItemDrop Helper for tooltips: static GetTooltip path (for equipment / inventory)
    /// <summary>
    /// With no target in the attribute, Harmony uses TargetMethod below to pick the overload.
    /// </summary>
    [HarmonyPatch]
    public static class ItemData_StaticGetTooltip_ExtraStatsPatch
    {
        /// <summary>
        /// Selects the static GetTooltip overload with six parameters, whose arguments this postfix
        /// reads by name.
        /// </summary>
        private static MethodBase TargetMethod()
        {
            return AccessTools.Method(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip), new[] { typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool) });
        }

        [HarmonyPostfix]
        private static void Postfix(ItemDrop.ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride, bool appending, ref string __result)
        {
            try
            {
                // Without a drop prefab there is no name to look up.
                if (item == null || item.m_dropPrefab == null)
                    return;

                var prefabName = item.m_dropPrefab.name;

                DLogTooltip(
                    $"Static GetTooltip Postfix called for {prefabName}, " +
                    $"q={qualityLevel}, crafting={crafting}, worldLevel={worldLevel}, " +
                    $"stackOverride={stackOverride}, appending={appending}");

                GetItemDropBonusesForPrefab(
                    prefabName,
                    out float extraHp,
                    out float extraStamina,
                    out float extraEitr,
                    out float extraAttackSpeedPercent,
                    out float displayAttackSpeedPercent,
                    out bool wetImmune);

                // Block returns are shown along with the other stats, but are looked up separately
                // because they are not part of the food-stat lookup.
                var blockReturns = GetBlockReturnsForPrefab(prefabName, ExtraSourceType.ItemDrop);
                if (extraHp == 0f && extraStamina == 0f && extraEitr == 0f && displayAttackSpeedPercent == 0f && !wetImmune && !blockReturns.HasAny)
                    return;

                // Build our block with dev-only attack speed
                string block = BuildExtraStatsTooltipBlock(extraHp, extraStamina, extraEitr, displayAttackSpeedPercent, wetImmune)
                             + BuildBlockReturnTooltip(blockReturns);
                // Kept as a guard even though the earlier check makes an empty block unlikely
                // here.
                if (string.IsNullOrEmpty(block))
                    return;

                // Try to find some landmark sections

                // 1) Secondary / percentage effect (works for shields, etc.)
                float skillLevel  = 0f;
                // Without a local player, the skill level is 0 when the sub-tooltips are rebuilt.
                if (Player.m_localPlayer != null)
                {
                    skillLevel = Player.m_localPlayer.GetSkillLevel(item.m_shared.m_skillType);
                }
                // These sub-tooltips are regenerated only so their text can be found inside
                // __result. The search works only if they are identical to what the game inserted.
                string statusTooltip = item.GetStatusEffectTooltip(qualityLevel, skillLevel);
                string chainTooltip = item.GetChainTooltip(qualityLevel, skillLevel);
                string setTooltip = item.GetSetStatusEffectTooltip(qualityLevel, skillLevel);

                // Stays -1 until one of the anchors below is found. The order of the checks sets
                // their priority.
                int insertIndex = -1;

                // Try to insert before main status effect tooltip block
                if (!string.IsNullOrEmpty(statusTooltip))
                {
                    // Ordinal search matches the text exactly, markup included.
                    int seIndex = __result.IndexOf(statusTooltip, StringComparison.Ordinal);
                    if (seIndex >= 0)
                    {
                        int start = seIndex;
                        // Moving back over a blank line puts the block before it. For example,
                        // "Armor: 20\n\nEffect" becomes "Armor: 20\nHealth: +30\n\nEffect".
                        if (start - 2 >= 0 && __result.Substring(start - 2, 2) == "\n\n")
                            start -= 2;

                        insertIndex = start;
                    }
                }

                // The chain tooltip is searched only when no status-effect text was found.
                if (insertIndex < 0 && !string.IsNullOrEmpty(chainTooltip))
                {
                    int chainIndex = __result.IndexOf(chainTooltip, StringComparison.Ordinal);
                    if (chainIndex >= 0)
                    {
                        int start = chainIndex;
                        if (start - 2 >= 0 && __result.Substring(start - 2, 2) == "\n\n")
                            start -= 2;

                        insertIndex = start;
                    }
                }

                // 2) ItemDrop-specific markers (for things like Night Cape & local odd stats)
                if (insertIndex < 0)
                {
                    // EitrRegen bit on night cape
                    int eitrRegenIndex = __result.IndexOf("\n$item_eitrregen_modifier:", StringComparison.Ordinal);
                    // Inserting at the newline keeps the block's own leading "\n" as the line
                    // break.
                    if (eitrRegenIndex >= 0)
                        insertIndex = eitrRegenIndex;
                }

                // This only runs when the item has a set tooltip, but it then searches for the
                // set-effect key text, not the generated string.
                if (insertIndex < 0 && !string.IsNullOrEmpty(setTooltip))
                {
                    int setIndex = __result.IndexOf("\n\n$item_seteffect", StringComparison.Ordinal);
                    if (setIndex >= 0)
                        insertIndex = setIndex;
                }

                // Adrenaline: anchor on the "$item_fulladrenaline" key if present.
                if (insertIndex < 0)
                {
                    // The last anchor tried before falling back to appending.
                    int adrenIndex = __result.IndexOf("\n$item_fulladrenaline:", StringComparison.Ordinal);
                    if (adrenIndex >= 0)
                        insertIndex = adrenIndex;
                }

                // 3) If found, insert right before that "special" section
                if (insertIndex >= 0)
                {
                    DLogTooltip($"Inserting ItemDrop extras before special/effect section for {prefabName}");
                    // Insert places the block just before the anchor's leading newline.
                    __result = __result.Insert(insertIndex, block);
                }
                else
                {
                    // 4) Fallback – just append at the end (old behavior)
                    DLogTooltip($"No special/effect section found, appending ItemDrop extras at end for {prefabName}");
                    // With no anchor found, the block goes after all other tooltip text.
                    __result += block;
                }
            }
            catch (Exception e)
            {
                // On an exception, __result keeps whatever value it had at that point.
                LogError("Exception in ItemData_StaticGetTooltip_ExtraStatsPatch: " + e);
            }
        }
    }
    #endregion

    #region StatusEffect Helper for succes tooltips
    [HarmonyPatch(typeof(SE_Stats), nameof(SE_Stats.GetTooltipString))]
    public static class SE_Stats_GetTooltipString_ExtraStatsPatch
    {
        /// <summary>
        /// Postfix on SE_Stats' tooltip builder, adding skill bonuses and extra stats to
        /// status-effect descriptions.
        /// </summary>
        [HarmonyPostfix]
        private static void Postfix(SE_Stats __instance, ref string __result)
        {
            try
            {
                if (__instance == null)
                    return;

                // Skill lines are inserted first, so the extra-stat block below is appended after
                // them.
                ExtraStats.InsertSkillTooltip(__instance, ref __result);

                string seName  = __instance.name;
                // The cleaned name is needed for the block-return lookup, which compares names
                // exactly. GetStatusEffectBonuses cleans the raw name itself.
                string cleanSe = Utils.GetPrefabName(seName);

                DLogTooltip($"SE GetTooltipString for {seName} (clean={cleanSe})");

                GetStatusEffectBonuses(
                    seName,
                    out float extraHp,
                    out float extraStamina,
                    out float extraEitr,
                    out float extraAttackSpeedPercent,
                    out float displayAttackSpeedPercent,
                    out bool wetImmune);

                var blockReturns = GetBlockReturnsForPrefab(cleanSe, ExtraSourceType.StatusEffect);
                // With nothing to add, the tooltip keeps its shape apart from any skill lines.
                if (extraHp == 0f && extraStamina == 0f && extraEitr == 0f && displayAttackSpeedPercent == 0f && !wetImmune && !blockReturns.HasAny)
                    return;

                // Show dev-only value on tooltips without changing gameplay values.
                string block = BuildExtraStatsTooltipBlock(extraHp, extraStamina, extraEitr, displayAttackSpeedPercent, wetImmune)
                             + BuildBlockReturnTooltip(blockReturns);
                // Same guard as in the item tooltip.
                if (string.IsNullOrEmpty(block))
                    return;

                // For SE, the block is standalone, so normalize the leading newline.
                if (block.StartsWith("\n"))
                    block = block.Substring(1);

                DLogTooltip($"Appending SE extras for {seName} (clean={cleanSe}): HP {extraHp}, Stamina {extraStamina}, Eitr {extraEitr}, AttackSpeed(Display)% {displayAttackSpeedPercent}, WetImmune {wetImmune}");

                // A newline is added only when block returns are present and the text doesn't
                // already end with one.
                if (blockReturns.HasAny && !string.IsNullOrEmpty(__result) && !__result.EndsWith("\n"))
                    __result += "\n";

                // Status-effect extras always go at the end. No anchor search is made here.
                __result += block;
            }
            catch (Exception e)
            {
                LogError("Exception in SE_Stats_GetTooltipString_ExtraStatsPatch: " + e);
            }
        }
    }
    #endregion

    #region Block Success Return Stats
    /// <summary>
    /// Lazily created accessor for the character's ZNetView, used by ApplyBlockReturns.
    /// </summary>
    private static AccessTools.FieldRef<Character, ZNetView> _blockReturnNview;

    /// <summary>
    /// Amounts paid out after a successful block, summed across all matching gear and status
    /// effects.
    /// </summary>
    private struct BlockReturns
    {
        public float Stamina;
        public float Health;
        public float Eitr;
        /// <summary>
        /// Only positive amounts count as present, so a negative sum reads as nothing to return.
        /// </summary>
        public bool HasAny { get { return Stamina > 0f || Health > 0f || Eitr > 0f; } }
        /// <summary>
        /// Field-by-field addition, used to add up several sources.
        /// </summary>
        public void Add(BlockReturns other) { Stamina += other.Stamina; Health += other.Health; Eitr += other.Eitr; }
    }

    /// <summary>
    /// The comparison uses the name as given, with no normalization, so status-effect callers pass
    /// names already cleaned.
    /// </summary>
    private static BlockReturns GetBlockReturnsForPrefab(string prefabName, ExtraSourceType source)
    {
        BlockReturns ret = default(BlockReturns);
        if (string.IsNullOrEmpty(prefabName))
            return ret;

        foreach (var e in ExtraStatsConfig)
        {
            if (e.SourceType != source) continue;
            if (!string.Equals(e.PrefabName, prefabName, StringComparison.OrdinalIgnoreCase)) continue;
            // Zero, negative and infinite values are skipped, so only positive amounts accumulate.
            if (e.Value <= 0f || float.IsInfinity(e.Value)) continue;
            switch (e.StatType)
            {
                case ExtraStatType.BlockStaminaReturn: ret.Stamina += e.Value; break;
                case ExtraStatType.BlockHealthReturn:  ret.Health  += e.Value; break;
                case ExtraStatType.BlockEitrReturn:    ret.Eitr    += e.Value; break;
                default:                               break;
            }
        }
        return ret;
    }

    /// <summary>
    /// Builds tooltip lines in the same "\n"-prefixed format as BuildExtraStatsTooltipBlock, so the
    /// two can be joined directly.
    /// </summary>
    private static string BuildBlockReturnTooltip(BlockReturns value)
    {
        if (!value.HasAny)
            return string.Empty;

        StringBuilder sb = new StringBuilder();

        string staminaKey = "$block_stamina_return_DO";
        string healthKey = "$block_health_return_DO";
        string eitrKey = "$block_eitr_return_DO";

        if (Localization.instance != null)
        {
            staminaKey = Localization.instance.Localize(staminaKey);
            healthKey = Localization.instance.Localize(healthKey);
            eitrKey = Localization.instance.Localize(eitrKey);
        }

        // A fixed "+" is correct here, since HasAny and these checks allow only positive amounts.
        if (value.Stamina > 0f)
            sb.Append($"\n{staminaKey}: <color=#ffff80>+{value.Stamina:F0}</color>");

        if (value.Health > 0f)
            sb.Append($"\n{healthKey}: <color=#f27979>+{value.Health:F0}</color>");

        if (value.Eitr > 0f)
            sb.Append($"\n{eitrKey}: <color=#8686ee>+{value.Eitr:F0}</color>");

        return sb.ToString();
    }

    /// <summary>
    /// Rewrites BlockAttack's IL so that, on every return, it reports whether the block reached
    /// HitData.BlockDamage.
    /// </summary>
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.BlockAttack))]
    public static class Humanoid_BlockAttack_ExtraStatsPatch
    {
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
        {
            List<CodeInstruction> code = new List<CodeInstruction>(instructions);
            // The BlockDamage call marks the successful-block path, and ApplyBlockReturns is the
            // hook added at the exits.
            MethodInfo blockDamage = AccessTools.Method(typeof(HitData), nameof(HitData.BlockDamage), new[] { typeof(float) });
            MethodInfo applyReturns = AccessTools.Method(typeof(Humanoid_BlockAttack_ExtraStatsPatch), nameof(ApplyBlockReturns));

            // The marker must appear exactly once. With zero or several matches, the method is
            // returned unchanged.
            int hits = 0;
            foreach (CodeInstruction instruction in code)
                if (blockDamage != null && instruction.Calls(blockDamage))
                    hits++;

            if (hits != 1 || applyReturns == null)
            {
                UnityEngine.Debug.LogWarning("[ExtraStats] BlockAttack success marker not found uniquely; block return patch skipped.");
                return code;
            }

            // A new bool local records whether the marker was passed.
            LocalBuilder success = generator.DeclareLocal(typeof(bool));
            List<CodeInstruction> result = new List<CodeInstruction>();
            // These two instructions put false in the flag at method entry, before any original
            // instruction runs.
            result.Add(new CodeInstruction(OpCodes.Ldc_I4_0));
            result.Add(new CodeInstruction(OpCodes.Stloc, success));

            foreach (CodeInstruction instruction in code)
            {
                // Before each ret the hook call is inserted: load this, load the flag, then call.
                // Its two arguments are consumed and nothing is left, so the return value stays on
                // top of the stack for ret.
                if (instruction.opcode == OpCodes.Ret)
                {
                    CodeInstruction ldThis = new CodeInstruction(OpCodes.Ldarg_0);
                    // The ret's labels move to the first inserted instruction, so branches that
                    // jumped to the return also run the hook.
                    ldThis.labels.AddRange(instruction.labels);
                    instruction.labels.Clear();
                    result.Add(ldThis);
                    result.Add(new CodeInstruction(OpCodes.Ldloc, success));
                    result.Add(new CodeInstruction(OpCodes.Call, applyReturns));
                }

                result.Add(instruction);

                // Right after the marker call, the flag is set to true, so every later exit
                // reports success.
                if (instruction.Calls(blockDamage))
                {
                    result.Add(new CodeInstruction(OpCodes.Ldc_I4_1));
                    result.Add(new CodeInstruction(OpCodes.Stloc, success));
                }
            }

            return result;
        }

        /// <summary>
        /// Called at each exit of BlockAttack with the success flag. It pays out only for players.
        /// </summary>
        private static void ApplyBlockReturns(Humanoid humanoid, bool succeeded)
        {
            try
            {
                Player player;
                if (!succeeded || (player = humanoid as Player) == null)
                    return;

                // Created on first use, not in EnsureAttackInit.
                if (_blockReturnNview == null)
                    _blockReturnNview = AccessTools.FieldRefAccess<Character, ZNetView>("m_nview");

                ZNetView nview = _blockReturnNview(player);
                // Only the owning, live instance applies returns, so each block pays out once and
                // not on every client.
                if (nview == null || !nview.IsValid() || !nview.IsOwner() || player.IsDead())
                    return;

                BlockReturns total = default(BlockReturns);
                var inv = player.GetInventory();
                if (inv != null)
                {
                    var equipped = inv.GetEquippedItems();
                    for (int i = 0; i < equipped.Count; i++)
                    {
                        var item = equipped[i];
                        if (item == null || item.m_dropPrefab == null)
                            continue;
                        // Gear names are matched as they are. Status-effect names below are
                        // cleaned first.
                        total.Add(GetBlockReturnsForPrefab(item.m_dropPrefab.name, ExtraSourceType.ItemDrop));
                    }
                }

                if (player.m_seman != null && player.m_seman.m_statusEffects != null)
                {
                    var effects = player.m_seman.m_statusEffects;
                    for (int i = 0; i < effects.Count; i++)
                    {
                        var se = effects[i];
                        if (se == null)
                            continue;
                        total.Add(GetBlockReturnsForPrefab(Utils.GetPrefabName(se.name), ExtraSourceType.StatusEffect));
                    }
                }

                // Nothing configured for this player's gear or effects means no payout.
                if (!total.HasAny)
                    return;

                // For example, the Juggernaut cape gives 5 stamina and the Warlord cape heals 3
                // health. Wearing both pays out both.
                if (total.Stamina > 0f && !float.IsInfinity(total.Stamina))
                    player.AddStamina(total.Stamina);
                if (total.Health > 0f && !float.IsInfinity(total.Health))
                    player.Heal(total.Health, true);
                if (total.Eitr > 0f && !float.IsInfinity(total.Eitr))
                    player.AddEitr(total.Eitr);
            }
            catch (Exception e)
            {
                // Errors are swallowed so the block result returned by the game is unaffected.
                LogError("Exception in Humanoid_BlockAttack_ExtraStatsPatch: " + e);
            }
        }
    }
    #endregion

    #region SkillLevelBonus
    /// <summary>
    /// Maps configured status-effect assets, and their clones, to skill bonuses. Initialize
    /// replaces the whole table at once.
    /// </summary>
    private static ConditionalWeakTable<StatusEffect, EffectData> Owned = new ConditionalWeakTable<StatusEffect, EffectData>();
    /// <summary>
    /// Set only after both skill patches are attached. Until then, Initialize may run again.
    /// </summary>
    private static bool initialized;

    /// <summary>
    /// Bonus list shared by an asset and all of its clones.
    /// </summary>
    private sealed class EffectData
    {
        public readonly List<Bonus> Bonuses = new List<Bonus>();
    }

    /// <summary>
    /// One skill bonus. Its fields are read-only once built.
    /// </summary>
    private sealed class Bonus
    {
        public readonly Skills.SkillType Skill;
        public readonly float Value;

        public Bonus(Skills.SkillType skill, float value)
        {
            Skill = skill;
            Value = value;
        }
    }

    /// <summary>
    /// Must be called with the bundle that holds the configured status effects before skill bonuses
    /// take effect. The attribute-based patches don't depend on it.
    /// </summary>
    public static void Initialize(AssetBundle bundle, ManualLogSource logger)
    {
        if (initialized) return;
        // Without any SkillLevelBonus entries, it returns without marking itself initialized and
        // without checking the bundle.
        if (!ExtraStatsConfig.Exists(d => d.StatType == ExtraStatType.SkillLevelBonus && d.SourceType == ExtraSourceType.StatusEffect)) return;
        if (bundle == null) throw new ArgumentNullException(nameof(bundle));

        // Names are compared case-sensitively here, unlike the other lookups. A name loaded twice
        // counts as ambiguous.
        var unique = new Dictionary<string, StatusEffect>(StringComparer.Ordinal);
        var duplicates = new HashSet<string>(StringComparer.Ordinal);

        foreach (var asset in bundle.LoadAllAssets<StatusEffect>())
        {
            if (asset == null) continue;
            if (unique.ContainsKey(asset.name)) duplicates.Add(asset.name);
            else unique.Add(asset.name, asset);
        }

        // Built in a separate table and swapped in only after patching succeeds, so a failed run
        // leaves the previous table unused.
        var owned = new ConditionalWeakTable<StatusEffect, EffectData>();
        int configured = 0;
        foreach (var def in ExtraStatsConfig)
        {
            if (def.StatType != ExtraStatType.SkillLevelBonus || def.SourceType != ExtraSourceType.StatusEffect) continue;
            // Entries whose asset is missing or ambiguous are skipped with a warning.
            if (duplicates.Contains(def.PrefabName) || !unique.TryGetValue(def.PrefabName, out var effect))
            {
                logger?.LogWarning("[ExtraStats] Missing or ambiguous own asset: " + def.PrefabName);
                continue;
            }
            // Accepts only SE_Stats effects whose GetTooltipString resolves to SE_Stats' own
            // method, which is the one the tooltip patch targets.
            if (!(effect is SE_Stats) || effect.GetType().GetMethod(nameof(SE_Stats.GetTooltipString), Type.EmptyTypes)?.DeclaringType != typeof(SE_Stats))
            {
                if (logger != null) logger.LogWarning("[ExtraStats] Unsupported tooltip implementation: " + def.PrefabName);
                continue;
            }

            Skills.SkillType skill;
            // A custom skill name is resolved through CustomSkills.GetSkillType. An exception
            // skips that entry with a warning.
            try { skill = def.CustomSkillName == null ? def.Skill : Warrior_Glory.CustomSkills.GetSkillType(def.CustomSkillName); }
            catch (Exception ex) { logger?.LogWarning("[ExtraStats] Invalid skill for " + def.PrefabName + ": " + ex.Message); continue; }

            // Entries with no skill, or a zero, NaN or infinite value, add nothing.
            if (skill == Skills.SkillType.None || float.IsNaN(def.Value) || float.IsInfinity(def.Value) || def.Value == 0f) continue;

            var data = owned.GetValue(effect, _ => new EffectData());
            // Identical skill and value pairs on one asset are kept once. Throwing +2 twice gives
            // one bonus, while +2 and +3 give two.
            if (!data.Bonuses.Exists(b => b.Skill == skill && b.Value == def.Value))
            {
                data.Bonuses.Add(new Bonus(skill, def.Value));
                configured++;
            }
        }

        // With no usable bonus, no patches are attached and the current table stays in place.
        if (configured == 0) return;
        Owned = owned;
        // A separate Harmony id, so UnpatchSelf removes only these two patches.
        var harmony = new Harmony(typeof(ExtraStats).Assembly.GetName().Name + ".ExtraStats.SkillLevelBonus");
        try
        {
            // Clones inherit the asset's bonuses, so effect instances made through Clone are
            // recognized as well.
            harmony.Patch(AccessTools.Method(typeof(StatusEffect), nameof(StatusEffect.Clone)), postfix: new HarmonyMethod(typeof(ExtraStats), nameof(ClonePostfix)));
            harmony.Patch(AccessTools.Method(typeof(SEMan), nameof(SEMan.ModifySkillLevel)), postfix: new HarmonyMethod(typeof(ExtraStats), nameof(ModifySkillLevelPostfix)));
            // Set only after both patches succeed. A failure leaves the flag false, so Initialize
            // can be retried.
            initialized = true;
        }
        catch (Exception ex)
        {
            // Removes whichever patch got attached and empties the table, so a half-finished setup
            // has no effect.
            harmony.UnpatchSelf();
            Owned = new ConditionalWeakTable<StatusEffect, EffectData>();
            logger?.LogError($"[ExtraStats] Initialization failed: {ex}");
        }
    }

    /// <summary>
    /// Copies ownership from the source effect to the clone. Both share the same EffectData object.
    /// </summary>
    private static void ClonePostfix(StatusEffect __instance, StatusEffect __result)
    {
        if (__result == null || !Owned.TryGetValue(__instance, out var data)) return;
        // GetValue adds the entry only when the clone is not already in the table.
        Owned.GetValue(__result, _ => data);
    }

    /// <summary>
    /// Adds every owned active effect's matching bonuses to the level the game computed. For
    /// example, with the Nocturne Blade effect active, Throwing 20 becomes 30.
    /// </summary>
    private static void ModifySkillLevelPostfix(SEMan __instance, Skills.SkillType skill, ref float level)
    {
        // A None skill query never receives bonuses.
        if (skill == Skills.SkillType.None) return;
        var effects = __instance.GetStatusEffects();
        for (int i = 0; i < effects.Count; i++)
            if (Owned.TryGetValue(effects[i], out var data))
                foreach (Bonus b in data.Bonuses)
                    if (b.Skill == skill || b.Skill == Skills.SkillType.All) level += b.Value;
    }

    /// <summary>
    /// Builds one skill line. The key comes from the lowercased enum name, and the format "+0;-0"
    /// turns 2 into "+2", -3 into "-3" and 2.6 into "+3".
    /// </summary>
    private static string SkillLine(Skills.SkillType skill, float value)
    {
        string key = "$skill_" + skill.ToString().ToLower();
        string name = Localization.instance.Localize(key);
        return string.Format("{0} <color=orange>{1}</color>\n", name, value.ToString("+0;-0"));
    }

    /// <summary>
    /// Adds the configured skill lines to an owned effect's tooltip. It rebuilds the
    /// damage-modifier and duration lines in the format it searches for, inserts in front of their
    /// last occurrence, otherwise after the effect's own primary skill line, and otherwise at the
    /// end.
    /// </summary>
    private static void InsertSkillTooltip(SE_Stats __instance, ref string __result)
    {
        // Unowned effects, or a missing Localization instance, leave the tooltip untouched.
        if (!Owned.TryGetValue(__instance, out var data) || Localization.instance == null) return;
        var skills = new StringBuilder();
        foreach (Bonus b in data.Bonuses) skills.Append(SkillLine(b.Skill, b.Value));
        // An owned effect with an empty bonus list adds nothing.
        if (skills.Length == 0) return;

        // A null tooltip is treated as empty text, so Insert and LastIndexOf always have a string
        // to work on.
        string result = __result ?? string.Empty;
        var damage = new StringBuilder();
        HitData.DamageTypes damageMods = __instance.m_percentigeDamageModifiers;
        AppendDamage(damage, "$inventory_blunt", damageMods.m_blunt);
        AppendDamage(damage, "$inventory_slash", damageMods.m_slash);
        AppendDamage(damage, "$inventory_pierce", damageMods.m_pierce);
        AppendDamage(damage, "$inventory_chop", damageMods.m_chop);
        AppendDamage(damage, "$inventory_pickaxe", damageMods.m_pickaxe);
        AppendDamage(damage, "$inventory_fire", damageMods.m_fire);
        AppendDamage(damage, "$inventory_frost", damageMods.m_frost);
        AppendDamage(damage, "$inventory_lightning", damageMods.m_lightning);
        AppendDamage(damage, "$inventory_poison", damageMods.m_poison);
        AppendDamage(damage, "$inventory_spirit", damageMods.m_spirit);
        // The duration line is included only when the time to live exceeds 1.
        if (__instance.m_ttl > 1f) damage.AppendFormat("$se_ttl: <color=orange>{0}</color>\n", __instance.m_ttl);

        string mods = damage.ToString();
        // The default is to append at the end.
        int insertAt = result.Length;
        if (mods.Length > 0)
        {
            int found = result.LastIndexOf(mods, StringComparison.Ordinal);
            if (found >= 0) insertAt = found;
            else
            {
                // The second skill slot is preferred when it is set, and its own modifier value is
                // used with it.
                Skills.SkillType primary = __instance.m_skillLevel2 != Skills.SkillType.None ? __instance.m_skillLevel2 : __instance.m_skillLevel;
                if (primary != Skills.SkillType.None)
                {
                    float value = __instance.m_skillLevel2 != Skills.SkillType.None ? __instance.m_skillLevelModifier2 : __instance.m_skillLevelModifier;
                    string primaryLine = SkillLine(primary, value);
                    found = result.LastIndexOf(primaryLine, StringComparison.Ordinal);
                    // Inserts after that skill line, which ends in "\n".
                    if (found >= 0) insertAt = found + primaryLine.Length;
                }
            }
        }
        // Adds a line break only when the text before the insertion point doesn't end in one.
        // Inserting after "Armor" gets "\n" first.
        string prefix = insertAt > 0 && result[insertAt - 1] != '\n' ? "\n" : "";
        __result = result.Insert(insertAt, prefix + skills.ToString());
    }

    /// <summary>
    /// Values are fractions printed as percents. For example, 0.1 gives "+10%", -0.25 gives "-25%",
    /// and 0 prints nothing.
    /// </summary>
    private static void AppendDamage(StringBuilder sb, string key, float value)
    {
        if (value != 0f) sb.AppendFormat("{0}: <color=orange>{1}%</color>\n", key, (value * 100f).ToString("+0;-0"));
    }
    #endregion
}
