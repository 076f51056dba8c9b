// Stand-in for the game's equipment visuals, animation sync, anim events and item stands
// (VisEquipment, ZSyncAnimation, CharacterAnimEvent, ItemStand, MeleeWeaponTrail,
// ParticleIntensityScaler, IEquipmentVisual).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Stands in for the game's equipment visuals, animation sync, animation events and item stands.
/// The Set*Item methods only record name, variant and quality. UpdateEquipmentVisuals hashes them,
/// writes the hand hashes to the ZDO and then calls all three slot methods; it uses the
/// non-short-circuit | so that every slot is checked on each call. A slot destroys its attached
/// copy and builds a new one only when the hash, or the left variant, has changed. New copies come
/// from the prefab's "attach" child, and back slots try "attach_back" first. ZSyncAnimation sends
/// triggers by RPC to everybody when the view is valid and sets them locally otherwise. FreezeFrame
/// nearly stops the animator, and the saved speed returns once UpdateFreezeFrame runs the timer
/// out.
/// </summary>
public interface IEquipmentVisual
{
    void Setup(int style);
}

public class MeleeWeaponTrail : MonoBehaviour
{
    private bool m_emit;
    public bool Emit { get => m_emit; set => m_emit = value; }
}

public class ParticleIntensityScaler : MonoBehaviour
{
    public int m_quality;
    public void SetQuality(int quality) => m_quality = quality;
}

public class VisEquipment : MonoBehaviour
{
    public Transform m_leftHand;
    public Transform m_rightHand;
    public Transform m_backMelee;
    public Transform m_backShield;
    public GameObject m_visual;
    public bool m_isPlayer;
    public bool m_isArmorStand;

    public GameObject m_leftItemInstance;
    public GameObject m_rightItemInstance;
    public GameObject m_leftBackItemInstance;
    public GameObject m_rightBackItemInstance;

