/*
 * Builds small procedural models of a mortar with a pestle and of a corked oil bottle for one oil
 * definition, out of lathed meshes parented under a new "model" object. Each model seeds a
 * System.Random from the definition's id and a per-kind salt, so a given id gets the same wobble,
 * lean, tilt and charm angles each time. One Warp built from that stream is passed to most parts,
 * so the bowl, paste, cords and charm anchors of one model bend together. Materials come from Mat,
 * which caches them by colour, gloss and glow in a shared dictionary and gives them one mottle
 * texture. Bottle remembers its oil material so IconGlass can later change its glow, and Forget
 * drops the cached state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WeaponOils
{
    internal static class OilModels
    {
        /// <summary>
        /// Each rnd draw below, in order, shapes this id's model: the bend, paste and pestle warps,
        /// the pestle angles, then the two charm angles. Inserting or reordering a draw changes
        /// every existing mortar.
        /// </summary>
        internal static GameObject Mortar(Transform parent, OilDef def, Color colour,
            Material basis, int layer)
        {
            var root = NewPart("model", parent, layer);
            root.transform.localScale = Vector3.one * 1.6f;
            var look = LookOf(def.Biome);
            // Salt 1 keeps the mortar's random stream apart from the bottle's (salt 2) for the
            // same id.
            var rnd = new System.Random(Seed(def.Id, 1));
            // With tip 0.1 and height 0.08, the rim at y 0.078 gets clamp01(0.975) of the tilt.
            // For example, at radius 0.081 it rises or drops by up to 0.1 × 0.081 × 0.975 ≈ 0.008.
            var bend = new Warp(rnd, 0.035f, 0.06f, 0.1f, 0.08f);
            // The profile climbs the outer wall, crosses the rim and runs back down the inside to
            // the floor at (0, 0.032), so a single lathe gives both the outside and the hollow.
            Add(root, "mortar", Lathe(new[] { V(0f, 0f), V(0.062f, 0f), V(0.068f, 0.012f),
                V(0.082f, 0.022f), V(0.09f, 0.05f), V(0.088f, 0.07f), V(0.081f, 0.078f),
                V(0.07f, 0.076f), V(0.066f, 0.06f), V(0.05f, 0.036f), V(0f, 0.032f) },
                10, 0f, bend),
                Mat(basis, Wood, 0.1f), layer);
            // The lean of 0 is overwritten by bend's Lean so the paste sits inside the leaned
            // bowl. The constructor still consumes its five draws from rnd.
            var pasteWarp = new Warp(rnd, 0.12f, 0f, 0.35f, 0.088f) { Lean = bend.Lean };
            // A phase of 0.5 moves the paste's seams half a side away from the bowl's.
            Add(root, "paste", Lathe(new[] { V(0.067f, 0.058f), V(0.06f, 0.066f),
                V(0.042f, 0.078f), V(0.02f, 0.086f), V(0f, 0.088f) }, 9, 0.5f, pasteWarp),
                Mat(basis, colour, 0.35f), layer);
            // The pestle is placed on the bowl's leaned axis at height 0.06 plus a fixed sideways
            // offset, then rolled about -38 degrees so it rests against the rim.
            var pestle = Add(root, "pestle", Lathe(new[] { V(0f, 0f), V(0.011f, 0.002f),
                V(0.014f, 0.018f), V(0.01f, 0.05f), V(0.008f, 0.11f), V(0.01f, 0.122f),
                V(0f, 0.128f) }, 7, 0f, new Warp(rnd, 0.07f, 0.03f, 0f, 0.128f)),
                Mat(basis, PaleWood, 0.1f), layer,
                new Vector3(0.022f, 0f, 0.012f) + bend.Centre(0.06f));
            pestle.transform.localRotation = Quaternion.Euler(
                12f + Range(rnd, -6f, 6f), 20f + Range(rnd, -25f, 25f),
                -38f + Range(rnd, -6f, 6f));
            // A tube of radius 0.004 on a ring of radius 0.091 at y 0.05 wraps the outer wall,
            // which is 0.09 at that height. Warping it with bend keeps it on the same wobbling,
            // leaned surface.
            Add(root, "cord", Ring(0.091f, 0.004f, 10, 5, 0.05f, bend), Mat(basis, look.Cord, 0.05f), layer);
            // Angle 0 puts both ends on the -z side. The rod starts at the cord and drops about
            // 0.022 down the wall.
            AddCharm(root, look, basis, layer, bend.Apply(new Vector2(0.092f, 0.05f), 0f),
                bend.Apply(new Vector2(0.088f, 0.028f), 0f), -8f, 0.8f, rnd);
            return root;
        }

        internal static GameObject Bottle(Transform parent, OilDef def, Color colour,
            Material basis, int layer)
        {
            var root = NewPart("model", parent, layer);
            root.transform.localScale = Vector3.one * 1.9f;
            var look = LookOf(def.Biome);
            // Salt 2 separates this stream from the mortar's.
            var rnd = new System.Random(Seed(def.Id, 2));
            // The height 0.158 equals the glass top, so the full tip applies at the lip.
            var bend = new Warp(rnd, 0.04f, 0.07f, 0.1f, 0.158f);
            var liquid = Saturated(colour);
            // Mat caches by key, so this is the same instance any other part with this colour,
            // gloss and glow uses. Only the latest Bottle call is remembered.
            _lastOil = Mat(basis, liquid, 0.75f, OilGlow);
            _lastOilColour = liquid;
            // Level() keeps bend's wobble and lean but drops the tip, so the oil's top at 0.072
            // stays flat while the glass rim tilts. Its radius of 0.046 stays inside the glass
            // wall of 0.051 to 0.053.
            Add(root, "oil", Lathe(new[] { V(0f, 0.006f), V(0.04f, 0.006f), V(0.045f, 0.012f),
                V(0.046f, 0.066f), V(0.041f, 0.07f), V(0f, 0.072f) }, 6, 0.5f, bend.Level()),
                _lastOil, layer);
            var glass = GlassMat();
            // Without a glass material, the fallback lathe starts at the shoulder (0.053, 0.07).
            // The oil and band then show directly below it, and the shoulder and neck are drawn in
            // the opaque Glass colour.
            if (glass != null)
            {
                Add(root, "glass", Lathe(new[] { V(0f, 0f), V(0.046f, 0f), V(0.051f, 0.008f),
                    V(0.053f, 0.075f), V(0.052f, 0.078f), V(0.046f, 0.09f), V(0.025f, 0.102f),
                    V(0.015f, 0.112f), V(0.014f, 0.148f), V(0.018f, 0.152f), V(0.017f, 0.158f),
                    V(0f, 0.158f) }, 6, 0.5f, bend), glass, layer);
            }
            else
            {
                Add(root, "glass", Lathe(new[] { V(0.053f, 0.07f), V(0.052f, 0.078f),
                    V(0.046f, 0.09f), V(0.025f, 0.102f), V(0.015f, 0.112f), V(0.014f, 0.148f),
                    V(0.018f, 0.152f), V(0.017f, 0.158f), V(0f, 0.158f) }, 6, 0.5f, bend),
                    Mat(basis, Glass, 0.8f), layer);
            }
            // A leather sleeve stands 0.0025 proud of the wall between heights 0.026 and 0.05.
            Add(root, "band", Lathe(new[] { V(0.052f, 0.026f), V(0.0555f, 0.027f),
                V(0.0555f, 0.049f), V(0.052f, 0.05f) }, 6, 0.5f, bend),
                Mat(basis, Leather, 0.15f), layer);
            // The cork sits on bend's axis at 0.148, where the neck lip begins. Its own tip makes
            // its top uneven, and it gets a random yaw from 0 to 360 degrees.
            var cork = Add(root, "cork", Lathe(new[] { V(0f, 0f), V(0.0125f, 0f),
                V(0.0145f, 0.024f), V(0.012f, 0.029f), V(0f, 0.03f) }, 8, 0f,
                new Warp(rnd, 0.06f, 0f, 0.4f, 0.03f)),
                Mat(basis, Cork, 0.05f), layer, bend.Centre(0.148f));
            cork.transform.localRotation = Quaternion.Euler(
                Range(rnd, -8f, 8f), Range(rnd, 0f, 360f), Range(rnd, -8f, 8f));
            var cord = Mat(basis, look.Cord, 0.05f);
            // The two rings at 0.132 and 0.138 tie the neck, whose radius is about 0.014 to 0.015,
            // and both use one cached material.
            Add(root, "cord", Ring(0.0155f, 0.0028f, 8, 5, 0.132f, bend), cord, layer);
            Add(root, "cord", Ring(0.0155f, 0.0028f, 8, 5, 0.138f, bend), cord, layer);
            // The charm hangs from the neck cord out to radius 0.05 at height 0.088, both points
            // on the -z side. It gets a tilt of 30 and a size of 0.6.
            AddCharm(root, look, basis, layer,
                bend.Apply(new Vector2(0.016f, 0.132f), 0f), bend.Apply(new Vector2(0.05f, 0.088f), 0f),
                30f, 0.6f, rnd);
            return root;
        }

        /// <summary>
        /// Draws a cord rod from `from` to `at` and puts the biome's charm at `at`. It uses two rnd
        /// draws, both for the charm's angles.
        /// </summary>
        private static void AddCharm(GameObject root, BiomeLook look, Material basis,
            int layer, Vector3 from, Vector3 at, float tilt, float size, System.Random rnd)
        {
            var cord = Mat(basis, look.Cord, 0.05f);
            // The rod is a closed cylinder of radius 0.0018 and height 1. Placing it at `from`,
            // aiming its up axis along the drop and scaling y by the drop length makes its top
            // land on `at`. For example, a drop of 0.022 gives a y scale of 0.022.
            var hang = Add(root, "hang", Lathe(new[] { V(0f, 0f), V(0.0018f, 0f),
                V(0.0018f, 1f), V(0f, 1f) }, 5), cord, layer, from);
            var drop = at - from;
            hang.transform.localRotation = Quaternion.FromToRotation(Vector3.up,
                drop.normalized);
            hang.transform.localScale = new Vector3(1f, drop.magnitude, 1f);
            // Beads get gloss 0.7 and other charms 0.2. CharmGlow is non-zero only in the
            // Mistlands and Ashlands looks, which makes Mat turn on emission.
            var mat = Mat(basis, look.CharmColour, look.Charm == Charm.Bead ? 0.7f : 0.2f,
                look.CharmGlow);
            Mesh mesh;
            switch (look.Charm)
            {
                case Charm.Tooth:
                    // The tooth tapers to its point at y -0.03, below the hanging point.
                    mesh = Lathe(new[] { V(0f, -0.03f), V(0.006f, -0.018f), V(0.009f, 0f),
                        V(0.006f, 0.004f), V(0f, 0.005f) }, 6);
                    break;
                case Charm.Bead:
                    mesh = Lathe(new[] { V(0f, -0.012f), V(0.009f, -0.008f), V(0.012f, 0f),
                        V(0.009f, 0.008f), V(0f, 0.012f) }, 8);
                    break;
                case Charm.Seal:
                    mesh = Lathe(new[] { V(0f, -0.004f), V(0.02f, -0.004f), V(0.023f, 0f),
                        V(0.018f, 0.004f), V(0f, 0.005f) }, 9);
                    break;
                case Charm.Ring:
                    // The ring is a torus lying in the xz plane.
                    mesh = Ring(0.012f, 0.0035f, 10, 5);
                    break;
                // Charm.Disc has no case and ends up here: a flat cylinder 0.04 across and 0.008
                // thick.
                default:
                    mesh = Lathe(new[] { V(0f, -0.004f), V(0.02f, -0.004f), V(0.02f, 0.004f),
                        V(0f, 0.004f) }, 10);
                    break;
            }
            var charm = Add(root, "charm", mesh, mat, layer, at);
            // Only the charm is scaled, not the rod.
            charm.transform.localScale = Vector3.one * size;
            // Discs, seals and the Ring hang face-on.
            var faceOn = look.Charm == Charm.Disc || look.Charm == Charm.Seal ||
                look.Charm == Charm.Ring;
            // This small random yaw and roll is applied on top of the tilt below.
            var yaw = Quaternion.Euler(0f, Range(rnd, -18f, 18f), Range(rnd, -14f, 14f));
            // Flat charms are lathed lying in the xz plane, so -90 degrees about x stands them up,
            // offset by tilt. Tooth and bead are already upright and only tip by -tilt.
            charm.transform.localRotation = yaw * (faceOn
                ? Quaternion.Euler(-90f + tilt, 0f, 0f)
                : Quaternion.Euler(-tilt, 0f, 0f));
        }

        // FNV-1a over the id, salted per model kind.
        private static int Seed(string id, int salt)
        {
            // The id is hashed by UTF-16 code unit, and unchecked lets the multiply wrap instead
            // of throwing. The result may be negative.
            int h = -2128831035 ^ salt;
            foreach (var ch in id)
                h = unchecked((h ^ ch) * 16777619);
            return h;
        }

        private static float Range(System.Random rnd, float min, float max)
        {
            // The result is uniform in [min, max), since NextDouble is below 1.
            return min + (float)rnd.NextDouble() * (max - min);
        }

        private static Vector2 V(float r, float y)
        {
            return new Vector2(r, y);
        }

        private static GameObject NewPart(string name, Transform parent, int layer)
        {
            // The layer is set on every part because a child's layer is not taken from its parent.
            var go = new GameObject(name) { layer = layer };
            // worldPositionStays false keeps the identity local transform, so a new part starts at
            // the parent's origin.
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// Each call takes a fresh Mesh, while the material is a cached shared instance.
        /// </summary>
        private static GameObject Add(GameObject root, string name, Mesh mesh,
            Material material, int layer, Vector3? at = null)
        {
            var part = NewPart(name, root.transform, layer);
            if (at.HasValue)
                part.transform.localPosition = at.Value;
            part.AddComponent<MeshFilter>().sharedMesh = mesh;
            part.AddComponent<MeshRenderer>().sharedMaterial = material;
            return part;
        }

        /// <summary>
        /// Holds the cord colour, charm shape, charm colour and charm glow for one biome.
        /// </summary>
        private sealed class BiomeLook
        {
            public Color Cord;
            public Charm Charm;
            public Color CharmColour;
            public float CharmGlow;
        }

        private enum Charm
        {
            Disc,
            Tooth,
            Seal,
            Bead,
            Ring,
        }

        /// <summary>
        /// A biome name with no case, including null, gets a leather cord with a wood disc.
        /// </summary>
        private static BiomeLook LookOf(string biome)
        {
            switch (biome)
            {
                case "Meadows":      return new BiomeLook { Cord = new Color(0.8f, 0.70f, 0.42f), Charm = Charm.Disc, CharmColour = Wood };
                case "Black Forest": return new BiomeLook { Cord = Leather, Charm = Charm.Tooth, CharmColour = new Color(0.9f, 0.86f, 0.74f) };
                case "Swamp":        return new BiomeLook { Cord = new Color(0.3f, 0.32f, 0.22f), Charm = Charm.Seal, CharmColour = new Color(0.16f, 0.22f, 0.12f) };
                case "Mountain":     return new BiomeLook { Cord = new Color(0.85f, 0.85f, 0.82f), Charm = Charm.Bead, CharmColour = new Color(0.78f, 0.8f, 0.84f) };
                case "Plains":       return new BiomeLook { Cord = new Color(0.78f, 0.62f, 0.3f), Charm = Charm.Disc, CharmColour = new Color(0.72f, 0.48f, 0.22f) };
                case "Mistlands":    return new BiomeLook { Cord = new Color(0.1f, 0.09f, 0.12f), Charm = Charm.Bead, CharmColour = new Color(0.55f, 0.3f, 0.85f), CharmGlow = 1.2f };
                case "Ashlands":     return new BiomeLook { Cord = new Color(0.2f, 0.2f, 0.22f), Charm = Charm.Ring, CharmColour = new Color(1f, 0.35f, 0.08f), CharmGlow = 1.5f };
                default:             return new BiomeLook { Cord = Leather, Charm = Charm.Disc, CharmColour = Wood };
            }
        }

        private static readonly Color Glass = new Color(0.84f, 0.88f, 0.86f);
        private static readonly Color Cork = new Color(0.86f, 0.72f, 0.48f);
        private static readonly Color Wood = new Color(0.5f, 0.34f, 0.2f);
        private static readonly Color PaleWood = new Color(0.68f, 0.52f, 0.34f);
        private static readonly Color Leather = new Color(0.36f, 0.22f, 0.12f);
        /// <summary>
        /// Keyed by Mat's colour, gloss and glow string, and shared by every model built here.
        /// </summary>
        private static readonly Dictionary<string, Material> Materials = new Dictionary<string, Material>();
        private static readonly Color GlassColour = new Color(0.55f, 0.66f, 0.6f, 0.4f);

        // One cached glass material built from GlassBasis, with its texture maps
        // cleared; null while no basis is set.
        private static Material _glass;

        /// <summary>
        /// Once built, the glass material is reused even if GlassBasis is later changed, until
        /// Forget clears it. Unlike Mat, it also clears _MainTex, so it has no mottle, and it turns
        /// emission off.
        /// </summary>
        private static Material GlassMat()
        {
            if (_glass != null)
                return _glass;
            if (GlassBasis == null)
                return null;
            var m = new Material(GlassBasis) { name = "melvorio_oil_glass", color = GlassColour };
            foreach (var map in new[] { "_MainTex", "_BumpMap", "_MetallicGlossMap",
                "_OcclusionMap", "_EmissionMap", "_DetailAlbedoMap", "_DetailNormalMap" })
            {
                if (m.HasProperty(map))
                    m.SetTexture(map, null);
            }
            m.DisableKeyword("_NORMALMAP");
            m.DisableKeyword("_METALLICGLOSSMAP");
            m.DisableKeyword("_EMISSION");
            if (m.HasProperty("_Metallic"))
                m.SetFloat("_Metallic", 0f);
            if (m.HasProperty("_Glossiness"))
                m.SetFloat("_Glossiness", 0.92f);
            _glass = m;
            return m;
        }

        private static Material _lastOil;
        private static Color _lastOilColour;

        // Icon renders use a brighter oil glow than the in-world model.
        private const float OilGlow = 0.45f;
        private const float IconOilGlow = 0.9f;

        /// <summary>
        /// Sets the last bottle's oil emission to 0.9 × its colour for icon renders, or back to
        /// 0.45 × when off. It does nothing before any Bottle call or after Forget.
        /// </summary>
        internal static void IconGlass(bool on)
        {
            if (_lastOil != null && _lastOil.HasProperty("_EmissionColor"))
                _lastOil.SetColor("_EmissionColor",
                    _lastOilColour * (on ? IconOilGlow : OilGlow));
        }

        /// <summary>
        /// Hue is kept while saturation is pushed up and value is dimmed slightly. For example, s
        /// 0.4 and v 1 become s 0.85 and v 0.95, and any s of 0.5 or more clamps to 1.
        /// </summary>
        private static Color Saturated(Color c)
        {
            Color.RGBToHSV(c, out float h, out float s, out float v);
            return Color.HSVToRGB(h, Mathf.Clamp01(s * 1.5f + 0.25f), Mathf.Clamp01(v * 0.95f));
        }

        private static Material Mat(Material basis, Color colour, float gloss,
            float glow = 0f)
        {
            // The key is the RGB hex, the gloss with two decimals, then the glow with one decimal.
            // Alpha is not in it, so colours that differ only in alpha share a material.
            var key = ColorUtility.ToHtmlStringRGB(colour) + gloss.ToString("0.00")
                + glow.ToString("0.0");
            // The `m != null` test uses Unity's null check, so a cached material that has been
            // destroyed is rebuilt.
            if (Materials.TryGetValue(key, out Material m) && m != null)
                return m;
            m = new Material(basis) { name = "melvorio_oil_" + key, color = colour };
            // Every Mat material whose shader has _MainTex gets the same mottle texture as its
            // albedo.
            if (m.HasProperty("_MainTex"))
                m.mainTexture = Mottle();
            // Clear inherited maps.
            foreach (var map in new[] { "_BumpMap", "_MetallicGlossMap", "_OcclusionMap",
                "_EmissionMap", "_DetailAlbedoMap", "_DetailNormalMap" })
            {
                if (m.HasProperty(map))
                    m.SetTexture(map, null);
            }
            m.DisableKeyword("_NORMALMAP");
            m.DisableKeyword("_METALLICGLOSSMAP");
            if (m.HasProperty("_Metallic"))
                m.SetFloat("_Metallic", 0f);
            if (m.HasProperty("_Glossiness"))
                m.SetFloat("_Glossiness", gloss);
            // Emission is colour × glow. For example, the oil's 0.45 gives a dim glow of the
            // liquid colour.
            if (glow > 0f && m.HasProperty("_EmissionColor"))
            {
                m.EnableKeyword("_EMISSION");
                m.SetColor("_EmissionColor", colour * glow);
            }
            else
            {
                m.DisableKeyword("_EMISSION");
            }
            Materials[key] = m;
            return m;
        }

        /// <summary>
        /// GlassMat reads this only while no glass material is cached, so it must be set before the
        /// first Bottle for the glass to use it.
        /// </summary>
        internal static Material GlassBasis;

        // Drops the cached materials and the glass basis.
        internal static void Forget()
        {
            // After this, Mat and GlassMat rebuild on their next call, and IconGlass does nothing
            // until the next Bottle.
            Materials.Clear();
            _glass = null;
            GlassBasis = null;
            _lastOil = null;
        }

        // One shared, seeded 32x32 texture: 4x4 value noise with a little
        // per-pixel jitter, used as the albedo of every oil material.
        private static Texture2D _mottle;

        private static Texture2D Mottle()
        {
            if (_mottle != null)
                return _mottle;
            // The fixed seed gives the same texture every run. The grid is 5×5 so the 4×4 cells
            // have a far edge to blend to.
            var rnd = new System.Random(5);
            var g = new float[5, 5];
            for (int y = 0; y < 5; y++)
                for (int x = 0; x < 5; x++)
                    g[x, y] = (float)rnd.NextDouble();
            var pixels = new Color[32 * 32];
            for (int y = 0; y < 32; y++)
                for (int x = 0; x < 32; x++)
                {
                    // gx is at most 31/32 × 4 = 3.875, so ix is at most 3 and ix + 1 stays inside
                    // g. For example, x = 17 gives gx 2.125, ix 2 and fx 0.125.
                    float gx = x / 32f * 4f, gy = y / 32f * 4f;
                    int ix = (int)gx, iy = (int)gy;
                    float fx = gx - ix, fy = gy - iy;
                    float a = Mathf.Lerp(g[ix, iy], g[ix + 1, iy], fx);
                    float b = Mathf.Lerp(g[ix, iy + 1], g[ix + 1, iy + 1], fx);
                    // The shade stays within [0.76, 1.0), so the albedo dims the base colour by up
                    // to about a quarter.
                    float s = 0.76f + 0.14f * Mathf.Lerp(a, b, fy)
                        + 0.1f * (float)rnd.NextDouble();
                    pixels[y * 32 + x] = new Color(s, s, s);
                }
            // Point filtering keeps the texels blocky, and Repeat covers v values above 1 from
            // Lathe.
            _mottle = new Texture2D(32, 32, TextureFormat.RGBA32, false)
                { name = "melvorio_oil_mottle", wrapMode = TextureWrapMode.Repeat,
                    filterMode = FilterMode.Point };
            _mottle.SetPixels(pixels);
            // No mipmaps are built, and the pixel copy is released, so the texture cannot be read
            // or edited afterwards.
            _mottle.Apply(false, true);
            return _mottle;
        }

        // Corners whose faces differ by less than this many degrees share a
        // smoothed normal; sharper edges stay creased.
        private const float CreaseAngle = 66f;

        /// <summary>
        /// Each profile point is (radius, height) and is swept around the y axis. Each consecutive
        /// pair of points gives `sides` quads.
        /// </summary>
        private static Mesh Lathe(Vector2[] profile, int sides, float phase = 0f,
            Warp warp = null, float crease = CreaseAngle, float vScale = 4f)
        {
            var verts = new List<Vector3>();
            var uvs = new List<Vector2>();
            var tris = new List<int>();
            for (int i = 0; i < profile.Length - 1; i++)
            {
                var lo = profile[i];
                var hi = profile[i + 1];
                for (int s = 0; s < sides; s++)
                {
                    // The phase is in units of one side, so 0.5 turns the seams by half a side.
                    float a = (s + phase) * Mathf.PI * 2f / sides;
                    float b = (s + 1 + phase) * Mathf.PI * 2f / sides;
                    var p0 = P(lo, a, warp);
                    var p1 = P(lo, b, warp);
                    var p2 = P(hi, a, warp);
                    var p3 = P(hi, b, warp);
                    int v = verts.Count;
                    // The corners are stored in quad order p0, p1, p3, p2.
                    verts.Add(p0); verts.Add(p1); verts.Add(p3); verts.Add(p2);
                    // u runs around; v runs along the profile height.
                    float u0 = (float)s / sides, u1 = (float)(s + 1) / sides;
                    uvs.Add(new Vector2(u0, lo.y * vScale));
                    uvs.Add(new Vector2(u1, lo.y * vScale));
                    uvs.Add(new Vector2(u1, hi.y * vScale));
                    uvs.Add(new Vector2(u0, hi.y * vScale));
                    // A lower point on the axis collapses the first triangle; skip it.
                    if (lo.x > 0.00001f)
                    {
                        // This triangle is p0, p2, p1 and the next is p1, p2, p3. When hi lies on
                        // the axis, p2 equals p3, so the second one has zero area and is dropped
                        // below.
                        tris.Add(v); tris.Add(v + 3); tris.Add(v + 1);
                    }
                    tris.Add(v + 1); tris.Add(v + 3); tris.Add(v + 2);
                }
            }
            var mesh = new Mesh { name = "melvorio_oil_lathe" };
            // Give every triangle its own corners and drop zero-area ones.
            var wVerts = new List<Vector3>(); var wUvs = new List<Vector2>();
            var wTris = new List<int>();
            for (int t = 0; t < tris.Count; t += 3)
            {
                var a = verts[tris[t]]; var b = verts[tris[t + 1]]; var c = verts[tris[t + 2]];
                // The squared cross length is four times the squared area.
                if (Vector3.Cross(b - a, c - a).sqrMagnitude < 1e-14f)
                    continue; // zero-area triangle, no normal
                var i = wVerts.Count;
                wVerts.Add(a); wVerts.Add(b); wVerts.Add(c);
                wUvs.Add(uvs[tris[t]]); wUvs.Add(uvs[tris[t + 1]]); wUvs.Add(uvs[tris[t + 2]]);
                wTris.Add(i); wTris.Add(i + 1); wTris.Add(i + 2);
            }
            mesh.SetVertices(wVerts);
            mesh.SetUVs(0, wUvs);
            mesh.SetTriangles(wTris, 0);
            // Normals come from SoftNormals because RecalculateNormals on unshared corners would
            // give only flat faces.
            mesh.SetNormals(SoftNormals(wVerts, crease));
            mesh.RecalculateBounds();
            return mesh;
        }

        internal static Mesh RoughCylinder(int seed, int sides, float wobble, float lean,
            float length)
        {
            // A unit-radius-0.5, height-2 lathe with a wobbling wall, capped with
            // small bevels, then shifted down so it is centred on the origin.
            var rnd = new System.Random(seed);
            // The radius is half the length, with a floor of 0.005.
            var radius = Mathf.Max(length, 0.01f) * 0.5f;
            // For example, length 1 gives radius 0.5, kMax 0.032 and a bevel height cMax of
            // min(0.07, 0.024) = 0.024. The top tilt dMax is then min(1.5 × wobble, 0.032).
            float kMax = 0.008f / radius / 0.5f, cMax = Mathf.Min(0.07f, 0.012f / radius), dMax = Mathf.Min(wobble * 1.5f, kMax);
            var profile = new List<Vector2> { V(0f, 0f), V(0.43f, 0f), V(0.5f, cMax) };
            // Four inner rings at heights 0.4, 0.8, 1.2 and 1.6 each get radius 0.5 × (1 ±
            // wobble).
            for (int i = 1; i < 5; i++)
                profile.Add(V(0.5f * (1f + Range(rnd, -wobble, wobble)), 2f * i / 5f));
            profile.Add(V(0.5f, 2f - cMax));
            profile.Add(V(0.43f, 2f));
            profile.Add(V(0f, 2f));
            var warp = new Warp(rnd, wobble, lean, dMax, 2f);
            // The lathe phase is drawn after the warp. A vScale of 0.5 stretches the mottle once
            // over the height of 2.
            var mesh = Lathe(profile.ToArray(), sides, Range(rnd, 0f, 1f), warp, vScale: 0.5f);
            mesh.name = "melvorio_oilpress_round";
            var verts = mesh.vertices;
            for (int i = 0; i < verts.Length; i++)
                verts[i].y -= 1f;
            mesh.vertices = verts;
            mesh.RecalculateBounds();
            return mesh;
        }

        // Group coincident vertices by position, then average each corner's own
        // triangle normal only with normals within `crease` degrees of it.
        private static List<Vector3> SoftNormals(List<Vector3> verts, float crease)
        {
            // Cross products are left unnormalized, so each face counts in the sum in proportion
            // to its area.
            var triN = new Vector3[verts.Count / 3];
            for (int t = 0; t < triN.Length; t++)
                triN[t] = Vector3.Cross(verts[t * 3 + 1] - verts[t * 3],
                    verts[t * 3 + 2] - verts[t * 3]);
            var groups = new Dictionary<Vector3Int, List<int>>();
            for (int i = 0; i < verts.Count; i++)
            {
                // Positions are snapped to a 0.00001 grid. Corners in the same cell share a group.
                var k = verts[i] * 100000f;
                var cell = new Vector3Int(Mathf.RoundToInt(k.x), Mathf.RoundToInt(k.y),
                    Mathf.RoundToInt(k.z));
                if (!groups.TryGetValue(cell, out List<int> g))
                    groups[cell] = g = new List<int>();
                g.Add(i);
            }
            // cos 66° ≈ 0.41. Faces whose normals differ by more than that are not blended in.
            var cos = Mathf.Cos(crease * Mathf.Deg2Rad);
            var normals = new Vector3[verts.Count];
            foreach (var group in groups.Values)
                foreach (var i in group)
                {
                    var self = triN[i / 3].normalized;
                    var sum = Vector3.zero;
                    // The corner's own face is in its group and passes its own test, so it always
                    // adds to the sum.
                    foreach (var j in group)
                        if (Vector3.Dot(self, triN[j / 3].normalized) >= cos)
                            sum += triN[j / 3];
                    // Fall back to the corner's own face when the sum is zero.
                    normals[i] = sum.sqrMagnitude > 0f ? sum.normalized : self;
                }
            return new List<Vector3>(normals);
        }

        // The lathe's point at angle a for a profile point (radius, height).
        private static Vector3 P(Vector2 p, float a, Warp warp)
        {
            // Angle 0 points to -z, and the angle grows toward +x.
            return warp == null
                ? new Vector3(Mathf.Sin(a) * p.x, p.y, -Mathf.Cos(a) * p.x)
                : warp.Apply(p, a);
        }

        /// <summary>
        /// Builds a torus whose tube of radius r runs around a circle of radius R at height y. The
        /// closing profile point repeats the first, and no point lies on the axis.
        /// </summary>
        private static Mesh Ring(float R, float r, int sides, int around, float y = 0f,
            Warp warp = null)
        {
            var profile = new Vector2[around + 1];
            for (int i = 0; i <= around; i++)
            {
                // The tube profile starts at its lowest point, -π/2.
                float a = -Mathf.PI / 2f + i * Mathf.PI * 2f / around;
                profile[i] = V(R + Mathf.Cos(a) * r, y + Mathf.Sin(a) * r);
            }
            return Lathe(profile, sides, 0f, warp);
        }

        private sealed class Warp
        {
            // A seeded deformation: radial wobble, a lean that grows with height,
            // and a tilt of the top rim scaled by height.
            public Vector2 Lean;

            /// <summary>
            /// The three phases pick where the wobble lobes and the tilt point.
            /// </summary>
            private float _wobble, _tip, _height, _p1, _p2, _p3;

            public Warp(System.Random rnd, float wobble, float lean, float tip,
                float height)
            {
                _wobble = wobble;
                _tip = tip;
                _height = height;
                _p1 = Range(rnd, 0f, Mathf.PI * 2f);
                _p2 = Range(rnd, 0f, Mathf.PI * 2f);
                _p3 = Range(rnd, 0f, Mathf.PI * 2f);
                var ang = Range(rnd, 0f, Mathf.PI * 2f);
                // The lean direction is random, and its size is lean × [0.6, 1).
                Lean = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang))
                    * lean * Range(rnd, 0.6f, 1f);
            }

            // Same wobble and lean, but no tip.
            public Warp Level()
            {
                // The clone copies the phases and Lean, so the wobble matches the source exactly.
                var l = (Warp)MemberwiseClone();
                l._tip = 0f;
                return l;
            }

            public Vector3 Centre(float y)
            {
                // This is the leaned axis at height y, without wobble or tip.
                return new Vector3(Lean.x * y, y, Lean.y * y);
            }

            public Vector3 Apply(Vector2 p, float a)
            {
                // The radius factor stays within 1 ± wobble. The p.y × 25 term turns the two-lobed
                // wobble as the height grows.
                float r = p.x * (1f + _wobble * (0.6f * Mathf.Sin(2f * a + _p1 + p.y * 25f)
                    + 0.4f * Mathf.Sin(3f * a + _p2)));
                // The tip raises one side and lowers the opposite one, scaled by radius and by the
                // height fraction clamped to 0 to 1.
                float y = p.y + _tip * r * Mathf.Sin(a + _p3)
                    * Mathf.Clamp01(p.y / _height);
                // The lean shears each point sideways by Lean × height, so the base stays put.
                return new Vector3(Mathf.Sin(a) * r + Lean.x * p.y, y,
                    -Mathf.Cos(a) * r + Lean.y * p.y);
            }
        }
    }
}
