using System;
using System.Collections.Generic;
using HarmonyLib;
using Melvorio.Shared;
using UnityEngine;

namespace WeaponOils
{
    // The craftable oil press is a copy of the game's own fermenter, made at runtime. The copy keeps
    // the fermenter's ZNetView persistence and add/tap RPCs, and its recipe is swapped for the oil
    // batches. Its look is rebuilt from meshes generated in code (OilModels) and from parts of the
    // storage barrel.
    internal static class OilPress
    {
        /// <summary>
        /// The prefab name is also the key in the scene's name-hash lookup, so placed presses in
        /// saved worlds are found by this string; renaming it orphans them.
        /// </summary>
        public const string PrefabName = "melvorio_oilpress";
        /// <summary>
        /// IsPress recognises a press by this name on its Fermenter, so the Fermenter's m_name and
        /// the Piece's m_name must both keep this value.
        /// </summary>
        public const string PieceName = "$melvorio_oilpress";

        internal static GameObject Prefab;
        private static PieceTable _table;

        // A parked instance's components are switched off, so it never ticks or draws.
        private static GameObject _holder;

        // The press is the fermenter at this scale.
        private const float Shrink = 0.41f;

        /// <summary>
        /// How far the ram moves; PressAnimator moves it.
        /// </summary>
        internal const float RamTravel = 0.2f;

        /// <summary>
        /// Seed counter for generated meshes, reset for each build so every part gets the same
        /// shape each session.
        /// </summary>
        private static int _round;

        // Set while a press runs the fermenter's add/tap code, so the effects it spawns are shrunk to its size.
        private static bool _ours;

        // Called once per game session when the scene comes up.
        public static void Register(ZNetScene scene)
        {
            // Nothing can be copied or registered without a scene.
            if (scene == null)
                return;

            // The copy is built once and reused when the scene comes up again; Forget clears it so
            // the next session builds anew.
            if (Prefab == null)
                Prefab = Build(scene);
            if (Prefab == null)
                return; // the copy failed; nothing to place

            // Same build table as the hammer's.
            GameObject hammer = scene.GetPrefab("Hammer");
            // Any missing link in the hammer's chain leaves vanilla null instead of throwing.
            PieceTable vanilla = hammer != null ? hammer.GetComponent<ItemDrop>()?.m_itemData.m_shared.m_buildPieces : null;
            // When the hammer table is missing, the table from an earlier registration is kept, so
            // the press stays in the menu it was put in.
            if (vanilla != null)
                _table = vanilla;

            // Replaces rather than appends, so registering twice leaves a single prefab and a
            // single menu entry.
            PieceReload.ReplacePrefab(scene, Prefab, vanilla != null ? vanilla : _table);
            // Presses placed before a reload still carry the earlier load's components.
            PieceReload.Reattach(scene, Prefab);
            // Cost, duration and conversions are read from settings each time, so a fresh prefab
            // picks up the current values.
            ApplyCost();
            ApplyDuration();
            AddConversions();
            Plugin.Synced.NeedsServer(Prefab);
        }

        // The oils and their bases, from the current oil list.
        public static void AddConversions()
        {
            if (Prefab == null)
                return;
            // An oil whose base or oil item is missing is skipped, so the press lists only
            // complete conversions.
            foreach (OilDef def in OilDefs.All)
            {
                if (OilItems.Bases.TryGetValue(def.Id, out GameObject @base) && OilItems.Oils.TryGetValue(def.Id, out GameObject oil))
                    Content.Conversion(Prefab, @base, oil, 10f, Plugin.OilsPerBatch.Value);
            }
        }

        // Applied again whenever the host's setting arrives.
        public static void ApplyCost()
        {
            // No prefab means the copy failed, and there is nothing to price.
            Piece piece = Prefab != null ? Prefab.GetComponent<Piece>() : null;
            if (piece == null)
                return;
            Costs.Apply(piece, Plugin.PressCost.Value, Plugin.Log);
            Costs.ApplyStation(piece, Plugin.PressStation.Value, Plugin.Log);
        }

