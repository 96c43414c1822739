/*
 * Keeps a particle glow and point light on an oiled item's model, whether held, hung on the back
 * or dropped, matching the oil's kind and colour. Harmony postfixes on the equipment and drop
 * calls attach one OilGlow per model. Each glow then polls which oil is active every 0.4 seconds,
 * from the item itself for drops and the local player or from the player's ZDO for others. Only
 * when the oil id changes does it rebuild or restyle the emitter. A skinned right-hand model with
 * no plain meshes gets a second emitter, and both are placed on the hand bones after animation
 * each frame.
 */
using HarmonyLib;
using System;
using UnityEngine;

namespace WeaponOils
{
    /// <summary>
    /// A glow of particles and a light on an item that carries oil: held in either hand, hung on the back, or lying on
    /// the ground.
    ///
    /// It is attached by the calls that build what a player carries (VisEquipment.SetRightHandEquipped,
    /// SetLeftHandEquipped and SetBackEquipped) and by ItemDrop.Start, and polls the oil a few times a second. The local
    /// player's items are read directly; other players' come from their ZDO.
    ///
    /// A fist weapon gets one emitter per hand, since no single bone sits underneath both.
    /// </summary>
    internal sealed class OilGlow : MonoBehaviour
    {
        /// <summary>
        /// Maps a slot to the ZDO key under which that slot's oil id is read for remote players;
        /// any slot other than the first three, Ground and Hands included, falls through to the
        /// left-back key.
        /// </summary>
        internal static string KeyOf(Slot slot)
        {
            switch (slot)
            {
                case Slot.RightHand: return "WeaponOils.glow.rh";
                case Slot.LeftHand: return "WeaponOils.glow.lh";
                case Slot.RightBack: return "WeaponOils.glow.rb";
                default: return "WeaponOils.glow.lb";
            }
        }

        /// <summary>
        /// Reads the item in a slot straight from the player's private Humanoid fields, with the
        /// back slots read from the hidden items; Ground and Hands give null.
        /// </summary>
        internal static ItemDrop.ItemData ItemIn(Player player, Slot slot)
        {
            switch (slot)
            {
                case Slot.RightHand: return RightItem(player);
                case Slot.LeftHand: return LeftItem(player);
                case Slot.RightBack: return HiddenRight(player);
                case Slot.LeftBack: return HiddenLeft(player);
                default: return null;
            }
        }

        /// <summary>The sparkle material borrowed from Frost Resistance's particles; null when it is not there.</summary>
        private static Material _particleMaterial;

        /// <summary>
        /// Set by Attach right after AddComponent, and decides where Read looks for the oil and how
        /// the bounds are taken.
        /// </summary>
        internal Slot Where;

        private Player _player;
        private ItemDrop _drop;
        private ParticleSystem _particles;
        private Light _light;
        private Bounds _bounds;
        /// <summary>
        /// Time.time at which Update next polls the oil.
        /// </summary>
        private float _next;
        /// <summary>
        /// The current style's light level, before the strength setting and flicker are applied.
        /// </summary>
        private float _lightLevel;
        private bool _flicker;
        /// <summary>
        /// A random offset into the Perlin noise, so glows do not flicker in step with each other.
        /// </summary>
        private float _seed;

        /// <summary>The second emitter, for what is worn in both hands; null otherwise.</summary>
        private ParticleSystem _twin;
        /// <summary>
        /// The animator and both hand bones are filled in by OnBothHands and used only while a twin
        /// emitter exists.
        /// </summary>
        private Animator _animator;
        private Transform _rightHand;
        private Transform _leftHand;
        /// <summary>
        /// True when the right-hand item counts as a fist for OilHands, which moves each burst
        /// toward the knuckles rather than the thumb side.
        /// </summary>
        private bool _claws;

        /// <summary>
        /// Length of the thin box each hand emitter uses, since a skinned fist model's mesh bounds
        /// are not used for placement.
        /// </summary>
        private const float SkinnedBladeLength = 0.3f;

        /// <summary>
        /// The oil id currently on show; a reading equal to it changes nothing.
        /// </summary>
        private string _shown = "";
        private bool _haveBounds;

