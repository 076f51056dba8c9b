// Stand-in for the game's status effects (StatusEffect, SE_Stats, SEMan) and skills.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Stands in for the game's status effects and skills. NameHash caches the hash of the name on its
/// first call. SEMan.AddStatusEffect by hash finds the template in ObjectDB.instance. If an effect
/// with the same hash is already running, it keeps that one and resets its time when asked;
/// otherwise it adds a clone and Setup binds the clone to the character. SE_Stats raises the level
/// of a matching skill, or of any skill when set to All. Skills makes a Skill entry on first use,
/// and only for types that have a definition.
/// </summary>
public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_tooltip = "";
    public float m_ttl;
    public Character m_character;
    protected float m_time;
    private int m_nameHash;

    public int NameHash() => m_nameHash != 0 ? m_nameHash : (m_nameHash = name.GetStableHashCode());

    public StatusEffect Clone()
    {
        StatusEffect copy = (StatusEffect)MemberwiseClone();
        copy.Register();
        return copy;
    }

    public virtual void Setup(Character character) => m_character = character;
    public virtual void ResetTime() => m_time = 0f;
    public virtual void ModifySkillLevel(Skills.SkillType skill, ref float level) { }
    public virtual void ModifyAttack(Skills.SkillType skill, ref HitData hitData) { }
    public virtual string GetTooltipString() => m_tooltip;
    public virtual bool IsDone() => m_ttl > 0f && m_time > m_ttl;
}

public class SE_Stats : StatusEffect
{
    public float m_healthRegenMultiplier = 1f;
    public float m_staminaRegenMultiplier = 1f;
    public Skills.SkillType m_skillLevel;
    public float m_skillLevelModifier;
    public Skills.SkillType m_skillLevel2;
    public float m_skillLevelModifier2;
    public HitData.DamageTypes m_percentigeDamageModifiers;

    public override void ModifySkillLevel(Skills.SkillType skill, ref float level)
    {
        if (skill == Skills.SkillType.None) return;
        if (m_skillLevel == Skills.SkillType.All || m_skillLevel == skill) level += m_skillLevelModifier;
        if (m_skillLevel2 == Skills.SkillType.All || m_skillLevel2 == skill) level += m_skillLevelModifier2;
    }

    /// <summary>The game's lines, one per stat the effect changes, then the damage modifiers and the duration.</summary>
    public override string GetTooltipString()
    {
        var sb = new StringBuilder(m_tooltip.Length > 0 ? m_tooltip + "\n" : "");
        if (m_healthRegenMultiplier != 1f) sb.AppendFormat("$se_healthregen: <color=orange>{0}%</color>\n", ((m_healthRegenMultiplier - 1f) * 100f).ToString("+0;-0"));
        if (m_staminaRegenMultiplier != 1f) sb.AppendFormat("$se_staminaregen: <color=orange>{0}%</color>\n", ((m_staminaRegenMultiplier - 1f) * 100f).ToString("+0;-0"));
        if (m_skillLevel != Skills.SkillType.None) sb.AppendFormat("$skill_{0} <color=orange>{1}</color>\n", m_skillLevel.ToString().ToLower(), m_skillLevelModifier.ToString("+0;-0"));
        if (m_skillLevel2 != Skills.SkillType.None) sb.AppendFormat("$skill_{0} <color=orange>{1}</color>\n", m_skillLevel2.ToString().ToLower(), m_skillLevelModifier2.ToString("+0;-0"));
        HitData.DamageTypes d = m_percentigeDamageModifiers;
        foreach ((string type, float mod) in new[] { ("blunt", d.m_blunt), ("slash", d.m_slash), ("pierce", d.m_pierce), ("chop", d.m_chop), ("pickaxe", d.m_pickaxe), ("fire", d.m_fire), ("frost", d.m_frost), ("lightning", d.m_lightning), ("poison", d.m_poison), ("spirit", d.m_spirit) })
            if (mod != 0f) sb.AppendFormat("$inventory_{0}: <color=orange>{1}%</color>\n", type, (mod * 100f).ToString("+0;-0"));
        if (m_ttl > 1f) sb.AppendFormat("$se_ttl: <color=orange>{0}</color>\n", m_ttl);
        return sb.ToString();
    }
}

