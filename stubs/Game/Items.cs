// Stand-in for the game's items and their data (ItemDrop, ItemData, SharedData), the object
// database, recipes and the inventory: plain bodies for what the plug-in reads.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Stands in for the game's items, recipes, inventory and object database. ItemDrop.Awake points
/// its drop prefab at the database prefab of the same name, or else at the one already set, or else
/// at its own object. ObjectDB.UpdateRegisters rebuilds the map from name hash to prefab and sets
/// each ItemDrop's drop prefab, so it must run after m_items changes; Awake and CopyOtherDB call
/// it. GetTooltip writes one line with a $ token for each stat that is set; weight 2.5 with a stack
/// of 4 shows 10.0.
/// </summary>
public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public void Awake()
    {
        m_itemData.m_dropPrefab = ObjectDB.instance?.GetItemPrefab(Utils.GetPrefabName(gameObject)) ?? m_itemData.m_dropPrefab ?? gameObject;
    }

    public class ItemData
    {
        public enum ItemType
        {
            None = 0, Material = 1, Consumable = 2, OneHandedWeapon = 3, Bow = 4, Shield = 5, Helmet = 6, Chest = 7,
            Ammo = 9, Customization = 10, Legs = 11, Hands = 12, Trophy = 13, TwoHandedWeapon = 14, Torch = 15,
            Misc = 16, Shoulder = 17, Utility = 18, Tool = 19, AttachAtgeir = 20, Fish = 21, TwoHandedWeaponLeft = 22,
            AmmoNonEquipable = 23, Trinket = 24
        }

        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Misc;
            public float m_weight = 1f;
            public int m_maxQuality = 1;
            public float m_maxDurability = 100f;
            public bool m_useDurability;
            public int m_value;
            public float m_armor;
            public float m_armorPerLevel;
            public float m_blockPower;
            public float m_blockStamina;
            public float m_deflectionForce;
            public float m_timedBlockBonus;
            public float m_parryAdrenaline;
            public float m_attackForce;
            public float m_backstabBonus;
            public float m_eitrRegenModifier;
            public float m_fallDamageModifier;
            public HitData.DamageTypes m_damages;
            public Skills.SkillType m_skillType = Skills.SkillType.Swords;
            public Attack m_attack = new();
            public Attack m_secondaryAttack = new();
            public EffectList m_triggerEffect = new();
            public EffectList m_hitEffect = new();
            public StatusEffect m_equipStatusEffect;
            public StatusEffect m_setStatusEffect;
            public string m_setName = "";
            public int m_setSize;
            public PieceTable m_buildPieces;
        }

        public SharedData m_shared = new();
        public GameObject m_dropPrefab;
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_variant;
        public float m_durability = 100f;
        public bool m_equipped;

        public bool IsWeapon() => m_shared.m_itemType is ItemType.OneHandedWeapon or ItemType.TwoHandedWeapon or ItemType.TwoHandedWeaponLeft or ItemType.Bow or ItemType.Torch;
        /// <summary>
        /// worldLevel is ignored here, so the value is base armor plus the per-level armor for each
        /// quality above 1; armor 10, per level 2 and quality 3 give 14. The game's item also adds
        /// a world-level bonus.
        /// </summary>
        public float GetArmor(int quality, float worldLevel) => m_shared.m_armor + Mathf.Max(0, quality - 1) * m_shared.m_armorPerLevel;

        public string GetTooltip(int stackOverride = -1) => GetTooltip(this, m_quality, false, 0f, stackOverride);

        public string GetStatusEffectTooltip(int quality, float skillLevel) => m_shared.m_equipStatusEffect != null ? m_shared.m_equipStatusEffect.GetTooltipString() : "";
        public string GetSetStatusEffectTooltip(int quality, float skillLevel) => m_shared.m_setStatusEffect != null ? m_shared.m_setStatusEffect.GetTooltipString() : "";
        public string GetChainTooltip(int quality, float skillLevel) => "";

        /// <summary>The game's item tooltip, a line per stat from the shared data, with its $item_ tokens.</summary>
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride = -1, bool appending = false)
        {
            var sb = new StringBuilder(256);
            SharedData s = item.m_shared;
            sb.Append(s.m_description);
            sb.Append("\n");
            sb.AppendFormat("\n$item_weight: <color=orange>{0}</color>", (s.m_weight * (stackOverride > 0 ? stackOverride : item.m_stack)).ToString("0.0", CultureInfo.InvariantCulture));
            if (s.m_maxQuality > 1 && !crafting) sb.AppendFormat("\n$item_quality: <color=orange>{0}</color>", qualityLevel);
            if (s.m_useDurability) sb.AppendFormat("\n$item_durability: <color=orange>{0}%</color>", Mathf.RoundToInt(item.m_durability / s.m_maxDurability * 100f));
            if (s.m_value > 0) sb.AppendFormat("\n$item_value: <color=orange>{0}</color>", s.m_value);
            if (s.m_damages.GetTotalDamage() > 0f) sb.AppendFormat("\n$inventory_damage: <color=orange>{0}</color>", s.m_damages.GetTotalDamage());
            if (s.m_armor > 0f) sb.AppendFormat("\n$item_armor: <color=orange>{0}</color>", item.GetArmor(qualityLevel, worldLevel));
            if (s.m_blockPower > 0f)
            {
                sb.AppendFormat("\n$item_blockarmor: <color=orange>{0}</color>", s.m_blockPower);
                sb.AppendFormat("\n$item_blockforce: <color=orange>{0}</color>", s.m_deflectionForce);
                if (s.m_timedBlockBonus > 1f) sb.AppendFormat("\n$item_parrybonus: <color=orange>{0}x</color>", s.m_timedBlockBonus);
                sb.AppendFormat("\n$item_parryadrenaline: <color=orange>{0}</color>", s.m_parryAdrenaline);
            }
            if (s.m_attackForce > 0f) sb.AppendFormat("\n$item_knockback: <color=orange>{0}</color>", s.m_attackForce);
            if (s.m_backstabBonus > 1f) sb.AppendFormat("\n$item_backstab: <color=orange>{0}x</color>", s.m_backstabBonus);
            if (s.m_eitrRegenModifier != 0f) sb.AppendFormat("\n$item_eitrregen_modifier: <color=orange>{0}%</color>", (s.m_eitrRegenModifier * 100f).ToString("+0;-0"));
            if (s.m_fallDamageModifier != 0f) sb.AppendFormat("\n$item_falldamage: <color=orange>{0}%</color>", (s.m_fallDamageModifier * 100f).ToString("+0;-0"));
            string statusTooltip = item.GetStatusEffectTooltip(qualityLevel, 0f);
            if (statusTooltip.Length > 0) sb.Append("\n\n" + statusTooltip);
            string setTooltip = item.GetSetStatusEffectTooltip(qualityLevel, 0f);
            if (setTooltip.Length > 0) sb.AppendFormat("\n\n$item_seteffect (<color=orange>{0}</color>)\n{1}", s.m_setName, setTooltip);
            return sb.ToString();
        }
    }
}

