// Stand-in for the game's characters (not rebuilt, plain): characters that take hits and status
// effects, humanoids that hold, use and swing items, the player with its inventory, stamina,
// messages and saved custom data, hits and damage types, attacks, and status effects.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HitData
{
    public DamageTypes m_damage;
    public bool m_ranged;
    public HitType m_hitType = HitType.Undefined;
    public ZDOID m_attacker;
    public float m_staggerMultiplier = 1f;
    public int m_variant = -1;
    public Vector3 m_point;

    public enum HitType { Undefined, EnemyHit, PlayerHit, Fall, Drowning, Burning, Frost, Poisoned }

    public enum DamageModifier { Normal, Resistant, Weak, Immune, Ignore, VeryResistant, VeryWeak, SlightlyResistant, SlightlyWeak }

    public float GetTotalDamage() => m_damage.GetTotalDamage();

    [Serializable]
    public struct DamageTypes
    {
        public float m_damage;
        public float m_blunt;
        public float m_slash;
        public float m_pierce;
        public float m_chop;
        public float m_pickaxe;
        public float m_fire;
        public float m_frost;
        public float m_lightning;
        public float m_poison;
        public float m_spirit;

        public float GetTotalPhysicalDamage() => m_blunt + m_slash + m_pierce;
        public float GetTotalElementalDamage() => m_fire + m_frost + m_lightning;
        public float GetTotalDamage() => m_damage + GetTotalPhysicalDamage() + GetTotalElementalDamage() + m_poison + m_spirit;

        public void Add(DamageTypes other, int times = 1)
        {
            m_damage += other.m_damage * times;
            m_blunt += other.m_blunt * times;
            m_slash += other.m_slash * times;
            m_pierce += other.m_pierce * times;
            m_chop += other.m_chop * times;
            m_pickaxe += other.m_pickaxe * times;
            m_fire += other.m_fire * times;
            m_frost += other.m_frost * times;
            m_lightning += other.m_lightning * times;
            m_poison += other.m_poison * times;
            m_spirit += other.m_spirit * times;
        }

        public void Modify(float multiplier)
        {
            m_damage *= multiplier; m_blunt *= multiplier; m_slash *= multiplier; m_pierce *= multiplier;
            m_chop *= multiplier; m_pickaxe *= multiplier; m_fire *= multiplier; m_frost *= multiplier;
            m_lightning *= multiplier; m_poison *= multiplier; m_spirit *= multiplier;
        }

        /// <summary>Each kind by its tooltip key.</summary>
        public IEnumerable<(string, float)> Parts() => new[]
        {
            ("$inventory_damage", m_damage), ("$inventory_blunt", m_blunt), ("$inventory_slash", m_slash),
            ("$inventory_pierce", m_pierce), ("$inventory_chop", m_chop), ("$inventory_pickaxe", m_pickaxe),
            ("$inventory_fire", m_fire), ("$inventory_frost", m_frost), ("$inventory_lightning", m_lightning),
            ("$inventory_poison", m_poison), ("$inventory_spirit", m_spirit),
        };
    }

    [Serializable]
    public struct DamageModifiers
    {
        public DamageModifier m_blunt;
        public DamageModifier m_slash;
        public DamageModifier m_pierce;
        public DamageModifier m_chop;
        public DamageModifier m_pickaxe;
        public DamageModifier m_fire;
        public DamageModifier m_frost;
        public DamageModifier m_lightning;
        public DamageModifier m_poison;
        public DamageModifier m_spirit;

        public static float Factor(DamageModifier mod) => mod switch
        {
            DamageModifier.Resistant => 0.5f,
            DamageModifier.VeryResistant => 0.25f,
            DamageModifier.SlightlyResistant => 0.75f,
            DamageModifier.Weak => 1.5f,
            DamageModifier.VeryWeak => 2f,
            DamageModifier.SlightlyWeak => 1.25f,
            DamageModifier.Immune => 0f,
            DamageModifier.Ignore => 0f,
            _ => 1f,
        };

        public void Apply(ref DamageTypes d)
        {
            d.m_blunt *= Factor(m_blunt); d.m_slash *= Factor(m_slash); d.m_pierce *= Factor(m_pierce);
            d.m_chop *= Factor(m_chop); d.m_pickaxe *= Factor(m_pickaxe); d.m_fire *= Factor(m_fire);
            d.m_frost *= Factor(m_frost); d.m_lightning *= Factor(m_lightning); d.m_poison *= Factor(m_poison);
            d.m_spirit *= Factor(m_spirit);
        }
    }
}

