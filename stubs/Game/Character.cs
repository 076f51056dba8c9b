// Stand-in for the game's characters (Character, Humanoid, Player): plain bodies that do what
// the game does as far as the plug-in's patches read it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Character : MonoBehaviour
{
    public static readonly List<Character> s_characters = new();

    public string m_name = "";
    public float m_health = 100f;
    protected ZNetView m_nview;
    protected ZSyncAnimation m_zanim;
    protected Animator m_animator;
    protected Rigidbody m_body;
    public SEMan m_seman;
    protected CharacterAnimEvent m_animEvent;
    protected Vector3 m_lookDir = Vector3.forward;
    protected Vector3 m_rootMotion;
    protected bool m_dead;
    protected float m_stamina = 100f;
    protected float m_eitr;

    protected virtual void Awake()
    {
        s_characters.Add(this);
        m_nview = GetComponent<ZNetView>();
        m_zanim = GetComponent<ZSyncAnimation>();
        m_body = GetComponent<Rigidbody>();
        m_animator = GetComponentInChildren<Animator>(true);
        m_animEvent = GetComponentInChildren<CharacterAnimEvent>(true);
        m_seman = new SEMan(this, m_nview);
    }

    public ZNetView GetNView() => m_nview;
    public SEMan GetSEMan() => m_seman;
    public virtual bool IsPlayer() => false;
    public bool IsDead() => m_dead;
    public float GetHealth() => m_health;
    public float GetStamina() => m_stamina;
    public Vector3 GetLookDir() => m_lookDir;
    public void SetLookDir(Vector3 dir) => m_lookDir = dir.normalized;
    public Quaternion GetLookYaw() => Quaternion.Euler(0f, Mathf.Atan2(m_lookDir.x, m_lookDir.z) * Mathf.Rad2Deg, 0f);
    public virtual bool InAttack() => false;
    public virtual bool InMinorAction() => false;
    public Vector3 GetRootMotion() => m_rootMotion;

    /// <summary>
    /// Health grows without a cap here; the game clamps healing at the character's maximum health.
    /// </summary>
    public virtual void Heal(float hp, bool showText = true) => m_health += hp;
    public virtual void AddStamina(float v) => m_stamina += v;
    public virtual void AddEitr(float v) => m_eitr += v;

    public void AddRootMotion(Vector3 vel) => m_rootMotion += vel;

    public void FreezeFrame(float duration)
    {
        m_animEvent?.FreezeFrame(duration);
    }

    public void RPC_Stagger(long sender, Vector3 forceDirection)
    {
        if (this is Humanoid h) h.ClearAttack();
    }

    public virtual void OnDeath()
    {
        m_dead = true;
        if (this is Humanoid h) h.ClearAttack();
    }

    /// <summary>
    /// Health drops by the total damage at once in this stub. The game's Damage only sends the hit
    /// over the network to the character's owner, where armour, resistances and blocking are
    /// applied.
    /// </summary>
    public virtual void Damage(HitData hit)
    {
        m_health -= hit.GetTotalDamage();
    }
}

public class Humanoid : Character
{
    protected Attack m_currentAttack;
    protected bool m_currentAttackIsSecondary;
    protected Attack m_previousAttack;
    protected Inventory m_inventory = new();
    protected VisEquipment m_visEquipment;
    protected HashSet<StatusEffect> m_equipmentStatusEffects = new();
    public ItemDrop.ItemData m_rightItem;
    public ItemDrop.ItemData m_leftItem;
    public ItemDrop.ItemData m_chestItem;
    public ItemDrop.ItemData m_legItem;
    public ItemDrop.ItemData m_helmetItem;
    public ItemDrop.ItemData m_shoulderItem;
    public ItemDrop.ItemData m_utilityItem;
    public ItemDrop.ItemData m_trinketItem;
    public ItemDrop.ItemData m_unarmedWeapon;

    public ItemDrop.ItemData LeftItem => m_leftItem;
    public ItemDrop.ItemData RightItem => m_rightItem;