        private void Awake()
        {
            // With no graphics device, as in a headless server, there is nothing to draw, so the
            // component switches itself off before it ever polls.
            if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
            {
                enabled = false;
                return;
            }
            _seed = UnityEngine.Random.value * 100f;
        }

        private void Update()
        {
            // Reads the oil only every 0.4 seconds, and only a change of id reaches Show, so
            // particles are not restyled every frame. The strength setting reaches particle size
            // and rate only at the next Show, while the light below picks it up every frame.
            if (Time.time >= _next)
            {
                _next = Time.time + 0.4f;
                // With the effect turned off, the reading is the empty id, and it goes through the
                // same change check as any other reading.
                string now = Plugin.ShowEffect.Value ? Read() : "";
                if (now != _shown)
                {
                    _shown = now;
                    Show(OilDefs.Get(now));
                }
            }
            if (_light != null && _light.enabled)
            {
                // Flickering styles sample the noise seven times faster than steady ones.
                float flicker = Mathf.PerlinNoise(Time.time * (_flicker ? 14f : 2f), _seed);
                // The noise is near 0..1, so a flickering light swings roughly 0.55–1.45 times its
                // level and a steady one 0.85–1.15. For example, Fire (level 0.9) at strength 1
                // with noise 0.5 gives 0.9 × 1 × (0.55 + 0.45) = 0.9.
                _light.intensity = _lightLevel * Plugin.GlowStrength.Value * (_flicker ? 0.55f + flicker * 0.9f : 0.85f + flicker * 0.3f);
            }
        }

        /// <summary>
        /// The oil on this one: off the item itself for a drop or the local player, off the player's ZDO for anyone else.
        /// </summary>
        private string Read()
        {
            // A dropped item reads its own item data, and the ItemDrop is looked up once and then
            // kept.
            if (Where == Slot.Ground)
            {
                if (_drop == null)
                {
                    _drop = GetComponentInParent<ItemDrop>();
                }
                OilDef found = _drop != null ? OilState.Active(_drop.m_itemData, out _) : null;
                return found != null ? found.Id : "";
            }
            if (_player == null)
            {
                _player = GetComponentInParent<Player>();
            }
            // When no player is found, the current reading is returned, so Update sees no change
            // and leaves the glow as it is.
            if (_player == null)
            {
                return _shown;
            }
            // The Hands slot reads through OilHands for the local player and from the shared hands
            // key on the ZDO for anyone else.
            if (Where == Slot.Hands)
            {
                if (_player == Player.m_localPlayer)
                {
                    return OilHands.Active(_player, out _) is OilDef local ? local.Id : "";
                }
                ZNetView remote = _player.GetComponent<ZNetView>();
                ZDO hdo = remote != null ? remote.GetZDO() : null;
                return hdo != null ? hdo.GetString("WeaponOils.glow.hands", "") : "";
            }
            // The local player's item is read directly; everyone else's oil comes only from what
            // their ZDO carries under this slot's key.
            if (_player == Player.m_localPlayer)
            {
                ItemDrop.ItemData item = ItemIn(_player, Where);
                OilDef found = item != null ? OilState.Active(item, out _) : null;
                return found != null ? found.Id : "";
            }
            ZNetView view = _player.GetComponent<ZNetView>();
            ZDO zdo = view != null ? view.GetZDO() : null;
            return zdo != null ? zdo.GetString(KeyOf(Where), "") : "";
        }