        // The fermenter's clock, in seconds.
        public static void ApplyDuration()
        {
            Fermenter f = Prefab != null ? Prefab.GetComponent<Fermenter>() : null;
            if (f == null)
                return;
            // The setting is in minutes; for example 5 gives 300 seconds.
            f.m_fermentationDuration = Plugin.PressMinutes.Value * 60f;
        }

        // For Plugin.OnDestroy: take the press out of the build menu.
        public static void Unload() => PieceReload.UnloadPiece(Prefab, _table);

        /// <summary>
        /// Drops every reference so the next session starts from nothing and builds a new press.
        /// </summary>
        public static void Forget()
        {
            Prefab = null;
            _table = null;
            _holder = null;
        }

        /// <summary>
        /// Clones the fermenter under an inactive holder and renames it; it returns null when there
        /// is no fermenter to copy.
        /// </summary>
        private static GameObject Build(ZNetScene scene)
        {
            GameObject source = scene.GetPrefab("fermenter");
            if (source == null)
            {
                Plugin.Log.LogWarning("The game has no fermenter to copy: no oil press this session");
                return null;
            }

            // Because the holder is inactive, the copy parked under it never runs Awake, ticks or
            // draws, yet it can still be instantiated as a prefab.
            _holder = new GameObject("WeaponOils_prefabs");
            _holder.SetActive(false);
            // The prefab has to outlive scene loads, just as the game's own prefabs do.
            UnityEngine.Object.DontDestroyOnLoad(_holder);

            // Cloning under the inactive holder stops the fermenter's Awake from running on the
            // prefab itself.
            GameObject press = UnityEngine.Object.Instantiate(source, _holder.transform);
            press.name = PrefabName;

            Piece piece = press.GetComponent<Piece>();
            // Setting this name is what lets IsPress tell a press from a real fermenter.
            piece.m_name = PieceName;
            piece.m_description = "$melvorio_oilpress_desc";

            Fermenter fermenter = press.GetComponent<Fermenter>();
            fermenter.m_name = PieceName;
            // The fermenter's recipes are cleared, so the press accepts only the bases added by
            // AddConversions.
            fermenter.m_conversion = new List<Fermenter.ItemConversion>();

            // This child is removed outright, not hidden.
            Transform lid = press.transform.Find("PlayerBase");
            if (lid != null)
                UnityEngine.Object.DestroyImmediate(lid.gameObject);

            // A failed look still leaves a working press showing the fermenter's model.
            try { AddLook(press, scene, fermenter); }
            catch (Exception e) { Plugin.Log.LogWarning("Oil press look: " + e.Message); }

            // The build menu wants a sprite of the finished model.
            try { piece.m_icon = Icon.Make(press); }
            catch (Exception e) { Plugin.Log.LogWarning("Oil press icon: " + e.Message); }
            // This also covers the case where Icon.Make returns null without throwing.
            if (piece.m_icon == null)
                piece.m_icon = source.GetComponent<Piece>().m_icon; // the fermenter's, until ours works

            return press;
        }

