using UnityEngine;

namespace WeaponOils;

/// <summary>
/// A sprite of a model for the menus: a copy of the model is put far away, framed by a camera
/// that renders it into a texture, and the texture becomes the sprite.
/// </summary>
internal static class Icon
{
    private const int Size = 128;

    // Far from any world, so nothing else is in the shot.
    private static readonly Vector3 Stage = new(10000f, 5000f, 10000f);

    public static Sprite Make(GameObject model)
    {
        // Parked prefabs are inactive and a camera draws only what is active, so a copy is shown.
        // Its network view must not make a ZDO.
        bool wasDisabled = ZNetView.m_forceDisableInit;
        ZNetView.m_forceDisableInit = true;
        GameObject shown;
        try
        {
            shown = Object.Instantiate(model, Stage, Quaternion.Euler(0f, 145f, 0f));
        }
        finally
        {
            ZNetView.m_forceDisableInit = wasDisabled;
        }

        GameObject rig = new GameObject("melvorio_icon_camera");
        RenderTexture target = RenderTexture.GetTemporary(Size, Size, 24, RenderTextureFormat.ARGB32);
        RenderTexture previous = RenderTexture.active;
        try
        {
            Bounds bounds = BoundsOf(shown);
            Camera camera = rig.AddComponent<Camera>();
            camera.enabled = false;
            camera.orthographic = true;
            // The larger of height and width fills the picture, with a small margin.
            camera.orthographicSize = Mathf.Max(bounds.extents.y, Mathf.Max(bounds.extents.x, bounds.extents.z)) * 1.1f;
            camera.clearFlags = CameraClearFlags.SolidColor;
            camera.backgroundColor = new Color(0f, 0f, 0f, 0f);
            camera.nearClipPlane = 0.01f;
            camera.farClipPlane = 100f;
            camera.targetTexture = target;
            rig.transform.position = bounds.center - Vector3.forward * 10f;
            rig.transform.rotation = Quaternion.LookRotation(Vector3.forward);
            camera.Render();

            RenderTexture.active = target;
            Texture2D picture = new Texture2D(Size, Size, TextureFormat.RGBA32, false) { name = "melvorio_icon_" + model.name };
            picture.ReadPixels(new Rect(0f, 0f, Size, Size), 0, 0);
            picture.Apply();
            return Sprite.Create(picture, new Rect(0f, 0f, Size, Size), new Vector2(0.5f, 0.5f));
        }
        finally
        {
            RenderTexture.active = previous;
            RenderTexture.ReleaseTemporary(target);
            Object.Destroy(rig);
            Object.Destroy(shown);
        }
    }

    /// <summary>The world box round every mesh of the model; a small box at its root when it has none.</summary>
    private static Bounds BoundsOf(GameObject model)
    {
        Bounds bounds = new Bounds(model.transform.position, Vector3.one * 0.1f);
        bool first = true;
        foreach (MeshFilter filter in model.GetComponentsInChildren<MeshFilter>(true))
        {
            if (filter.sharedMesh == null)
            {
                continue;
            }
            Bounds local = filter.sharedMesh.bounds;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = local.center + Vector3.Scale(local.extents,
                    new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                Vector3 point = filter.transform.TransformPoint(corner);
                if (first)
                {
                    bounds = new Bounds(point, Vector3.zero);
                    first = false;
                }
                else
                {
                    bounds.Encapsulate(point);
                }
            }
        }
        return bounds;
    }
}
