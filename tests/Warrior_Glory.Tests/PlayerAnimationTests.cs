/*
 * Tests the player animation system, which swaps the Animator to an override controller holding a
 * weapon's profile clips. Rig builds players on a small controller with five named clips and
 * rewrites bundle clips to chosen lengths and Hit times. It drives the private FixedUpdate through
 * reflection and puts all shared state back on Dispose. The tests cover overrides following the
 * equipped weapon, speed, turning and root motion of a custom clip, hit-stop scaling, the chain
 * guard on restarting a primary attack, and syncing a profile to remote copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using ItemManager;
using UnityEngine;
using Xunit;

namespace Warrior_Glory.Tests;

/// <summary>
/// Players for the animation tests: a body with the game's components and a model child with the
/// Animator on a base controller that holds clips with the game's names. Dispose puts back the
/// local player, the bundle clips' data and the effect record, and removes the players.
/// </summary>
internal sealed class Rig : IDisposable
{
	public static readonly AssetBundle Bundle = PrefabManager.RegisterAssetBundle("warrior_glory", "assets");
	/// <summary>
	/// Player.FixedUpdate is not public, so it is called through reflection.
	/// </summary>
	private static readonly MethodInfo s_fixedUpdate = AccessTools.Method(typeof(Player), "FixedUpdate");
	private readonly Player m_oldLocal = Player.m_localPlayer;
	/// <summary>
	/// The count of the effect record when the rig is made; Dispose trims only what was added after
	/// it.
	/// </summary>
	private readonly int m_created = EffectList.s_created.Count;
	private readonly List<Player> m_players = new();
	/// <summary>
	/// Each rewritten clip's original length and events, kept so Dispose can restore them.
	/// </summary>
	private readonly List<(AnimationClip, float, AnimationEvent[])> m_clips = new();

	/// <summary>
	/// Triggers map to the state clip names, and the five clips are what an override controller
	/// lists as its overrides.
	/// </summary>
	public readonly RuntimeAnimatorController Controller = new()
	{
		m_triggers = { ["attack"] = "DualAxes Attack 1", ["attack2"] = "DualAxes Attack 2 2", ["secondary"] = "Sword-Attack-R4" },
		m_clips = new[] { "DualAxes Attack 1", "DualAxes Attack 2 2", "Sword-Attack-R4", "IdleTweaked", "Walk New" }.Select(n => new AnimationClip { name = n }).ToList()
	};

	public Player NewPlayer(ZDO remoteOf = null)
	{
		Player player = GameFixture.NewPlayer(Controller, remoteOf);
		// Every player made here is tracked so Dispose removes it from the registries.
		m_players.Add(player);
		return player;
	}

	public Player Local(string weapon, float chainTime = 0f)
	{
		Player player = NewPlayer();
		Player.m_localPlayer = player;
		player.EquipItem(Weapon(weapon, chainTime));
		// One FixedUpdate lets the animation system install the weapon's overrides, since
		// equipping alone leaves the base controller, as Overrides_FollowTheWeaponInHand shows.
		FixedUpdate(player);
		return player;
	}

	/// <summary>
	/// The bundle prefab is tried first, then ObjectDB; the primary attack uses the attack trigger
	/// and the secondary the secondary trigger.
	/// </summary>
	public static ItemDrop.ItemData Weapon(string prefab, float chainTime = 0f) => new()
	{
		m_dropPrefab = Bundle.LoadAsset<GameObject>(prefab) ?? ObjectDB.instance.GetItemPrefab(prefab),
		m_shared =
		{
			m_itemType = ItemDrop.ItemData.ItemType.OneHandedWeapon,
			m_attack = new Attack { m_attackAnimation = "attack", m_chainTime = chainTime },
			m_secondaryAttack = new Attack { m_attackAnimation = "secondary" }
		}
	};

	/// <summary>The bundle's clip with the length and "Hit" events a test needs; put back on Dispose.</summary>
	public AnimationClip Clip(string name, float length, params float[] hits)
	{
		AnimationClip clip = Bundle.LoadAsset<AnimationClip>(name);
		// The originals are recorded before the clip is changed, so Dispose can restore them.
		m_clips.Add((clip, clip.length, clip.events));
		clip.length = length;
		clip.events = hits.Select(t => new AnimationEvent { time = t, functionName = "Hit" }).ToArray();
		return clip;
	}

	public static Animator Anim(Player player) => player.GetComponentInChildren<Animator>();
	public static CharacterAnimEvent AnimEvent(Player player) => player.GetComponentInChildren<CharacterAnimEvent>();
	/// <summary>
	/// Normalized time times state length gives seconds into the clip, for example 0.35 on a 1 s
	/// clip is 0.35 s.
	/// </summary>
	public static float ClipTime(Player player) => Anim(player).GetCurrentAnimatorStateInfo(0).normalizedTime * Anim(player).GetCurrentAnimatorStateInfo(0).length;
	public static void FixedUpdate(Player player) => s_fixedUpdate.Invoke(player, null);

	/// <summary>A frame: the animator moves on, then the physics step.</summary>
	public static void Step(Player player)
	{
		Anim(player).Update(Time.fixedDeltaTime);
		FixedUpdate(player);
	}

	public void Dispose()
	{
		Player.m_localPlayer = m_oldLocal;
		ZNetView.s_useZDO = null;
		foreach ((AnimationClip clip, float length, AnimationEvent[] events) in m_clips)
		{
			clip.length = length;
			clip.events = events;
		}
		// Drops only the effects created since the rig was made, so counts in later tests start
		// from the same record.
		EffectList.s_created.RemoveRange(m_created, EffectList.s_created.Count - m_created);
		foreach (Player player in m_players)
		{
			Character.s_characters.Remove(player);
			Player.s_players.Remove(player);
			UnityEngine.Object.Destroy(player.gameObject);
		}
	}
}

[Collection("Game")]
public class PlayerAnimationTests
{
	private static AnimationClip Clip(string name) => Rig.Bundle.LoadAsset<AnimationClip>(name);

	[Fact]
	public void Overrides_FollowTheWeaponInHand()
	{
		using var rig = new Rig();
		Player player = rig.NewPlayer();
		Player.m_localPlayer = player;
		// Start is not public, so it is invoked through reflection with the new player already set
		// as local.
		AccessTools.Method(typeof(Player), "Start").Invoke(player, null);
		Assert.DoesNotContain(Harmony.GetAllPatchedMethods(), m => Harmony.GetPatchInfo(m).Owners.Contains("Solrirex.PlayerAnimationSystem.DualWieldCompatibility"));
		ItemDrop.ItemData gladius = Rig.Weapon("GladiusBronze_DO");
		player.EquipItem(gladius);
		// Equipping alone keeps the base controller; the swap waits for FixedUpdate.
		Assert.Same(rig.Controller, Rig.Anim(player).runtimeAnimatorController);

		Rig.FixedUpdate(player);
		var overrideController = Assert.IsType<AnimatorOverrideController>(Rig.Anim(player).runtimeAnimatorController);
		Assert.Equal("WG_PlayerAnimationSystem_OverrideController", overrideController.name);
		Assert.Same(Clip("spear_chain_01_DO"), overrideController["DualAxes Attack 1"]);
		Assert.Same(Clip("gladius_secondary_DO"), overrideController["Sword-Attack-R4"]);
		Assert.Same(Clip("spear_idle_DO"), overrideController["IdleTweaked"]);
		// Walk New has no clip in the gladius profile, so it stays unoverridden.
		Assert.Null(overrideController["Walk New"]);

		player.UnequipItem(gladius);
		Rig.FixedUpdate(player);
		// Unequipping keeps the same override controller but clears all five of its overrides to
		// null.
		Assert.Same(overrideController, Rig.Anim(player).runtimeAnimatorController);
		var overrides = new List<KeyValuePair<AnimationClip, AnimationClip>>();
		overrideController.GetOverrides(overrides);
		Assert.Equal(5, overrides.Count);
		Assert.All(overrides, pair => Assert.Null(pair.Value));
	}

	[Fact]
	public void CustomClip_SetsSpeed_TurnsToLook_AndMovesByRootMotion()
	{
		using var rig = new Rig();
		rig.Clip("dagger_dual_secondary_DO", 1f);
		Player player = rig.Local("DaggerDualBronze_DO");
		Animator animator = Rig.Anim(player);
		// A preset speed of 1.25 that the custom clip's own speed replaces and that must come back
		// when the attack ends.
		animator.speed = 1.25f;
		player.SetLookDir(Vector3.right);
		Assert.True(player.StartAttack(null, true));

		Rig.Step(player);
		Assert.Equal(0.6f, animator.speed, 4);
		// The first step turns only 14.4 degrees toward the look direction, which is at 90
		// degrees.
		Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 14.4f, 0f), player.transform.rotation) < 0.01f);

		// Twin daggers: -5 m over 0.234375..0.59375 of the clip; the first step inside only marks the phase.
		while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime + 0.012f < 0.234375f) Rig.Step(player);
		Rig.Step(player);
		// The step that enters the phase only marks it and gives no root motion.
		Assert.Equal(Vector3.zero, player.GetRootMotion());
		Rig.Step(player);
		// The next step moves -5 × 0.012 / 0.359375 ≈ -0.167 m, the 5 m spread evenly over the
		// phase's 0.234375 to 0.59375 span; by then the body faces the look direction fully.
		Assert.Equal(-5f * 0.012f / 0.359375f, player.GetRootMotion().x, 3);
		Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 90f, 0f), player.transform.rotation) < 0.01f);

		// Capped at 200 steps in case the attack never ends; afterwards the preset 1.25 speed must
		// be back.
		for (int i = 0; i < 200 && player.InAttack(); i++) Rig.Step(player);
		Assert.False(player.InAttack());
		Assert.Equal(1.25f, animator.speed);
	}

	[Fact]
	public void HitStop_ShortensWithAFasterCustomClip()
	{
		using var rig = new Rig();
		Player player = rig.Local("ClawDualIronDO");
		Assert.True(player.StartAttack(null, false));
		Rig.Step(player);
		player.FreezeFrame(0.15f);
		// A 0.15 s hit stop during this faster custom clip becomes 0.15 / 1.35 ≈ 0.111 s.
		Assert.Equal(0.15f / 1.35f, Rig.AnimEvent(player).GetPauseTimer(), 4);
	}

	[Fact]
	public void HitStop_OnlyTheHitFreezeOfAFasterClip_NeverUnderTheFloor()
	{
		// The profile registry is shared through AppDomain data, so an entry added here reaches
		// the animation system.
		var registry = (Dictionary<string, Dictionary<string, object>>)AppDomain.CurrentDomain.GetData("DO_PlayerAnimationSystem_Profiles");
		var profiles = (System.Collections.IDictionary)AccessTools.Field(typeof(PlayerAnimationSystem), "s_profiles").GetValue(null);
		registry["Test::fast"] = new()
		{
			["weaponPrefabNames"] = new[] { "Hammer" },
			["attackOverrides"] = new List<Dictionary<string, object>> { new() { ["vanillaClipName"] = "DualAxes Attack 1", ["customClip"] = Clip("saber_chain_01_DO"), ["speed"] = 8f } }
		};
		try
		{
			using var rig = new Rig();
			Player player = rig.Local("Hammer");
			player.FreezeFrame(0.15f);
			// Before any attack, no custom clip is playing and the freeze is left at 0.15.
			Assert.Equal(0.15f, Rig.AnimEvent(player).GetPauseTimer(), 4);
			Assert.True(player.StartAttack(null, false));
			Rig.Step(player);
			player.FreezeFrame(0.3f);
			// A 0.3 freeze is left as it is; only the 0.15 hit freeze is scaled.
			Assert.Equal(0.3f, Rig.AnimEvent(player).GetPauseTimer(), 4);
			player.FreezeFrame(0.15f);
			// 0.15 / 8 = 0.01875 would fall under the floor, so the pause comes out at 0.03.
			Assert.Equal(0.03f, Rig.AnimEvent(player).GetPauseTimer(), 4);

			Player slow = rig.Local("SpearBronze_DO");
			Assert.True(slow.StartAttack(null, false));
			Rig.Step(slow);
			slow.FreezeFrame(0.15f);
			Assert.Equal(0.15f, Rig.AnimEvent(slow).GetPauseTimer(), 4);
		}
		finally
		{
			registry.Remove("Test::fast");
			// Removing the registry entry alone would leave the cached Hammer profile in the
			// private s_profiles, so both are removed.
			profiles.Remove("Hammer");
		}
	}

	[Fact]
	public void ChainGuard_BlocksAPrimaryRestartBeforeTheChainWindow()
	{
		using var rig = new Rig();
		Player player = rig.Local("GladiusBronze_DO", 0.5f);
		Assert.True(player.StartAttack(null, false));
		Attack attack = player.GetCurrentAttack();
		// With a 0.5 chain time, a second primary start before the window opens is refused and the
		// running attack stays.
		Assert.False(player.StartAttack(null, false));
		Assert.Same(attack, player.GetCurrentAttack());
	}

	[Fact]
	public void ChainGuard_LetsSecondaryAttacksAndAnOpenChainWindowThrough()
	{
		using var rig = new Rig();
		Player player = rig.Local("GladiusBronze_DO", 0.5f);
		Assert.True(player.StartAttack(null, false));
		Assert.True(player.StartAttack(null, true));
		// After the secondary attack, a primary starts again; the guard then refuses further
		// primaries until the new attack's chain window opens.
		Assert.True(player.StartAttack(null, false));
		Attack attack = player.GetCurrentAttack();
		while (!attack.CanStartChainAttack())
		{
			Assert.False(player.StartAttack(null, false));
			Rig.FixedUpdate(player);
		}
		Assert.True(player.StartAttack(null, false));
		Assert.NotSame(attack, player.GetCurrentAttack());

		// Wood has no profile, so the guard does not apply and an immediate restart succeeds.
		Player plain = rig.Local("Wood", 0.5f);
		Assert.True(plain.StartAttack(null, false));
		Assert.True(plain.StartAttack(null, false));
	}

	[Fact]
	public void TriggerSync_CarriesTheExternalProfileToRemoteCopies()
	{
		using var rig = new Rig();
		Player local = rig.Local("Wood");
		// A remote copy built on the local player's ZDO, which receives the animation trigger
		// through that ZDO.
		Player remote = rig.NewPlayer(local.GetNView().GetZDO());
		// The provider names a profile only for the local player, so the remote copy can get it
		// only through the sync.
		Func<Player, string> provider = p => p == local ? "ChakramBronze_DO" : null;
		PlayerAnimationSystem.ResolveExternalAnimationProfile = provider;
		try
		{
			local.GetComponent<ZSyncAnimation>().SetTrigger("attack");
			Rig.Anim(remote).Update(0.01f);
			var overrideController = Assert.IsType<AnimatorOverrideController>(Rig.Anim(remote).runtimeAnimatorController);
			Assert.Equal("WG_PlayerAnimationSystem_OverrideController", overrideController.name);
			Assert.Same(Clip("chakram_chain_01_DO"), Rig.Anim(remote).GetCurrentAnimatorClipInfo(0).Single().clip);
		}
		finally
		{
			PlayerAnimationSystem.ResolveExternalAnimationProfile = null;
			((List<Func<Player, string>>)AppDomain.CurrentDomain.GetData("DO_PlayerAnimationSystem_ExternalProviders")).Remove(provider);
		}
	}
}