    protected override void Awake()
    {
        base.Awake();
        m_visEquipment = GetComponent<VisEquipment>();
    }

    public Inventory GetInventory() => m_inventory;
    /// <summary>In attack while an attack runs and the animator plays its state (only triggered states play here).</summary>
    public override bool InAttack() => m_currentAttack != null && m_animator != null && m_animator.GetCurrentAnimatorClipInfo(0).Length > 0;
    public Attack GetCurrentAttack() => m_currentAttack;

    public ItemDrop.ItemData GetCurrentWeapon() => m_rightItem ?? m_leftItem ?? m_unarmedWeapon;

    /// <summary>A stagger or death drops the running attack without stopping it.</summary>
    internal void ClearAttack()
    {
        m_currentAttack = null;
    }

    /// <summary>The slot an item of that type is worn in.</summary>
    private ref ItemDrop.ItemData Slot(ItemDrop.ItemData.ItemType type)
    {
        switch (type)
        {
            case ItemDrop.ItemData.ItemType.Shield: return ref m_leftItem;
            case ItemDrop.ItemData.ItemType.Chest: return ref m_chestItem;
            case ItemDrop.ItemData.ItemType.Legs: return ref m_legItem;
            case ItemDrop.ItemData.ItemType.Helmet: return ref m_helmetItem;
            case ItemDrop.ItemData.ItemType.Shoulder: return ref m_shoulderItem;
            case ItemDrop.ItemData.ItemType.Utility: return ref m_utilityItem;
            case ItemDrop.ItemData.ItemType.Trinket: return ref m_trinketItem;
            default: return ref m_rightItem;
        }
    }

    /// <summary>Equipping unequips the slot's old item, sets the slot, marks the item, shows it on the body and updates the equipment effects.</summary>
    public bool EquipItem(ItemDrop.ItemData item)
    {
        ref ItemDrop.ItemData slot = ref Slot(item.m_shared.m_itemType);
        UnequipItem(slot);
        slot = item;
        item.m_equipped = true;
        if (!m_inventory.m_inventory.Contains(item)) m_inventory.m_inventory.Add(item);
        string name = item.m_dropPrefab ? item.m_dropPrefab.name : "";
        if (m_visEquipment != null && ReferenceEquals(item, m_rightItem)) m_visEquipment.SetRightItem(name, item.m_quality);
        if (m_visEquipment != null && ReferenceEquals(item, m_leftItem)) m_visEquipment.SetLeftItem(name, item.m_variant, item.m_quality);
        UpdateEquipmentStatusEffects();
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item)
    {
        if (item == null) return;
        item.m_equipped = false;
        if (ReferenceEquals(m_rightItem, item)) { m_rightItem = null; m_visEquipment?.SetRightItem(""); }
        if (ReferenceEquals(m_leftItem, item)) { m_leftItem = null; m_visEquipment?.SetLeftItem("", 0, 0); }
        if (ReferenceEquals(m_chestItem, item)) m_chestItem = null;
        if (ReferenceEquals(m_legItem, item)) m_legItem = null;
        if (ReferenceEquals(m_helmetItem, item)) m_helmetItem = null;
        if (ReferenceEquals(m_shoulderItem, item)) m_shoulderItem = null;
        if (ReferenceEquals(m_utilityItem, item)) m_utilityItem = null;
        if (ReferenceEquals(m_trinketItem, item)) m_trinketItem = null;
        UpdateEquipmentStatusEffects();
    }

    /// <summary>
    /// The equipment effects on the character: each worn item's equip effect, and its set effect while
    /// the worn items of its set reach the set size.
    /// </summary>
    private void UpdateEquipmentStatusEffects()
    {
        List<ItemDrop.ItemData> worn = m_inventory.GetEquippedItems();
        var effects = new HashSet<StatusEffect>();
        foreach (ItemDrop.ItemData.SharedData shared in worn.Select(i => i.m_shared))
        {
            if (shared.m_equipStatusEffect != null) effects.Add(shared.m_equipStatusEffect);
            if (shared.m_setStatusEffect != null && worn.Count(i => i.m_shared.m_setName == shared.m_setName) >= shared.m_setSize) effects.Add(shared.m_setStatusEffect);
        }
        foreach (StatusEffect old in m_equipmentStatusEffects.Except(effects)) m_seman.RemoveStatusEffect(old.NameHash(), true);
        foreach (StatusEffect effect in effects.Except(m_equipmentStatusEffects)) m_seman.AddStatusEffect(effect);
        m_equipmentStatusEffects = effects;
    }