    private string m_leftItem = "";
    private string m_rightItem = "";
    private string m_leftBackItem = "";
    private string m_rightBackItem = "";
    private int m_leftItemVariant;
    private int m_leftBackItemVariant;
    private int m_leftItemQuality;
    private int m_rightItemQuality;
    private int m_leftBackItemQuality;
    private int m_rightBackItemQuality;
    private int m_currentRightItemHash;
    private int m_currentLeftItemHash;
    private int m_currentRightBackItemHash;
    private int m_currentLeftBackItemHash;
    private int m_currentLeftItemVariant;
    private int m_currentLeftBackItemVariant;
    private int m_currentLeftItemQuality;
    private int m_currentRightItemQuality;
    private int m_currentLeftBackItemQuality;
    private int m_currentRightBackItemQuality;
    private ZNetView m_nview;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_isPlayer = GetComponent<Player>() != null;
    }

    public void SetLeftItem(string name, int variant, int quality) => (m_leftItem, m_leftItemVariant, m_leftItemQuality) = (name ?? "", variant, quality);
    public void SetRightItem(string name, int quality = 0) => (m_rightItem, m_rightItemQuality) = (name ?? "", quality);
    public void SetLeftBackItem(string name, int variant, int quality) => (m_leftBackItem, m_leftBackItemVariant, m_leftBackItemQuality) = (name ?? "", variant, quality);
    public void SetRightBackItem(string name, int quality = 0) => (m_rightBackItem, m_rightBackItemQuality) = (name ?? "", quality);

    private static int Hash(string name) => string.IsNullOrEmpty(name) ? 0 : name.GetStableHashCode();

    /// <summary>The game's per-frame update: hashes of what the character holds reach the hand and back slots.</summary>
    public void UpdateEquipmentVisuals()
    {
        int left = Hash(m_leftItem), right = Hash(m_rightItem);
        if (m_nview != null && m_nview.GetZDO() != null)
        {
            m_nview.GetZDO().Set(ZDOVars.s_leftItem, left);
            m_nview.GetZDO().Set(ZDOVars.s_rightItem, right);
        }
        if (SetRightHandEquipped(right, m_rightItemQuality) | SetLeftHandEquipped(left, m_leftItemVariant, m_leftItemQuality) |
            SetBackEquipped(Hash(m_leftBackItem), Hash(m_rightBackItem), m_leftBackItemVariant, m_leftBackItemQuality, m_rightBackItemQuality))
        {
            UpdateLodgroup();
            RefreshSnowLevel();
        }
    }

    /// <summary>Replaces the right-hand copy when the held item changed; true when it did.</summary>
    public bool SetRightHandEquipped(int hash, int quality = 0)
    {
        if (m_currentRightItemHash == hash) return false;
        if (m_rightItemInstance != null) { Object.Destroy(m_rightItemInstance); m_rightItemInstance = null; }
        m_currentRightItemHash = hash;
        m_currentRightItemQuality = quality;
        if (hash != 0) m_rightItemInstance = AttachItem(hash, 0, m_rightHand);
        return true;
    }

    /// <summary>Replaces the left-hand copy when the held item or its variant changed; true when it did.</summary>
    public bool SetLeftHandEquipped(int hash, int variant, int quality)
    {
        if (m_currentLeftItemHash == hash && m_currentLeftItemVariant == variant) return false;
        if (m_leftItemInstance != null) { Object.Destroy(m_leftItemInstance); m_leftItemInstance = null; }
        m_currentLeftItemHash = hash;
        m_currentLeftItemVariant = variant;
        m_currentLeftItemQuality = quality;
        if (hash != 0) m_leftItemInstance = AttachItem(hash, variant, m_leftHand);
        return true;
    }

    public bool SetBackEquipped(int leftItem, int rightItem, int leftVariant, int leftQuality, int rightQuality)
    {
        if (m_currentRightBackItemHash == rightItem && m_currentLeftBackItemHash == leftItem && m_currentLeftBackItemVariant == leftVariant) return false;
        if (m_rightBackItemInstance != null) { Object.Destroy(m_rightBackItemInstance); m_rightBackItemInstance = null; }
        if (m_leftBackItemInstance != null) { Object.Destroy(m_leftBackItemInstance); m_leftBackItemInstance = null; }
        m_currentRightBackItemHash = rightItem;
        m_currentLeftBackItemHash = leftItem;
        m_currentLeftBackItemVariant = leftVariant;
        m_currentLeftBackItemQuality = leftQuality;
        m_currentRightBackItemQuality = rightQuality;
        if (rightItem != 0) m_rightBackItemInstance = AttachBackItem(rightItem, m_backMelee);
        if (leftItem != 0) m_leftBackItemInstance = AttachBackItem(leftItem, m_backShield);
        return true;
    }

    public void SetWeaponTrails(bool enabled)
    {
        if (m_rightItemInstance == null) return;
        foreach (MeleeWeaponTrail trail in m_rightItemInstance.GetComponentsInChildren<MeleeWeaponTrail>()) trail.Emit = enabled;
    }

    /// <summary>A copy of the item's "attach" child under the joint, at the joint's pose.</summary>
    private GameObject AttachItem(int itemHash, int variant, Transform joint)
    {
        GameObject prefab = ObjectDB.instance?.GetItemPrefab(itemHash);
        Transform attach = prefab != null ? prefab.transform.Find("attach") : null;
        if (attach == null || joint == null) return null;
        GameObject instance = Object.Instantiate(attach.gameObject);
        instance.SetActive(true);
        instance.transform.SetParent(joint, false);
        instance.transform.localPosition = Vector3.zero;
        instance.transform.localRotation = Quaternion.identity;
        return instance;
    }

    private GameObject AttachBackItem(int itemHash, Transform joint)
    {
        GameObject prefab = ObjectDB.instance?.GetItemPrefab(itemHash);
        Transform attach = prefab != null ? prefab.transform.Find("attach_back") ?? prefab.transform.Find("attach") : null;
        if (attach == null || joint == null) return null;
        GameObject instance = Object.Instantiate(attach.gameObject);
        instance.transform.SetParent(joint, false);
        return instance;
    }

    /// <summary>
    /// This is empty in the stub, so nothing is refreshed after a slot changes; the game's method
    /// refreshes the LOD group with the new renderers.
    /// </summary>
    private void UpdateLodgroup()
    {
    }

    private void RefreshSnowLevel()
    {
    }
}

