/*
 * Tests the ExtraStats table, whose entries are keyed by an item prefab or a status effect name.
 * It covers food-total bonuses to health and stamina, stamina and health returned on a block,
 * attack speed, wet immunity and a custom skill bonus. Run adds the test's entries to
 * ExtraStatsConfig, makes a fresh player and always removes both afterwards. Tests that pass no
 * entries rely on entries already in the table. Blocking and Attacking set up a foe and shield or
 * a chained weapon around that player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static ExtraStats;
using Type = ItemDrop.ItemData.ItemType;
using Object = UnityEngine.Object;

namespace Warrior_Glory.Tests;

[Collection("Game")]
public class ExtraStatsTests
{
    /// <summary>
    /// Takes the player out of both static registries as well as destroying it, so later tests do
    /// not find it in Player.s_players or Character.s_characters.
    /// </summary>
    internal static void Drop(Player player)
    {
        Player.s_players.Remove(player);
        Character.s_characters.Remove(player);
        Object.Destroy(player.gameObject);
    }

    /// <summary>A new item of the placeholder prefab, with its own shared data.</summary>
    internal static ItemDrop.ItemData Item(string prefab, Type type = Type.Shoulder) =>
        new() { m_dropPrefab = ObjectDB.instance.GetItemPrefab(prefab), m_shared = { m_itemType = type } };

    /// <summary>
    /// The finally removes exactly the entries passed in, even when the test body throws, so one
    /// test's values never leak into the table seen by another.
    /// </summary>
    private static void Run(Action<Player> test, params ExtraStatEntry[] entries)
    {
        ExtraStatsConfig.AddRange(entries);
        Player player = GameFixture.NewPlayer();
        try { test(player); }
        finally
        {
            ExtraStatsConfig.RemoveAll(entries.Contains);
            Drop(player);
        }
    }

    /// <summary>
    /// Turns the three out parameters into a tuple so whole food totals can be compared in one
    /// assertion.
    /// </summary>
    private static (float hp, float stamina, float eitr) Food(Player p)
    {
        p.GetTotalFoodValue(out float hp, out float stamina, out float eitr);
        return (hp, stamina, eitr);
    }

    [Fact]
    public void MaxStats_TableItemsAddHealthAndStaminaOverTheFoods_ASecondCapeReplacesTheFirst()
    {
        Run(p =>
        {
            // One food of 20 health, 10 stamina and 5 eitr gives the baseline that the equipped
            // items add to.
            p.m_foods.Add(new Player.Food { m_health = 20f, m_stamina = 10f, m_eitr = 5f });
            var (hp, stamina, eitr) = Food(p);
            p.EquipItem(Item("ArmorCaptainChest_DO", Type.Chest));
            // The chest has no max-stat entry in the table, so the totals are unchanged.
            Assert.Equal((hp, stamina, eitr), Food(p));
            p.EquipItem(Item("ArmorCharredWarlordCape_DO"));
            Assert.Equal((hp + 30f, stamina, eitr), Food(p));
            p.EquipItem(Item("ArmorLegionaryBelt_DO", Type.Utility));
            Assert.Equal(stamina + 15f, Food(p).stamina);
            p.EquipItem(Item("ArmorNocturneBladeCape_DO"));
            // The Nocturne cape takes the Warlord cape's slot: its 30 health is gone, and stamina
            // is the belt's 15 plus the new cape's 20, giving 35.
            Assert.Equal((hp, stamina + 35f), (Food(p).hp, Food(p).stamina));
        });
    }

    /// <summary>
    /// A 20-slash hit from the foe; BlockAttack returns whether the block succeeded.
    /// </summary>
    private static bool Block(Player p, Player foe) => p.BlockAttack(new HitData { m_damage = { m_slash = 20f } }, foe);

    private static (float, float) Stats(Player p) => (p.GetStamina(), p.GetHealth());

    /// <summary>
    /// The foe sits at z = 2 and the player holds a shield with block power 10, which Block needs
    /// to succeed; the finally drops the foe even if the test throws.
    /// </summary>
    private static void Blocking(Player p, Action<Player> test)
    {
        Player foe = GameFixture.NewPlayer();
        try
        {
            foe.transform.position = new Vector3(0f, 0f, 2f);
            p.EquipItem(new ItemDrop.ItemData { m_shared = { m_itemType = Type.Shield, m_blockPower = 10f } });
            test(foe);
        }
        finally { Drop(foe); }
    }

    [Fact]
    public void BlockReturns_ASuccessfulBlockGivesBackStaminaAndHealth_AFailedOneNothing()
    {
        Run(p => Blocking(p, foe =>
        {
            var (stamina, health) = Stats(p);
            ItemDrop.ItemData cape = Item("ArmorBlackJuggernautCape_DO");
            p.EquipItem(cape);
            Assert.True(Block(p, foe));
            // The Juggernaut cape returns 5 stamina and no health on a successful block.
            Assert.Equal((stamina + 5f, health), Stats(p));
            p.EquipItem(Item("ArmorCharredWarlordCape_DO"));
            Assert.True(Block(p, foe));
            // The Warlord cape replaces the Juggernaut cape, so the second block adds 3 health but
            // no more stamina; the +5 comes from the first block.
            Assert.Equal((stamina + 5f, health + 3f), Stats(p));
            // Moving the foe to z = -2 makes BlockAttack fail, and the unchanged totals show a
            // failed block returns nothing.
            foe.transform.position = new Vector3(0f, 0f, -2f);
            Assert.False(Block(p, foe));
            Assert.Equal((stamina + 5f, health + 3f), Stats(p));
        }));
    }

    [Fact]
    public void BlockReturns_NoneForARemoteOrDeadPlayer_AndANegativeEntryNeverDrains()
    {
        Run(p => Blocking(p, foe =>
        {
            p.EquipItem(Item("ArmorCharredWarlordCape_DO"));
            var (stamina, health) = Stats(p);
            Assert.True(Block(p, foe));
            // The -10 stamina entry does not lower stamina; only the cape's 3 health is paid.
            Assert.Equal((stamina, health + 3f), Stats(p));
            ZDO zdo = p.GetNView().GetZDO();
            // Giving the ZDO an owner other than this session makes the player remote; the block
            // still succeeds but, as the final assertion shows, pays nothing.
            zdo.SetOwner(ZDOMan.GetSessionID() + 1);
            Assert.True(Block(p, foe));
            zdo.SetOwner(ZDOMan.GetSessionID());
            // A dead player likewise blocks without any return, so the totals still show only the
            // first block's +3.
            p.OnDeath();
            Assert.True(Block(p, foe));
            Assert.Equal((stamina, health + 3f), Stats(p));
        }), new ExtraStatEntry("ArmorCharredWarlordCape_DO", ExtraStatType.BlockStaminaReturn, -10f, ExtraSourceType.ItemDrop));
    }

    /// <summary>Starts an attack whose chain window opens at 0.12 s, and steps it by 0.1 s.</summary>
    private static bool StartAndStep(Player p)
    {
        Assert.True(p.StartAttack(null, false));
        // The chain window opens at 0.12 s, so it is reached only when attack speed scales the 0.1
        // s step to at least that: 1.5 × 0.1 = 0.15 passes, 1.0 × 0.1 does not.
        p.UpdateAttack(0.1f);
        return p.GetCurrentAttack().CanStartChainAttack();
    }

    private static void Attacking(Player p, params ItemDrop.ItemData[] items)
    {
        foreach (ItemDrop.ItemData item in items) p.EquipItem(item);
        // The weapon is equipped last, after the items whose table entries give it attack speed.
        p.EquipItem(new ItemDrop.ItemData { m_shared = { m_itemType = Type.OneHandedWeapon, m_attack = { m_chainTime = 0.12f } } });
    }

    [Fact]
    public void AttackSpeed_ScalesAnimationAndAttackStep_ResetOnStopStaggerAndDeath()
    {
        Run(p =>
        {
            Attacking(p, Item("ArmorCaptainChest_DO", Type.Chest));
            Animator animator = p.GetComponentInChildren<Animator>();
            Assert.True(StartAndStep(p));
            // A +50 entry gives an animator speed of 1 + 50 / 100 = 1.5 while the attack runs.
            Assert.Equal(1.5f, animator.speed);
            p.FreezeFrame(0.15f);
            CharacterAnimEvent animEvent = p.GetComponentInChildren<CharacterAnimEvent>();
            animEvent.UpdateFreezeFrame(0.02f);
            // During a freeze frame the animator is held at 0.0001 rather than 0.
            Assert.Equal(0.0001f, animator.speed);
            animEvent.UpdateFreezeFrame(0.1f);
            // A speed set from outside between freeze updates does not stick; the next update puts
            // the attack's 1.5 back.
            p.GetComponent<ZSyncAnimation>().SetSpeed(1f);
            animEvent.UpdateFreezeFrame(0.02f);
            Assert.Equal(1.5f, animator.speed);
            p.GetCurrentAttack().Stop();
            Assert.Equal(1f, animator.speed);
            // A stagger and a death each end a fresh attack and must put the animator back to
            // normal speed.
            foreach (Action interrupt in new Action[] { () => p.RPC_Stagger(0L, Vector3.zero), p.OnDeath })
            {
                Assert.True(p.StartAttack(null, false));
                Assert.Equal(1.5f, animator.speed);
                interrupt();
                Assert.Equal(1f, animator.speed);
            }
        }, new ExtraStatEntry("ArmorCaptainChest_DO", ExtraStatType.AttackSpeed, 50f, ExtraSourceType.ItemDrop));
    }

    [Fact]
    public void AttackSpeed_BonusesAddUp_AndMinus100OrLessKeepsNormalSpeed()
    {
        var legs = new ExtraStatEntry("ArmorCaptainLegs_DO", ExtraStatType.AttackSpeed, 15f, ExtraSourceType.ItemDrop);
        Run(p =>
        {
            Attacking(p, Item("ArmorCaptainChest_DO", Type.Chest), Item("ArmorCaptainLegs_DO", Type.Legs));
            Animator animator = p.GetComponentInChildren<Animator>();
            Assert.True(StartAndStep(p));
            // Bonuses add up: 10 + 15 = 25 percent gives 1.25, and 0.125 s of step reaches the
            // 0.12 chain window.
            Assert.Equal(1.25f, animator.speed);
            p.GetCurrentAttack().Stop();
            // The entry is changed in place, which the table sees without re-adding it; 10 - 110 =
            // -100 keeps speed at 1, so 0.1 s falls short of the chain window.
            legs.Value = -110f;
            Assert.False(StartAndStep(p));
            Assert.Equal(1f, animator.speed);
        }, new ExtraStatEntry("ArmorCaptainChest_DO", ExtraStatType.AttackSpeed, 10f, ExtraSourceType.ItemDrop),
           legs);
    }

    /// <summary>
    /// Registers a status effect named Wet in ObjectDB so the hash form of AddStatusEffect can find
    /// it; it is removed again even if the test throws.
    /// </summary>
    private static void WithWet(Action<StatusEffect> test)
    {
        StatusEffect wet = ScriptableObject.CreateInstance<StatusEffect>();
        wet.name = "Wet";
        ObjectDB.instance.m_StatusEffects.Add(wet);
        try { test(wet); }
        finally { ObjectDB.instance.m_StatusEffects.Remove(wet); }
    }

    [Fact]
    public void WetImmunity_RefusesWetThroughBothAddStatusEffectForms()
    {
        Run(p => WithWet(wet =>
        {
            SEMan seman = p.GetSEMan();
            Assert.NotNull(seman.AddStatusEffect(SEMan.s_statusEffectWet));
            seman.RemoveStatusEffect(SEMan.s_statusEffectWet);
            p.EquipItem(Item("ArmorCaptainChest_DO", Type.Chest));
            // Once the immunity item is on, both the hash form and the object form are refused and
            // return null.
            Assert.Null(seman.AddStatusEffect(SEMan.s_statusEffectWet));
            Assert.Null(seman.AddStatusEffect(wet));
            Assert.Empty(seman.GetStatusEffects());
        }), new ExtraStatEntry("ArmorCaptainChest_DO", ExtraStatType.WetImmune, 1f, ExtraSourceType.ItemDrop));
    }

    [Fact]
    public void WetImmunity_AnActiveEffectCanGiveItToo()
    {
        Run(p => WithWet(_ =>
        {
            SEMan seman = p.GetSEMan();
            StatusEffect legionary = ObjectDB.instance.m_StatusEffects.Single(s => s.name == "SE_LegionaryArmor_DO");
            Assert.NotNull(seman.AddStatusEffect(legionary));
            // The legionary effect's entry alone gives immunity, so it stays the only active
            // effect.
            Assert.Null(seman.AddStatusEffect(SEMan.s_statusEffectWet));
            Assert.Single(seman.GetStatusEffects());
        }), new ExtraStatEntry("SE_LegionaryArmor_DO", ExtraStatType.WetImmune, 1f, ExtraSourceType.StatusEffect));
    }

    [Fact]
    public void SkillBonus_APlayerHoldsAndRaisesThrowing_TheLegionaryEffectAddsTwoAndNamesIt()
    {
        Run(p =>
        {
            StatusEffect asset = ObjectDB.instance.m_StatusEffects.Single(s => s.name == "SE_LegionaryArmor_DO");
            StatusEffect legionary = p.GetSEMan().AddStatusEffect(asset);
            // AddStatusEffect returns a new instance rather than the ObjectDB asset, and the
            // tooltip is read from that instance.
            Assert.NotSame(asset, legionary);
            Skills.SkillType throwing = CustomSkills.GetSkillType("Throwing");
            p.GetSkills().RaiseSkill(throwing);
            p.GetSkills().RaiseSkill(Skills.SkillType.Swords, 5f);
            // Throwing reads 3, one raised plus the effect's 2, while Swords, with no bonus, reads
            // exactly its raise of 5.
            Assert.Equal(3f, p.GetSkillLevel(throwing));
            Assert.Equal(5f, p.GetSkillLevel(Skills.SkillType.Swords));
            Assert.Contains("Throwing <color=orange>+2</color>\n", legionary.GetTooltipString());
        });
    }

    [Fact]
    public void CustomSkills_AnUnknownNameThrows()
    {
        // Lookup of a name that is not a registered custom skill throws KeyNotFoundException.
        Assert.Throws<KeyNotFoundException>(() => CustomSkills.GetSkillType("Sailing"));
    }
}