public class Inventory
{
    internal readonly List<ItemDrop.ItemData> m_inventory = new();

    public List<ItemDrop.ItemData> GetEquippedItems() => m_inventory.Where(i => i.m_equipped).ToList();
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new();
    public List<Recipe> m_recipes = new();
    public List<StatusEffect> m_StatusEffects = new();
    private readonly Dictionary<int, GameObject> m_itemByHash = new();

    public void Awake()
    {
        instance = this;
        UpdateRegisters();
    }

    public void CopyOtherDB(ObjectDB other)
    {
        m_items = new List<GameObject>(other.m_items);
        m_recipes = new List<Recipe>(other.m_recipes);
        m_StatusEffects = new List<StatusEffect>(other.m_StatusEffects);
        UpdateRegisters();
    }

    public void UpdateRegisters()
    {
        m_itemByHash.Clear();
        foreach (GameObject item in m_items.Where(i => i != null))
        {
            m_itemByHash[item.name.GetStableHashCode()] = item;
            ItemDrop drop = item.GetComponent<ItemDrop>();
            if (drop != null) drop.m_itemData.m_dropPrefab = item;
        }
    }

    public GameObject GetItemPrefab(string name) => GetItemPrefab(name.GetStableHashCode());
    public GameObject GetItemPrefab(int hash) => m_itemByHash.TryGetValue(hash, out GameObject item) ? item : null;
    public StatusEffect GetStatusEffect(int nameHash) => m_StatusEffects.FirstOrDefault(se => se != null && se.NameHash() == nameHash);
}
