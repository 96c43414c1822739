// Stand-in for the game's items (not rebuilt, plain): item prefabs (ItemDrop) with their shared
// data, damage, block power and tooltip, inventories, recipes, pieces and build tables, crafting
// stations and the item database (ObjectDB).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

public struct Vector2i
{
    public int x;
    public int y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public override string ToString() => $"({x}, {y})";
}

public class Skills
{
    public enum SkillType
    {
        None, Swords, Knives, Clubs, Polearms, Spears, Blocking, Axes, Bows, ElementalMagic, BloodMagic,
        Unarmed, Pickaxes, WoodCutting, Crossbows, Jump, Sneak, Run, Swim, Fishing, Ride
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    private void Awake()
    {
        // An instance remembers the prefab it was made from, as the game does by name.
        if (m_itemData.m_dropPrefab == null && ObjectDB.instance != null)
            m_itemData.m_dropPrefab = ObjectDB.instance.GetItemPrefab(Utils.GetPrefabName(gameObject));
    }

    private void Start()
    {
    }

    /// <summary>Drops an item into the world: a copy of its prefab, carrying this item.</summary>
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        ItemDrop drop = UnityEngine.Object.Instantiate(item.m_dropPrefab, position, rotation).GetComponent<ItemDrop>();
        drop.m_itemData = item.Clone();
        if (amount > 0) drop.m_itemData.m_stack = amount;
        return drop;
    }

    public static List<ItemDrop> Lying() => UnityEngine.Object.FindObjectsOfType<ItemDrop>().ToList();

    [Serializable]
    public class ItemData
    {
        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public SharedData m_shared = new SharedData();
        [NonSerialized] public Dictionary<string, string> m_customData = new Dictionary<string, string>();
        [NonSerialized] public bool m_equipped;
        [NonSerialized] public Vector2i m_gridPos;
        [NonSerialized] public GameObject m_dropPrefab;

        public enum ItemType
        {
            None, Material, Consumable, OneHandedWeapon, Bow, Shield, Helmet, Chest, Ammo = 9, Customization,
            Legs, Hands, Trophy, TwoHandedWeapon, Torch, Misc, Shoulder, Utility, Tool, Attach_Atgeir, Fish,
            TwoHandedWeaponLeft, AmmoNonEquipable
        }

        public enum AnimationState
        {
            Unarmed, OneHanded, TwoHandedClub, Bow, Shield, Torch, LeftTorch, Atgeir, TwoHandedAxe, FishingRod,
            Crossbow, Knives, Staves, Greatsword, MagicItem, DualAxes
        }

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Misc;
            public Sprite[] m_icons = new Sprite[0];
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;
            public bool m_useDurability;
            public float m_useDurabilityDrain = 1f;
            public Skills.SkillType m_skillType = Skills.SkillType.None;
            public AnimationState m_animationState = AnimationState.OneHanded;
            public HitData.DamageTypes m_damages;
            public HitData.DamageTypes m_damagesPerLevel;
            public float m_blockPower;
            public float m_blockPowerPerLevel;
            public Attack m_attack = new Attack();
            public PieceTable m_buildPieces;
            public StatusEffect m_consumeStatusEffect;
        }

        public ItemData Clone()
        {
            var copy = (ItemData)MemberwiseClone();
            copy.m_customData = new Dictionary<string, string>(m_customData);
            return copy;
        }

        public bool IsWeapon() =>
            m_shared.m_itemType == ItemType.OneHandedWeapon || m_shared.m_itemType == ItemType.TwoHandedWeapon
            || m_shared.m_itemType == ItemType.TwoHandedWeaponLeft || m_shared.m_itemType == ItemType.Bow
            || m_shared.m_itemType == ItemType.Torch;

        public bool IsEquipable() => IsWeapon() || m_shared.m_itemType == ItemType.Shield
            || m_shared.m_itemType == ItemType.Tool;

        /// <summary>
        /// Here worldLevel is ignored, so damage grows only with quality. The game's version also
        /// raises damage with the world level.
        /// </summary>
        public HitData.DamageTypes GetDamage(int quality, float worldLevel)
        {
            HitData.DamageTypes damage = m_shared.m_damages;
            if (quality > 1) damage.Add(m_shared.m_damagesPerLevel, quality - 1);
            return damage;
        }

