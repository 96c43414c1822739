// Stand-in for part of the Unity engine: Component, Behaviour and MonoBehaviour with their
// messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy) and Invoke. Not the
// engine rebuilt: only the members the plug-in and the game stand-in call.
// The messages are driven by UnityEngine.Frames.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;

        internal override string NameCore
        {
            get => m_GameObject != null ? m_GameObject.name : base.NameCore;
            set
            {
                if (m_GameObject != null)
                {
                    m_GameObject.name = value;
                }
                else
                {
                    base.NameCore = value;
                }
            }
        }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>(false);

        /// <summary>Just put on a GameObject (by AddComponent, the GameObject's constructor or a clone).</summary>
        internal virtual void OnAttached() { }

        /// <summary>Put on by AddComponent only (not by cloning): a particle system adds its renderer.</summary>
        internal virtual void OnAdded() { }

        /// <summary>Follows whether its GameObject is active in the hierarchy (messages for behaviours).</summary>
        internal virtual void Sync() { }

        /// <summary>About to be destroyed: last messages, leave the registries.</summary>
        internal virtual void Dying() { }
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                if (m_GameObject != null && !m_Destroyed)
                {
                    Sync();
                }
            }
        }

        public bool isActiveAndEnabled => m_Enabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Every live MonoBehaviour, in the order they were made: the frame loop walks these.</summary>
        internal static readonly List<MonoBehaviour> s_All = new List<MonoBehaviour>();

        private bool m_Awoken;
        private bool m_InAwake;
        private bool m_On;
        internal bool m_Started;
        private readonly List<PendingInvoke> m_Invokes = new List<PendingInvoke>();

        private sealed class PendingInvoke
        {
            public string Method;
            public double Due;
        }

        internal override void OnAttached() => s_All.Add(this);

        internal override void Sync()
        {
            if (m_InAwake || m_Destroyed || m_GameObject == null)
            {
                return;
            }
            bool live = m_GameObject.activeInHierarchy;
            if (live && !m_Awoken)
            {
                m_Awoken = true;
                m_InAwake = true;
                try
                {
                    Messages.Call(this, "Awake");
                }
                finally
                {
                    m_InAwake = false;
                }
                if (m_Destroyed || m_GameObject == null)
                {
                    return;
                }
                live = m_GameObject.activeInHierarchy;
            }
            bool on = live && enabled;
            if (on && !m_On)
            {
                m_On = true;
                Messages.Call(this, "OnEnable");
            }
            else if (!on && m_On)
            {
                m_On = false;
                Messages.Call(this, "OnDisable");
            }
        }

        internal override void Dying()
        {
            if (m_On)
            {
                m_On = false;
                Messages.Call(this, "OnDisable");
            }
            if (m_Awoken)
            {
                Messages.Call(this, "OnDestroy");
            }
            m_Invokes.Clear();
            s_All.Remove(this);
        }

        /// <summary>Receives Update and friends this frame: alive, awake, enabled, active.</summary>
        internal bool Ticking => !m_Destroyed && m_Awoken && m_On && enabled && m_GameObject != null && m_GameObject.activeInHierarchy;

        // ---- Invoke ----

        public void Invoke(string methodName, float time) =>
            m_Invokes.Add(new PendingInvoke { Method = methodName, Due = Time.m_Time + time });

        /// <summary>Calls the invokes that are due by now.</summary>
        internal void RunInvokes()
        {
            if (m_Invokes.Count == 0 || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                return;
            }
            foreach (PendingInvoke due in m_Invokes.Where(i => i.Due <= Time.m_Time).ToList())
            {
                if (m_Destroyed)
                {
                    return;
                }
                if (!m_Invokes.Contains(due))
                {
                    continue;
                }
                m_Invokes.Remove(due);
                if (Messages.Find(GetType(), due.Method) == null)
                {
                    Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + due.Method + " couldn't be called.");
                    continue;
                }
                Messages.Call(this, due.Method);
            }
        }
    }
}
