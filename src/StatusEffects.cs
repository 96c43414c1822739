using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace WeaponOils;

/// <summary>
/// Our own status effects, kept in the ObjectDB while the mod is loaded. Unloading takes them off every character,
/// and what an owned character had is kept in the AppDomain's data and put back on when the mod is loaded again
/// within a minute, with the time it had left.
/// </summary>
internal static class StatusEffects
{
    /// <summary>
    /// The same key must be read by the reloaded assembly, or nothing carried is found.
    /// </summary>
    private const string CarryKey = "CyleVel.Shared.StatusEffects.carry";
    /// <summary>
    /// Seconds of Time.realtimeSinceStartup, which keeps running across a reload in the same
    /// process.
    /// </summary>
    private const float CarryFor = 60f;

    private static readonly List<StatusEffect> Mine = new();

    /// <summary>
    /// If this is null, put-back effects start with their full time.
    /// </summary>
    private static readonly FieldInfo TimeField =
        typeof(StatusEffect).GetField("m_time", BindingFlags.Instance | BindingFlags.NonPublic);

    /// <summary>A status effect that keeps something of its own over a reload.</summary>
    public interface ICarry
    {
        float Carry { get; }

        void PutBack(float carry);
    }

    /// <summary>
    /// True only while Give adds an effect, so an effect's own start code can tell a put-back from
    /// a fresh start.
    /// </summary>
    public static bool PuttingBack { get; private set; }

    /// <summary>
    /// Creates one of ours. Its name is what a character's status effects hold it by, so it starts with the mod's.
    /// One made before under the same name is taken off and replaced. The keys are looked up in the translations.
    /// </summary>
    public static T Create<T>(string name, string nameKey, Sprite icon = null, string tooltipKey = null) where T : StatusEffect
    {
        // The name is how an earlier copy is found and replaced, and how carried entries are
        // matched.
        if (string.IsNullOrEmpty(name))
        {
            throw new ArgumentException("A status effect needs a name (start it with your mod's).", nameof(name));
        }

        // The old one comes off characters and out of the ObjectDB before it is destroyed.
        StatusEffect old = Mine.Find(e => e != null && e.name == name);
        if (old != null)
        {
            TakeOff(old, false);
            RemoveFromDb(old);
            Mine.Remove(old);
            UnityEngine.Object.Destroy(old);
        }

        T effect = ScriptableObject.CreateInstance<T>();
        effect.name = name;
        effect.m_name = nameKey ?? "";
        effect.m_tooltip = tooltipKey ?? "";
        effect.m_icon = icon;
        // Called after the name is set, so the hash is taken from this name.
        effect.NameHash();
        Mine.Add(effect);
        return effect;
    }

    public static void Register()
    {
        ObjectDB db = ObjectDB.instance;
        if (db == null)
        {
            return;
        }

        // Drops entries Unity has destroyed.
        Mine.RemoveAll(effect => effect == null);
        foreach (StatusEffect effect in Mine)
        {
            // Also removes null entries and any other with the same name, such as one left from
            // before a reload.
            if (!db.m_StatusEffects.Contains(effect))
            {
                db.m_StatusEffects.RemoveAll(x => x == null || x.name == effect.name);
                db.m_StatusEffects.Add(effect);
            }
        }

        // Carried effects are only put back once ours are in the ObjectDB.
        if (Mine.Count > 0)
        {
            PutBack();
        }
    }

    /// <summary>
    /// Takes ours off every character (keeping what owned characters had), out of the ObjectDB, and destroys them.
    /// </summary>
    public static void Unload()
    {
        // Every effect is taken off every character before any is removed from the ObjectDB, and
        // all are removed before any is destroyed.
        foreach (StatusEffect effect in Mine)
        {
            if (effect != null)
            {
                TakeOff(effect, true);
            }
        }

        foreach (StatusEffect effect in Mine)
        {
            if (effect != null)
            {
                RemoveFromDb(effect);
            }
        }

        foreach (StatusEffect effect in Mine)
        {
            if (effect != null)
            {
                UnityEngine.Object.Destroy(effect);
            }
        }

        Mine.Clear();
    }