        /// <summary>A looping emitter on the borrowed sparkle material, plus its light.</summary>
        private void Build()
        {
            // With no material the component disables itself and returns before creating anything,
            // so Show's later check finds _particles still null.
            Material borrowed = ParticleMaterial();
            if (borrowed == null)
            {
                Plugin.Log.LogInfo("No sparkle material to borrow: the oil effect is off");
                enabled = false;
                return;
            }
            // Bounds are needed before the box shape and the light are placed.
            EnsureBounds();

            GameObject emitter = new GameObject("melvorio_oilglow");
            emitter.transform.SetParent(transform, false);

            _particles = emitter.AddComponent<ParticleSystem>();
            // Stopped and cleared at once, so nothing emits until Shed has set a colour and rate
            // and starts it.
            _particles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            emitter.GetComponent<ParticleSystemRenderer>().sharedMaterial = borrowed;

            ParticleSystem.MainModule main = _particles.main;
            main.loop = true;
            main.playOnAwake = false;
            // World simulation space leaves emitted particles where they were born as the weapon
            // moves, rather than dragging them along with it.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 80;

            ParticleSystem.ShapeModule shape = _particles.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Box;
            shape.position = _bounds.center;
            // Each side is at least 0.03 so that a flat or thin mesh still gives the box some
            // volume to emit from.
            shape.scale = new Vector3(Mathf.Max(0.03f, _bounds.size.x), Mathf.Max(0.03f, _bounds.size.y), Mathf.Max(0.03f, _bounds.size.z));
            shape.randomDirectionAmount = 1f;

            ParticleSystem.ColorOverLifetimeModule color = _particles.colorOverLifetime;
            color.enabled = true;
            Gradient fade = new Gradient();
            // Alpha rises from 0 to full by 15% of a particle's life and falls back to 0 at its
            // end, so sparks fade in and out rather than popping.
            fade.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.15f), new GradientAlphaKey(0f, 1f) });
            color.color = fade;

            ParticleSystem.SizeOverLifetimeModule size = _particles.sizeOverLifetime;
            size.enabled = true;
            // Particles shrink linearly to 20% of their start size over their life.
            size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 1f, 1f, 0.2f));

            // the light that goes with it, centred on the emitter and off until the glow needs one
            GameObject bulb = new GameObject("melvorio_oillight");
            bulb.transform.SetParent(transform, false);
            bulb.transform.localPosition = _bounds.center;
            _light = bulb.AddComponent<Light>();
            _light.type = LightType.Point;
            _light.shadows = LightShadows.None;
            _light.range = 1.6f;
            _light.enabled = false;

            // The shape is changed before Instantiate, so the copy inherits the thin hand box and
            // every module set above. The light is on its own object and is not copied, so both
            // hands share one light.
            if (OnBothHands())
            {
                // a thin box placed on each hand; instantiated so both emitters share the same setup
                shape.position = Vector3.zero;
                shape.scale = new Vector3(0.04f, 0.04f, SkinnedBladeLength);
                _twin = Instantiate(emitter, transform).GetComponent<ParticleSystem>();
                _twin.name = "melvorio_oilglow_left";
                PlaceOnHands();
            }
        }

        /// <summary>Whether this right-hand model is a skinned weapon worn on both hands, such as fists.</summary>
        private bool OnBothHands()
        {
            // Only a right-hand model that has a skinned renderer and no plain mesh with a
            // renderer is treated as worn on both hands.
            if (Where != Slot.RightHand || GetComponentInChildren<SkinnedMeshRenderer>() == null)
            {
                return false;
            }
            foreach (MeshFilter other in GetComponentsInChildren<MeshFilter>())
            {
                if (other.sharedMesh != null && other.GetComponent<MeshRenderer>() != null)
                {
                    return false;
                }
            }
            if (_player == null)
            {
                _player = GetComponentInParent<Player>();
            }
            // Also fills in the animator, hand bones and claw flag that PlaceOnHands and Place
            // rely on, so this must run before the twin is placed.
            _animator = _player != null ? CharacterAnimator(_player) : null;
            if (_animator == null)
            {
                return false;
            }
            _rightHand = _animator.GetBoneTransform(HumanBodyBones.RightHand);
            _leftHand = _animator.GetBoneTransform(HumanBodyBones.LeftHand);
            _claws = OilHands.IsFist(ItemIn(_player, Slot.RightHand));
            return _rightHand != null && _leftHand != null;
        }

        /// <summary>Last, after the animator has posed.</summary>
        private void LateUpdate()
        {
            // Running after the animator has posed means the emitters sit on this frame's hand
            // positions rather than the previous frame's.
            if (_twin != null)
            {
                PlaceOnHands();
            }
        }

        /// <summary>Each burst on its own hand, with the light midway between them.</summary>
        private void PlaceOnHands()
        {
            // Without bones or an animator, the emitters stay where they were last placed.
            if (_rightHand == null || _leftHand == null || _animator == null)
            {
                return;
            }
            Vector3 right = Place(_particles.transform, _rightHand, isRight: true);
            Vector3 left = Place(_twin.transform, _leftHand, isRight: false);

            // one light midway between them, so it falls over the fist as a whole
            _light.transform.position = (right + left) * 0.5f;
        }

        /// <summary>One burst a little way off the hand, toward the knuckles for claws or the thumb side otherwise.</summary>
        private Vector3 Place(Transform glow, Transform hand, bool isRight)
        {
            Vector3 toward;
            if (_claws)
            {
                Transform knuckle = _animator.GetBoneTransform(isRight ? HumanBodyBones.RightMiddleProximal : HumanBodyBones.LeftMiddleProximal);
                toward = knuckle != null ? (knuckle.position - hand.position).normalized : hand.forward;
            }
            else
            {
                // ThumbSide's result is treated as a direction in the hand's own space and turned
                // into world space by the hand's rotation.
                toward = hand.rotation * OilAnimation.ThumbSide(_animator, hand, isRight);
            }
            // A unit vector has squared length 1, so anything under 0.5 is taken as a degenerate
            // direction, such as a normalised zero, and the hand's forward is used instead.
            if (toward.sqrMagnitude < 0.5f)
            {
                toward = hand.forward;
            }
            // Each burst sits 0.21 units out from the hand bone, and its box's long side is aimed
            // along that direction.
            glow.position = hand.position + toward * 0.21f;
            glow.rotation = Quaternion.LookRotation(toward);
            return glow.position;
        }

        /// <summary>Stops the glow when there is no oil; otherwise builds it if needed and sets it to the oil's style and colour.</summary>
        private void Show(OilDef oil)
        {
            if (oil == null)
            {
                if (_particles != null)
                {
                    // StopEmitting rather than clearing lets sparks already in flight finish their
                    // lives when the oil goes away.
                    _particles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                }
                if (_twin != null)
                {
                    _twin.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                }
                if (_light != null)
                {
                    _light.enabled = false;
                }
                return;
            }
            if (_particles == null)
            {
                // Build is tried only while no emitter exists; if it throws, the component
                // disables itself so the failure is not retried every poll.
                try
                {
                    Build();
                }
                catch (Exception err)
                {
                    Plugin.Log.LogWarning("Could not build the oil effect: " + err.Message);
                    enabled = false;
                    return;
                }
                // Build can return early without making an emitter, for instance when no material
                // was found, and then there is nothing to style.
                if (_particles == null)
                {
                    return;
                }
            }

            // Both emitters get the same style and colour, and the light takes the same colour.
            Style style = StyleOf(oil.Effect);
            Color colour = Bright(OilItems.ColourOf(oil));
            float strength = Plugin.GlowStrength.Value;

            Shed(_particles, style, colour, strength);
            if (_twin != null)
            {
                Shed(_twin, style, colour, strength);
            }

            _lightLevel = style.Light;
            _flicker = style.Flicker;
            _light.color = colour;
            // A style with zero light, as the default case has, keeps the light off while its
            // particles still emit.
            _light.enabled = style.Light > 0f;
        }

        /// <summary>
        /// Dark colours come out too weak as particles and light, so they are brought up in their own red/green/blue ratios.
        /// </summary>
        private static Color Bright(Color c)
        {
            // Scales the colour so its largest channel becomes 0.9 when that channel is between 0
            // and 0.8. For example, (0.4, 0.2, 0.1) has peak 0.4, so each channel is multiplied by
            // 2.25 to give (0.9, 0.45, 0.225); black and colours already bright enough are
            // returned unchanged.
            float peak = Mathf.Max(c.r, Mathf.Max(c.g, c.b));
            if (peak < 0.8f && peak > 0f)
            {
                return new Color(c.r * 0.9f / peak, c.g * 0.9f / peak, c.b * 0.9f / peak, c.a);
            }
            return c;
        }

        /// <summary>
        /// Applies a style to one emitter. Size and emission rate are scaled by the strength
        /// setting, so Fire at strength 1.5 emits 33 particles a second at sizes 0.075–0.15.
        /// </summary>
        private static void Shed(ParticleSystem particles, Style style, Color colour, float strength)
        {
            ParticleSystem.MainModule main = particles.main;
            main.startColor = colour;
            main.startLifetime = new ParticleSystem.MinMaxCurve(style.LifeMin, style.LifeMax);
            main.startSize = new ParticleSystem.MinMaxCurve(style.SizeMin * strength, style.SizeMax * strength);
            main.startSpeed = style.Speed;
            main.gravityModifier = style.Gravity;

            ParticleSystem.EmissionModule emission = particles.emission;
            emission.rateOverTime = style.Rate * strength;

            // A system that is already playing is left running, so restyling does not restart it
            // or clear sparks in flight.
            if (!particles.isPlaying)
            {
                particles.Play(true);
            }
        }

        /// <summary>How each kind of oil's particles move, how large they are and how bright its light is.</summary>
        private static Style StyleOf(OilEffect effect)
        {
            // Negative gravity makes particles rise and positive gravity makes them sink. Spirit
            // and Pure share one style, and any effect not listed gets a slow, unlit default.
            switch (effect)
            {
                case OilEffect.Fire:
                    return new Style { Rate = 22, SizeMin = 0.05f, SizeMax = 0.10f, LifeMin = 0.4f, LifeMax = 0.9f, Speed = 0.12f, Gravity = -0.2f, Light = 0.9f, Flicker = true };
                case OilEffect.Frost:
                    return new Style { Rate = 14, SizeMin = 0.04f, SizeMax = 0.08f, LifeMin = 0.8f, LifeMax = 1.5f, Speed = 0.05f, Gravity = -0.03f, Light = 0.4f };
                case OilEffect.Poison:
                    return new Style { Rate = 11, SizeMin = 0.04f, SizeMax = 0.08f, LifeMin = 0.7f, LifeMax = 1.1f, Speed = 0f, Gravity = 0.35f, Light = 0.4f };
                case OilEffect.Lightning:
                    return new Style { Rate = 30, SizeMin = 0.03f, SizeMax = 0.06f, LifeMin = 0.1f, LifeMax = 0.25f, Speed = 0.7f, Gravity = 0f, Light = 0.9f, Flicker = true };
                case OilEffect.Spirit:
                case OilEffect.Pure:
                    return new Style { Rate = 14, SizeMin = 0.06f, SizeMax = 0.11f, LifeMin = 1.0f, LifeMax = 1.7f, Speed = 0.1f, Gravity = -0.06f, Light = 0.5f };
                case OilEffect.Physical:
                    return new Style { Rate = 16, SizeMin = 0.04f, SizeMax = 0.07f, LifeMin = 0.2f, LifeMax = 0.45f, Speed = 0.12f, Gravity = 0f, Light = 0.4f, Flicker = true };
                case OilEffect.StaminaSaving:
                    return new Style { Rate = 13, SizeMin = 0.05f, SizeMax = 0.09f, LifeMin = 0.8f, LifeMax = 1.2f, Speed = 0f, Gravity = 0.25f, Light = 0.4f };
                case OilEffect.Durability:
                    return new Style { Rate = 12, SizeMin = 0.05f, SizeMax = 0.09f, LifeMin = 1.0f, LifeMax = 1.5f, Speed = 0.04f, Gravity = -0.02f, Light = 0.35f };
                case OilEffect.LifeSteal:
                    return new Style { Rate = 13, SizeMin = 0.05f, SizeMax = 0.08f, LifeMin = 0.7f, LifeMax = 1.1f, Speed = 0f, Gravity = 0.4f, Light = 0.45f };
                case OilEffect.Stagger:
                    return new Style { Rate = 14, SizeMin = 0.07f, SizeMax = 0.12f, LifeMin = 0.6f, LifeMax = 0.9f, Speed = 0.15f, Gravity = 0f, Light = 0.4f };
                case OilEffect.Guard:
                    return new Style { Rate = 14, SizeMin = 0.05f, SizeMax = 0.08f, LifeMin = 1.0f, LifeMax = 1.4f, Speed = 0.08f, Gravity = 0f, Light = 0.5f };
                default:
                    return new Style { Rate = 8, SizeMin = 0.05f, SizeMax = 0.08f, LifeMin = 0.6f, LifeMax = 1.0f, Speed = 0.05f, Gravity = 0f, Light = 0f };
            }
        }

        private void EnsureBounds()
        {
            // The bounds are worked out once per glow and then reused by Build, Blade and Shaft.
            if (_haveBounds)
            {
                return;
            }
            // The Hands slot uses a fixed 0.11 cube at the origin instead of measuring meshes.
            _bounds = Where == Slot.Hands ? new Bounds(Vector3.zero, Vector3.one * 0.11f) : ModelBounds();
            _haveBounds = true;
        }

        /// <summary>
        /// The longest axis of the model's bounds, pointing toward the side its centre lies on, and its length in world
        /// terms.
        /// </summary>
        internal void Blade(out Vector3 axis, out float length)
        {
            EnsureBounds();
            Vector3 size = _bounds.size;
            Vector3 center = _bounds.center;
            // Picks the longest axis, with ties going to x and then y. For example, size (0.1,
            // 0.8, 0.1) with centre (0, 0.35, 0) gives axis (0, 1, 0) and length 0.8 ×
            // |lossyScale.y|.
            int best = size.x >= size.y && size.x >= size.z ? 0 : (size.y >= size.z ? 1 : 2);
            axis = Vector3.zero;
            axis[best] = center[best] < 0f ? -1f : 1f;
            length = size[best] * Mathf.Abs(transform.lossyScale[best]);
        }

        /// <summary>
        /// The shaft the prop lives on, taken from the longest axis of its longest mesh, and how far it reaches along that
        /// axis toward its far end.
        /// </summary>
        internal void Shaft(out Vector3 axis, out float ahead)
        {
            // Starts from Blade's answer, which stands when the search below finds a mesh to use.
            Blade(out axis, out float length);
            ahead = 0f;

            // the part that is longest, in the prop's own terms
            MeshFilter tip = null;
            Matrix4x4 local = Matrix4x4.identity;
            int meshAxis = 0;
            float reach = 0f;
            foreach (MeshFilter filter in GetComponentsInChildren<MeshFilter>())
            {
                if (filter.sharedMesh == null || filter.GetComponent<MeshRenderer>() == null)
                {
                    continue;
                }
                // Each mesh's local-to-glow matrix lets its three bounds edges be measured in the
                // glow's own space. The longest single edge across all meshes chooses both the
                // mesh and the axis.
                Matrix4x4 meshToGlow = transform.worldToLocalMatrix * filter.transform.localToWorldMatrix;
                Vector3 size = filter.sharedMesh.bounds.size;
                for (int i = 0; i < 3; i++)
                {
                    Vector3 a = Vector3.zero;
                    a[i] = size[i];
                    float span = meshToGlow.MultiplyVector(a).magnitude;
                    if (span > reach)
                    {
                        reach = span;
                        tip = filter;
                        local = meshToGlow;
                        meshAxis = i;
                    }
                }
            }
            // With no plain mesh, the reach is taken as half the diagonal of the cached bounds,
            // and the axis stays as Blade gave it.
            if (tip == null)
            {
                ahead = _bounds.size.magnitude * 0.5f;
                return;
            }

            Vector3 ray = Vector3.zero;
            ray[meshAxis] = 1f;
            Vector3 along = local.MultiplyVector(ray).normalized; // the shaft is the prop's own axis, not the bone's
            Bounds tb = tip.sharedMesh.bounds;
            float far = float.MinValue, near = float.MaxValue;
            for (int k = 0; k < 8; k++)
            {
                // The three low bits of k pick the minus or plus extent on x, y and z, which walks
                // all eight corners of the box.
                Vector3 corner = tb.center + Vector3.Scale(tb.extents, new Vector3((k & 1) == 0 ? -1 : 1, (k & 2) == 0 ? -1 : 1, (k & 4) == 0 ? -1 : 1));
                float depth = Vector3.Dot(local.MultiplyPoint3x4(corner), along);
                far = Mathf.Max(far, depth);
                near = Mathf.Min(near, depth);
            }
            // If the corners run from −0.7 to 0.1 along the axis, the negative side reaches
            // further, so the axis is flipped and the reach becomes 0.7. A run from −0.1 to 0.7 is
            // kept as it is.
            if (-near > far)
            {
                along = -along; // the longer way is the tip
                far = -near;
            }
            axis = along;
            // The reach is measured in the glow's space and turned into world terms with the x
            // scale.
            ahead = far * Mathf.Abs(transform.lossyScale.x);
        }

        /// <summary>How far the shaft reaches.</summary>
        internal float Ahead()
        {
            // Shaft computes the axis as well, but only the reach is kept.
            Shaft(out _, out float far);
            return far;
        }

        /// <summary>The model of the weapon held in the right hand; null when there is none.</summary>
        internal static GameObject RightHandModelOf(VisEquipment vis)
        {
            // Guards against a null VisEquipment before reading its private right-hand instance
            // field.
            return vis != null ? RightHandModel(vis) : null;
        }

        /// <summary>The model's bounds, worked out in the glow's own space so every burst can be placed in it.</summary>
        private Bounds ModelBounds()
        {
            // The first corner found seeds the box with zero size, so the glow's origin is not
            // pulled in unless a mesh actually reaches it.
            bool first = false;
            Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
            foreach (MeshFilter filter in GetComponentsInChildren<MeshFilter>())
            {
                if (filter.sharedMesh == null || filter.GetComponent<MeshRenderer>() == null)
                {
                    continue;
                }
                // Corners are taken through the mesh's own transform into the glow's space, so
                // meshes that are offset, rotated or scaled under the model are boxed where they
                // really sit.
                Matrix4x4 modelToGlow = transform.worldToLocalMatrix * filter.transform.localToWorldMatrix;
                Bounds box = filter.sharedMesh.bounds;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = box.center + Vector3.Scale(box.extents, new Vector3(
                        (i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    Vector3 pointAt = modelToGlow.MultiplyPoint3x4(corner);
                    if (!first)
                    {
                        bounds = new Bounds(pointAt, Vector3.zero);
                        first = true;
                    }
                    else
                    {
                        bounds.Encapsulate(pointAt);
                    }
                }
            }
            // When no mesh with a renderer is found, a tall 0.1 × 0.8 × 0.1 box centred on the
            // origin is used.
            return first ? bounds : new Bounds(Vector3.zero, new Vector3(0.1f, 0.8f, 0.1f));
        }

        /// <summary>
        /// The shared sparkle material, borrowed from Frost Resistance's particles.
        /// </summary>
        private static Material ParticleMaterial()
        {
            // Only a found material is cached; a null result is looked up again on the next call.
            if (_particleMaterial != null)
            {
                return _particleMaterial;
            }
            ZNetScene scene = ZNetScene.instance;
            // Each step in the chain tolerates a missing scene, prefab, child or renderer, and the
            // result is then null.
            GameObject frost = scene != null ? scene.GetPrefab("MeadFrostResist") : null;
            Transform sparkles = frost != null ? frost.transform.Find("fx_ItemSparkles") : null;
            ParticleSystemRenderer renderer = sparkles != null ? sparkles.GetComponent<ParticleSystemRenderer>() : null;
            _particleMaterial = renderer != null ? renderer.sharedMaterial : null;
            return _particleMaterial;
        }

        /// <summary>Drops the borrowed material so it is looked up again next time.</summary>
        internal static void Forget()
        {
            // Clears the cache so the next ParticleMaterial call searches the scene again.
            _particleMaterial = null;
        }

        private static void Attach(GameObject model, Slot slot)
        {
            // A model that already has a glow is skipped, so repeated equip calls on the same
            // instance do not stack emitters.
            if (model == null || model.GetComponent<OilGlow>() != null)
            {
                return;
            }
            model.AddComponent<OilGlow>().Where = slot;
        }

        /// <summary>
        /// The four slots a player's model can carry a weapon in.
        /// </summary>
        internal static readonly Slot[] PlayerSlots = { Slot.RightHand, Slot.LeftHand, Slot.RightBack, Slot.LeftBack };

        /// <summary>
        /// Harmony field references that read these private game fields by name, without reflection
        /// on every access.
        /// </summary>
        private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> RightItem = AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_rightItem");
        private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> LeftItem = AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_leftItem");
        private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> HiddenRight = AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_hiddenRightItem");
        private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> HiddenLeft = AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_hiddenLeftItem");
        private static readonly AccessTools.FieldRef<Character, Animator> CharacterAnimator = AccessTools.FieldRefAccess<Character, Animator>("m_animator");
        private static readonly AccessTools.FieldRef<VisEquipment, GameObject> RightHandModel = AccessTools.FieldRefAccess<VisEquipment, GameObject>("m_rightItemInstance");
        private static readonly AccessTools.FieldRef<VisEquipment, GameObject> LeftHandModel = AccessTools.FieldRefAccess<VisEquipment, GameObject>("m_leftItemInstance");
        private static readonly AccessTools.FieldRef<VisEquipment, GameObject> RightBackModel = AccessTools.FieldRefAccess<VisEquipment, GameObject>("m_rightBackItemInstance");
        private static readonly AccessTools.FieldRef<VisEquipment, GameObject> LeftBackModel = AccessTools.FieldRefAccess<VisEquipment, GameObject>("m_leftBackItemInstance");

        /// <summary>What is held in the right hand, on anyone's model.</summary>
        [HarmonyPatch(typeof(VisEquipment), "SetRightHandEquipped")]
        private static class VisEquipment_SetRightHandEquipped
        {
            /// <summary>
            /// A postfix runs after the game has set up the item, so the instance field already
            /// holds the newly created model.
            /// </summary>
            private static void Postfix(VisEquipment __instance)
            {
                Attach(RightHandModel(__instance), Slot.RightHand);
            }
        }

        /// <summary>The left hand's matching call.</summary>
        [HarmonyPatch(typeof(VisEquipment), "SetLeftHandEquipped")]
        private static class VisEquipment_SetLeftHandEquipped
        {
            private static void Postfix(VisEquipment __instance)
            {
                Attach(LeftHandModel(__instance), Slot.LeftHand);
            }
        }

        /// <summary>What is hung on either side of the back.</summary>
        [HarmonyPatch(typeof(VisEquipment), "SetBackEquipped")]
        private static class VisEquipment_SetBackEquipped
        {
            private static void Postfix(VisEquipment __instance)
            {
                // Each side of the back is handled on its own, and an empty side gives a null
                // model that Attach ignores.
                Attach(RightBackModel(__instance), Slot.RightBack);
                Attach(LeftBackModel(__instance), Slot.LeftBack);
            }
        }

        /// <summary>An oiled item lying on the ground.</summary>
        [HarmonyPatch(typeof(ItemDrop), "Start")]
        private static class ItemDrop_Start
        {
            private static void Postfix(ItemDrop __instance)
            {
                // Only drops whose item carries oil when they start get a glow.
                if (OilState.HasOil(__instance.m_itemData))
                {
                    Attach(__instance.gameObject, Slot.Ground);
                }
            }
        }

        /// <summary>
        /// Where a glow sits, which decides how Read finds its oil. Ground is used for dropped
        /// items, and Hands for the oil read through OilHands and the shared hands key.
        /// </summary>
        internal enum Slot
        {
            RightHand,
            LeftHand,
            RightBack,
            LeftBack,
            Ground,
            Hands
        }

        /// <summary>
        /// One oil kind's look: particles per second, start size and lifetime ranges, start speed,
        /// gravity, light level, and whether the light flickers.
        /// </summary>
        private struct Style
        {
            public float Rate;
            public float SizeMin;
            public float SizeMax;
            public float LifeMin;
            public float LifeMax;
            public float Speed;
            public float Gravity;
            public float Light;
            public bool Flicker;
        }
    }
}
