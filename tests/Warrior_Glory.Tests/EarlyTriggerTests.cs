/*
 * Checks that weapons with an early-trigger definition create their trigger effect during the
 * physics step, shortly before the clip's Hit event and once per event, and that other weapons
 * create it at the event itself. Each test shortens a bundle clip to 1 s with chosen Hit times and
 * equips a marker effect prefab. It then alternates animator steps and FixedUpdate calls,
 * recording which of the two created each new effect.
 */
using UnityEngine;
using Xunit;

namespace Warrior_Glory.Tests;

[Collection("Game")]
public class EarlyTriggerTests
{
	/// <summary>
	/// Counts instantiated copies of the marker prefab, since Unity names an instantiated object
	/// after its prefab with "(Clone)" appended.
	/// </summary>
	private static int Made() => EffectList.s_created.FindAll(go => go.name == "fx_test_trigger(Clone)").Count;

	/// <summary>Runs the attack to its end; the clip time of each frame at which an effect was made.</summary>
	private static System.Collections.Generic.List<(float time, bool inFixedUpdate)> RunAttack(Player player, ItemDrop.ItemData weapon)
	{
		var made = new System.Collections.Generic.List<(float, bool)>();
		EffectList list = weapon.m_shared.m_triggerEffect;
		Assert.True(player.StartAttack(null, false));
		// The cap of 300 iterations ends the loop even if the attack never finishes.
		for (int i = 0; i < 300 && player.GetCurrentAttack() != null; i++)
		{
			int before = Made();
			Rig.Anim(player).Update(Time.fixedDeltaTime);
			if (Made() > before) made.Add((Rig.ClipTime(player), false));
			// The weapon's trigger list must still be the same object after the animator step; the
			// assertion fails if anything replaces it there.
			Assert.Same(list, weapon.m_shared.m_triggerEffect);
			before = Made();
			Rig.FixedUpdate(player);
			if (Made() > before) made.Add((Rig.ClipTime(player), true));
		}
		return made;
	}

	private static ItemDrop.ItemData Equip(Player player)
	{
		ItemDrop.ItemData weapon = player.GetCurrentWeapon();
		GameObject fx = new("fx_test_trigger");
		fx.transform.SetParent(player.transform, false);
		weapon.m_shared.m_triggerEffect = new EffectList { m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = fx } } };
		return weapon;
	}

	[Fact]
	public void ScytheAndHeavyClub_PlayTheirTriggerEffectsEarly_AndSilenceTheRealOnes()
	{
		using var rig = new Rig();
		rig.Clip("scythe_heavy_chain_01_DO", 1f, 0.5f);
		Player player = rig.Local("ScytheHeavyBronze_DO");
		ItemDrop.ItemData weapon = Equip(player);

		var made = RunAttack(player, weapon);
		(float time, bool inFixedUpdate) = Assert.Single(made);
		Assert.True(inFixedUpdate);
		// With the Hit at 0.5, the window opens at 0.5 - 0.18 × 0.85 = 0.347 and is one fixed step
		// times 0.85 wide.
		float start = 0.5f - 0.18f * 0.85f;
		Assert.InRange(time, start, start + Time.fixedDeltaTime * 0.85f);

		// The heavy club advances its attack's own effect rather than the weapon's.
		rig.Clip("club_heavy_chain_01_DO", 1f, 0.6f);
		Player club = rig.Local("ClubHeavyIronDO");
		ItemDrop.ItemData clubWeapon = Equip(club);
		(clubWeapon.m_shared.m_attack.m_triggerEffect, clubWeapon.m_shared.m_triggerEffect) = (clubWeapon.m_shared.m_triggerEffect, new EffectList());
		(time, inFixedUpdate) = Assert.Single(RunAttack(club, clubWeapon));
		Assert.True(inFixedUpdate);
		start = 0.6f - 0.40f * 0.95f;
		Assert.InRange(time, start, start + Time.fixedDeltaTime * 0.95f);
	}

	[Fact]
	public void EachEventPlaysOnce_AndWeaponsWithoutADefinitionPlayAtTheEvent()
	{
		using var rig = new Rig();
		rig.Clip("scythe_heavy_chain_02_DO", 1f, 0.6f, 0.3f);
		Player player = rig.Local("ScytheHeavyIron_DO");
		ItemDrop.ItemData weapon = Equip(player);
		weapon.m_shared.m_attack.m_attackAnimation = "attack2";
		var made = RunAttack(player, weapon);
		// The hits were given as 0.6 then 0.3, yet made[0] is the earlier one: 0.3 - 0.153 =
		// 0.147, then 0.6 - 0.153 = 0.447.
		Assert.Equal(2, made.Count);
		Assert.All(made, m => Assert.True(m.inFixedUpdate));
		Assert.InRange(made[0].time, 0.3f - 0.153f, 0.3f - 0.153f + 0.017f);
		Assert.InRange(made[1].time, 0.6f - 0.153f, 0.6f - 0.153f + 0.017f);

		rig.Clip("spear_chain_01_DO", 1f, 0.5f);
		Player spear = rig.Local("SpearBronze_DO");
		var atEvent = RunAttack(spear, Equip(spear));
		// Without a definition, the effect comes from the animator step, where the Hit event
		// fires.
		Assert.False(Assert.Single(atEvent).inFixedUpdate);
	}
}
