// Stand-in for the game's attacks, hits, projectiles and effects (Attack, HitData, Projectile,
// Aoe, EffectList): plain bodies that do what the game does as far as the plug-in reads it.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stands in for the game's attacks, hits, projectiles and effects. Attack.Start stores the
/// character, weapon and animation parts, resets the attack time and fires the attack animation
/// trigger. Update then counts time and marks the attack done once the character has been in its
/// attack state and has left it. The clip's hit event calls OnAttackTrigger, which plays the
/// weapon's and the attack's trigger effects at the character's transform. HitData.BlockDamage
/// scales every damage type by one factor: a total of 50 with 20 blocked gives a factor of 0.6.
/// EffectList instantiates every enabled prefab and also records it in s_created.
/// </summary>
public class Attack
{
    public enum AttackType { Horizontal, Vertical, Projectile, None, Area, TriggerProjectile }

    public AttackType m_attackType;
    public string m_attackAnimation = "";
    public float m_attackHeight = 1f;
    public float m_attackRange = 1.5f;
    public float m_attackOffset;
    public EffectList m_triggerEffect = new();
    public EffectList m_hitEffect = new();
    /// <summary>How long after the start a chained attack may follow.</summary>
    public float m_chainTime;

    public Humanoid m_character;
    internal ItemDrop.ItemData m_weapon;
    internal ZSyncAnimation m_zanim;
    internal CharacterAnimEvent m_animEvent;
    internal VisEquipment m_visEquipment;
    internal float m_time;
    internal float m_attackTimer;
    internal bool m_abortAttack;
    private bool m_inAttackState;
    private bool m_animationDone;
    internal int m_currentAttackCainLevel;

    public Attack Clone() => (Attack)MemberwiseClone();

    public bool Start(Humanoid character, Rigidbody body, ZSyncAnimation zanim, CharacterAnimEvent animEvent, VisEquipment visEquipment, ItemDrop.ItemData weapon, Attack previousAttack)
    {
        m_character = character;
        m_weapon = weapon;
        m_zanim = zanim;
        m_animEvent = animEvent;
        m_visEquipment = visEquipment;
        m_time = 0f;
        m_abortAttack = false;
        if (!string.IsNullOrEmpty(m_attackAnimation)) zanim?.SetTrigger(m_attackAnimation);
        return true;
    }

    /// <summary>The attack is done once the animator has left its state.</summary>
    public void Update(float dt)
    {
        m_time += dt;
        m_attackTimer += dt;
        if (m_character != null && m_character.InAttack()) m_inAttackState = true;
        else if (m_inAttackState) m_animationDone = true;
    }

    public bool IsDone() => m_abortAttack || m_animationDone;

    public bool CanStartChainAttack() => m_time >= m_chainTime;

    public void Stop() => m_abortAttack = true;

    /// <summary>The animation's "Hit" event: the trigger effects play at the attack origin.</summary>
    public void OnAttackTrigger()
    {
        Transform origin = GetAttackOrigin();
        Vector3 pos = origin != null ? origin.position : Vector3.zero;
        Quaternion rot = origin != null ? origin.rotation : Quaternion.identity;
        m_weapon?.m_shared.m_triggerEffect?.Create(pos, rot);
        m_triggerEffect?.Create(pos, rot);
    }

    protected Transform GetAttackOrigin() => m_character != null ? m_character.transform : null;

    protected void GetMeleeAttackDir(out Transform originJoint, out Vector3 attackDir)
    {
        originJoint = GetAttackOrigin();
        attackDir = m_character != null ? m_character.transform.forward : Vector3.forward;
    }

    protected void GetProjectileSpawnPoint(out Vector3 spawnPoint, out Vector3 aimDir)
    {
        Transform origin = GetAttackOrigin();
        spawnPoint = origin != null ? origin.position + Vector3.up * m_attackHeight : Vector3.zero;
        aimDir = m_character != null ? m_character.GetLookDir() : Vector3.forward;
    }
}

public class HitData
{
    public struct DamageTypes
    {
        public float m_damage, m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;

        public float GetTotalDamage() => m_damage + m_blunt + m_slash + m_pierce + m_chop + m_pickaxe + m_fire + m_frost + m_lightning + m_poison + m_spirit;

        public void Modify(float multiplier)
        {
            m_damage *= multiplier; m_blunt *= multiplier; m_slash *= multiplier; m_pierce *= multiplier; m_chop *= multiplier;
            m_pickaxe *= multiplier; m_fire *= multiplier; m_frost *= multiplier; m_lightning *= multiplier; m_poison *= multiplier; m_spirit *= multiplier;
        }
    }

    public DamageTypes m_damage;
    public float m_pushForce;
    public float m_blockPower;
    public ZDOID m_attacker;
    private Character m_attackerCharacter;

    public void SetAttacker(Character attacker)
    {
        m_attackerCharacter = attacker;
        m_attacker = attacker is Player p ? p.GetZDOID() : ZDOID.None;
    }

    public Character GetAttacker() => m_attackerCharacter;
    public float GetTotalDamage() => m_damage.GetTotalDamage();

    /// <summary>Takes the blocked part off the damage; what is left goes through.</summary>
    public void BlockDamage(float damage)
    {
        float total = GetTotalDamage();
        if (total <= 0f) return;
        m_damage.Modify(Mathf.Max(0f, total - damage) / total);
    }
}

public class Projectile : MonoBehaviour
{
    public Character m_owner;
    public float m_ttl = 4f;
    public bool m_stayAfterHitStatic;
    public bool m_stayAfterHitDynamic;
    public float m_stayTTL = 1f;
    public bool m_spawnOnTtl;
    public bool m_onlyStopOnTerrain;
    public GameObject m_spawnOnHit;
    public int m_spawnCount;
    protected ZNetView m_nview;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    /// <summary>
    /// Only the owner is kept here, and velocity, hit data and the items are ignored, so the
    /// projectile neither moves nor carries damage; the game's projectile flies with the given
    /// velocity and deals the given hit.
    /// </summary>
    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_owner = owner;
    }

    /// <summary>The hit: what the projectile spawns on hit comes here.</summary>
    public void OnHit(Collider collider, Vector3 hitPoint, bool water, Vector3 normal)
    {
        GameObject hitObject = collider != null ? collider.gameObject : null;
        SpawnOnHit(hitObject, collider, normal);
    }

    private void SpawnOnHit(GameObject go, Collider collider, Vector3 normal)
    {
        m_spawnCount++;
        if (m_spawnOnHit != null) Instantiate(m_spawnOnHit, transform.position, Quaternion.LookRotation(normal));
    }
}

public class Aoe : MonoBehaviour
{
    public Character m_owner;

    public void Awake()
    {
    }

    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_owner = owner;
    }
}

public class EffectList
{
    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
    }

    public EffectData[] m_effectPrefabs = new EffectData[0];

    /// <summary>Every prefab made, in order; a test reads it.</summary>
    public static readonly List<GameObject> s_created = new();

    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1, ZDOID targetZdo = default)
    {
        var made = new List<GameObject>();
        foreach (EffectData data in m_effectPrefabs)
        {
            if (!data.m_enabled || data.m_prefab == null) continue;
            GameObject go = Object.Instantiate(data.m_prefab, basePos, baseRot);
            if (baseParent != null) go.transform.SetParent(baseParent, true);
            made.Add(go);
            s_created.Add(go);
        }
        return made.ToArray();
    }
}
