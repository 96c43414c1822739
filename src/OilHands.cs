using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace WeaponOils;

/// <summary>
/// Oil on bare hands. The hands item is one prefab shared by every player, so a coating on it would
/// coat everyone's hands: it is kept on the player's own saved custom data instead. Also tells fist
/// weapons apart, and puts a hands glow on each player's hand bones.
/// </summary>
internal static class OilHands
{
    private const string IdKey = "WeaponOils.hands.oil";
    private const string UntilKey = "WeaponOils.hands.until";

    /// <summary>Players whose hand bones already carry a glow.</summary>
    private static readonly HashSet<Player> Done = new();
    private static float _next;

    /// <summary>The same world clock OilState times a weapon's coating on; 0 with no network instance.</summary>
    private static double Now => ZNet.instance != null ? ZNet.instance.GetTimeSeconds() : 0d;

    /// <summary>The unarmed hands, what GetCurrentWeapon gives with nothing held.</summary>
    public static bool IsHands(ItemDrop.ItemData item)
    {
        if (item == null)
        {
            return false;
        }
        // The unarmed prefab is shared, but each player is asked in case one was given its own.
        foreach (Player player in Player.GetAllPlayers())
        {
            if (player != null && player.m_unarmedWeapon != null && player.m_unarmedWeapon.m_itemData == item)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>A fist weapon worn on the hands: unarmed skill, but not the bare hands themselves.</summary>
    public static bool IsFist(ItemDrop.ItemData item)
    {
        return item != null && item.m_shared.m_skillType == Skills.SkillType.Unarmed && !IsHands(item);
    }

    public static void Apply(Player player, OilDef oil, float seconds)
    {
        if (player == null || oil == null)
        {
            return;
        }
        player.m_customData[IdKey] = oil.Id;
        // "R" keeps the double exact when it is parsed back, as OilState does.
        player.m_customData[UntilKey] = (Now + seconds).ToString("R", CultureInfo.InvariantCulture);
    }

    /// <summary>The oil on the player's hands, or null; an expired or unreadable coating is cleared.</summary>
    public static OilDef Active(Player player, out float secondsLeft)
    {
        secondsLeft = 0f;
        if (player == null || !player.m_customData.TryGetValue(IdKey, out string id))
        {
            return null;
        }
        if (!player.m_customData.TryGetValue(UntilKey, out string until)
            || !double.TryParse(until, NumberStyles.Float, CultureInfo.InvariantCulture, out double end)
            || end <= Now)
        {
            player.m_customData.Remove(IdKey);
            player.m_customData.Remove(UntilKey);
            return null;
        }
        secondsLeft = (float)(end - Now);
        return OilDefs.Get(id);
    }

    /// <summary>
    /// Players come and go, and nothing else gives their hand bones a glow, so new ones are looked
    /// for a few times a second.
    /// </summary>
    public static void Update()
    {
        if (Time.time < _next)
        {
            return;
        }
        _next = Time.time + 0.5f;
        Done.RemoveWhere(p => p == null);
        foreach (Player player in Player.GetAllPlayers())
        {
            if (player == null || Done.Contains(player))
            {
                continue;
            }
            // A player without its model yet is tried again next time.
            Animator animator = player.GetComponentInChildren<Animator>();
            if (animator == null)
            {
                continue;
            }
            foreach (HumanBodyBones hand in new[] { HumanBodyBones.RightHand, HumanBodyBones.LeftHand })
            {
                // As OilGlow.Attach does, a bone that already glows is left alone.
                Transform bone = animator.GetBoneTransform(hand);
                if (bone != null && bone.GetComponent<OilGlow>() == null)
                {
                    bone.gameObject.AddComponent<OilGlow>().Where = OilGlow.Slot.Hands;
                }
            }
            Done.Add(player);
        }
    }

    public static void Forget()
    {
        Done.Clear();
        _next = 0f;
    }
}
