// Stand-in for part of the Unity engine: Animator (humanoid bone transforms, IK goals and hints,
// look-at). Not the engine rebuilt: only the members the plug-in and the game
// stand-in call. Nothing is animated and no IK is solved: the goals are kept for whoever reads
// them. SetBoneTransform is stand-in only: how the game stand-in wires a skeleton.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HumanBodyBones
    {
        Hips,
        Spine,
        Chest,
        Neck,
        Head,
        LeftShoulder,
        RightShoulder,
        LeftUpperArm,
        RightUpperArm,
        LeftLowerArm,
        RightLowerArm,
        LeftHand,
        RightHand,
        LeftIndexProximal,
        LeftMiddleProximal,
        LeftLittleProximal,
        RightIndexProximal,
        RightMiddleProximal,
        RightLittleProximal,
        LastBone
    }

    public enum AvatarIKGoal
    {
        LeftHand,
        RightHand
    }

    public enum AvatarIKHint
    {
        LeftElbow,
        RightElbow
    }

    public class Animator : Behaviour
    {
        /// <summary>Every live Animator: the frame loop's IK pass walks these.</summary>
        internal static readonly List<Animator> s_All = new List<Animator>();

        /// <summary>Indexed by HumanBodyBones; remapped to the clone's own bones by Instantiate.</summary>
        [SerializeField] private Transform[] m_Bones = new Transform[(int)HumanBodyBones.LastBone];

        private readonly Vector3[] m_GoalPosition = new Vector3[2];
        private readonly float[] m_GoalPositionWeight = new float[2];
        private readonly float[] m_GoalRotationWeight = new float[2];
        private readonly Vector3[] m_HintPosition = new Vector3[2];
        private readonly float[] m_HintWeight = new float[2];
        private readonly float[] m_LookAtWeights = { 0f, 0f, 1f, 0f, 0.5f };

        internal override void OnAttached() => s_All.Add(this);
        internal override void Dying() => s_All.Remove(this);

        // ---- Bones ----

        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            if (humanBoneId < 0 || humanBoneId >= HumanBodyBones.LastBone)
            {
                throw new IndexOutOfRangeException("Invalid human bone " + humanBoneId);
            }
            Transform bone = m_Bones.Length > (int)humanBoneId ? m_Bones[(int)humanBoneId] : null;
            return bone != null ? bone : null;
        }

        /// <summary>Stand-in only: wires a humanoid bone to a transform (null to unwire it).</summary>
        public void SetBoneTransform(HumanBodyBones humanBoneId, Transform bone)
        {
            if (humanBoneId < 0 || humanBoneId >= HumanBodyBones.LastBone)
            {
                throw new IndexOutOfRangeException("Invalid human bone " + humanBoneId);
            }
            if (m_Bones.Length < (int)HumanBodyBones.LastBone)
            {
                Array.Resize(ref m_Bones, (int)HumanBodyBones.LastBone);
            }
            m_Bones[(int)humanBoneId] = bone;
        }

        /// <summary>Sets the bone's local rotation now (there is no animation pass to apply it later).</summary>
        public void SetBoneLocalRotation(HumanBodyBones humanBoneId, Quaternion rotation)
        {
            Transform bone = GetBoneTransform(humanBoneId);
            if (bone != null)
            {
                bone.localRotation = rotation;
            }
        }

        // ---- IK goals and hints ----

        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) => m_GoalPosition[(int)goal] = goalPosition;
        public Vector3 GetIKPosition(AvatarIKGoal goal) => m_GoalPosition[(int)goal];
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) => m_GoalPositionWeight[(int)goal] = Mathf.Clamp01(value);
        public float GetIKPositionWeight(AvatarIKGoal goal) => m_GoalPositionWeight[(int)goal];
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) => m_GoalRotationWeight[(int)goal] = Mathf.Clamp01(value);
        public void SetIKHintPosition(AvatarIKHint hint, Vector3 hintPosition) => m_HintPosition[(int)hint] = hintPosition;
        public void SetIKHintPositionWeight(AvatarIKHint hint, float value) => m_HintWeight[(int)hint] = Mathf.Clamp01(value);

        // ---- Look-at ----

        public void SetLookAtWeight(float weight, float bodyWeight, float headWeight, float eyesWeight, float clampWeight)
        {
            m_LookAtWeights[0] = Mathf.Clamp01(weight);
            m_LookAtWeights[1] = Mathf.Clamp01(bodyWeight);
            m_LookAtWeights[2] = Mathf.Clamp01(headWeight);
            m_LookAtWeights[3] = Mathf.Clamp01(eyesWeight);
            m_LookAtWeights[4] = Mathf.Clamp01(clampWeight);
        }
    }
}