    /// <summary>
    /// Puts a status effect on a character. Whether it is on afterwards, as far as this client can tell (only the
    /// owner's).
    /// </summary>
    public static bool Apply(Character character, int hash, bool resetTime = true)
    {
        // Returns false when the character, its SEMan or the ObjectDB is missing.
        SEMan seman = character != null ? character.GetSEMan() : null;
        if (seman == null || ObjectDB.instance == null)
        {
            return false;
        }

        // On another player's character this returns false even if the add took effect locally.
        bool owner = character.IsOwner();
        seman.AddStatusEffect(hash, resetTime, 0, 0f, -1);
        return owner && seman.HaveStatusEffect(hash);
    }

    /// <summary>Whether a character has a status effect.</summary>
    public static bool Has(Character character, int hash)
    {
        return character != null && character.GetSEMan() != null && character.GetSEMan().HaveStatusEffect(hash);
    }

    /// <summary>
    /// Seconds left on a status effect: 0 when the character does not have it, infinity when it has no time limit.
    /// </summary>
    public static float Remaining(Character character, int hash)
    {
        StatusEffect effect = character != null ? character.GetSEMan()?.GetStatusEffect(hash) : null;
        if (effect is null)
        {
            return 0f;
        }

        // Written as !(>0) so that 0, negative and NaN all count as no time limit.
        if (!(effect.m_ttl > 0f))
        {
            return float.PositiveInfinity;
        }

        return Mathf.Max(0f, effect.GetRemaningTime());
    }

    public static bool Remove(Character character, int hash, bool quiet = true)
    {
        SEMan seman = character != null ? character.GetSEMan() : null;
        return seman != null && seman.RemoveStatusEffect(hash, quiet);
    }

    private static void RemoveFromDb(StatusEffect effect)
    {
        ObjectDB db = ObjectDB.instance;
        if (db != null)
        {
            db.m_StatusEffects.RemoveAll(x => x == null || x == effect);
        }
    }

    private static void TakeOff(StatusEffect effect, bool carry)
    {
        int hash = effect.NameHash();
        List<object[]> carried = carry ? Carried(true) : null;
        // Walks a copy of the list.
        foreach (Character character in new List<Character>(Character.GetAllCharacters()))
        {
            SEMan seman = character != null ? character.GetSEMan() : null;
            StatusEffect active = seman?.GetStatusEffect(hash);
            if (active is null)
            {
                continue;
            }

            // Only owned characters are recorded, but the effect is taken off every character.
            if (carried != null && character.IsOwner())
            {
                // Entry layout, read back in PutBack: character, effect name, seconds left (-1
                // means no time limit), the realtime when taken, and the carried value or null.
                carried.Add(new object[]
                {
                    character,
                    effect.name,
                    active.m_ttl > 0f ? Mathf.Max(0f, active.GetRemaningTime()) : -1f,
                    Time.realtimeSinceStartup,
                    CarryOf(active),
                });
            }

            try
            {
                seman.RemoveStatusEffect(hash, true);
            }
            catch (Exception e)
            {
                Debug.LogWarning("[" + effect.name + "] taking it off " + character.name + ": " + e.Message);
            }
        }
    }