public class SEMan
{
    public static readonly int s_statusEffectWet = "Wet".GetStableHashCode();

    public readonly List<StatusEffect> m_statusEffects = new();
    protected readonly Character m_character;
    protected readonly ZNetView m_nview;

    public SEMan(Character character, ZNetView nview)
    {
        m_character = character;
        m_nview = nview;
    }

    public List<StatusEffect> GetStatusEffects() => m_statusEffects;
    public bool HaveStatusEffect(int nameHash) => m_statusEffects.Any(se => se.NameHash() == nameHash);
    public StatusEffect GetStatusEffect(int nameHash) => m_statusEffects.FirstOrDefault(se => se.NameHash() == nameHash);

    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f, short variant = -1)
    {
        StatusEffect se = ObjectDB.instance?.GetStatusEffect(nameHash);
        return se == null ? null : AddStatusEffect(se, resetTime, itemLevel, skillLevel, variant);
    }

    /// <summary>A running effect of the same name is kept (its time reset when asked); else a clone is added.</summary>
    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f, short variant = -1)
    {
        StatusEffect existing = GetStatusEffect(statusEffect.NameHash());
        if (existing != null)
        {
            if (resetTime) existing.ResetTime();
            return existing;
        }
        StatusEffect clone = statusEffect.Clone();
        m_statusEffects.Add(clone);
        clone.Setup(m_character);
        return clone;
    }

    public bool RemoveStatusEffect(int nameHash, bool quiet = false) => m_statusEffects.RemoveAll(se => se.NameHash() == nameHash) > 0;

    public void ModifySkillLevel(Skills.SkillType skill, ref float level)
    {
        foreach (StatusEffect se in m_statusEffects) se.ModifySkillLevel(skill, ref level);
    }

    public void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
    {
        foreach (StatusEffect se in m_statusEffects) se.ModifyAttack(skill, ref hitData);
    }
}

public class Skills
{
    public enum SkillType
    {
        None = 0, Swords = 1, Knives = 2, Clubs = 3, Polearms = 4, Spears = 5, Blocking = 6, Axes = 7, Bows = 8,
        ElementalMagic = 9, BloodMagic = 10, Unarmed = 11, Pickaxes = 12, WoodCutting = 13, Crossbows = 14,
        Jump = 100, Sneak = 101, Run = 102, Swim = 103, Fishing = 104, Cooking = 105, Farming = 106, Crafting = 107,
        Ride = 110, All = 999
    }

    public class SkillDef
    {
        public SkillType m_skill;
    }

    public class Skill
    {
        public SkillDef m_info;
        public float m_level;
    }

    /// <summary>The game's definitions: one for each of its skill types.</summary>
    public readonly List<SkillDef> m_skills = System.Enum.GetValues<SkillType>().Where(t => t is not (SkillType.None or SkillType.All)).Select(t => new SkillDef { m_skill = t }).ToList();
    private readonly Dictionary<SkillType, Skill> m_skillData = new();

    public SkillDef GetSkillDef(SkillType type) => m_skills.FirstOrDefault(d => d.m_skill == type);

    /// <summary>The held skill of that type, made on first use; none for a type without a definition.</summary>
    public Skill GetSkill(SkillType skillType)
    {
        if (m_skillData.TryGetValue(skillType, out Skill skill)) return skill;
        SkillDef def = GetSkillDef(skillType);
        return def == null ? null : m_skillData[skillType] = new Skill { m_info = def };
    }

    /// <summary>
    /// The factor is added straight to the level here; the game's skills gain levels through
    /// accumulated experience instead.
    /// </summary>
    public void RaiseSkill(SkillType skillType, float factor = 1f)
    {
        Skill skill = GetSkill(skillType);
        if (skill != null) skill.m_level += factor;
    }

    public float GetSkillLevel(SkillType skillType) => GetSkill(skillType)?.m_level ?? 0f;
}
