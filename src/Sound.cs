/*
 * Plays a game sound effect prefab once at a world position. It returns early for a blank name,
 * when there is no ZNetScene, or when there is no graphics device. A name that is not found is
 * warned about only once, until Reset. The copy is made under an inactive holder with network
 * setup switched off, its ZSFX ranges are scaled, and then it is moved and unparented so it
 * starts. Reset destroys the holder and forgets the warned names.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace WeaponOils;

/// <summary>
/// Plays one of the game's sound effect prefabs at a place, with its pitch and volume scaled. Nothing on a server
/// without graphics.
/// </summary>
internal static class Sound
{
    /// <summary>
    /// Names already warned about, so a bad setting logs one warning instead of one per play.
    /// </summary>
    private static readonly HashSet<string> Missing = new();

    /// <summary>
    /// Kept across scene loads by DontDestroyOnLoad and stays inactive, so children made under it
    /// do not start yet.
    /// </summary>
    private static GameObject _holder;

    public static void PlayAt(string prefabName, Vector3 position, float pitch = 1f, float volume = 1f)
    {
        if (string.IsNullOrWhiteSpace(prefabName))
        {
            return;
        }

        ZNetScene scene = ZNetScene.instance;
        if (scene == null || SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null)
        {
            return;
        }

        // Trimmed so that " sfx_x " finds the same prefab and the same Missing key as "sfx_x".
        prefabName = prefabName.Trim();
        try
        {
            GameObject prefab = scene.GetPrefab(prefabName);
            if (prefab == null)
            {
                if (Missing.Add(prefabName))
                {
                    Plugin.Log.LogWarning("No sound effect called \"" + prefabName + "\" (Claude Tools' `prefabs sfx_` lists them)");
                }
                return;
            }

            // Made under an inactive holder, so it can be tuned before it starts to play.
            if (_holder == null)
            {
                _holder = new GameObject("melvorio_weaponoils_sound_holder");
                _holder.SetActive(false);
                UnityEngine.Object.DontDestroyOnLoad(_holder);
            }

            bool wasDisabled = ZNetView.m_forceDisableInit;
            // Makes a ZNetView on the prefab skip its network setup in the copy. The earlier value
            // is restored in finally even if Instantiate throws.
            ZNetView.m_forceDisableInit = true;
            GameObject sound;
            try
            {
                sound = UnityEngine.Object.Instantiate(prefab, _holder.transform);
            }
            finally
            {
                ZNetView.m_forceDisableInit = wasDisabled;
            }

            // Both ends of each random range are scaled. Pitch 1.3 turns a 0.9 to 1.1 range into
            // 1.17 to 1.43, and volume 0.5 halves the volume range.
            foreach (ZSFX sfx in sound.GetComponentsInChildren<ZSFX>(true))
            {
                sfx.m_minPitch *= pitch;
                sfx.m_maxPitch *= pitch;
                sfx.m_minVol *= volume;
                sfx.m_maxVol *= volume;
            }

            sound.transform.SetPositionAndRotation(position, Quaternion.identity);
            // Passing true keeps the world position just set. Leaving the inactive holder is what
            // lets the sound start.
            sound.transform.SetParent(null, true);
        }
        catch (Exception e)
        {
            // Any failure here is logged rather than passed on to the caller.
            Plugin.Log.LogWarning("Could not play " + prefabName + ": " + e.Message);
        }
    }

    public static void Reset()
    {
        if (_holder != null)
        {
            UnityEngine.Object.Destroy(_holder);
        }

        _holder = null;
        // Clearing the names means a missing sound is warned about again after the mod is loaded
        // again.
        Missing.Clear();
    }
}
