/*
 * Checks item and status effect tooltip text: where the plugin's extra stat lines go, the label on
 * top of offhand items, which block, parry and weight lines are hidden for a throwing offhand, and
 * the Throwing skill line inside an effect. Items come from Item in ExtraStatsTests; Legionary
 * clones the status effect so edits don't touch the shared asset.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Warrior_Glory.Tests.ExtraStatsTests;
using Type = ItemDrop.ItemData.ItemType;

namespace Warrior_Glory.Tests;

[Collection("Game")]
public class TooltipTests
{
    /// <summary>
    /// Expected text is localized the same way, so it matches whatever language is loaded.
    /// </summary>
    private static string L(string key) => Localization.instance.Localize(key);

    /// <summary>
    /// appending true asks for the appended form of the tooltip, which carries no label.
    /// </summary>
    private static string Tip(ItemDrop.ItemData item, bool appending = false) => ItemDrop.ItemData.GetTooltip(item, 1, false, 0f, -1, appending);

    /// <summary>
    /// The cape's two extra lines, +30 health and +3 block health return, each starting a new line.
    /// </summary>
    private static string CapeLines => $"\n{L("$health_DO")}: <color=#f27979>+30</color>\n{L("$block_health_return_DO")}: <color=#f27979>+3</color>";

    private static SE_Stats Legionary() =>
        (SE_Stats)ObjectDB.instance.m_StatusEffects.Single(s => s.name == "SE_LegionaryArmor_DO").Clone();

    [Fact]
    public void Tooltips_ExtraLinesBeforeTheEffect_LabelOnTop_ThrowingBlockAndParryLinesHidden_SkillLineInTheEffect()
    {
        ItemDrop.ItemData cape = Item("ArmorCharredWarlordCape_DO");
        cape.m_shared.m_equipStatusEffect = ScriptableObject.CreateInstance<SE_Stats>();
        cape.m_shared.m_equipStatusEffect.m_tooltip = "$se_cape";
        // With an equip effect, the extra lines come just before a blank line and the effect's
        // tooltip.
        Assert.EndsWith(CapeLines + "\n\n$se_cape\n", Tip(cape));

        ItemDrop.ItemData knife = Item("OffhandThrowingKnifeBronze_DO", Type.Shield);
        knife.m_shared.m_blockPower = 6f;
        knife.m_shared.m_value = 4;
        string tip = Tip(knife);
        Assert.StartsWith($"<align=center><color=#78D6C8>[ {L("$offhand_DO")} ]</color></align>\n", tip);
        Assert.Contains("\n$item_value: ", tip);
        // Typed as a shield with block power set, the throwing knife still shows no block, parry
        // or weight line, while its value line stays.
        Assert.DoesNotContain("$item_block", tip);
        Assert.DoesNotContain("$item_parryadrenaline", tip);
        Assert.DoesNotContain("$item_weight", tip);

        SE_Stats legionary = Legionary();
        legionary.m_ttl = 600f;
        legionary.m_percentigeDamageModifiers.m_slash = -0.1f;
        // Throwing +2 comes before the effect's own damage modifier and TTL lines.
        Assert.EndsWith("Throwing <color=orange>+2</color>\n$inventory_slash: <color=orange>-10%</color>\n$se_ttl: <color=orange>600</color>\n", legionary.GetTooltipString());
    }

    [Fact]
    public void Tooltips_WithoutAnEffectTheLinesGoBeforeEitrRegenOrAtTheEnd_AppendedOrUnlistedGetNoLabel()
    {
        ItemDrop.ItemData cape = Item("ArmorCharredWarlordCape_DO");
        Assert.EndsWith(CapeLines, Tip(cape));
        cape.m_shared.m_eitrRegenModifier = 0.1f;
        // Without an effect the lines end the tooltip until eitr regen is set; then they go just
        // before its line.
        Assert.EndsWith(CapeLines + "\n$item_eitrregen_modifier: <color=orange>+10%</color>", Tip(cape));
        Assert.DoesNotContain("<align=center>", Tip(cape));
        Assert.DoesNotContain("<align=center>", Tip(Item("OffhandThrowingKnifeBronze_DO"), true));

        SE_Stats legionary = Legionary();
        legionary.m_skillLevel = Skills.SkillType.Swords;
        legionary.m_skillLevelModifier = 1f;
        // For this clone the tooltip is only the skill line followed by Throwing.
        Assert.Equal($"{L("$skill_swords")} <color=orange>+1</color>\nThrowing <color=orange>+2</color>\n", legionary.GetTooltipString());
    }
}