        // The press's look: the storage barrel's body, a wooden frame with iron bands, a screw ram
        // carrying the barrel's lid as its plate, and a spout. Materials are picked up from the loaded
        // scene.
        private static void AddLook(GameObject press, ZNetScene scene, Fermenter fermenter)
        {
            // Each falls back to a second item; both may still be null, in which case parts keep
            // their default material.
            Material wood = MaterialOf(scene, "Wood") ?? MaterialOf(scene, "FineWood");
            Material iron = MaterialOf(scene, "Iron") ?? MaterialOf(scene, "Bronze");

            // The root is shrunk, so the collider, effects and placement all match the smaller
            // size.
            press.transform.localScale = Vector3.one * Shrink;
            // The hover text point is shrunk to match the smaller model.
            fermenter.m_hoverOffset *= Shrink;

            // This restart keeps the mesh seeds, and so the shapes, the same on every build.
            _round = 0;
            // The fermenter's own meshes are switched off rather than destroyed.
            foreach (string part in new[] { "New/barrel", "_top/default" })
            {
                Transform t = press.transform.Find(part);
                MeshRenderer r = t != null ? t.GetComponent<MeshRenderer>() : null;
                if (r != null)
                    r.enabled = false;
            }

            // Everything ours sits in a visual child that undoes the shrink, so its sizes mean what
            // they say.
            Transform visual = new GameObject("melvorio_visual").transform;
            // Its scale of 1/Shrink cancels the root's; for example 0.41 × (1/0.41) = 1, so a 0.9
            // barrel really is 0.9.
            visual.SetParent(press.transform, false);
            visual.localScale = Vector3.one / Shrink;

            // If the storage barrel is missing, this adds nothing, and the fermenter's barrel
            // meshes, already hidden, are not brought back.
            AddBarrel(visual, scene);

            // The frame takes a plain patch of the storage barrel's wood, or the game's wood.
            Material barrelWood = BarrelWood(scene) ?? wood;

            Transform frame = null;
            // With no material at all, neither the frame nor the spout is built.
            if (barrelWood != null || iron != null)
            {
                frame = AddFrame(visual, barrelWood, iron);
                AddSpout(visual, iron);
            }
            // Without a frame, the plate sits on the visual child and does not move with any ram.
            AddPlate(frame ?? visual, scene);
            // Added last, so the ram and plate it moves are already there.
            press.AddComponent<PressAnimator>();

            // Particle systems follow the shrunk hierarchy.
            foreach (ParticleSystem particles in press.GetComponentsInChildren<ParticleSystem>(true))
            {
                ParticleSystem.MainModule main = particles.main;
                main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            }
        }

        /// <summary>
        /// A copy of the storage barrel's body, turned 180° so it faces the same way as the spout.
        /// </summary>
        private static void AddBarrel(Transform visual, ZNetScene scene)
        {
            GameObject chest = scene.GetPrefab("piece_chest_barrel");
            Transform model = chest != null ? chest.transform.Find("New/blackmetalchest") : null;
            if (model == null)
            {
                Plugin.Log.LogWarning("The storage barrel has changed shape: the oil press keeps the fermenter's barrel");
                return;
            }

            Transform barrel = new GameObject("barrel").transform;
            barrel.SetParent(visual, false);
            barrel.localScale = Vector3.one * 0.9f;
            barrel.localRotation = Quaternion.Euler(0f, 180f, 0f);
            UnityEngine.Object.Instantiate(model.gameObject, barrel, false);
        }

