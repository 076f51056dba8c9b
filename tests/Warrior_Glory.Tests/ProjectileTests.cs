/*
 * Checks two projectile behaviours on real prefab copies from the scene: whether a javelin that
 * spawns on time-to-live skips its spawn on hit, and how a chakram copy picks the owner of itself
 * and its child parts. Tests build objects with Copy, Someone and Add, and Made records them in
 * _made. Cleanup runs in a finally block, so destroyed objects and stale character and player
 * registry entries don't reach later tests in the shared Game collection. SpawnsOnHit sets up a
 * copy where every stay rule holds, lets a test change one field, then triggers one hit and reads
 * the spawn count.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Warrior_Glory.Tests;

[Collection("Game")]
public class ProjectileTests
{
    /// <summary>
    /// Prefab names looked up in ZNetScene; Javelin is also written onto a copy's name to show the
    /// skip goes by name.
    /// </summary>
    private const string Javelin = "projectile_throwing_javelin_iron_DO", Chakram = "projectile_chakram_iron_DO";
    /// <summary>
    /// Every object a test makes is recorded here, so Cleanup can destroy it even after a failing
    /// assert.
    /// </summary>
    private readonly List<GameObject> _made = new();

    /// <summary>
    /// The fixture is taken only so xUnit starts the shared game for the collection before any test
    /// runs.
    /// </summary>
    public ProjectileTests(GameFixture _) { }

    private GameObject Made(GameObject go)
    {
        _made.Add(go);
        return go;
    }

    /// <summary>
    /// The parent matters for owner lookup: a chakram copied under a character takes that character
    /// as its owner.
    /// </summary>
    private GameObject Copy(string prefab, Transform parent = null) => Made(Object.Instantiate(ZNetScene.instance.GetPrefab(prefab), parent));

    /// <summary>
    /// Adds a child with component T and keeps its local transform values; it is not recorded, so
    /// callers record its top object when placing it on a prefab, or it stays on the prefab for
    /// later copies.
    /// </summary>
    private T Add<T>(GameObject parent, string name) where T : Component
    {
        GameObject go = new(name);
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Creates a recorded bare object carrying a Character or Player component of type T.
    /// </summary>
    private T Someone<T>(string name) where T : Character => Made(new GameObject(name)).AddComponent<T>();

    private void Cleanup()
    {
        foreach (GameObject go in _made) Object.Destroy(go);
        // Registry entries that now compare as null are dropped, so later tests don't iterate over
        // them.
        Character.s_characters.RemoveAll(c => c == null);
        Player.s_players.RemoveAll(p => p == null);
    }

    /// <summary>A projectile copy set to spawn on TTL and to stay after any hit; returns how often it spawned on one hit.</summary>
    private int SpawnsOnHit(GameObject copy, System.Action<Projectile> change = null)
    {
        Projectile p = copy.GetComponent<Projectile>();
        // With spawn on TTL, both stay flags and a positive stay TTL, the javelin meets every stay
        // rule; each case in the second fact breaks one rule to bring the on-hit spawn back.
        p.m_spawnOnTtl = p.m_stayAfterHitStatic = p.m_stayAfterHitDynamic = true;
        p.m_stayTTL = 2f;
        change?.Invoke(p);
        // A null collider and a zero point drive the hit without any struck object, so only the
        // projectile's own fields decide the spawn.
        p.OnHit(null, Vector3.zero, false, Vector3.up);
        return p.m_spawnCount;
    }

    [Fact]
    public void Javelin_ThatSpawnsOnTtl_SkipsItsOnHitSpawn_OtherProjectilesSpawnOnce()
    {
        try
        {
            // 0 for the javelin and 1 for the chakram under identical flags show the skip belongs
            // to the javelin alone.
            Assert.Equal(0, SpawnsOnHit(Copy(Javelin)));
            Assert.Equal(1, SpawnsOnHit(Copy(Chakram)));
        }
        finally { Cleanup(); }
    }

    [Fact]
    public void Javelin_SpawnsOnHit_UnlessEveryStayRuleHolds_AndByPrefabNameOnly()
    {
        try
        {
            // Each of these four lines breaks one stay rule, and any one of them is enough for the
            // single on-hit spawn.
            Assert.Equal(1, SpawnsOnHit(Copy(Javelin), p => p.m_spawnOnTtl = false));
            Assert.Equal(1, SpawnsOnHit(Copy(Javelin), p => p.m_stayTTL = 0f));
            Assert.Equal(1, SpawnsOnHit(Copy(Javelin), p => p.m_stayAfterHitDynamic = false));
            Assert.Equal(1, SpawnsOnHit(Copy(Javelin), p => p.m_onlyStopOnTerrain = true));
            // The check goes by the object's name: the bare prefab name still skips, as does the
            // default clone name, while another javelin name with the clone suffix spawns once.
            Assert.Equal(0, SpawnsOnHit(Copy(Javelin), p => p.gameObject.name = Javelin));
            Assert.Equal(1, SpawnsOnHit(Copy(Javelin), p => p.gameObject.name = "projectile_throwing_javelin_DO(Clone)"));
        }
        finally { Cleanup(); }
    }

    [Fact]
    public void Chakram_OwnedHere_TakesThisSession_AndItsParts_TheLocalPlayer()
    {
        GameObject prefab = ZNetScene.instance.GetPrefab(Chakram);
        Player local = Player.m_localPlayer;
        try
        {
            // Both children go onto the prefab itself, so every later copy carries them; the blade
            // is recorded and Cleanup removes the shard with it.
            Made(Add<Aoe>(prefab, "blade").gameObject);
            Add<Projectile>(prefab.transform.Find("blade").gameObject, "shard");
            // A fresh local player, put back from local in finally, gives owner assignment a known
            // target.
            Player.m_localPlayer = Someone<Player>("WG_TestLocal");

            GameObject copy = Copy(Chakram);
            // A copy made here is owned by this session in its ZDO, and the projectile, its Aoe
            // child and the nested projectile all take the local player.
            Assert.Equal(ZDOMan.GetSessionID(), copy.GetComponent<ZNetView>().GetZDO().GetOwner());
            Assert.Same(Player.m_localPlayer, copy.GetComponent<Projectile>().m_owner);
            Assert.Same(Player.m_localPlayer, copy.GetComponentInChildren<Aoe>().m_owner);
            Assert.Same(Player.m_localPlayer, copy.transform.Find("blade/shard").GetComponent<Projectile>().m_owner);

            // A javelin copy gets no owner, so the assignment is tied to the chakram.
            Assert.Null(Copy(Javelin).GetComponent<Projectile>().m_owner);
        }
        finally
        {
            Player.m_localPlayer = local;
            Cleanup();
        }
    }

    [Fact]
    public void Chakram_OwnerComesFromItsCharacter_ThenItsThrower_KeepsSetOwners_AndNeedsOwnership()
    {
        GameObject prefab = ZNetScene.instance.GetPrefab(Chakram);
        Player local = Player.m_localPlayer;
        try
        {
            // An Aoe child with an owner already set on the prefab; the copy below keeps that
            // owner rather than taking the carrier.
            Aoe kept = Add<Aoe>(prefab, "kept");
            Made(kept.gameObject);
            kept.m_owner = Someone<Character>("WG_TestKept");
            Player.m_localPlayer = Someone<Player>("WG_TestLocal");

            Character carrier = Someone<Character>("WG_TestCarrier");
            // Copied under a character, the projectile takes that character as owner ahead of the
            // local player.
            GameObject carried = Copy(Chakram, carrier.transform);
            Assert.Same(carrier, carried.GetComponent<Projectile>().m_owner);
            Assert.Same(kept.m_owner, carried.GetComponentInChildren<Aoe>().m_owner);

            // With no local player and no parent character, the owner stays null until set by
            // hand.
            Player.m_localPlayer = null;
            GameObject thrown = Copy(Chakram);
            Assert.Null(thrown.GetComponent<Projectile>().m_owner);
            Character thrower = Someone<Character>("WG_TestThrower");
            // Once the projectile has an owner, an Aoe added afterwards takes that owner too.
            thrown.GetComponent<Projectile>().m_owner = thrower;
            Assert.Same(thrower, Add<Aoe>(thrown, "burst").m_owner);

            Player.m_localPlayer = Someone<Player>("WG_TestLocal2");
            // s_useZDO hands the next copy a ZDO owned by session 77, so it isn't owned here and
            // gets no owner even though a local player exists.
            ZNetView.s_useZDO = new ZDO(new ZDOID(77, 1), 77);
            GameObject remote = Copy(Chakram);
            Assert.Null(remote.GetComponent<Projectile>().m_owner);
            Assert.Equal(77, remote.GetComponent<ZNetView>().GetZDO().GetOwner());
        }
        finally
        {
            // Reset so later copies create their own ZDOs again.
            ZNetView.s_useZDO = null;
            Player.m_localPlayer = local;
            Cleanup();
        }
    }
}