[Serializable]
public class Attack
{
    public enum AttackType { Horizontal, Vertical, Projectile, None, Area, TriggerProjectile }

    public AttackType m_attackType = AttackType.Horizontal;
    public string m_attackAnimation = "";
    public float m_attackStamina = 20f;
    public float m_attackRange = 2f;
    public float m_damageMultiplier = 1f;
    private Humanoid m_character;
    private ItemDrop.ItemData m_weapon;

    public Attack Clone() => (Attack)MemberwiseClone();

    public ItemDrop.ItemData GetWeapon() => m_weapon;

    public float GetAttackStamina() => m_attackStamina;

    /// <summary>A swing: it costs stamina, then hits what is in reach at once.</summary>
    public bool Start(Humanoid character, ItemDrop.ItemData weapon)
    {
        m_character = character;
        m_weapon = weapon;
        float stamina = GetAttackStamina();
        if (!character.HaveStamina(stamina)) return false;
        character.UseStamina(stamina);
        // Here the hits land inside Start itself. In the game, Start only begins the swing's
        // animation, and hits are dealt later from an animation event.
        if (m_attackType == AttackType.Area) DoAreaAttack();
        else if (m_attackType != AttackType.Projectile && m_attackType != AttackType.TriggerProjectile) DoMeleeAttack();
        return true;
    }

    private void DoMeleeAttack() => HitAll(m_attackRange);

    private void DoAreaAttack() => HitAll(m_attackRange * 1.5f);

    private void HitAll(float range)
    {
        foreach (Character target in Character.GetAllCharacters().ToList())
        {
            if (target == m_character || target.IsDead()
                || Vector3.Distance(target.transform.position, m_character.transform.position) > range)
                continue;
            var hit = new HitData
            {
                m_damage = m_weapon.GetDamage(m_weapon.m_quality, 0f),
                m_hitType = m_character is Player ? HitData.HitType.PlayerHit : HitData.HitType.EnemyHit,
                m_attacker = m_character.GetZDOID(),
                m_point = target.transform.position,
            };
            hit.m_damage.Modify(m_damageMultiplier);
            target.Damage(hit);
        }
        if (m_weapon.m_shared.m_useDurability)
            m_weapon.m_durability = Mathf.Max(0f, m_weapon.m_durability - m_weapon.m_shared.m_useDurabilityDrain);
    }
}

public class Character : MonoBehaviour
{
    private static readonly List<Character> s_characters = new List<Character>();