        // Two slightly tilted posts with footings and iron bands, a beam across them, and the ram
        // (screw and handle), which is returned so the plate can ride on it.
        private static Transform AddFrame(Transform visual, Material wood, Material iron)
        {
            Transform frame = new GameObject("melvorio_frame").transform;
            frame.SetParent(visual, false);

            // A fixed seed makes the posts' random sizes and tilts the same every session.
            System.Random rnd = new System.Random(11);
            float R(float from, float to) => from + (float)rnd.NextDouble() * (to - from);

            Vector3[] tops = new Vector3[2];
            for (int i = 0; i < 2; i++)
            {
                float side = i == 0 ? -1f : 1f;
                // The posts are 1.3 to 1.36 long, which leaves room above the 1.2 top used for the
                // beam.
                float height = 1.2f + R(0.1f, 0.16f);
                float radius = R(0.038f, 0.047f);
                // The feet sit about 0.46 either side of the centre.
                Vector3 foot = new Vector3(side * 0.46f + R(-0.012f, 0.012f), 0f, R(-0.02f, 0.02f));
                Quaternion tilt = Quaternion.Euler(R(-2.5f, 2.5f), R(0f, 90f), R(-2.5f, 2.5f));
                Vector3 up = tilt * Vector3.up;

                Between(frame, "post", foot, foot + up * height, radius, wood, true);
                Cylinder(frame, "footing", foot + Vector3.up * 0.025f, Quaternion.Euler(0f, R(0f, 90f), 0f), 0.05f, radius * R(2.2f, 2.6f), wood, true);
                Cylinder(frame, "foot_band", foot + up * 0.1f, tilt, 0.05f, radius * 1.4f, iron);
                Cylinder(frame, "joint_band_low", foot + up * 1.1f, tilt, 0.045f, radius * 1.4f, iron);
                // Just under the shortest post's top of 1.3.
                Cylinder(frame, "joint_band_high", foot + up * 1.285f, tilt, 0.045f, radius * 1.4f, iron);
                // The beam is attached at 1.2 along each post, below where the post ends.
                tops[i] = foot + up * 1.2f;
            }

            // The beam runs past each post by a few centimetres.
            Vector3 left = tops[0] + new Vector3(-R(0.05f, 0.12f), R(-0.015f, 0.015f), 0f);
            Vector3 right = tops[1] + new Vector3(R(0.06f, 0.14f), R(-0.015f, 0.015f), 0f);
            Between(frame, "beam", left, right, 0.055f, wood, true);

            Transform ram = new GameObject("ram").transform;
            ram.SetParent(frame, false);
            // The screw's centre is at 1.32 and its half-length 0.36, so it spans about 0.96 to
            // 1.68; the handle sits at 1.62 near its top.
            Cylinder(ram, "screw", new Vector3(0f, 1.32f, 0f), Quaternion.identity, 0.72f, 0.03f, iron);
            Cylinder(ram, "handle", new Vector3(0f, 1.62f, 0f), Quaternion.Euler(90f, 0f, 0f), 0.5f, 0.02f, iron);
            Cylinder(ram, "handle_cap_a", new Vector3(0f, 1.62f, 0.25f), Quaternion.Euler(90f, 0f, 0f), 0.04f, 0.03f, iron);
            Cylinder(ram, "handle_cap_b", new Vector3(0f, 1.62f, -0.25f), Quaternion.Euler(90f, 0f, 0f), 0.04f, 0.03f, iron);
            return ram;
        }

        // A cylinder from one point to another.
        private static void Between(Transform parent, string name, Vector3 from, Vector3 to, float radius, Material material, bool wood = false)
        {
            Vector3 span = to - from;
            // Cylinder scales y by length × 0.5, so the unit mesh must run from −1 to 1 along y
            // for the ends to meet from and to.
            Cylinder(parent, name, (from + to) * 0.5f, Quaternion.FromToRotation(Vector3.up, span), span.magnitude, radius, material, wood);
        }

        // The storage barrel's closed lid as the press's plate.
        private static void AddPlate(Transform parent, ZNetScene scene)
        {
            GameObject chest = scene.GetPrefab("piece_chest_barrel");
            Transform lid = chest != null ? chest.transform.Find("New/Closed/blackmetalchesttop_closed") : null;

            // The plate is always created, and stays empty if the lid is missing.
            Transform plate = new GameObject("plate").transform;
            plate.SetParent(parent, false);
            // The lid is placed at 0.93 under the ram so it sits on top of the barrel.
            plate.localPosition = new Vector3(0f, 0.93f, 0f);
            plate.localScale = Vector3.one * 0.9f;
            plate.localRotation = Quaternion.Euler(0f, 180f, 0f);
            if (lid != null)
                UnityEngine.Object.Instantiate(lid.gameObject, plate, false).transform.localPosition = Vector3.zero;
        }