public class ItemStand : MonoBehaviour
{
    public Transform m_attachOther;
    private GameObject m_visualItem;
    private int m_visualItemHash;

    /// <summary>Shows the item on the stand: the prefab's attach point, copied under the stand.</summary>
    public void SetVisualItem(int itemHash, int variant, int quality)
    {
        if (m_visualItemHash == itemHash) return;
        m_visualItemHash = itemHash;
        if (m_visualItem != null) { Object.Destroy(m_visualItem); m_visualItem = null; }
        GameObject prefab = ObjectDB.instance?.GetItemPrefab(itemHash);
        if (prefab == null) return;
        GameObject attach = GetAttachPrefab(prefab);
        if (attach == null) return;
        m_visualItem = Object.Instantiate(GetAttachGameObject(attach), m_attachOther != null ? m_attachOther : transform);
        m_visualItem.SetActive(true);
        m_visualItem.transform.localPosition = attach.transform.localPosition;
        m_visualItem.transform.localRotation = attach.transform.localRotation;
    }

    public static GameObject GetAttachPrefab(GameObject item)
    {
        Transform attach = item.transform.Find("attach");
        return attach != null ? attach.gameObject : null;
    }

    /// <summary>The object shown for an attach point: the attach point itself.</summary>
    public static GameObject GetAttachGameObject(GameObject attach) => attach;
}

public class ZSyncAnimation : MonoBehaviour
{
    private Animator m_animator;
    private ZNetView m_nview;

    public void Awake()
    {
        m_animator = GetComponentInChildren<Animator>(true);
        m_nview = GetComponent<ZNetView>();
        m_nview?.Register<string>("SetTrigger", RPC_SetTrigger);
    }

    public void SetSpeed(float speed)
    {
        if (m_animator != null) m_animator.speed = speed;
    }

    /// <summary>The trigger goes to every copy of this character through its view.</summary>
    public void SetTrigger(string name)
    {
        if (m_nview != null && m_nview.IsValid()) m_nview.InvokeRPC(ZNetView.Everybody, "SetTrigger", name);
        else m_animator?.SetTrigger(name);
    }

    private void RPC_SetTrigger(long sender, string name)
    {
        m_animator?.SetTrigger(name);
    }
}

public class CharacterAnimEvent : MonoBehaviour
{
    private Animator m_animator;
    private Character m_character;
    private float m_pauseTimer;
    private float m_pauseSpeed = 1f;

    public void Awake()
    {
        m_animator = GetComponent<Animator>();
        m_character = GetComponentInParent<Character>();
    }

    /// <summary>Hit-stop: the animator pauses for the duration.</summary>
    public void FreezeFrame(float delay)
    {
        if (m_pauseTimer <= 0f && m_animator != null) m_pauseSpeed = m_animator.speed;
        m_pauseTimer = delay;
        if (m_animator != null) m_animator.speed = 0.0001f;
    }

    public float GetPauseTimer() => m_pauseTimer;

    public void UpdateFreezeFrame(float dt)
    {
        if (m_pauseTimer <= 0f) return;
        m_pauseTimer -= dt;
        if (m_pauseTimer <= 0f && m_animator != null) m_animator.speed = m_pauseSpeed;
    }

    public void CustomFixedUpdate(float dt) => UpdateFreezeFrame(dt);

    private void OnAnimatorIK(int layerIndex)
    {
    }

    /// <summary>The clip's "Hit" event: the running attack triggers.</summary>
    public void Hit()
    {
        (m_character as Humanoid)?.GetCurrentAttack()?.OnAttackTrigger();
    }
}