    public string m_name = "";
    public bool m_boss;
    public bool m_tamed;
    public float m_health = 100f;
    public float m_speed = 5f;
    public HitData.DamageModifiers m_damageModifiers;
    // The last hit taken, as it landed (the stand-in keeps it for a look).
    [NonSerialized] public HitData m_lastHit;
    protected ZNetView m_nview;
    protected Animator m_animator;
    protected SEMan m_seman;
    private float m_hp;

    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_animator = GetComponentInChildren<Animator>();
        m_seman = new SEMan(this);
        m_hp = m_health;
        s_characters.Add(this);
    }

    protected virtual void OnDestroy() => s_characters.Remove(this);

    protected virtual void Update() => m_seman.Update(Time.deltaTime);

    public static List<Character> GetAllCharacters() => s_characters;

    public SEMan GetSEMan() => m_seman;
    public ZDOID GetZDOID() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().m_uid : ZDOID.None;
    public bool IsOwner() => m_nview == null || m_nview.IsOwner();
    public bool IsBoss() => m_boss;
    public bool IsTamed() => m_tamed;
    public bool IsDead() => m_hp <= 0f;
    public float GetHealth() => m_hp;
    public void SetHealth(float hp) => m_hp = Mathf.Min(hp, m_health);
    public HitData.DamageModifiers GetDamageModifiers() => m_damageModifiers;
    public virtual bool InAttack() => false;
    public virtual bool IsSwimming() => false;
    public virtual bool IsAttached() => false;

    /// <summary>The speed it moves at now, slowed by its status effects.</summary>
    public float GetSpeed()
    {
        float speed = m_speed;
        m_seman.ModifySpeed(m_speed, ref speed);
        return speed;
    }

    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
    }

    /// <summary>
    /// Only the modifier factors are applied here before health drops. In the game a hit also goes
    /// through blocking, armor, stagger and a network call to the owner, none of which happen in
    /// this stub.
    /// </summary>
    public void Damage(HitData hit)
    {
        if (IsDead()) return;
        m_damageModifiers.Apply(ref hit.m_damage);
        m_lastHit = hit;
        m_hp -= hit.GetTotalDamage();
    }

    /// <summary>
    /// showText is ignored here. In the game a heal with showText set shows the amount healed as
    /// floating text.
    /// </summary>
    public void Heal(float hp, bool showText = true)
    {
        if (hp <= 0f || IsDead()) return;
        m_hp = Mathf.Min(m_health, m_hp + hp);
    }
}

public class Humanoid : Character
{
    public ItemDrop m_unarmedWeapon;
    protected ItemDrop.ItemData m_rightItem;
    protected ItemDrop.ItemData m_leftItem;
    protected ItemDrop.ItemData m_hiddenRightItem;
    protected ItemDrop.ItemData m_hiddenLeftItem;
    protected Inventory m_inventory = new Inventory("Inventory", null, 8, 4);
    protected VisEquipment m_visEquipment;
    protected Attack m_currentAttack;
    protected float m_stamina = 100f;

    protected override void Awake()
    {
        base.Awake();
        m_visEquipment = GetComponent<VisEquipment>();
    }

    public Inventory GetInventory() => m_inventory;
    public bool HaveStamina(float amount) => m_stamina >= amount;
    public void UseStamina(float amount) => m_stamina = Mathf.Max(0f, m_stamina - amount);
    public float GetStamina() => m_stamina;
    public void SetStamina(float amount) => m_stamina = amount;
    public override bool InAttack() => m_currentAttack != null;

    public ItemDrop.ItemData GetCurrentWeapon()
    {
        if (m_rightItem != null && m_rightItem.IsWeapon()) return m_rightItem;
        if (m_leftItem != null && m_leftItem.IsWeapon() && m_leftItem.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Torch)
            return m_leftItem;
        return m_unarmedWeapon != null ? m_unarmedWeapon.m_itemData : null;
    }

    /// <summary>
    /// Only the two hands are filled here. Any equipable item that is not a shield or bow goes to
    /// the right hand, armor and utility items included, while the game gives those their own
    /// slots.
    /// </summary>
    public bool EquipItem(ItemDrop.ItemData item)
    {
        if (!item.IsEquipable()) return false;
        bool left = item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield
            || item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Bow;
        bool both = item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon
            || item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft;
        if (left || both) UnequipItem(m_leftItem);
        if (!left || both) UnequipItem(m_rightItem);
        if (left) m_leftItem = item;
        else m_rightItem = item;
        item.m_equipped = true;
        SetupVisEquipment();
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item)
    {
        if (item == null) return;
        if (m_rightItem == item) m_rightItem = null;
        if (m_leftItem == item) m_leftItem = null;
        if (m_hiddenRightItem == item) m_hiddenRightItem = null;
        if (m_hiddenLeftItem == item) m_hiddenLeftItem = null;
        item.m_equipped = false;
        SetupVisEquipment();
    }

    /// <summary>Puts what the hands hold on the back.</summary>
    public void HideHandItems()
    {
        m_hiddenRightItem = m_rightItem;
        m_hiddenLeftItem = m_leftItem;
        m_rightItem = null;
        m_leftItem = null;
        SetupVisEquipment();
    }