        // A copy of the storage barrel's material, zoomed in on a plain, warm-coloured patch of its
        // texture. Null when the barrel or its texture can't be read.
        private static Material BarrelWood(ZNetScene scene)
        {
            GameObject chest = scene.GetPrefab("piece_chest_barrel");
            Transform model = chest != null ? chest.transform.Find("New/blackmetalchest") : null;
            if (model == null)
                return null;

            Material source = model.GetComponent<MeshRenderer>()?.sharedMaterial;
            Mesh mesh = model.GetComponent<MeshFilter>()?.sharedMesh;
            Texture texture = source != null ? source.mainTexture : null;
            if (texture == null || mesh == null)
                return null;

            Texture2D copy = null;
            // Must be released in finally; the previously active render texture is also put back
            // there.
            RenderTexture target = RenderTexture.GetTemporary(texture.width, texture.height, 0, RenderTextureFormat.ARGB32);
            RenderTexture previous = RenderTexture.active;
            try
            {
                // The texture may not be readable: read it back through a render texture.
                Graphics.Blit(texture, target);
                RenderTexture.active = target;
                copy = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, false);
                // Reads from RenderTexture.active, so the assignment above must come before this
                // call.
                copy.ReadPixels(new Rect(0f, 0f, texture.width, texture.height), 0, 0);
                copy.Apply();

                // The first UV whose centre and four diagonal neighbours 0.015 away are all warm
                // marks a plain patch.
                foreach (Vector2 uv in mesh.uv)
                {
                    if (Warm(copy, uv)
                        && Warm(copy, uv + new Vector2(0.015f, 0.015f))
                        && Warm(copy, uv + new Vector2(-0.015f, 0.015f))
                        && Warm(copy, uv + new Vector2(0.015f, -0.015f))
                        && Warm(copy, uv + new Vector2(-0.015f, -0.015f)))
                    {
                        Material wood = new Material(source) { name = "melvorio_oilpress_wood" };
                        // The material shows only a 0.03 × 0.03 UV window, offset so it centres on
                        // the found point; the texture is stretched over each part.
                        wood.mainTextureScale = new Vector2(0.03f, 0.03f);
                        wood.mainTextureOffset = new Vector2(uv.x - 0.015f, uv.y - 0.015f);
                        return wood;
                    }
                }
                Plugin.Log.LogInfo("No plain stave found in the storage barrel's texture: the press frame uses the game's wood");
                return null;
            }
            catch (Exception e)
            {
                Plugin.Log.LogInfo("Could not read the storage barrel's wood (" + e.Message + "): the press frame uses the game's wood");
                return null;
            }
            finally
            {
                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(target);
                // The CPU copy is used only for the search; the returned material samples the
                // original texture.
                if (copy != null)
                    UnityEngine.Object.Destroy(copy);
            }
        }

        // A wood-coloured pixel: reddish, with red ≥ green ≥ blue.
        private static bool Warm(Texture2D texture, Vector2 uv)
        {
            Color c = texture.GetPixelBilinear(uv.x, uv.y);
            // Needs red above 0.3, red at least 0.15 above blue, and the channels in order red ≥
            // green ≥ blue.
            return c.r > 0.3f && c.r - c.b > 0.15f && c.r >= c.g && c.g >= c.b;
        }

        private static void AddSpout(Transform visual, Material iron)
        {
            Transform spout = new GameObject("melvorio_spout").transform;
            spout.SetParent(visual, false);
            Cylinder(spout, "collar", new Vector3(0f, 0.25f, 0.31f), Quaternion.Euler(90f, 0f, 0f), 0.04f, 0.055f, iron);
            Cylinder(spout, "pipe", new Vector3(0f, 0.25f, 0.41f), Quaternion.Euler(90f, 0f, 0f), 0.22f, 0.028f, iron);
            Cylinder(spout, "nozzle", new Vector3(0f, 0.2f, 0.5f), Quaternion.identity, 0.1f, 0.028f, iron);
            Cylinder(spout, "stem", new Vector3(0f, 0.29f, 0.37f), Quaternion.identity, 0.08f, 0.012f, iron);
            Cylinder(spout, "wheel", new Vector3(0f, 0.335f, 0.37f), Quaternion.identity, 0.015f, 0.065f, iron);
        }

        // One rough cylinder part; wooden ones are coarser and more uneven than iron ones.
        private static void Cylinder(Transform parent, string name, Vector3 centre, Quaternion rotation, float length, float radius, Material material, bool wood = false)
        {
            GameObject part = new GameObject(name);
            // Each call uses up one seed, so adding or reordering parts changes the shapes of all
            // the parts after them.
            Mesh mesh = wood
                ? OilModels.RoughCylinder(100 + _round++, 8, 0.07f, 0.03f, length)
                : OilModels.RoughCylinder(100 + _round++, 12, 0.025f, 0f, length);
            part.AddComponent<MeshFilter>().sharedMesh = mesh;
            part.AddComponent<MeshRenderer>();
            part.transform.SetParent(parent, false);
            part.transform.localPosition = centre;
            part.transform.localRotation = rotation;
            // The x and z scale are a diameter, and y is half the length.
            part.transform.localScale = new Vector3(radius * 2f, length * 0.5f, radius * 2f);
            if (material != null)
                part.GetComponent<MeshRenderer>().sharedMaterial = material;
        }

