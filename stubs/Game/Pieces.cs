// Stand-in for the game's placed things and effects (not rebuilt, plain): the fermenter that takes
// an item, matures it on the world clock and taps its conversion's output, effect lists, sound
// effects, what a player shows in its hands and on its back, and the animation event hook.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EffectList
{
    public EffectData[] m_effectPrefabs = new EffectData[0];

    [Serializable]
    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
        public int m_variant = -1;
        public bool m_attach;
        public bool m_follow;
        public bool m_scale;
    }

    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1, ZDOID targetParentZDOID = default)
    {
        var made = new List<GameObject>();
        foreach (EffectData data in m_effectPrefabs)
        {
            if (data == null || !data.m_enabled || data.m_prefab == null) continue;
            if (data.m_variant >= 0 && variant >= 0 && data.m_variant != variant) continue;
            GameObject effect = UnityEngine.Object.Instantiate(data.m_prefab, basePos, baseRot);
            if (data.m_attach && baseParent != null) effect.transform.SetParent(baseParent, true);
            if (data.m_scale) effect.transform.localScale *= scale;
            made.Add(effect);
        }
        return made.ToArray();
    }
}

/// <summary>A sound effect: it picks its pitch and volume from its ranges and plays when it wakes.</summary>
public class ZSFX : MonoBehaviour
{
    public float m_minPitch = 1f;
    public float m_maxPitch = 1f;
    public float m_minVol = 1f;
    public float m_maxVol = 1f;
    [NonSerialized] public float m_pitch;
    [NonSerialized] public float m_volume;
    [NonSerialized] public bool m_playing;

    private void Awake()
    {
        m_pitch = UnityEngine.Random.Range(m_minPitch, m_maxPitch);
        m_volume = UnityEngine.Random.Range(m_minVol, m_maxVol);
        m_playing = true;
    }
}

public class Fermenter : MonoBehaviour
{
    public string m_name = "Fermentation barrel";
    public float m_fermentationDuration = 2400f;
    public float m_tapDelay = 1.5f;
    public Vector3 m_hoverOffset = new Vector3(0f, 1f, 0f);
    public Transform m_outputPoint;
    public EffectList m_addedEffects = new EffectList();
    public EffectList m_tapEffects = new EffectList();
    public List<ItemConversion> m_conversion = new List<ItemConversion>();
    private ZNetView m_nview;
    private string m_delayedTapItem = "";

    [Serializable]
    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
        public int m_producedItems = 4;
    }

    public enum Status { Empty, Fermenting, Exposed, Ready }

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null || !m_nview.IsValid()) return;
        m_nview.Register<string>("RPC_AddItem", RPC_AddItem);
        m_nview.Register("RPC_Tap", RPC_Tap);
    }

    public string GetHoverText()
    {
        string text = m_name;
        switch (GetStatus())
        {
            case Status.Empty: text += "\n$piece_container_empty"; break;
            case Status.Fermenting: text += "\n" + GetContentName() + ", $piece_fermenter_fermenting"; break;
            case Status.Ready: text += "\n" + GetContentName() + ", $piece_fermenter_ready"; break;
        }
        return Localization.instance.Localize(text);
    }

    private string GetContentName()
    {
        ItemConversion conversion = GetItemConversion(GetContent());
        return conversion != null ? conversion.m_from.m_itemData.m_shared.m_name : "";
    }

    /// <summary>Putting an item in: only an empty fermenter takes one, and only one it converts.</summary>
    public bool UseItem(Humanoid user, ItemDrop.ItemData item)
    {
        if (GetStatus() != Status.Empty || item.m_dropPrefab == null || GetItemConversion(item.m_dropPrefab.name) == null)
            return false;
        user.GetInventory().RemoveOneItem(item);
        m_nview.InvokeRPC("RPC_AddItem", item.m_dropPrefab.name);
        return true;
    }

    /// <summary>Tapping a ready fermenter.</summary>
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (GetStatus() != Status.Ready) return false;
        m_nview.InvokeRPC("RPC_Tap");
        return true;
    }

    private void RPC_AddItem(long sender, string name)
    {
        if (GetStatus() != Status.Empty || GetItemConversion(name) == null) return;
        m_nview.GetZDO().Set(ZDOVars.s_content, name);
        m_nview.GetZDO().Set(ZDOVars.s_startTime, ZNet.instance.GetTime().Ticks);
        m_addedEffects.Create(transform.position, transform.rotation);
    }

    private void RPC_Tap(long sender)
    {
        if (GetStatus() != Status.Ready) return;
        m_delayedTapItem = GetContent();
        m_nview.GetZDO().Set(ZDOVars.s_content, "");
        m_nview.GetZDO().Set(ZDOVars.s_startTime, 0L);
        Invoke(nameof(DelayedTap), m_tapDelay);
    }

    private void DelayedTap()
    {
        ItemConversion conversion = GetItemConversion(m_delayedTapItem);
        if (conversion == null) return;
        Vector3 at = m_outputPoint != null ? m_outputPoint.position : transform.position + Vector3.up;
        ItemDrop drop = UnityEngine.Object.Instantiate(conversion.m_to.gameObject, at, Quaternion.identity).GetComponent<ItemDrop>();
        drop.m_itemData.m_stack = conversion.m_producedItems;
        m_tapEffects.Create(at, Quaternion.identity);
    }

    private string GetContent() => m_nview.GetZDO().GetString(ZDOVars.s_content, "");

    private double GetFermentationTime()
    {
        long start = m_nview.GetZDO().GetLong(ZDOVars.s_startTime, 0L);
        if (start == 0L) return -1.0;
        return (ZNet.instance.GetTime() - new DateTime(start)).TotalSeconds;
    }

    public Status GetStatus()
    {
        if (m_nview == null || !m_nview.IsValid() || string.IsNullOrEmpty(GetContent())) return Status.Empty;
        return GetFermentationTime() > m_fermentationDuration ? Status.Ready : Status.Fermenting;
    }

    private ItemConversion GetItemConversion(string itemName) =>
        m_conversion.Find(c => c.m_from != null && c.m_from.gameObject.name == itemName);
}

