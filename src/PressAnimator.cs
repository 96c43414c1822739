using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace WeaponOils;

/// <summary>
/// Lowers and turns the press's ram as an oil base matures, and lets it rise back when the press is empty or done.
/// </summary>
internal sealed class PressAnimator : MonoBehaviour
{
    private const float TurnsAtTheBottom = 1.5f;
    private const float SecondsToRise = 4f;

    private static readonly MethodInfo FermentationTime =
        AccessTools.Method(typeof(Fermenter), "GetFermentationTime");

    private Fermenter _fermenter;
    private ZNetView _nview;
    private Transform _ram;
    private float _target;
    private float _nextLook;
    /// <summary>
    /// Below 0 means not yet placed. The first frame jumps straight to the target instead of easing
    /// from the top.
    /// </summary>
    private float _depth = -1f;

    private void Awake()
    {
        _fermenter = GetComponent<Fermenter>();
        _nview = GetComponent<ZNetView>();
        _ram = transform.Find("melvorio_visual/melvorio_frame/ram");
    }

    private void Update()
    {
        if (_ram == null || _fermenter == null || _nview == null || _nview.GetZDO() == null)
        {
            return;
        }

        // Reads the ZDO and calls GetFermentationTime by reflection only twice a second.
        if (Time.time >= _nextLook)
        {
            _nextLook = Time.time + 0.5f;
            _target = Look();
        }

        // Goes down slowly with the maturing, and comes back up in a few seconds.
        float step = Time.deltaTime / SecondsToRise;
        // Going down moves at a tenth of the rise speed. Rising from the bottom takes 4 s, and
        // going down the full way would take 40 s.
        _depth = _depth < 0f ? _target
            : _target > _depth ? Mathf.MoveTowards(_depth, _target, step * 0.1f)
            : Mathf.MoveTowards(_depth, _target, step);
        // At full depth (1), the ram is RamTravel (0.2) lower and turned 540 degrees (1.5 turns).
        _ram.localPosition = new Vector3(0f, -OilPress.RamTravel * _depth, 0f);
        _ram.localRotation = Quaternion.Euler(0f, 360f * TurnsAtTheBottom * _depth, 0f);
    }

    // How far the base inside has matured (0 while empty or done).
    private float Look()
    {
        if (string.IsNullOrEmpty(_nview.GetZDO().GetString(ZDOVars.s_content, "")) || ZNet.instance == null)
        {
            return 0f;
        }

        double time = (double)FermentationTime.Invoke(_fermenter, null);
        float duration = _fermenter.m_fermentationDuration;
        // A finished, not-yet-started or zero-length maturing counts as 0, so the ram rises when
        // the base is done.
        if (time < 0d || duration <= 0f || time >= duration)
        {
            return 0f;
        }

        return Mathf.Clamp01((float)(time / duration));
    }
}
