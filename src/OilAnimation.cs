/*
 * Plays a short two-handed gesture, either oiling the held weapon or holding both palms up, on the
 * local player and on other players, by steering Unity's humanoid IK and then rotating bones
 * directly. Begin and BeginPalms start the gesture locally, schedule a sound for the end of the
 * lift, and, on the owning client, bump a counter in the player's ZDO. Update polls the other
 * players' ZDOs and replays the gesture when a counter changes. Two Harmony postfixes read the
 * shared per-player Pose: the OnAnimatorIK pass places the hands, elbows and shoulders and sets
 * HandsOn, and the CustomLateUpdate pass, which needs HandsOn, turns the hands and head and slides
 * the grip. Both passes fade with Weight, so every effect rises over the lift, holds through the
 * sweep and falls away over the release.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace WeaponOils
{
    /// <summary>
    /// All state is static and shared by every player. There is a single pending sound slot, so a
    /// second Begin before the first sound plays replaces it.
    /// </summary>
    internal static class OilAnimation
    {
        // The owner bumps a counter in its ZDO; other clients start the gesture
        // when they see it change.
        private const string Key = "WeaponOils.oiling";
        /// <summary>
        /// This is a separate counter from Key, so remote clients can tell a palms gesture from a
        /// weapon gesture.
        /// </summary>
        private const string PalmsKey = "WeaponOils.palms";

        private const float BaseLift = 0.5f;          // arms to the weapon
        private const float BaseSweep = 1f;           // draw it across and settle the thumbs
        private const float BaseRelease = 0.8f;       // hands back to the grip

        /// <summary>
        /// The configured speed is clamped to at least 0.25, so every phase lasts at most four
        /// times its base length, and zero or negative speeds act as 0.25. For example, speed 2
        /// gives Scale 0.5 and a lift of 0.25 s, while speed 0.1 gives Scale 4 and a lift of 2 s.
        /// </summary>
        private static float Scale => 1f / Mathf.Max(0.25f, Plugin.AnimationSpeed.Value);
        private static float LiftTime => BaseLift * Scale;
        private static float SweepTime => BaseSweep * Scale;
        private static float ReleaseTime => BaseRelease * Scale;
        /// <summary>
        /// A sledge releases 1.7 times slower and a decided dual pose 1.4 times slower. An
        /// undecided Dual of -1 gets the plain time. At speed 1 a sledge release takes 0.8 × 1.7 =
        /// 1.36 s.
        /// </summary>
        private static float ReleaseOf(Pose pose) =>
            pose.Sledge ? ReleaseTime * 1.7f : pose.Dual == 1 ? ReleaseTime * 1.4f : ReleaseTime;
        /// <summary>
        /// Sledge is only set by the IK pass, which Play resets to false, so the first frames after
        /// Play time the lift as a plain one.
        /// </summary>
        private static float LiftOf(Pose pose) => (pose.Sledge ? 1.7f : 1f) * LiftTime;

        /// <summary>
        /// This is a smootherstep curve, 6x⁵ − 15x⁴ + 10x³, on a clamped input. It maps 0 to 0, 0.5
        /// to 0.5 and 1 to 1, with zero slope at both ends, so out-of-range inputs simply hold at 0
        /// or 1.
        /// </summary>
        private static float Ease(float x)
        {
            x = Mathf.Clamp01(x);
            return x * x * x * (x * (6f * x - 15f) + 10f);
        }

        /// <summary>
        /// These are the local player's own counters. Each Begin or BeginPalms writes the next
        /// value, so the first write is 1, and remote clients react to any change, not to a
        /// particular value.
        /// </summary>
        private static int _counter;
        private static int _palmsCounter;
        /// <summary>
        /// This is the time of the next remote poll in Update.
        /// </summary>
        private static float _nextLook;
        /// <summary>
        /// These hold the pending sound: when to play it and for whom. PlaySound clears the player,
        /// which is what marks the sound as done.
        /// </summary>
        private static float _soundAt;
        private static Player _soundPlayer;
        /// <summary>
        /// Holds one Pose per player, created on demand. Entries for destroyed players compare
        /// equal to null under Unity's equality and are pruned in Update.
        /// </summary>
        private static readonly Dictionary<Player, Pose> Poses = new();

        /// <summary>
        /// Looks up the player's Pose and, on first use, inserts a fresh one.
        /// </summary>
        private static Pose PoseOf(Player player) => Poses.TryGetValue(player, out Pose pose) ? pose : Poses[player] = new Pose();

        internal static void Begin(Player player, ItemDrop.ItemData weapon)
        {
            // The gesture runs only if the given item is the very one in the right hand. Otherwise
            // nothing happens: no counter, no animation and no sound.
            if (player == null || OilGlow.ItemIn(player, OilGlow.Slot.RightHand) != weapon)
            {
                return;
            }

            ZNetView view = player.GetComponent<ZNetView>();
            // Only the owner of the network view writes the counter, so only its change reaches
            // other clients.
            if (view != null && view.IsValid() && view.IsOwner())
            {
                // The pre-increment makes each gesture write a value different from the last one,
                // which is all the remote check needs.
                view.GetZDO().Set(Key, ++_counter);
            }

            // With animation turned off, the counter and the sound still go out.
            if (Plugin.ApplyAnimation.Value)
            {
                Play(PoseOf(player), false);
            }

            // The sound waits for the plain LiftTime, because the pose kind, and with it any
            // sledge lift, is not known yet.
            _soundAt = Time.time + LiftTime;
            _soundPlayer = player;
        }

        /// <summary>
        /// This is the palms variant of Begin. It has no weapon check and writes its own counter
        /// key.
        /// </summary>
        internal static void BeginPalms(Player player)
        {
            if (player == null)
            {
                return;
            }

            ZNetView view = player.GetComponent<ZNetView>();
            if (view != null && view.IsValid() && view.IsOwner())
            {
                view.GetZDO().Set(PalmsKey, ++_palmsCounter);
            }

            if (Plugin.ApplyAnimation.Value)
            {
                Play(PoseOf(player), true);
            }

            _soundAt = Time.time + LiftTime;
            _soundPlayer = player;
        }

        /// <summary>
        /// Resets the per-gesture plan so the IK and late-update passes recompute it on their next
        /// frames. The Seen counters are kept.
        /// </summary>
        private static void Play(Pose pose, bool palms)
        {
            pose.Start = Time.time;
            pose.Palms = palms;
            pose.Planned = false;
            // Clearing the remembered turns keeps a rotation set during an earlier gesture from
            // being taken as the game's pose.
            pose.Right = default;
            pose.Left = default;
            // A weapon slid by an earlier gesture goes back to its saved position before the new
            // one starts.
            RestGrip(pose);
            // -1 means undecided. The IK pass fills these in on the first frame that needs them,
            // and Sledge with Upright, so a palms or dual gesture never keeps a sledge's timing.
            pose.Dual = -1;
            pose.Upright = -1;
            pose.Sledge = false;
            pose.ShoulderPlanned = false;
            pose.LeftPlanned = false;
            pose.Squared = false;
        }

        private static void PlaySound()
        {
            Player player = _soundPlayer;
            // The slot is cleared before playing, so each scheduled sound plays at most once.
            _soundPlayer = null;
            if (player == null)
            {
                return;
            }

            // The sound plays one unit above the player's position, using the configured clip,
            // pitch and volume.
            Sound.PlayAt(Plugin.OilSound.Value, player.transform.position + Vector3.up,
                Plugin.OilSoundPitch.Value, Plugin.OilSoundVolume.Value);
        }

        /// <summary>
        /// Plays any due sound on every call, then polls remote players' ZDOs and prunes destroyed
        /// players at most once per 0.15 s.
        /// </summary>
        internal static void Update()
        {
            if (_soundPlayer != null && Time.time >= _soundAt)
            {
                PlaySound();
            }

            // Checked a few times a second, not per frame.
            if (Time.time < _nextLook)
            {
                return;
            }

            _nextLook = Time.time + 0.15f;
            Player local = Player.m_localPlayer;
            // With no local player, every pose is dropped.
            if (local == null)
            {
                Poses.Clear();
                return;
            }

            foreach (Player other in Player.GetAllPlayers())
            {
                // The local player is skipped because Begin and BeginPalms already started its
                // gesture directly.
                if (other == null || other == local)
                {
                    continue;
                }

                ZDO zdo = other.GetComponent<ZNetView>()?.GetZDO();
                if (zdo == null)
                {
                    continue;
                }

                // A Pose is created for every remote player that has a ZDO, even one that never
                // gestures.
                Pose pose = PoseOf(other);
                int value = zdo.GetInt(Key);
                // Seen starts at -1, so the first read only records the value and an earlier
                // gesture is not replayed. For example, Seen -1 and value 7 give no start and set
                // Seen to 7, and a later value of 8 starts the gesture.
                bool started = pose.Seen >= 0 && value != pose.Seen;
                // Seen is updated even when animation is off, so turning it on later does not
                // replay old gestures.
                pose.Seen = value;
                if (started && Plugin.ApplyAnimation.Value)
                {
                    Play(pose, false);
                }

                int palmsValue = zdo.GetInt(PalmsKey);
                bool palmsStarted = pose.SeenPalms >= 0 && palmsValue != pose.SeenPalms;
                pose.SeenPalms = palmsValue;
                if (palmsStarted && Plugin.ApplyAnimation.Value)
                {
                    // If both counters changed in the same poll, the palms gesture wins because it
                    // is played second.
                    Play(pose, true);
                }
            }

            // Destroyed keys are collected first, because removing entries while enumerating Keys
            // would throw.
            List<Player> gone = null;
            foreach (Player p in Poses.Keys)
            {
                if (p == null)
                {
                    (gone ??= new List<Player>()).Add(p);
                }
            }

            if (gone != null)
            {
                foreach (Player p in gone)
                {
                    Poses.Remove(p);
                }
            }
        }

        /// <summary>
        /// Puts any slid weapon back in place before forgetting every pose.
        /// </summary>
        internal static void Reset()
        {
            foreach (Pose pose in Poses.Values)
            {
                RestGrip(pose);
            }

            Poses.Clear();
        }

        /// <summary>
        /// Restores the local position SlideGrip saved. The Unity null check skips a model that has
        /// since been destroyed.
        /// </summary>
        private static void RestGrip(Pose pose)
        {
            if (pose.GripModel != null)
            {
                pose.GripModel.localPosition = pose.GripBase;
            }

            pose.GripModel = null;
        }

        /// <summary>
        /// Returns the gesture's blend weight: an eased rise over the lift, 1 through the sweep, an
        /// eased fall over the release, and 0 outside. At speed 1 for a plain weapon the total is
        /// 0.5 + 1 + 0.8 = 2.3 s. At 0.25 s the weight is Ease(0.5) = 0.5, and at 1.9 s it is 1 −
        /// Ease(0.4 / 0.8) = 0.5. A Start of -100 always yields 0.
        /// </summary>
        private static float Weight(Pose pose)
        {
            float seconds = Time.time - pose.Start;
            float lift = LiftOf(pose);
            float release = ReleaseOf(pose);
            float total = lift + SweepTime + release;
            if (seconds < 0f || seconds > total)
            {
                return 0f;
            }

            if (seconds < lift)
            {
                return Ease(seconds / lift);
            }

            if (seconds > total - release)
            {
                return 1f - Ease((seconds - (total - release)) / release);
            }

            return 1f;
        }

        /// <summary>
        /// These are handles to private fields of CharacterAnimEvent and VisEquipment. The
        /// FieldInfo handles are null-checked wherever they are used.
        /// </summary>
        private static readonly FieldInfo AnimatorField = AccessTools.Field(typeof(CharacterAnimEvent), "m_animator");
        private static readonly AccessTools.FieldRef<CharacterAnimEvent, Character> AnimCharacter = AccessTools.FieldRefAccess<CharacterAnimEvent, Character>("m_character");
        private static readonly FieldInfo AnimVisField = AccessTools.Field(typeof(CharacterAnimEvent), "m_visEquipment");
        private static readonly FieldInfo LookAtWeightField = AccessTools.Field(typeof(CharacterAnimEvent), "m_lookAtWeight");
        private static readonly FieldInfo BodyLookField = AccessTools.Field(typeof(CharacterAnimEvent), "m_bodyLookWeight");
        private static readonly FieldInfo HeadLookField = AccessTools.Field(typeof(CharacterAnimEvent), "m_headLookWeight");
        private static readonly FieldInfo EyeLookField = AccessTools.Field(typeof(CharacterAnimEvent), "m_eyeLookWeight");
        private static readonly FieldInfo LookClampField = AccessTools.Field(typeof(CharacterAnimEvent), "m_lookClamp");
        /// <summary>
        /// Reads the int the visual equipment keeps for its right-hand item, which ItemOf passes to
        /// ObjectDB.GetItemPrefab.
        /// </summary>
        private static readonly AccessTools.FieldRef<VisEquipment, int> VisRightItem = AccessTools.FieldRefAccess<VisEquipment, int>("m_rightItem");

        /// <summary>
        /// The elbow hints lag the hands: they stay at 0 until weight 0.2 and reach full at 0.8. A
        /// weight of 0.5 gives Ease(0.5) = 0.5.
        /// </summary>
        private static float HintWeight(float weight) => Ease((weight - 0.2f) / 0.6f);

        /// <summary>
        /// Only a sledge whose upright check has been made and came out negative gets a delayed
        /// reach that starts at weight 0.25. For example, weight 0.625 gives Ease(0.5) = 0.5. Every
        /// other pose uses the weight unchanged.
        /// </summary>
        private static float ReachWeight(Pose pose, float weight) =>
            pose.Upright == 0 && pose.Sledge ? Ease((weight - 0.25f) / 0.75f) : weight;

        private static void Goals(Animator animator, float right, float left)
        {
            animator.SetIKPositionWeight(AvatarIKGoal.RightHand, right);
            animator.SetIKRotationWeight(AvatarIKGoal.RightHand, 0f);
            animator.SetIKHintPositionWeight(AvatarIKHint.RightElbow, HintWeight(right));

            animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, left);
            animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 0f);
            animator.SetIKHintPositionWeight(AvatarIKHint.LeftElbow, HintWeight(left));
        }

        /// <summary>
        /// Rotation weights stay at 0, so IK moves only hand positions, and the late-update pass
        /// sets the hand rotations itself.
        /// </summary>
        private static void Goals(Animator animator, float weight)
        {
            animator.SetIKPositionWeight(AvatarIKGoal.RightHand, weight);
            animator.SetIKRotationWeight(AvatarIKGoal.RightHand, 0f);
            animator.SetIKHintPositionWeight(AvatarIKHint.RightElbow, HintWeight(weight));

            animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, weight);
            animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 0f);
            animator.SetIKHintPositionWeight(AvatarIKHint.LeftElbow, HintWeight(weight));
        }

        private static bool IsDual(VisEquipment vis, GameObject model, ItemDrop.ItemData held)
        {
            // A model without a SkinnedMeshRenderer counts as not dual, whatever its attack is
            // called.
            if (model == null || model.GetComponentInChildren<SkinnedMeshRenderer>() == null)
            {
                return false;
            }

            // A missing item or attack gives an empty name, which never matches.
            string attack = ItemOf(vis, held)?.m_shared?.m_attack?.m_attackAnimation ?? "";
            return attack.StartsWith("dual");
        }

        /// <summary>
        /// Only the Greatsword state counts as upright, and null does not, so "shouldered" later
        /// means greatsword only.
        /// </summary>
        private static bool IsUpright(ItemDrop.ItemData.AnimationState? state) =>
            state == ItemDrop.ItemData.AnimationState.Greatsword;

        private static ItemDrop.ItemData ItemOf(VisEquipment vis, ItemDrop.ItemData held)
        {
            // The item passed in wins. The ObjectDB lookup by the visual right-item value is used
            // only when no item was given.
            if (held != null || vis == null || ObjectDB.instance == null)
            {
                return held;
            }

            return ObjectDB.instance.GetItemPrefab(VisRightItem(vis))?.GetComponent<ItemDrop>()?.m_itemData;
        }

        // Direction from the little finger's root to the index finger's root, in the hand's own frame.
        internal static Vector3 ThumbSide(Animator animator, Transform hand, bool isRight)
        {
            Transform index = animator.GetBoneTransform(isRight ? HumanBodyBones.RightIndexProximal : HumanBodyBones.LeftIndexProximal);
            Transform little = animator.GetBoneTransform(isRight ? HumanBodyBones.RightLittleProximal : HumanBodyBones.LeftLittleProximal);
            if (index == null || little == null)
            {
                // When either finger bone is missing, the result falls back to the hand's local
                // up.
                return Vector3.up;
            }

            // The world-space finger offset is turned into the hand's local frame, giving a unit
            // vector.
            return Quaternion.Inverse(hand.rotation) * (index.position - little.position).normalized;
        }

        /// <summary>
        /// Remembers, per hand, the rotation the game gave the bone (Given) and the rotation this
        /// code then wrote (Set).
        /// </summary>
        private struct Turned
        {
            public Quaternion Given;
            public Quaternion Set;
            public bool Have;

            /// <summary>
            /// If the bone still holds the rotation written last time, within 0.05°, the animation
            /// has not rewritten it, so the remembered game rotation is returned instead of our
            /// own.
            /// </summary>
            public Quaternion Basis(Quaternion current) =>
                Have && Quaternion.Angle(current, Set) < 0.05f ? Given : current;

            public void Remember(Quaternion given, Quaternion set)
            {
                Given = given;
                Set = set;
                Have = true;
            }
        }

        /// <summary>
        /// This is the per-player gesture state. Rotations named Rest, Mid and Held are stored
        /// relative to Facing, the body's yaw, so a plan follows the body as it turns.
        /// </summary>
        private sealed class Pose
        {
            /// <summary>
            /// At -100, Weight returns 0 until Play sets a real start time, and the IK pass writes
            /// it back to cancel a gesture.
            /// </summary>
            public float Start = -100f;
            public bool HandsOn;
            public Vector3 LookAt;
            public Turned Right;
            public Vector3 Blade = Vector3.forward;
            public bool Planned;
            public Quaternion Rest;
            public Quaternion Mid;
            public Quaternion Held;
            public bool Palms;
            public Turned Left;
            public Quaternion RestLeft;
            public Quaternion HeldLeft;
            public bool ShoulderPlanned;
            public Quaternion ShoulderRest;
            public Quaternion ShoulderLifted;
            public Quaternion RightShoulderRest;
            public Quaternion RightShoulderLifted;
            public bool LeftPlanned;
            /// <summary>
            /// Holds the last counter values read from this player's ZDO. -1 means not read yet.
            /// </summary>
            public int Seen = -1;
            public int SeenPalms = -1;
            public bool Sledge;
            public float Choke;
            public bool Atgeir;
            public float SledgeAhead;
            public Quaternion Facing = Quaternion.identity;
            /// <summary>
            /// Dual and Upright use -1 for undecided, 0 for no and 1 for yes, and each is decided
            /// once per gesture.
            /// </summary>
            public int Dual = -1;

            /// <summary>
            /// Holds the weapon transform SlideGrip moved and its local position before the slide,
            /// which RestGrip puts back.
            /// </summary>
            public Transform GripModel;
            public Vector3 GripBase;
            public bool Greatsword;
            public int Upright = -1;
            public Vector3 TwoBlade;
            public Quaternion TwoTurn;
            public bool Squared;
            public Quaternion DualFacing;
            public float Twist;
        }

        // The harmony layer, nested so the one file reads top to bottom.
        [HarmonyPatch(typeof(CharacterAnimEvent), "OnAnimatorIK")]
        private static class CharacterAnimEvent_OnAnimatorIK
        {
            /// <summary>
            /// Gives the chest yaw, in degrees relative to the body's facing, that DualGoals treats
            /// as zero twist.
            /// </summary>
            private const float BlockChestYaw = 10f;

            /// <summary>
            /// These offsets are in the body's flat facing frame (x right, y up, z forward) and,
            /// like the hand targets below, measured from the chest.
            /// </summary>
            private static readonly Vector3 BlockRight = new(0.227f, 0.205f, 0.576f);
            private static readonly Vector3 BlockLeft = new(-0.185f, 0.214f, 0.58f);
            /// <summary>
            /// These are the dual-pose hand rotations relative to DualFacing, used by TurnDual. The
            /// literals are normalized so they form valid rotations.
            /// </summary>
            internal static readonly Quaternion BlockRightTurn = Quaternion.Normalize(new Quaternion(-0.766f, 0.234f, 0.338f, -0.492f));
            internal static readonly Quaternion BlockLeftTurn = Quaternion.Normalize(new Quaternion(0.670f, 0.250f, 0.305f, 0.627f));
            private static readonly Vector3 Lower = new(0f, -0.08f, -0.06f);
            private static readonly Vector3 LeftIn = new(0.14f, -0.02f, -0.06f);
            private static readonly Vector3 RightElbowOut = new(0.2f, -0.1f, -0.2f);
            private static readonly Vector3 LeftElbowOut = new(-0.25f, -0.15f, -0.15f);
            private static readonly Vector3 GreatswordRight = new(0.32f, 0.10f, 0.31f);
            private static readonly Vector3 GreatswordLeft = new(-0.12f, 0.48f, 0.47f);
            private static readonly Vector3 GreatswordBlockBlade = new(-0.52f, 0.82f, -0.22f);
            private static readonly Vector3 GreatswordBlade = new(-0.5f, 0.82f, 0.25f);
            private static readonly Vector3 HaftBlade = new(-0.52f, 0.82f, 0.02f);
            internal static readonly Vector3 SledgeUp = new Vector3(0.1f, 1f, -0.1f).normalized;
            private static readonly Vector3 SledgeHand = new(0.15f, -0.15f, 0.28f);
            private static readonly Vector3 SledgeFront = new Vector3(-0.15f, 0.8f, 0.55f).normalized;
            private static readonly Vector3 GreatswordLeftShoulder = new(-0.105f, 0.284f, 0.165f);
            private static readonly Vector3 GreatswordRightShoulder = new(0.235f, 0.226f, -0.106f);
            /// <summary>
            /// The block turn is paired with GreatswordBlockBlade: the IK pass rotates it by the
            /// swing from that blade direction to the chosen TwoBlade to get TwoTurn.
            /// </summary>
            private static readonly Quaternion GreatswordBlockTurn = Quaternion.Normalize(new Quaternion(-0.458f, 0.355f, 0.335f, -0.744f));

            /// <summary>
            /// Runs after the game's own IK for every character. It works only on players with a
            /// Pose and returns at once when no poses exist.
            /// </summary>
            private static void Postfix(CharacterAnimEvent __instance)
            {
                if (Poses.Count == 0)
                {
                    return;
                }

                Player holder = AnimCharacter(__instance) as Player;
                if (holder == null || !Poses.TryGetValue(holder, out Pose pose))
                {
                    return;
                }

                Animator animator = AnimatorField?.GetValue(__instance) as Animator;
                if (animator == null)
                {
                    return;
                }

                float weight = Weight(pose);
                GameObject model = OilGlow.RightHandModelOf(AnimVisField?.GetValue(__instance) as VisEquipment);
                OilGlow glow = model != null ? model.GetComponent<OilGlow>() : null;
                // Attacking, dying, swimming or being attached cancels a running gesture.
                bool engaged = holder.InAttack() || holder.IsDead() || holder.IsSwimming() || holder.IsAttached();
                // A weapon changed mid-lift ends the gesture.
                ItemDrop.ItemData current = OilGlow.ItemIn(holder, OilGlow.Slot.RightHand);
                // The palms gesture ends if the right hand holds anything that is not a fist,
                // while an empty hand is allowed. The weapon gesture ends if the right-hand model
                // has no OilGlow.
                bool gone = pose.Palms ? current != null && !OilHands.IsFist(current) : glow == null;
                if (weight > 0f && (gone || engaged))
                {
                    // Setting Start back to -100 makes the cancel stick, because Weight returns 0
                    // on every later frame too.
                    pose.Start = -100f;
                    weight = 0f;
                }

                if (weight <= 0f)
                {
                    RestGrip(pose);

                    // IK weights are zeroed only on the first frame after the hands were on, so
                    // the game's own IK is not overridden afterwards.
                    if (pose.HandsOn)
                    {
                        Goals(animator, 0f);
                    }

                    pose.HandsOn = false;
                    pose.Right = default;
                    pose.Left = default;
                    // Clearing the plan and the turn memory makes the next gesture measure the
                    // hands afresh.
                    pose.Planned = false;
                    return;
                }

                Transform chestBone = animator.GetBoneTransform(HumanBodyBones.Chest);
                // Without a chest bone, the chest is taken as 1.3 units above the player's root.
                Vector3 chest = chestBone != null ? chestBone.position : holder.transform.position + Vector3.up * 1.3f;
                // Only the yaw is kept, so the targets ignore any tilt of the body.
                Quaternion flat = Quaternion.Euler(0f, holder.transform.eulerAngles.y, 0f);
                // The facing is stored for the late-update pass, which works in the same frame.
                pose.Facing = flat;

                if (pose.Palms)
                {
                    // The hands sit 0.12 to each side of the chest, 0.2 below it and 0.33 ahead,
                    // with the elbows pushed out, down and back.
                    Vector3 chestHand = flat * new Vector3(0.12f, -0.20f, 0.33f);
                    Vector3 chestHandLeft = flat * new Vector3(-0.12f, -0.20f, 0.33f);
                    animator.SetIKPosition(AvatarIKGoal.RightHand, chest + chestHand);
                    animator.SetIKHintPosition(AvatarIKHint.RightElbow, chest + chestHand + flat * new Vector3(0.22f, -0.32f, -0.16f));
                    animator.SetIKPosition(AvatarIKGoal.LeftHand, chest + chestHandLeft);
                    animator.SetIKHintPosition(AvatarIKHint.LeftElbow, chest + chestHandLeft + flat * new Vector3(-0.22f, -0.32f, -0.16f));
                    Goals(animator, weight);

                    FadeGameLook(__instance, animator, weight);
                    // The head later looks at the midpoint between the two hand targets.
                    pose.LookAt = (chest + chestHand + chest + chestHandLeft) * 0.5f;
                    pose.HandsOn = true;
                    return;
                }

                if (pose.Dual < 0)
                {
                    VisEquipment vis = AnimVisField?.GetValue(__instance) as VisEquipment;
                    pose.Dual = IsDual(vis, model, current) ? 1 : 0;
                }

                if (pose.Dual == 1)
                {
                    DualGoals(animator, pose, chest, flat, weight);
                    FadeGameLook(__instance, animator, weight);
                    pose.HandsOn = true;
                    return;
                }

                // Past the cancel check, a weapon gesture always has a glow here, because a null
                // glow would have set the weight to 0 and returned.
                glow.Blade(out Vector3 front, out float length);

                // On the first weapon frame this classifies the weapon from its animation state
                // and caches every derived value for the rest of the gesture.
                if (pose.Upright < 0)
                {
                    VisEquipment vis = AnimVisField?.GetValue(__instance) as VisEquipment;
                    ItemDrop.ItemData.AnimationState? state = ItemOf(vis, current)?.m_shared?.m_animationState;
                    pose.Upright = IsUpright(state) ? 1 : 0;
                    pose.Sledge = state == ItemDrop.ItemData.AnimationState.TwoHandedClub;
                    bool hafted = state is ItemDrop.ItemData.AnimationState.TwoHandedAxe or
                        ItemDrop.ItemData.AnimationState.TwoHandedClub or ItemDrop.ItemData.AnimationState.Atgeir;
                    pose.Atgeir = state == ItemDrop.ItemData.AnimationState.Atgeir;
                    float ahead = glow.Ahead();
                    // Choke is how far the grip will slide. It is 0 for unhafted weapons, the
                    // glow's ahead value minus 0.95 for an atgeir, and minus 0.6 for other hafted
                    // weapons, clamped to 0–1. For example, an axe with ahead 1.1 gets a Choke of
                    // 0.5.
                    pose.Choke = !hafted ? 0f : pose.Atgeir ? Mathf.Clamp(ahead - 0.95f, 0f, 1f) :
                        Mathf.Clamp(ahead - 0.6f, 0f, 1f);
                    // What remains ahead after the slide: 1.1 − 0.5 = 0.6 in the axe example, or
                    // the whole ahead value when Choke is 0.
                    pose.SledgeAhead = ahead - pose.Choke;
                    pose.Greatsword = state == ItemDrop.ItemData.AnimationState.Greatsword;
                    pose.TwoBlade = (pose.Greatsword ? GreatswordBlade : HaftBlade).normalized;
                    pose.TwoTurn = Quaternion.FromToRotation(GreatswordBlockBlade, pose.TwoBlade) * GreatswordBlockTurn;
                }

                bool shouldered = pose.Upright == 1;
                float reach = ReachWeight(pose, weight);
                // This is the usable length of the weapon: what lies ahead of the slid grip when
                // choked, otherwise the blade length, clamped to 0.35–2. A 0.9 blade lets the left
                // hand travel min(0.675, 0.66) = 0.66 along it.
                float bulk = Mathf.Clamp(pose.Choke > 0f ? glow.Ahead() - pose.Choke : length, 0.35f, 2f);
                // The right hand holds still at a fixed point by the chest, chosen by the weapon
                // kind.
                Vector3 hand = chest + flat * (shouldered ? GreatswordRight :
                    pose.Sledge ? SledgeHand : new Vector3(0.22f, -0.12f, 0.30f));

                Vector3 heldBlade;
                if (!shouldered)
                {
                    heldBlade = pose.Atgeir ? new Vector3(-0.5f, 0.3f, 0.8f).normalized :
                        pose.Sledge ? SledgeFront : new Vector3(-0.9f, 0.4f, 0.2f).normalized;
                }
                else
                {
                    heldBlade = pose.TwoBlade;
                }

                Vector3 direction = flat * heldBlade;
                // The world blade direction is kept for TurnRight and TurnLeftOnHaft in the
                // late-update pass.
                pose.Blade = direction;
                // The left hand reaches along the weapon in time with the sweep.
                float eased = Ease((Time.time - pose.Start - LiftOf(pose)) / SweepTime);
                Vector3 to;
                if (shouldered)
                {
                    Vector3 leftUp = flat * new Vector3(-0.06f, 0f, 0.06f);
                    Vector3 toLeft = pose.Greatsword ? chest + flat * GreatswordLeft : hand + direction * 0.5f + leftUp;
                    // For a shouldered weapon, the left hand starts 0.18 along the blade from the
                    // right hand and slides to its end target over the sweep.
                    to = Vector3.Lerp(hand + direction * 0.18f + leftUp, toLeft, eased);
                }
                else
                {
                    // Otherwise the left hand starts just past the right hand, 0.32 along for an
                    // atgeir and 0.14 for the rest, and slides up to 0.66 along the blade.
                    Vector3 held = hand + direction * (pose.Atgeir ? 0.32f : 0.14f);
                    Vector3 toward = hand + direction * Mathf.Min(bulk * 0.75f, 0.66f);
                    to = Vector3.Lerp(held, toward, eased) + flat * new Vector3(0f, -0.07f, -0.08f);
                    if (pose.Sledge)
                    {
                        Vector3 ahead = hand + direction * (pose.SledgeAhead - 0.1f);
                        // A sledge overrides this: the left hand stays at SledgeAhead − 0.1 along
                        // the haft and bobs up and down by 0.04 in one full sine cycle over the
                        // sweep.
                        to = ahead + flat * new Vector3(-0.13f, Mathf.Sin(eased * Mathf.PI * 2f) * 0.04f, -0.02f);
                    }
                }

                animator.SetIKPosition(AvatarIKGoal.RightHand, hand);
                animator.SetIKHintPosition(AvatarIKHint.RightElbow, hand + flat *
                    (shouldered ? new Vector3(0.2f, -0.12f, -0.2f) : pose.Sledge ? new Vector3(0.25f, -0.12f, -0.12f) :
                        new Vector3(0.32f, -0.26f, -0.12f)));

                animator.SetIKPosition(AvatarIKGoal.LeftHand, to);
                animator.SetIKHintPosition(AvatarIKHint.LeftElbow, to + flat *
                    (shouldered ? new Vector3(-0.25f, -0.2f, -0.05f) : pose.Sledge ? new Vector3(-0.28f, -0.22f, -0.08f) :
                        new Vector3(-0.14f, -0.32f, -0.2f)));

                if (shouldered)
                {
                    // Only shouldered weapons raise the collarbones.
                    LiftShoulders(animator, pose, chest, flat, reach);
                }

                // The hands blend in with the reach weight, while the game's look-at fades with
                // the plain weight.
                Goals(animator, reach);

                FadeGameLook(__instance, animator, weight);
                // The head later looks toward the left hand's target.
                pose.LookAt = to;
                pose.HandsOn = true;
            }

            /// <summary>
            /// On the first shouldered frame this plans collar rotations that swing each upper arm
            /// toward a point near the chest, then blends to them by the weight each frame. Nothing
            /// happens if any of the six bones or either collar's parent is missing.
            /// </summary>
            private static void LiftShoulders(Animator animator, Pose pose, Vector3 anchor, Quaternion frame, float weight)
            {
                Transform lCollar = animator.GetBoneTransform(HumanBodyBones.LeftShoulder);
                Transform lArm = animator.GetBoneTransform(HumanBodyBones.LeftUpperArm);
                Transform rCollar = animator.GetBoneTransform(HumanBodyBones.RightShoulder);
                Transform rArm = animator.GetBoneTransform(HumanBodyBones.RightUpperArm);
                if (lCollar == null || lArm == null || lCollar.parent == null ||
                    rCollar == null || rArm == null || rCollar.parent == null)
                {
                    return;
                }

                if (!pose.ShoulderPlanned)
                {
                    Lifted(lCollar, lArm, anchor + frame * GreatswordLeftShoulder, out pose.ShoulderRest, out pose.ShoulderLifted);
                    Lifted(rCollar, rArm, anchor + frame * GreatswordRightShoulder, out pose.RightShoulderRest, out pose.RightShoulderLifted);
                    pose.ShoulderPlanned = true;
                }

                animator.SetBoneLocalRotation(HumanBodyBones.LeftShoulder, Quaternion.Slerp(pose.ShoulderRest, pose.ShoulderLifted, weight));
                animator.SetBoneLocalRotation(HumanBodyBones.RightShoulder, Quaternion.Slerp(pose.RightShoulderRest, pose.RightShoulderLifted, weight));
            }

            /// <summary>
            /// Finds the world rotation that swings the collar-to-upper-arm direction onto the
            /// collar-to-target direction. Since world = parent × local, applying that rotation in
            /// world space gives a new local rotation of parent⁻¹ × swing × parent × local.
            /// </summary>
            private static void Lifted(Transform collar, Transform upper, Vector3 to, out Quaternion rest, out Quaternion lifted)
            {
                Quaternion onBone = Quaternion.FromToRotation(upper.position - collar.position, to - collar.position);
                Quaternion parent = collar.parent.rotation;
                rest = collar.localRotation;
                lifted = Quaternion.Inverse(parent) * onBone * parent * collar.localRotation;
            }

            /// <summary>
            /// On its first frame, measures how far the chest is yawed from the body's facing,
            /// beyond the 10° baseline, clamped to ±60°, and turns the frame by that twist so the
            /// targets follow the chest. A chest yaw of 40° gives a twist of 30°. TurnDual later
            /// turns the body back by the same twist.
            /// </summary>
            private static void DualGoals(Animator animator, Pose pose, Vector3 anchor, Quaternion frame, float weight)
            {
                if (!pose.Squared)
                {
                    Transform chestBone = animator.GetBoneTransform(HumanBodyBones.Chest);
                    float skew = chestBone != null ? Mathf.DeltaAngle(BlockChestYaw, (Quaternion.Inverse(frame) * chestBone.rotation).eulerAngles.y) : 0f;
                    pose.Twist = Mathf.Clamp(skew, -60f, 60f);
                    pose.DualFacing = frame * Quaternion.Euler(0f, pose.Twist, 0f);
                    pose.Squared = true;
                }
                frame = pose.DualFacing;

                float eased = Ease((Time.time - pose.Start - LiftOf(pose)) / SweepTime);
                Vector3 home = anchor + frame * (BlockRight + Lower);
                // The left hand starts offset by LeftIn and loses that offset over the sweep,
                // ending at BlockLeft + Lower while the right hand stays put.
                Vector3 to = anchor + frame * (BlockLeft + Lower + LeftIn * (1f - eased));
                animator.SetIKPosition(AvatarIKGoal.RightHand, home);
                animator.SetIKHintPosition(AvatarIKHint.RightElbow, home + frame * RightElbowOut);
                animator.SetIKPosition(AvatarIKGoal.LeftHand, to);
                animator.SetIKHintPosition(AvatarIKHint.LeftElbow, to + frame * LeftElbowOut);
                Goals(animator, weight);

                // The head looks at the midpoint between the hands, raised by 0.12.
                pose.LookAt = (home + to) * 0.5f + frame * new Vector3(0f, 0.12f, 0f);
            }

            /// <summary>
            /// Blends the game's overall and body look-at weights toward 0 as the gesture weight
            /// rises, so at full weight TurnHead alone aims the head. The head, eye and clamp
            /// values pass through unchanged, and nothing is set if any field handle is missing.
            /// </summary>
            private static void FadeGameLook(
                CharacterAnimEvent e, Animator animator, float weight)
            {
                if (LookAtWeightField == null || BodyLookField == null ||
                    HeadLookField == null || EyeLookField == null || LookClampField == null)
                {
                    return;
                }

                animator.SetLookAtWeight(
                    Mathf.Lerp((float)LookAtWeightField.GetValue(e), 0f, weight),
                    Mathf.Lerp((float)BodyLookField.GetValue(e), 0f, weight),
                    (float)HeadLookField.GetValue(e), (float)EyeLookField.GetValue(e),
                    (float)LookClampField.GetValue(e));
            }
        }

        [HarmonyPatch(typeof(CharacterAnimEvent), "CustomLateUpdate")]
        private static class CharacterAnimEvent_CustomLateUpdate
        {
            /// <summary>
            /// Runs after the game's late update and rotates bones directly, and only for a pose
            /// whose IK pass has placed the hands this gesture.
            /// </summary>
            private static void Postfix(CharacterAnimEvent __instance)
            {
                if (Poses.Count == 0)
                {
                    return;
                }

                Player holder = AnimCharacter(__instance) as Player;
                if (holder == null || !Poses.TryGetValue(holder, out Pose pose) || !pose.HandsOn)
                {
                    return;
                }

                float weight = Weight(pose);
                if (weight <= 0f)
                {
                    return;
                }

                Animator animator = AnimatorField?.GetValue(__instance) as Animator;
                if (animator == null)
                {
                    return;
                }

                if (pose.Palms)
                {
                    if (TurnPalms(animator, pose, weight))
                    {
                        TurnHead(animator, pose, weight);
                    }

                    return;
                }

                if (pose.Dual == 1)
                {
                    if (TurnDual(animator, pose, weight))
                    {
                        TurnHead(animator, pose, weight);
                    }

                    return;
                }

                GameObject model = OilGlow.RightHandModelOf(AnimVisField?.GetValue(__instance) as VisEquipment);
                OilGlow glow = model != null ? model.GetComponent<OilGlow>() : null;
                // Only choked hafted weapons slide along their shaft.
                if (pose.Choke > 0f && glow != null)
                {
                    SlideGrip(model.transform, glow, pose, ReachWeight(pose, weight));
                }

                Transform hand = animator.GetBoneTransform(HumanBodyBones.RightHand);
                // The head turns only on frames where the hand was actually turned.
                if (hand != null && glow != null &&
                    TurnRight(animator, hand, model.transform, glow, pose, weight))
                {
                    TurnHead(animator, pose, weight);
                }
            }

            // Slides the weapon back along its shaft so the hand holds it nearer the head.
            private static void SlideGrip(Transform model, OilGlow glow, Pose pose, float amount)
            {
                // When the model changes, the old one is restored first and the new one's position
                // is saved, so only one model is ever displaced per pose.
                if (pose.GripModel != model)
                {
                    OilAnimation.RestGrip(pose);
                    pose.GripModel = model;
                    pose.GripBase = model.localPosition;
                }

                glow.Shaft(out Vector3 shaft, out float ahead);
                // The slide is Choke times the amount, backwards along the shaft in world space.
                // It is then converted into the parent's space and applied from GripBase, so it
                // never accumulates across frames.
                Vector3 down = -model.TransformDirection(shaft) * (pose.Choke * amount);
                model.localPosition = pose.GripBase + (model.parent != null ? model.parent.InverseTransformVector(down) : down);
            }

            /// <summary>
            /// Turns the head from the body's forward toward LookAt by up to 85% of the gesture
            /// weight, split half to the neck and half to the head when a neck bone exists. At
            /// weight 1 each gets 0.425 of the glance. It does nothing when LookAt is almost at the
            /// head.
            /// </summary>
            private static void TurnHead(Animator animator, Pose pose, float weight)
            {
                Transform head = animator.GetBoneTransform(HumanBodyBones.Head);
                if (head == null)
                {
                    return;
                }

                Transform neck = animator.GetBoneTransform(HumanBodyBones.Neck);
                Vector3 forward = pose.Facing * Vector3.forward;
                Vector3 toward = pose.LookAt - head.position;
                if (toward.sqrMagnitude < 0.0001f)
                {
                    return;
                }

                Quaternion glance = Quaternion.FromToRotation(forward, toward.normalized);
                float turn = weight * 0.85f;
                if (neck != null)
                {
                    neck.rotation = Quaternion.Slerp(Quaternion.identity, glance, turn * 0.5f) * neck.rotation;
                    head.rotation = Quaternion.Slerp(Quaternion.identity, glance, turn * 0.5f) * head.rotation;
                }
                else
                {
                    head.rotation = Quaternion.Slerp(Quaternion.identity, glance, turn) * head.rotation;
                }
            }

            // Both palms turned up in front of the chest.
            private static bool TurnPalms(Animator animator, Pose pose, float weight)
            {
                Transform right = animator.GetBoneTransform(HumanBodyBones.RightHand);
                Transform left = animator.GetBoneTransform(HumanBodyBones.LeftHand);
                if (right == null || left == null)
                {
                    return false;
                }

                // If the right hand still holds the rotation written last time, the animation has
                // not rewritten it this frame. With a plan in place, turning again would add the
                // turn twice, so the method returns false.
                bool fresh = !pose.Right.Have || Quaternion.Angle(right.rotation, pose.Right.Set) >= 0.05f;
                if (!fresh && pose.Planned)
                {
                    return false;
                }

                Quaternion rightBasis = pose.Right.Basis(right.rotation);
                Quaternion leftBasis = pose.Left.Basis(left.rotation);
                // The plan is made once per gesture from the game's pose, stored in the body
                // frame. If a finger bone is missing, the method returns true without turning, and
                // the head still turns.
                if (!pose.Planned)
                {
                    Quaternion toBody = Quaternion.Inverse(pose.Facing);
                    if (!PalmUp(animator, right, rightBasis, true, pose.Facing, out Quaternion rightHeld) ||
                        !PalmUp(animator, left, leftBasis, false, pose.Facing, out Quaternion leftHeld))
                    {
                        return true;
                    }

                    pose.Rest = toBody * rightBasis;
                    pose.Held = toBody * rightHeld;
                    pose.RestLeft = toBody * leftBasis;
                    pose.HeldLeft = toBody * leftHeld;
                    pose.Planned = true;
                }

                Quaternion inverse = Quaternion.Inverse(pose.Facing);
                // The hand blends from its rest rotation to the held one by weight. With until
                // 0.06, the rest switches to the game's live pose only once the weight falls below
                // 0.06 in the release.
                right.rotation = pose.Facing * Quaternion.Slerp(Rest(pose, pose.Rest, inverse * rightBasis, weight, 0.06f), pose.Held, weight);
                left.rotation = pose.Facing * Quaternion.Slerp(Rest(pose, pose.RestLeft, inverse * leftBasis, weight, 0.06f), pose.HeldLeft, weight);
                pose.Right.Remember(rightBasis, right.rotation);
                pose.Left.Remember(leftBasis, left.rotation);
                return true;
            }

            /// <summary>
            /// Measures the fingers, as the direction to the middle knuckle, and the palm normal,
            /// as the cross product with the index-to-little line mirrored for the left hand, in
            /// the hand's frame. It then builds the world rotation that carries them onto the
            /// targets: fingers ahead, slightly outward and up, and the palm up and tilted back.
            /// </summary>
            private static bool PalmUp(Animator animator, Transform hand, Quaternion handRotation, bool isRight, Quaternion facing, out Quaternion held)
            {
                held = handRotation;
                Transform middle = animator.GetBoneTransform(isRight ? HumanBodyBones.RightMiddleProximal : HumanBodyBones.LeftMiddleProximal);
                Transform index = animator.GetBoneTransform(isRight ? HumanBodyBones.RightIndexProximal : HumanBodyBones.LeftIndexProximal);
                Transform little = animator.GetBoneTransform(isRight ? HumanBodyBones.RightLittleProximal : HumanBodyBones.LeftLittleProximal);
                if (middle == null || index == null || little == null)
                {
                    return false;
                }

                Quaternion toHand = Quaternion.Inverse(hand.rotation);
                Vector3 fingers = (toHand * (middle.position - hand.position)).normalized;
                Vector3 across = (toHand * (index.position - little.position)).normalized;
                Vector3 palm = Vector3.Cross(fingers, across) * (isRight ? 1f : -1f);
                // A zero finger vector or a palm parallel to it cannot define a rotation, so the
                // measured hand is rejected.
                if (fingers.sqrMagnitude < 0.5f || palm.sqrMagnitude < 0.0001f)
                {
                    return false;
                }

                Vector3 fingersTo = facing * new Vector3(isRight ? 0.25f : -0.25f, 0.2f, 1f).normalized;
                Vector3 palmTo = facing * new Vector3(0f, 1f, -0.45f).normalized;
                held = Quaternion.LookRotation(fingersTo, palmTo) * Quaternion.Inverse(Quaternion.LookRotation(fingers, palm.normalized));
                return true;
            }

            // The hand rotation that points the fingers along one direction and the palm along another.
            private static bool Facing(Animator animator, Transform hand, bool isRight, Vector3 fingersTo, Vector3 palmTo, out Quaternion held)
            {
                held = hand.rotation;
                Transform middle = animator.GetBoneTransform(isRight ? HumanBodyBones.RightMiddleProximal : HumanBodyBones.LeftMiddleProximal);
                Transform index = animator.GetBoneTransform(isRight ? HumanBodyBones.RightIndexProximal : HumanBodyBones.LeftIndexProximal);
                Transform little = animator.GetBoneTransform(isRight ? HumanBodyBones.RightLittleProximal : HumanBodyBones.LeftLittleProximal);
                if (middle == null || index == null || little == null)
                {
                    return false;
                }

                Quaternion toHand = Quaternion.Inverse(hand.rotation);
                Vector3 fingers = (toHand * (middle.position - hand.position)).normalized;
                Vector3 across = (toHand * (index.position - little.position)).normalized;
                Vector3 palm = Vector3.Cross(fingers, across) * (isRight ? 1f : -1f);
                if (fingers.sqrMagnitude < 0.5f || palm.sqrMagnitude < 0.0001f)
                {
                    return false;
                }

                held = Quaternion.LookRotation(fingersTo, palmTo) * Quaternion.Inverse(Quaternion.LookRotation(fingers, palm.normalized));
                return true;
            }

            /// <summary>
            /// For a sledge, turns the left palm to face the body's right with the fingers up and
            /// forward. The hand reaches the target by turn, and its rest blends back by weight.
            /// The rest is captured once per gesture.
            /// </summary>
            private static void TurnLeftPalmIn(Animator animator, Pose pose, float turn, float weight, Quaternion toBody)
            {
                Transform left = animator.GetBoneTransform(HumanBodyBones.LeftHand);
                if (left == null)
                {
                    return;
                }

                Quaternion basis = pose.Left.Basis(left.rotation);
                if (!pose.LeftPlanned)
                {
                    pose.RestLeft = toBody * basis;
                    pose.LeftPlanned = true;
                }

                if (!Facing(animator, left, false, pose.Facing * new Vector3(0f, 1f, 0.4f).normalized,
                    pose.Facing * Vector3.right, out Quaternion held))
                {
                    return;
                }

                Quaternion rest = Rest(pose, pose.RestLeft, toBody * basis, weight, 0.06f);
                left.rotation = pose.Facing * Quaternion.Slerp(rest, toBody * held, turn);
                pose.Left.Remember(basis, left.rotation);
            }

            private static void TurnLeftOnHaft(Animator animator, Transform rightHand, Pose pose, float turn, float weight, Quaternion toBody)
            {
                Transform left = animator.GetBoneTransform(HumanBodyBones.LeftHand);
                if (left == null)
                {
                    return;
                }

                Quaternion basis = pose.Left.Basis(left.rotation);
                if (!pose.LeftPlanned)
                {
                    pose.RestLeft = toBody * basis;
                    pose.LeftPlanned = true;
                }

                Vector3 blade = pose.Blade;
                // Finds the point on the line through the right hand along the blade that lies
                // nearest the left hand. The palm is aimed at that point so it closes on the haft.
                Vector3 onHaft = rightHand.position + blade * Vector3.Dot(left.position - rightHand.position, blade);
                Vector3 palmTo = onHaft - left.position;
                // When the left hand is already on that line, the palm falls back to the body's
                // right.
                palmTo = palmTo.sqrMagnitude < 0.0001f ? pose.Facing * Vector3.right : palmTo.normalized;
                // The fingers run along the blade, flattened to lie across the palm. If the blade
                // is parallel to the palm direction, the hand is left as it is.
                Vector3 fingersTo = Vector3.ProjectOnPlane(blade, palmTo);
                if (fingersTo.sqrMagnitude < 0.0001f || !Facing(animator, left, false, fingersTo.normalized, palmTo, out Quaternion held))
                {
                    return;
                }

                Quaternion rest = Rest(pose, pose.RestLeft, toBody * basis, weight, 0.06f);
                left.rotation = pose.Facing * Quaternion.Slerp(rest, toBody * held, turn);
                pose.Left.Remember(basis, left.rotation);
            }

            /// <summary>
            /// Captures both hands' rest rotations relative to DualFacing once, then turns the
            /// upper body back by the twist and sets both hands to the block rotations.
            /// </summary>
            private static bool TurnDual(Animator animator, Pose pose, float weight)
            {
                Transform right = animator.GetBoneTransform(HumanBodyBones.RightHand);
                Transform left = animator.GetBoneTransform(HumanBodyBones.LeftHand);
                if (right == null || left == null)
                {
                    return false;
                }

                bool fresh = !pose.Right.Have || Quaternion.Angle(right.rotation, pose.Right.Set) >= 0.05f;
                if (!fresh && pose.Planned)
                {
                    return false;
                }

                Quaternion rightBasis = pose.Right.Basis(right.rotation);
                Quaternion leftBasis = pose.Left.Basis(left.rotation);
                if (!pose.Planned)
                {
                    Quaternion toBody = Quaternion.Inverse(pose.DualFacing);
                    pose.Rest = toBody * rightBasis;
                    pose.RestLeft = toBody * leftBasis;
                    pose.Planned = true;
                }

                // The body is turned back by the twist, half at the spine and half at the chest.
                Quaternion untwist = Quaternion.AngleAxis(-pose.Twist * weight, Vector3.up);
                // The spine and chest each take half of the twist times the weight. A 30° twist at
                // weight 1 turns each back by 15°, 30° in total, and the hands are set with the
                // full untwist to match.
                Quaternion halfUntwist = Quaternion.AngleAxis(-pose.Twist * weight * 0.5f, Vector3.up);
                Transform spine = animator.GetBoneTransform(HumanBodyBones.Spine);
                Transform chest = animator.GetBoneTransform(HumanBodyBones.Chest);
                if (spine != null && chest != null)
                {
                    spine.rotation = halfUntwist * spine.rotation;
                    chest.rotation = halfUntwist * chest.rotation;
                }
                else
                {
                    // Without both bones the body is not untwisted, so the hands are not turned
                    // back either.
                    untwist = Quaternion.identity;
                }

                Quaternion inverse = Quaternion.Inverse(pose.DualFacing);
                Quaternion rightRest = Rest(pose, pose.Rest, inverse * rightBasis, weight, 1f);
                Quaternion leftRest = Rest(pose, pose.RestLeft, inverse * leftBasis, weight, 1f);
                right.rotation = untwist * pose.DualFacing * Quaternion.Slerp(rightRest, CharacterAnimEvent_OnAnimatorIK.BlockRightTurn, weight);
                left.rotation = untwist * pose.DualFacing * Quaternion.Slerp(leftRest, CharacterAnimEvent_OnAnimatorIK.BlockLeftTurn, weight);
                // LookAt is recomputed from the hands' actual positions after turning, replacing
                // the IK pass's estimate.
                pose.LookAt = (right.position + left.position) * 0.5f + Vector3.up * 0.12f;
                pose.Right.Remember(rightBasis, right.rotation);
                pose.Left.Remember(leftBasis, left.rotation);
                return true;
            }

            // The rest pose the hand returns to: the one it had at the start, and on the way
            // back the one the game gives it now.
            private static Quaternion Rest(Pose pose, Quaternion atStart, Quaternion now, float weight, float until = 1f)
            {
                // Until the sweep is over, the rest stays at the start pose.
                if (!(Time.time - pose.Start > LiftOf(pose) + SweepTime))
                {
                    return atStart;
                }

                // After the sweep the blend is Ease(1 − weight / until). With until 1, weight 0.5
                // gives a halfway blend. With until 0.06, any weight above 0.06 clamps to the
                // start pose, and 0.03 gives halfway.
                return Quaternion.Slerp(atStart, now, Ease(1f - weight / until));
            }

            private static bool TurnRight(Animator animator, Transform hand, Transform model, OilGlow glow, Pose pose, float weight)
            {
                Quaternion current = hand.rotation;
                Quaternion basis = pose.Right.Basis(current);
                Quaternion toBody = Quaternion.Inverse(pose.Facing);
                // The same guard as in TurnPalms: if the hand is untouched since our last write
                // and a plan exists, it is skipped.
                bool fresh = !pose.Right.Have || Quaternion.Angle(current, pose.Right.Set) >= 0.05f;
                if (!fresh && pose.Planned)
                {
                    return false;
                }

                if (!pose.Planned)
                {
                    Vector3 axis;
                    float length;
                    if (pose.Choke > 0f)
                    {
                        glow.Shaft(out axis, out length);
                    }
                    else
                    {
                        glow.Blade(out axis, out length);
                    }

                    // Gives the weapon's axis (the shaft when choked, otherwise the blade) in the
                    // body frame, as it points with the hand at the game's rotation, undoing any
                    // rotation still left from our last write.
                    Vector3 pointing = toBody * (basis * Quaternion.Inverse(current) * model.TransformDirection(axis));
                    Vector3 up = new Vector3(0f, 0.45f, 1f).normalized;
                    pose.Rest = toBody * basis;
                    // A shouldered weapon goes straight to TwoTurn, with Mid halfway unless it is
                    // a sledge. A choked non-sledge swings the axis onto the chosen blade
                    // direction.
                    if (pose.Upright == 1)
                    {
                        pose.Held = pose.TwoTurn;
                        pose.Mid = pose.Sledge
                            ? Quaternion.FromToRotation(pointing, CharacterAnimEvent_OnAnimatorIK.SledgeUp) * pose.Rest
                            : Quaternion.Slerp(pose.Rest, pose.Held, 0.5f);
                    }
                    else if (pose.Choke > 0f && !pose.Sledge)
                    {
                        pose.Held = Quaternion.FromToRotation(pointing, toBody * pose.Blade) * pose.Rest;
                        pose.Mid = Quaternion.Slerp(pose.Rest, pose.Held, 0.5f);
                    }
                    else
                    {
                        if (pose.Sledge)
                        {
                            up = CharacterAnimEvent_OnAnimatorIK.SledgeUp;
                        }

                        // Otherwise the axis first points ahead and raised, along (0, 0.45, 1), or
                        // SledgeUp for a sledge, and the held pose then swings it onto the blade
                        // direction.
                        pose.Mid = Quaternion.FromToRotation(pointing, up) * pose.Rest;
                        pose.Held = Quaternion.FromToRotation(up, toBody * pose.Blade) * pose.Mid;
                    }

                    pose.Planned = true;
                }

                // First raised to the middle pose, then turned on to the held one.
                Quaternion turned = weight < 0.5f
                    ? Quaternion.Slerp(Rest(pose, pose.Rest, toBody * basis, weight, 0.06f), pose.Mid, weight * 2f)
                    : Quaternion.Slerp(pose.Mid, pose.Held, (weight - 0.5f) * 2f);
                hand.rotation = pose.Facing * turned;
                pose.Right.Remember(basis, hand.rotation);

                // The left hand is turned onto the haft for shouldered weapons and for choked
                // weapons other than atgeirs and sledges, palm-in for a sledge, and left to the
                // animation otherwise.
                if (pose.Upright == 1 || (pose.Choke > 0f && !pose.Atgeir && !pose.Sledge))
                {
                    TurnLeftOnHaft(animator, hand, pose, ReachWeight(pose, weight), weight, toBody);
                }
                else if (pose.Sledge)
                {
                    TurnLeftPalmIn(animator, pose, ReachWeight(pose, weight), weight, toBody);
                }

                return true;
            }
        }
    }
}