        public float GetBlockPower(int quality, float skillFactor) =>
            (m_shared.m_blockPower + Math.Max(0, quality - 1) * m_shared.m_blockPowerPerLevel) * (1f + skillFactor);

        public float GetMaxDurability() => m_shared.m_maxDurability + Math.Max(0, m_quality - 1) * m_shared.m_durabilityPerLevel;

        /// <summary>
        /// This stub's tooltip has only the description, durability, damage parts, block power and
        /// stamina lines. It ignores crafting, stackOverride and compact, which the game's tooltip
        /// uses.
        /// </summary>
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride, bool compact)
        {
            var text = new StringBuilder(item.m_shared.m_description);
            CultureInfo culture = CultureInfo.CurrentCulture;
            if (item.m_shared.m_useDurability)
                text.Append($"\n$item_durability: <color=orange>{item.m_durability.ToString("0", culture)}</color>");
            HitData.DamageTypes damage = item.GetDamage(qualityLevel, worldLevel);
            foreach (var (key, amount) in damage.Parts())
                if (amount > 0f) text.Append($"\n{key}: <color=orange>{amount.ToString("0.#", culture)}</color>");
            if (item.m_shared.m_blockPower > 0f)
                text.Append($"\n$item_blockpower: <color=orange>{item.GetBlockPower(qualityLevel, 0f).ToString("0", culture)}</color>");
            if (item.m_shared.m_attack != null && item.m_shared.m_attack.m_attackStamina > 0f)
                text.Append($"\n$item_staminause: <color=orange>{item.m_shared.m_attack.m_attackStamina.ToString("0.#", culture)}</color>");
            return text.ToString();
        }
    }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    private readonly int m_width;
    private readonly int m_height;

    /// <summary>
    /// The name and bkg arguments are dropped here, while the game's inventory keeps them.
    /// </summary>
    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_width = w;
        m_height = h;
    }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);
    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.Find(i => i.m_gridPos.x == x && i.m_gridPos.y == y);
    public int CountItems(string name) => m_inventory.Where(i => i.m_shared.m_name == name).Sum(i => i.m_stack);

    /// <summary>Adds a stack of an item prefab; the part that fits is added.</summary>
    public ItemDrop.ItemData AddItem(GameObject prefab, int amount)
    {
        ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = amount;
        item.m_durability = item.GetMaxDurability();
        return AddItem(item) ? item : null;
    }

    public bool AddItem(ItemDrop.ItemData item)
    {
        foreach (ItemDrop.ItemData stack in m_inventory)
        {
            if (item.m_stack <= 0) return true;
            if (stack.m_shared.m_name != item.m_shared.m_name || stack.m_quality != item.m_quality) continue;
            int room = stack.m_shared.m_maxStackSize - stack.m_stack;
            int moved = Math.Min(room, item.m_stack);
            stack.m_stack += moved;
            item.m_stack -= moved;
        }
        if (item.m_stack <= 0) return true;
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null) return AddItem(item, x, y);
        return false;
    }

    public bool AddItem(ItemDrop.ItemData item, int x, int y)
    {
        if (GetItemAt(x, y) != null) return false;
        item.m_gridPos = new Vector2i(x, y);
        m_inventory.Add(item);
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item) => m_inventory.Remove(item);

    public bool RemoveOneItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Contains(item)) return false;
        if (--item.m_stack <= 0) m_inventory.Remove(item);
        return true;
    }

    public void RemoveItem(string name, int amount)
    {
        foreach (ItemDrop.ItemData item in m_inventory.Where(i => i.m_shared.m_name == name).ToList())
        {
            int taken = Math.Min(item.m_stack, amount);
            item.m_stack -= taken;
            amount -= taken;
            if (item.m_stack <= 0) m_inventory.Remove(item);
            if (amount <= 0) return;
        }
    }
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

public class Piece : MonoBehaviour
{
    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public bool m_enabled = true;
    public Requirement[] m_resources = new Requirement[0];
    public CraftingStation m_craftingStation;

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;