    protected void SetupVisEquipment()
    {
        if (m_visEquipment == null) return;
        m_visEquipment.SetRightItem(PrefabOf(m_rightItem));
        m_visEquipment.SetLeftItem(PrefabOf(m_leftItem));
        m_visEquipment.SetRightBackItem(PrefabOf(m_hiddenRightItem));
        m_visEquipment.SetLeftBackItem(PrefabOf(m_hiddenLeftItem));
    }

    private static string PrefabOf(ItemDrop.ItemData item) => item?.m_dropPrefab != null ? item.m_dropPrefab.name : "";

    /// <summary>Using an item from the inventory: food and the like are consumed, gear is equipped.</summary>
    public bool UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        inventory ??= m_inventory;
        if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable)
            return ConsumeItem(inventory, item);
        return item.IsEquipable() && EquipItem(item);
    }

    public virtual bool ConsumeItem(Inventory inventory, ItemDrop.ItemData item, bool checkWorldLevel = false)
    {
        inventory.RemoveOneItem(item);
        return true;
    }

    public bool StartAttack(Character target, bool secondaryAttack)
    {
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (weapon == null || weapon.m_shared.m_attack == null) return false;
        m_currentAttack = weapon.m_shared.m_attack.Clone();
        // The attack is cleared as soon as Start returns, so InAttack is true only inside this
        // call. In the game the attack stays current until its animation ends.
        try { return m_currentAttack.Start(this, weapon); }
        finally { m_currentAttack = null; }
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    private static readonly List<Player> s_players = new List<Player>();

    // Saved with the player's profile.
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();

    protected override void Awake()
    {
        base.Awake();
        s_players.Add(this);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        s_players.Remove(this);
        if (m_localPlayer == this) m_localPlayer = null;
    }

    public static List<Player> GetAllPlayers() => s_players;

    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (this == m_localPlayer) MessageHud.ShowMessage(type, msg);
    }

    /// <summary>Eating: only food goes; the player's own consumables end here.</summary>
    public override bool ConsumeItem(Inventory inventory, ItemDrop.ItemData item, bool checkWorldLevel = false)
    {
        if (item.m_shared.m_consumeStatusEffect != null)
            m_seman.AddStatusEffect(item.m_shared.m_consumeStatusEffect, true);
        inventory.RemoveOneItem(item);
        return true;
    }

    /// <summary>Whether the player can craft a recipe here: its station near at its level, and the resources.</summary>
    public bool HaveRequirements(Recipe recipe, bool discover, int qualityLevel, int amount = 1)
    {
        if (recipe.m_craftingStation != null)
        {
            CraftingStation station = CraftingStation.HaveBuildStationInRange(recipe.m_craftingStation.m_name, transform.position);
            if (station == null || station.GetLevel() < recipe.m_minStationLevel + Math.Max(0, qualityLevel - 1))
                return false;
        }
        return discover || HaveRequirementItems(recipe.m_resources, qualityLevel, amount);
    }

    private bool HaveRequirementItems(Piece.Requirement[] resources, int qualityLevel, int amount)
    {
        foreach (Piece.Requirement req in resources)
            if (req.m_resItem != null && m_inventory.CountItems(req.m_resItem.m_itemData.m_shared.m_name) < req.GetAmount(qualityLevel) * amount)
                return false;
        return true;
    }

    /// <summary>Builds a piece from the build menu: its station must be near and its cost is taken.</summary>
    public GameObject PlacePiece(Piece piece, Vector3 position, Quaternion rotation)
    {
        if (piece.m_craftingStation != null
            && CraftingStation.HaveBuildStationInRange(piece.m_craftingStation.m_name, position) == null)
            return null;
        if (!HaveRequirementItems(piece.m_resources, 1, 1)) return null;
        foreach (Piece.Requirement req in piece.m_resources)
            m_inventory.RemoveItem(req.m_resItem.m_itemData.m_shared.m_name, req.m_amount);
        return UnityEngine.Object.Instantiate(piece.gameObject, position, rotation);
    }
}