    /// <summary>Starts the weapon's primary or secondary attack when none is running.</summary>
    public bool StartAttack(Character target, bool secondaryAttack)
    {
        if (InAttack() && !m_currentAttack.IsDone()) return false;
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (weapon == null) return false;
        Attack attack = (secondaryAttack ? weapon.m_shared.m_secondaryAttack : weapon.m_shared.m_attack)?.Clone();
        if (attack == null || !attack.Start(this, m_body, m_zanim, m_animEvent, m_visEquipment, weapon, m_previousAttack)) return false;
        m_previousAttack = m_currentAttack;
        m_currentAttack = attack;
        m_currentAttackIsSecondary = secondaryAttack;
        return true;
    }

    public void UpdateAttack(float dt)
    {
        if (m_currentAttack == null) return;
        m_currentAttack.Update(dt);
        if (m_currentAttack.IsDone())
        {
            m_previousAttack = m_currentAttack;
            m_currentAttack = null;
        }
    }

    public virtual void CustomFixedUpdate(float fixedDeltaTime)
    {
        UpdateAttack(fixedDeltaTime);
    }

    /// <summary>A block succeeds with a blocker in the left hand facing the attacker.</summary>
    public bool BlockAttack(HitData hit, Character attacker)
    {
        ItemDrop.ItemData blocker = m_leftItem ?? m_rightItem;
        if (blocker == null || blocker.m_shared.m_blockPower <= 0f) return false;
        if (attacker != null && Vector3.Dot(attacker.transform.position - transform.position, transform.forward) < 0f) return false;
        float blockPower = blocker.m_shared.m_blockPower;
        hit.BlockDamage(blockPower);
        m_stamina -= blocker.m_shared.m_blockStamina;
        return true;
    }

    public bool Block(HitData hit) => BlockAttack(hit, hit.GetAttacker());
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public static readonly List<Player> s_players = new();

    public readonly List<Food> m_foods = new();
    public float m_baseHP = 25f;
    public float m_baseStamina = 50f;
    public string m_playerName = "";
    private readonly Skills m_skills = new();

    public class Food
    {
        public string m_name = "";
        public ItemDrop.ItemData m_item;
        public float m_health;
        public float m_stamina;
        public float m_eitr;
    }

    protected override void Awake()
    {
        base.Awake();
        s_players.Add(this);
    }

    public override bool IsPlayer() => true;
    public string GetPlayerName() => m_playerName;
    public ZDOID GetZDOID() => m_nview != null && m_nview.GetZDO() != null ? m_nview.GetZDO().m_uid : ZDOID.None;
    public Skills GetSkills() => m_skills;
    public float GetSkillLevel(Skills.SkillType skill)
    {
        float level = m_skills.GetSkillLevel(skill);
        m_seman.ModifySkillLevel(skill, ref level);
        return level;
    }

    protected virtual void Start()
    {
    }

    /// <summary>The frame step of the local player: the attack advances with the physics step.</summary>
    protected virtual void FixedUpdate()
    {
        CustomFixedUpdate(Time.fixedDeltaTime);
    }

    public void GetTotalFoodValue(out float hp, out float stamina, out float eitr)
    {
        hp = m_baseHP;
        stamina = m_baseStamina;
        eitr = 0f;
        foreach (Food food in m_foods)
        {
            hp += food.m_health;
            stamina += food.m_stamina;
            eitr += food.m_eitr;
        }
    }

    public string GetHoverText() => m_playerName;
}