        public int GetAmount(int qualityLevel) => qualityLevel <= 1 ? m_amount : (qualityLevel - 1) * m_amountPerLevel;
    }
}

/// <summary>A build menu: the pieces a tool can place; the ones switched off are not offered.</summary>
public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();

    public List<Piece> GetAvailablePieces() =>
        m_pieces.Where(p => p != null).Select(p => p.GetComponent<Piece>()).Where(p => p != null && p.m_enabled).ToList();
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
    public float m_rangeBuild = 10f;
    // The level its extensions give it; the stand-in keeps it as a number.
    public int m_level = 1;

    private static readonly List<CraftingStation> s_all = new List<CraftingStation>();

    private void Awake() => s_all.Add(this);
    private void OnDestroy() => s_all.Remove(this);

    public int GetLevel() => m_level;

    public static CraftingStation HaveBuildStationInRange(string name, Vector3 point) =>
        s_all.Find(s => s != null && s.m_name == name && Vector3.Distance(s.transform.position, point) <= s.m_rangeBuild);
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    private Dictionary<int, GameObject> m_itemByHash = new Dictionary<int, GameObject>();

    private void Awake()
    {
        instance = this;
        UpdateRegisters();
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public void UpdateRegisters()
    {
        m_itemByHash.Clear();
        foreach (GameObject item in m_items)
            if (item != null) m_itemByHash[item.name.GetStableHashCode()] = item;
    }

    /// <summary>Takes over another database's content, as the game does when the world's scene loads.</summary>
    public void CopyOtherDB(ObjectDB other)
    {
        m_items = new List<GameObject>(other.m_items);
        m_recipes = new List<Recipe>(other.m_recipes);
        m_StatusEffects = new List<StatusEffect>(other.m_StatusEffects);
        UpdateRegisters();
    }

    public GameObject GetItemPrefab(string name) => GetItemPrefab(name.GetStableHashCode());
    public GameObject GetItemPrefab(int hash) => m_itemByHash.TryGetValue(hash, out GameObject item) ? item : null;
    public StatusEffect GetStatusEffect(int nameHash) => m_StatusEffects.Find(se => se != null && se.NameHash() == nameHash);
}

/// <summary>The crafting window: crafts or upgrades the chosen recipe.</summary>
public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    private Recipe m_craftRecipe;
    private ItemDrop.ItemData m_craftUpgradeItem;

    private void Awake() => instance = this;

    /// <summary>What the craft button does with the selected recipe (and the item picked for an upgrade).</summary>
    public void OnCraftPressed(Player player, Recipe recipe, ItemDrop.ItemData upgradeItem)
    {
        m_craftRecipe = recipe;
        m_craftUpgradeItem = upgradeItem;
        DoCrafting(player);
    }

    private void DoCrafting(Player player)
    {
        if (m_craftRecipe == null) return;
        int quality = m_craftUpgradeItem != null ? m_craftUpgradeItem.m_quality + 1 : 1;
        if (!player.HaveRequirements(m_craftRecipe, false, quality)) return;
        Inventory inventory = player.GetInventory();
        foreach (Piece.Requirement req in m_craftRecipe.m_resources)
            inventory.RemoveItem(req.m_resItem.m_itemData.m_shared.m_name, req.GetAmount(quality));

        ItemDrop.ItemData made = m_craftRecipe.m_item.m_itemData.Clone();
        made.m_dropPrefab = m_craftRecipe.m_item.gameObject;
        made.m_quality = quality;
        made.m_stack = m_craftRecipe.m_amount;
        made.m_customData = new Dictionary<string, string>();
        made.m_durability = made.GetMaxDurability();
        if (m_craftUpgradeItem != null)
        {
            // The upgraded item takes the old one's slot.
            Vector2i slot = m_craftUpgradeItem.m_gridPos;
            player.UnequipItem(m_craftUpgradeItem);
            inventory.RemoveItem(m_craftUpgradeItem);
            inventory.AddItem(made, slot.x, slot.y);
        }
        else
        {
            inventory.AddItem(made);
        }
        m_craftUpgradeItem = null;
    }
}