public static class MessageHud
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    /// <summary>Every message shown to the local player, as the screen shows it.</summary>
    public static readonly List<string> Shown = new List<string>();
    public static bool Echo = true;

    public static void ShowMessage(MessageType type, string text)
    {
        string shown = Localization.instance != null ? Localization.instance.Localize(text) : text;
        Shown.Add(shown);
        if (Echo) Console.WriteLine("[Message] " + shown);
    }
}

public class SEMan
{
    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();
    private readonly Character m_character;

    public SEMan(Character character) => m_character = character;

    public List<StatusEffect> GetStatusEffects() => m_statusEffects;
    public StatusEffect GetStatusEffect(int nameHash) => m_statusEffects.Find(se => se != null && se.NameHash() == nameHash);
    public bool HaveStatusEffect(int nameHash) => GetStatusEffect(nameHash) != null;

    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f, int variant = -1)
    {
        StatusEffect effect = ObjectDB.instance != null ? ObjectDB.instance.GetStatusEffect(nameHash) : null;
        return effect == null ? null : AddStatusEffect(effect, resetTime, itemLevel, skillLevel, variant);
    }

    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f, int variant = -1)
    {
        StatusEffect active = GetStatusEffect(statusEffect.NameHash());
        if (active != null)
        {
            if (resetTime) active.ResetTime();
            return active;
        }
        StatusEffect copy = statusEffect.Clone();
        m_statusEffects.Add(copy);
        copy.Setup(m_character);
        return copy;
    }

    public bool RemoveStatusEffect(int nameHash, bool quiet = false)
    {
        StatusEffect effect = GetStatusEffect(nameHash);
        if (effect == null) return false;
        effect.Stop();
        m_statusEffects.Remove(effect);
        return true;
    }

    public void Update(float dt)
    {
        foreach (StatusEffect effect in m_statusEffects.ToList())
        {
            if (effect == null) continue;
            effect.UpdateStatusEffect(dt);
            if (effect.IsDone()) RemoveStatusEffect(effect.NameHash(), true);
        }
        m_statusEffects.RemoveAll(se => se == null);
    }

    public void ModifySpeed(float baseSpeed, ref float speed)
    {
        foreach (StatusEffect effect in m_statusEffects)
            if (effect != null) effect.ModifySpeed(baseSpeed, ref speed);
    }
}

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_tooltip = "";
    public string m_startMessage = "";
    public Sprite m_icon;
    public float m_ttl;
    public EffectList m_startEffects = new EffectList();
    protected float m_time;
    protected Character m_character;
    private GameObject[] m_startEffectInstances = new GameObject[0];

    public int NameHash() => name.GetStableHashCode();

    public StatusEffect Clone()
    {
        var copy = Instantiate(this);
        copy.name = name;
        return copy;
    }

    public virtual void Setup(Character character)
    {
        m_character = character;
        if (!string.IsNullOrEmpty(m_startMessage)) character.Message(MessageHud.MessageType.TopLeft, m_startMessage);
        m_startEffectInstances = m_startEffects.Create(character.transform.position, character.transform.rotation, character.transform);
    }

    public virtual void UpdateStatusEffect(float dt) => m_time += dt;
    public virtual bool IsDone() => m_ttl > 0f && m_time > m_ttl;
    public float GetRemaningTime() => m_ttl - m_time;
    public void ResetTime() => m_time = 0f;
    public virtual void ModifySpeed(float baseSpeed, ref float speed)
    {
    }

    public virtual void Stop()
    {
        foreach (GameObject effect in m_startEffectInstances)
            if (effect != null) Destroy(effect);
    }
}

/// <summary>Frost: slows the one who has it, most at the start and less as it wears off.</summary>
public class SE_Frost : StatusEffect
{
    public float m_minSpeedFactor = 0.1f;

    public override void ModifySpeed(float baseSpeed, ref float speed)
    {
        float worn = m_ttl > 0f ? Mathf.Clamp01(m_time / m_ttl) : 0f;
        speed *= Mathf.Lerp(m_minSpeedFactor, 1f, worn);
    }
}