/// <summary>What a character shows in its hands and on its back: the owner's own items, anyone else's from its ZDO.</summary>
public class VisEquipment : MonoBehaviour
{
    public Transform m_rightHand;
    public Transform m_leftHand;
    public Transform m_backMelee;
    public Transform m_backShield;
    private string m_rightItemName = "";
    private string m_leftItemName = "";
    private string m_rightBackName = "";
    private string m_leftBackName = "";
    private int m_rightItem;
    private int m_leftItem;
    private int m_rightBackItem;
    private int m_leftBackItem;
    private GameObject m_rightItemInstance;
    private GameObject m_leftItemInstance;
    private GameObject m_rightBackItemInstance;
    private GameObject m_leftBackItemInstance;
    private ZNetView m_nview;

    private void Awake() => m_nview = GetComponent<ZNetView>();

    public void SetRightItem(string name) => m_rightItemName = name;
    public void SetLeftItem(string name) => m_leftItemName = name;
    public void SetRightBackItem(string name) => m_rightBackName = name;
    public void SetLeftBackItem(string name) => m_leftBackName = name;

    private void LateUpdate() => UpdateEquipmentVisuals();

    private void UpdateEquipmentVisuals()
    {
        ZDO zdo = m_nview != null ? m_nview.GetZDO() : null;
        int right, left, rightBack, leftBack;
        if (zdo == null || zdo.IsOwner())
        {
            right = Hash(m_rightItemName);
            left = Hash(m_leftItemName);
            rightBack = Hash(m_rightBackName);
            leftBack = Hash(m_leftBackName);
            if (zdo != null)
            {
                zdo.Set("RightItem", right);
                zdo.Set("LeftItem", left);
                zdo.Set("RightBackItem", rightBack);
                zdo.Set("LeftBackItem", leftBack);
            }
        }
        else
        {
            right = zdo.GetInt("RightItem");
            left = zdo.GetInt("LeftItem");
            rightBack = zdo.GetInt("RightBackItem");
            leftBack = zdo.GetInt("LeftBackItem");
        }
        SetRightHandEquipped(right);
        SetLeftHandEquipped(left, 0);
        SetBackEquipped(leftBack, rightBack, 0);
    }

    private static int Hash(string name) => string.IsNullOrEmpty(name) ? 0 : name.GetStableHashCode();

    private bool SetRightHandEquipped(int hash)
    {
        if (m_rightItem == hash) return false;
        m_rightItem = hash;
        Replace(ref m_rightItemInstance, hash, m_rightHand);
        return true;
    }

    private bool SetLeftHandEquipped(int hash, int variant)
    {
        if (m_leftItem == hash) return false;
        m_leftItem = hash;
        Replace(ref m_leftItemInstance, hash, m_leftHand);
        return true;
    }

    private bool SetBackEquipped(int leftItem, int rightItem, int leftVariant)
    {
        if (m_leftBackItem == leftItem && m_rightBackItem == rightItem) return false;
        if (m_leftBackItem != leftItem) Replace(ref m_leftBackItemInstance, leftItem, m_backShield);
        if (m_rightBackItem != rightItem) Replace(ref m_rightBackItemInstance, rightItem, m_backMelee);
        m_leftBackItem = leftItem;
        m_rightBackItem = rightItem;
        return true;
    }

    private static void Replace(ref GameObject instance, int hash, Transform joint)
    {
        if (instance != null) UnityEngine.Object.Destroy(instance);
        instance = null;
        GameObject prefab = hash != 0 && ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(hash) : null;
        if (prefab == null || joint == null) return;
        // The item's "attach" child is what is held; its drop parts stay out.
        Transform attach = prefab.transform.Find("attach");
        bool was = ZNetView.m_forceDisableInit;
        ZNetView.m_forceDisableInit = true;
        try { instance = UnityEngine.Object.Instantiate(attach != null ? attach.gameObject : prefab, joint, false); }
        finally { ZNetView.m_forceDisableInit = was; }
        instance.SetActive(true);
    }
}

/// <summary>Sits beside a character's Animator: the engine's IK pass and the late update come through here.</summary>
public class CharacterAnimEvent : MonoBehaviour
{
    private Animator m_animator;
    private Character m_character;
    private VisEquipment m_visEquipment;
    private float m_lookAtWeight = 0.5f;
    private float m_bodyLookWeight = 0.1f;
    private float m_headLookWeight = 1f;
    private float m_eyeLookWeight;
    private float m_lookClamp = 0.5f;

    private void Awake()
    {
        m_animator = GetComponent<Animator>();
        m_character = GetComponentInParent<Character>();
        m_visEquipment = GetComponentInParent<VisEquipment>();
    }

    private void OnAnimatorIK(int layerIndex)
    {
        m_animator.SetLookAtWeight(m_lookAtWeight, m_bodyLookWeight, m_headLookWeight, m_eyeLookWeight, m_lookClamp);
    }

    private void LateUpdate() => CustomLateUpdate();

    public void CustomLateUpdate()
    {
    }
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    private readonly HashSet<string> m_globalKeys = new HashSet<string>();

    private void Awake() => instance = this;

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public bool GetGlobalKey(string name) => m_globalKeys.Contains(name.ToLowerInvariant());
    public void SetGlobalKey(string name) => m_globalKeys.Add(name.ToLowerInvariant());
}