        // The material an item prefab is drawn with.
        private static Material MaterialOf(ZNetScene scene, string itemPrefab)
        {
            GameObject prefab = scene.GetPrefab(itemPrefab);
            // Searches inactive children too, and takes the first MeshRenderer found.
            MeshRenderer renderer = prefab != null ? prefab.GetComponentInChildren<MeshRenderer>(true) : null;
            return renderer != null ? renderer.sharedMaterial : null;
        }

        private static bool IsPress(Fermenter f) => f != null && f.m_name == PieceName;

        // The press says "pressing" where the fermenter says "fermenting".
        [HarmonyPatch(typeof(Fermenter), "GetHoverText")]
        private static class Fermenter_GetHoverText
        {
            private static void Postfix(Fermenter __instance, ref string __result)
            {
                if (!IsPress(__instance) || string.IsNullOrEmpty(__result))
                    return;
                // Only a literal match of the localized word is replaced; the rest of the hover
                // text is left alone.
                string fermenting = Localization.instance.Localize("$piece_fermenter_fermenting");
                if (!string.IsNullOrEmpty(fermenting))
                    __result = __result.Replace(fermenting, Translations.T("melvorio_oilpress_pressing"));
            }
        }

        [HarmonyPatch(typeof(Fermenter), "RPC_AddItem")]
        private static class Fermenter_RPC_AddItem
        {
            /// <summary>
            /// The flag is set for a press and cleared for a fermenter, so a stale true is never
            /// left over from an earlier call.
            /// </summary>
            private static void Prefix(Fermenter __instance) => _ours = IsPress(__instance);

            /// <summary>
            /// Finalizer runs even if the method throws, so the flag can't stay on.
            /// </summary>
            private static void Finalizer() => _ours = false;
        }

        [HarmonyPatch(typeof(Fermenter), "RPC_Tap")]
        private static class Fermenter_RPC_Tap
        {
            private static void Prefix(Fermenter __instance) => _ours = IsPress(__instance);

            private static void Finalizer() => _ours = false;
        }

        [HarmonyPatch(typeof(Fermenter), "DelayedTap")]
        private static class Fermenter_DelayedTap
        {
            private static void Prefix(Fermenter __instance) => _ours = IsPress(__instance);

            private static void Finalizer() => _ours = false;
        }

        // Effects a press spawns come out at the press's size.
        [HarmonyPatch(typeof(EffectList), "Create", new[] { typeof(Vector3), typeof(Quaternion), typeof(Transform), typeof(float), typeof(int), typeof(ZDOID) })]
        private static class EffectList_Create
        {
            // Only effects spawned while a press's add/tap code is running get shrunk.
            private static void Postfix(GameObject[] __result)
            {
                if (!_ours || __result == null)
                    return;
                foreach (GameObject effect in __result)
                {
                    if (effect == null)
                        continue;
                    // The Shrink factor is applied on top of the effect's existing scale.
                    effect.transform.localScale *= Shrink;
                    foreach (ParticleSystem particles in effect.GetComponentsInChildren<ParticleSystem>(true))
                    {
                        ParticleSystem.MainModule main = particles.main;
                        main.scalingMode = ParticleSystemScalingMode.Hierarchy;
                    }
                }
            }
        }

        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        private static class ZNetScene_Awake
        {
            private static void Postfix(ZNetScene __instance)
            {
                try
                {
                    // An error is logged instead of thrown, so the scene's Awake carries on.
                    Register(__instance);
                }
                catch (Exception e)
                {
                    Plugin.Log.LogError("Registering the oil press failed: " + e);
                }
            }
        }
    }
}
