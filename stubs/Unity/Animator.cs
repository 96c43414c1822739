// Stand-in for part of the Unity engine: Animator (humanoid bone transforms, IK goals and hints,
// look-at, parameters). Not the engine rebuilt: only the members the plug-in and the game
// stand-in call. Nothing is animated and no IK is solved: the goals are kept for whoever reads
// them. SetBoneTransform is stand-in only: how the game stand-in wires a skeleton.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HumanBodyBones
    {
        Hips,
        LeftUpperLeg,
        RightUpperLeg,
        LeftLowerLeg,
        RightLowerLeg,
        LeftFoot,
        RightFoot,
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
        LeftToes,
        RightToes,
        LeftEye,
        RightEye,
        Jaw,
        LeftThumbProximal,
        LeftThumbIntermediate,
        LeftThumbDistal,
        LeftIndexProximal,
        LeftIndexIntermediate,
        LeftIndexDistal,
        LeftMiddleProximal,
        LeftMiddleIntermediate,
        LeftMiddleDistal,
        LeftRingProximal,
        LeftRingIntermediate,
        LeftRingDistal,
        LeftLittleProximal,
        LeftLittleIntermediate,
        LeftLittleDistal,
        RightThumbProximal,
        RightThumbIntermediate,
        RightThumbDistal,
        RightIndexProximal,
        RightIndexIntermediate,
        RightIndexDistal,
        RightMiddleProximal,
        RightMiddleIntermediate,
        RightMiddleDistal,
        RightRingProximal,
        RightRingIntermediate,
        RightRingDistal,
        RightLittleProximal,
        RightLittleIntermediate,
        RightLittleDistal,
        UpperChest,
        LastBone
    }

    public enum AvatarIKGoal
    {
        LeftFoot,
        RightFoot,
        LeftHand,
        RightHand
    }

    public enum AvatarIKHint
    {
        LeftKnee,
        RightKnee,
        LeftElbow,
        RightElbow
    }

    public class Animator : Behaviour
    {
        /// <summary>Every live Animator: the frame loop's IK pass walks these.</summary>
        internal static readonly List<Animator> s_All = new List<Animator>();

        /// <summary>Indexed by HumanBodyBones; remapped to the clone's own bones by Instantiate.</summary>
        [SerializeField] private Transform[] m_Bones = new Transform[(int)HumanBodyBones.LastBone];
        [SerializeField] private float m_Speed = 1f;
        [SerializeField] private bool m_ApplyRootMotion;

        private readonly Vector3[] m_GoalPosition = new Vector3[4];
        private readonly Quaternion[] m_GoalRotation = { Quaternion.identity, Quaternion.identity, Quaternion.identity, Quaternion.identity };
        private readonly float[] m_GoalPositionWeight = new float[4];
        private readonly float[] m_GoalRotationWeight = new float[4];
        private readonly Vector3[] m_HintPosition = new Vector3[4];
        private readonly float[] m_HintWeight = new float[4];
        private Vector3 m_LookAtPosition;
        private readonly float[] m_LookAtWeights = { 0f, 0f, 1f, 0f, 0.5f };
        private readonly Dictionary<string, object> m_Parameters = new Dictionary<string, object>();

        internal override void OnAttached() => s_All.Add(this);
        internal override void Dying() => s_All.Remove(this);

        public float speed { get => m_Speed; set => m_Speed = value; }
        public bool applyRootMotion { get => m_ApplyRootMotion; set => m_ApplyRootMotion = value; }

        /// <summary>True once any bone is wired.</summary>
        public bool isHuman => Array.Exists(m_Bones, b => b != null);
        public bool isInitialized => true;
        public int layerCount => 1;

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
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) => m_GoalRotation[(int)goal] = goalRotation;
        public Quaternion GetIKRotation(AvatarIKGoal goal) => m_GoalRotation[(int)goal];
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) => m_GoalPositionWeight[(int)goal] = Mathf.Clamp01(value);
        public float GetIKPositionWeight(AvatarIKGoal goal) => m_GoalPositionWeight[(int)goal];
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) => m_GoalRotationWeight[(int)goal] = Mathf.Clamp01(value);
        public float GetIKRotationWeight(AvatarIKGoal goal) => m_GoalRotationWeight[(int)goal];
        public void SetIKHintPosition(AvatarIKHint hint, Vector3 hintPosition) => m_HintPosition[(int)hint] = hintPosition;
        public Vector3 GetIKHintPosition(AvatarIKHint hint) => m_HintPosition[(int)hint];
        public void SetIKHintPositionWeight(AvatarIKHint hint, float value) => m_HintWeight[(int)hint] = Mathf.Clamp01(value);
        public float GetIKHintPositionWeight(AvatarIKHint hint) => m_HintWeight[(int)hint];

        // ---- Look-at ----

        public void SetLookAtPosition(Vector3 lookAtPosition) => m_LookAtPosition = lookAtPosition;

        public void SetLookAtWeight(float weight) => SetLookAtWeight(weight, 0f, 1f, 0f, 0.5f);
        public void SetLookAtWeight(float weight, float bodyWeight) => SetLookAtWeight(weight, bodyWeight, 1f, 0f, 0.5f);
        public void SetLookAtWeight(float weight, float bodyWeight, float headWeight) => SetLookAtWeight(weight, bodyWeight, headWeight, 0f, 0.5f);
        public void SetLookAtWeight(float weight, float bodyWeight, float headWeight, float eyesWeight) => SetLookAtWeight(weight, bodyWeight, headWeight, eyesWeight, 0.5f);

        public void SetLookAtWeight(float weight, float bodyWeight, float headWeight, float eyesWeight, float clampWeight)
        {
            m_LookAtWeights[0] = Mathf.Clamp01(weight);
            m_LookAtWeights[1] = Mathf.Clamp01(bodyWeight);
            m_LookAtWeights[2] = Mathf.Clamp01(headWeight);
            m_LookAtWeights[3] = Mathf.Clamp01(eyesWeight);
            m_LookAtWeights[4] = Mathf.Clamp01(clampWeight);
        }

        /// <summary>Stand-in only: the last look-at position set.</summary>
        public Vector3 lookAtPosition => m_LookAtPosition;

        /// <summary>Stand-in only: the last look-at weights set (weight, body, head, eyes, clamp).</summary>
        public float[] lookAtWeights => (float[])m_LookAtWeights.Clone();

        // ---- Parameters ----

        public void SetFloat(string name, float value) => m_Parameters[name] = value;
        public void SetFloat(int id, float value) => SetFloat(Shader.NameOf(id), value);
        public float GetFloat(string name) => m_Parameters.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public float GetFloat(int id) => GetFloat(Shader.NameOf(id));
        public void SetBool(string name, bool value) => m_Parameters[name] = value;
        public void SetBool(int id, bool value) => SetBool(Shader.NameOf(id), value);
        public bool GetBool(string name) => m_Parameters.TryGetValue(name, out object v) && v is bool b && b;
        public bool GetBool(int id) => GetBool(Shader.NameOf(id));
        public void SetInteger(string name, int value) => m_Parameters[name] = value;
        public void SetInteger(int id, int value) => SetInteger(Shader.NameOf(id), value);
        public int GetInteger(string name) => m_Parameters.TryGetValue(name, out object v) && v is int i ? i : 0;
        public int GetInteger(int id) => GetInteger(Shader.NameOf(id));
        public void SetTrigger(string name) => m_Parameters[name] = true;
        public void SetTrigger(int id) => SetTrigger(Shader.NameOf(id));
        public void ResetTrigger(string name) => m_Parameters.Remove(name);
        public void ResetTrigger(int id) => ResetTrigger(Shader.NameOf(id));

        /// <summary>Same ids as Shader.PropertyToID (the engine shares one table too).</summary>
        public static int StringToHash(string name) => Shader.PropertyToID(name);

        public void Update(float deltaTime) { }
        public void Rebind() { }
    }
}
