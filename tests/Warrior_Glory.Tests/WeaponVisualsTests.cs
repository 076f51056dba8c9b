/*
 * Tests weapon visuals built from child attach points on the dagger's item prefab: a mirror copy
 * in the left hand, mirror copies on item stands and back slots, extra pieces on body bones, and
 * which attach point a stand shows. Each test adds attach children to the shared prefab through
 * Child, builds a body through Body, drives VisEquipment or ItemStand and inspects the result.
 * Cleanup destroys everything made, prefab children included, returning the prefab to its earlier
 * shape. The DirectionalTrailFix map (Visuals) and the WeaponExtraAttachments cache (Cache) are
 * private, so they are read and cleared through reflection.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Warrior_Glory.Tests;

[Collection("Game")]
public class WeaponVisualsTests
{
    private const string Dagger = "DaggerDualIron_DO";
    private readonly List<GameObject> _made = new();

    public WeaponVisualsTests(GameFixture _) { }

    private static GameObject Prefab => ObjectDB.instance.GetItemPrefab(Dagger);
    /// <summary>
    /// The stable hash the equip methods take for this item.
    /// </summary>
    private static int Hash => Dagger.GetStableHashCode();

    /// <summary>
    /// Maps each registered visual object to its item name; reading it shows which copies are
    /// registered and when they leave.
    /// </summary>
    private static Dictionary<GameObject, string> TrailFix =>
        (Dictionary<GameObject, string>)typeof(DirectionalTrailFix).GetField("Visuals", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;

    /// <summary>An object made for the test (under a prefab, a body or alone); all are destroyed at the end.</summary>
    private GameObject Child(GameObject parent, string name, Vector3 position = default)
    {
        GameObject go = new(name);
        // Without a parent the object stays at the scene root; local position is set after
        // parenting, so it is relative to the parent.
        if (parent != null) go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = position;
        _made.Add(go);
        return go;
    }

    private void Cleanup()
    {
        foreach (GameObject go in _made) Object.Destroy(go);
        Character.s_characters.RemoveAll(c => c == null);
        Player.s_players.RemoveAll(p => p == null);
    }

    private VisEquipment Body(bool player = false)
    {
        GameObject body = Child(null, "WG_TestBody");
        if (player) body.AddComponent<Player>();
        VisEquipment vis = body.AddComponent<VisEquipment>();
        // Each bone sits at its own offset, and the left hand is turned 90 degrees, so a mirror
        // matching it proves the copy takes the joint's rotation.
        vis.m_leftHand = Child(body, "LeftHand", new Vector3(0.3f, 1f, 0f)).transform;
        vis.m_leftHand.localRotation = Quaternion.Euler(0f, 90f, 0f);
        vis.m_rightHand = Child(body, "RightHand", new Vector3(-0.3f, 1f, 0f)).transform;
        vis.m_backMelee = Child(body, "BackMelee", new Vector3(0f, 1.2f, -0.2f)).transform;
        return vis;
    }

    [Fact]
    public void LeftHandMirror_IsBuiltOnceAtTheJoint_FollowsTrails_AndGoesWithTheItem()
    {
        try
        {
            Child(Prefab, "attach");
            // The mirror source is offset from the joint and carries a collider and a trail, to
            // see that the copy is moved onto the joint, its collider disabled and its trail
            // driven.
            GameObject source = Child(Prefab, "attach_mirror", new Vector3(-0.1f, 0f, 0.2f));
            source.AddComponent<BoxCollider>();
            Child(source, "trail").AddComponent<MeleeWeaponTrail>();
            VisEquipment vis = Body();

            vis.SetRightHandEquipped(Hash);
            Transform mirror = vis.m_leftHand.Find("WG_WeaponAttachMirror_" + Dagger);
            GameObject copy = mirror.gameObject;
            Assert.True(mirror.position == vis.m_leftHand.position && mirror.rotation == vis.m_leftHand.rotation);
            Assert.False(mirror.GetComponent<BoxCollider>().enabled);
            // The mirror and the right-hand copy are both registered under the dagger.
            Assert.Equal(Dagger, TrailFix[copy]);
            Assert.Equal(Dagger, TrailFix[vis.m_rightItemInstance]);

            vis.SetRightHandEquipped(Hash);
            // Equipping the same hash again keeps the existing mirror rather than adding another.
            Assert.Equal(1, vis.m_leftHand.childCount);
            Assert.Same(mirror, vis.m_leftHand.GetChild(0));

            MeleeWeaponTrail trail = mirror.GetComponentInChildren<MeleeWeaponTrail>();
            vis.SetWeaponTrails(true);
            Assert.True(trail.Emit);
            vis.SetWeaponTrails(false);
            Assert.False(trail.Emit);

            vis.SetRightHandEquipped("Iron".GetStableHashCode());
            // Switching to another item removes the mirror from the hand and from the registry.
            Assert.True(mirror == null);
            Assert.Equal(0, vis.m_leftHand.childCount);
            Assert.DoesNotContain(TrailFix.Keys, k => ReferenceEquals(k, copy));
        }
        finally { Cleanup(); }
    }

    [Fact]
    public void StandAndBackCopies_AreAddedOnce_FromTheirOwnAttachPoints()
    {
        try
        {
            // attach_mirror serves the stand and attach_mirror_back the back; their offsets from
            // attach and attach_back give the copies' local positions.
            Child(Prefab, "attach", new Vector3(0f, 0f, 0.2f));
            Child(Prefab, "attach_mirror", new Vector3(-0.1f, 0f, 0.2f));
            Child(Prefab, "attach_back", new Vector3(0f, 0.5f, 0f));
            GameObject backSource = Child(Prefab, "attach_mirror_back", new Vector3(0.2f, 0.5f, 0f));
            Child(backSource, "glow").AddComponent<ParticleIntensityScaler>();
            Child(backSource, "trail").AddComponent<MeleeWeaponTrail>().Emit = true;

            ItemStand stand = Child(null, "WG_TestStand").AddComponent<ItemStand>();
            stand.SetVisualItem(Hash, 2, 3);
            // Set twice to show the mirror isn't added again.
            stand.SetVisualItem(Hash, 2, 3);
            Transform shown = stand.transform.GetChild(0);
            Assert.Equal("attach(Clone)", shown.name);
            Assert.Equal(1, shown.childCount);
            Transform standMirror = shown.Find("WG_ItemStandMirror");
            // (-0.1, 0, 0.2) for attach_mirror less (0, 0, 0.2) for attach gives (-0.1, 0, 0).
            Assert.True(standMirror.localPosition == new Vector3(-0.1f, 0f, 0f));

            VisEquipment vis = Body();
            // The last argument is what the back copy's particle scaler shows as quality.
            vis.SetBackEquipped(0, Hash, 0, 0, 4);
            vis.SetBackEquipped(0, Hash, 0, 0, 4);
            GameObject back = vis.m_rightBackItemInstance;
            Assert.Equal(1, back.transform.childCount);
            Transform backMirror = back.transform.Find("WG_BackMirror");
            // (0.2, 0.5, 0) less attach_back's (0, 0.5, 0) gives (0.2, 0, 0).
            Assert.True(backMirror.localPosition == new Vector3(0.2f, 0f, 0f));
            Assert.Equal(4, backMirror.GetComponentInChildren<ParticleIntensityScaler>().m_quality);
            MeleeWeaponTrail trail = backMirror.GetComponentInChildren<MeleeWeaponTrail>();
            // The back copy's trail is fully off, Emit and enabled, though the source's trail
            // emitted.
            Assert.False(trail.Emit || trail.enabled);
        }
        finally { Cleanup(); }
    }

    [Fact]
    public void ExtraAttachments_SitOnTheirBones_WithTheItemsQuality_InEitherHand_AndGoWhenTheItemChanges() => WithItemType(ItemDrop.ItemData.ItemType.OneHandedWeapon, _ =>
    {
        Child(Prefab, "attach");
        // An attach point named after a bone, with a particle scaler inside, to check placement
        // and quality.
        Child(Child(Prefab, "attach_Spine2", new Vector3(0f, 0.4f, 0f)), "glow").AddComponent<ParticleIntensityScaler>();
        VisEquipment vis = Body(player: true);
        vis.m_visual = Child(vis.gameObject, "Visual");
        // Spine2 is found under Visual though it is nested under Hips.
        Transform spine = Child(Child(vis.m_visual, "Hips"), "Spine2", new Vector3(0f, 0.3f, 0f)).transform;

        vis.SetRightItem(Dagger, 2);
        vis.UpdateEquipmentVisuals();
        Transform extra = spine.Find("WG_Extra_attach_Spine2");
        Assert.True(extra.position == spine.position);
        // Quality 2 on the right item reaches the extra's scaler, and the extra sits at the bone.
        Assert.Equal(2, extra.GetComponentInChildren<ParticleIntensityScaler>().m_quality);

        vis.SetRightItem("Iron");
        vis.SetLeftItem(Dagger, 0, 3);
        vis.UpdateEquipmentVisuals();
        Assert.True(extra == null);
        // Changing the right item destroys the old extra; the dagger in the left hand at quality 3
        // builds a new one with that quality.
        Assert.Equal(3, spine.Find("WG_Extra_attach_Spine2").GetComponentInChildren<ParticleIntensityScaler>().m_quality);

        vis.SetLeftItem("", 0, 0);
        vis.UpdateEquipmentVisuals();
        // With no item in either hand, nothing remains on the bone.
        Assert.Equal(0, spine.childCount);
    });

    [Fact]
    public void Mirror_OnlyForListedItemsWithTheMirrorChild_RebuiltWhenGone_EveryRightHandCopyRegistered()
    {
        GameObject iron = ObjectDB.instance.GetItemPrefab("Iron");
        try
        {
            Child(Prefab, "attach");
            VisEquipment vis = Body();
            vis.SetRightHandEquipped(Hash);
            // Without an attach_mirror child nothing goes to the left hand, yet the right-hand
            // copy is still registered.
            Assert.Equal(0, vis.m_leftHand.childCount);
            GameObject first = vis.m_rightItemInstance;
            Assert.Equal(Dagger, TrailFix[first]);

            Child(Prefab, "attach_mirror");
            vis.SetRightHandEquipped(0);
            vis.SetRightHandEquipped(Hash);
            Object.Destroy(vis.m_leftHand.GetChild(0).gameObject);
            vis.SetRightHandEquipped(Hash);
            // Once the mirror child exists, re-equipping builds the mirror; after it is destroyed,
            // equipping again builds exactly one new one.
            Assert.Equal(1, vis.m_leftHand.childCount);

            Child(iron, "attach");
            Child(iron, "attach_mirror");
            vis.SetRightHandEquipped("Iron".GetStableHashCode());
            Assert.Equal(0, vis.m_leftHand.childCount);
            // Iron has both attach children but isn't listed, so gets no mirror; its right-hand
            // copy is still registered under Iron and the dagger's first copy is gone.
            Assert.Equal("Iron", TrailFix[vis.m_rightItemInstance]);
            Assert.DoesNotContain(TrailFix.Keys, k => ReferenceEquals(k, first));
        }
        finally { Cleanup(); }
    }

    [Fact]
    public void Stand_ShowsAttachStand_WhenItOrItsAttachobjIsActive_ElseAttach()
    {
        // Each call makes a new stand and returns the name of the child copied from the chosen
        // attach point.
        string Shown()
        {
            ItemStand stand = Child(null, "WG_TestStand").AddComponent<ItemStand>();
            stand.SetVisualItem(Hash, 0, 1);
            return stand.transform.GetChild(0).name;
        }
        try
        {
            Child(Prefab, "attach");
            GameObject standAttach = Child(Prefab, "attach_stand");
            // With no attachobj child, attach_stand's own active state decides; once it has one,
            // the attachobj's active state decides, whatever attach_stand's is.
            Assert.Equal("attach_stand(Clone)", Shown());
            standAttach.SetActive(false);
            Assert.Equal("attach(Clone)", Shown());
            GameObject obj = Child(standAttach, "attachobj");
            Assert.Equal("attach_stand(Clone)", Shown());
            obj.SetActive(false);
            standAttach.SetActive(true);
            Assert.Equal("attach(Clone)", Shown());
        }
        finally { Cleanup(); }
    }

    [Fact]
    public void ExtraAttachments_OnlyForWeapons_OnlyFromBoneAttachPoints_EquipedEffectFollowsHeld() => WithItemType(ItemDrop.ItemData.ItemType.Chest, shared =>
    {
        // attach, attach_back and attach_mirror aren't bone points even though back and mirror
        // bones exist, and Tail has no bone; only Belt matches, with its equiped child starting
        // inactive.
        foreach (string name in new[] { "attach", "attach_back", "attach_mirror", "attach_Tail" }) Child(Prefab, name);
        Child(Child(Prefab, "attach_Belt"), "equiped").SetActive(false);
        VisEquipment vis = Body(player: true);
        vis.m_visual = Child(vis.gameObject, "Visual");
        Transform belt = Child(vis.m_visual, "Belt").transform, back = Child(vis.m_visual, "back").transform, mirror = Child(vis.m_visual, "mirror").transform;

        vis.SetRightBackItem(Dagger);
        vis.UpdateEquipmentVisuals();
        // As a Chest item the dagger gets no extras.
        Assert.Equal(0, belt.childCount);

        // Cleared so the attach points are looked up again under the new type.
        ClearExtraCache();
        shared.m_itemType = ItemDrop.ItemData.ItemType.OneHandedWeapon;
        vis.SetRightBackItem("");
        vis.UpdateEquipmentVisuals();
        // Emptied and set again so the back item is rebuilt as a weapon.
        vis.SetRightBackItem(Dagger);
        vis.UpdateEquipmentVisuals();
        Transform extra = belt.Find("WG_Extra_attach_Belt");
        // On the back the equiped child stays inactive.
        Assert.False(extra.Find("equiped").gameObject.activeSelf);
        Assert.Equal(0, back.childCount + mirror.childCount);

        vis.SetRightBackItem("");
        vis.SetRightItem(Dagger);
        vis.UpdateEquipmentVisuals();
        Assert.Same(extra, belt.GetChild(0));
        // Moving the dagger to the right hand keeps the same extra and turns its equiped child on.
        Assert.True(extra.Find("equiped").gameObject.activeSelf);
    });

    /// <summary>Runs with the dagger's item type set; the type, the extras' cache of attach points (by hash) and the test's objects are restored after.</summary>
    private void WithItemType(ItemDrop.ItemData.ItemType type, System.Action<ItemDrop.ItemData.SharedData> test)
    {
        // The prefab's shared data, so the type change reaches every item made from it.
        ItemDrop.ItemData.SharedData shared = Prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
        ItemDrop.ItemData.ItemType old = shared.m_itemType;
        try
        {
            shared.m_itemType = type;
            test(shared);
        }
        finally
        {
            shared.m_itemType = old;
            // Cleared after the type is restored, so no entry built under the test's type remains.
            ClearExtraCache();
            Cleanup();
        }
    }

    private static void ClearExtraCache() =>
        ((System.Collections.IDictionary)typeof(WeaponExtraAttachments).GetField("Cache", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!).Clear();
}