    private static void PutBack()
    {
        List<object[]> carried = Carried(false);
        float now = Time.realtimeSinceStartup;
        foreach (StatusEffect effect in Mine)
        {
            int hash = effect.NameHash();
            if (carried != null)
            {
                // Goes backwards so RemoveAt keeps the indices valid. Entries for this name are
                // removed whether used or too old, and other names stay.
                for (int i = carried.Count - 1; i >= 0; i--)
                {
                    object[] entry = carried[i];
                    if (entry == null || entry.Length < 4 || entry[1] is not string name || name != effect.name)
                    {
                        continue;
                    }

                    carried.RemoveAt(i);
                    // Entries older than CarryFor (60 s) are dropped unused.
                    if (now - (float)entry[3] > CarryFor)
                    {
                        continue;
                    }

                    Character character = entry[0] as Character;
                    // NaN tells PutBack that nothing was carried.
                    float carry = entry.Length > 4 && entry[4] is float kept ? kept : float.NaN;
                    // The stored character may have been destroyed since (Unity null), may no
                    // longer be owned, or may already have it again.
                    if (character != null && character.IsOwner() && character.GetSEMan() != null
                        && !character.GetSEMan().HaveStatusEffect(hash))
                    {
                        Give(character, effect, (float)entry[2], carry);
                    }
                }
            }

            // A copy from before a reload (of the old assembly's type) is swapped for ours, keeping its time.
            foreach (Character character in new List<Character>(Character.GetAllCharacters()))
            {
                SEMan seman = character != null && character.IsOwner() ? character.GetSEMan() : null;
                StatusEffect old = seman?.GetStatusEffect(hash);
                if (old is null || old != null && old.GetType() == effect.GetType())
                {
                    continue;
                }

                // -1 for an effect with no time limit, so Give starts it fresh.
                float left = old.m_ttl > 0f ? Mathf.Max(0f, old.GetRemaningTime()) : -1f;
                try
                {
                    seman.RemoveStatusEffect(hash, true);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("[" + effect.name + "] taking an old copy off " + character.name + ": " + e.Message);
                }

                // The effect is given only if the old copy really came off.
                if (!seman.HaveStatusEffect(hash))
                {
                    Give(character, effect, left, float.NaN);
                }
            }
        }
    }

    // Puts it on without its start message, with the time it had left (a negative left: a fresh start).
    private static void Give(Character character, StatusEffect effect, float left, float carry)
    {
        // The start message is blanked so a put-back shows none. The finally restores it even when
        // adding throws or returns early.
        string startMessage = effect.m_startMessage;
        effect.m_startMessage = "";
        PuttingBack = true;
        StatusEffect added;
        try
        {
            added = character.GetSEMan().AddStatusEffect(effect, false, 0, 0f, -1);
        }
        catch (Exception e)
        {
            Debug.LogWarning("[" + effect.name + "] putting it back on " + character.name + ": " + e.Message);
            return;
        }
        finally
        {
            PuttingBack = false;
            effect.m_startMessage = startMessage;
        }

        if (added == null)
        {
            return;
        }

        // m_time counts up from 0, so it is set to ttl minus the time left. With 1200 ttl and 300
        // left, it is set to 900. If the time left exceeds the ttl, it is clamped to 0.
        if (left >= 0f && added.m_ttl > 0f && TimeField != null)
        {
            TimeField.SetValue(added, Mathf.Max(0f, added.m_ttl - left));
        }

        if (added is ICarry carrier)
        {
            try
            {
                carrier.PutBack(carry);
            }
            catch (Exception e)
            {
                Debug.LogWarning("[" + effect.name + "] handing back what it carried: " + e.Message);
            }
        }
    }

    private static object CarryOf(StatusEffect effect)
    {
        if (effect is not ICarry carrier)
        {
            return null;
        }

        try
        {
            return carrier.Carry;
        }
        catch (Exception e)
        {
            Debug.LogWarning("[" + effect.name + "] what it carries over a reload: " + e.Message);
            return null;
        }
    }

    // Kept in the AppDomain's data, which outlives the mod's assembly over a reload.
    private static List<object[]> Carried(bool make)
    {
        List<object[]> carried = AppDomain.CurrentDomain.GetData(CarryKey) as List<object[]>;
        // With make false, this returns null when nothing was ever stored.
        if (carried == null && make)
        {
            carried = new List<object[]>();
            AppDomain.CurrentDomain.SetData(CarryKey, carried);
        }

        return carried;
    }
}
