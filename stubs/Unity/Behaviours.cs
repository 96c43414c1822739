// Stand-in for part of the Unity engine: Component, Behaviour and MonoBehaviour with their
// messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy), Invoke and simple
// coroutines. Not the engine rebuilt: only the members the plug-in and the game stand-in call.
// The messages are driven by UnityEngine.Frames.
using System;
using System.Collections;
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

        public string tag
        {
            get => m_GameObject.tag;
            set => m_GameObject.tag = value;
        }

        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public Component[] GetComponents(Type type) => m_GameObject.GetComponents(type);
        public void GetComponents<T>(List<T> results) => m_GameObject.GetComponents(results);
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => m_GameObject.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => m_GameObject.GetComponentsInChildren(includeInactive, results);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => m_GameObject.GetComponentsInChildren(type, includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => m_GameObject.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive = false) => m_GameObject.GetComponentInParent(type, includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentsInParent<T>(includeInactive);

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
        private readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        private sealed class PendingInvoke
        {
            public string Method;
            public double Due;
            public float Repeat;
        }

        internal bool Awoken => m_Awoken;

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
            m_Coroutines.Clear();
            s_All.Remove(this);
        }

        /// <summary>Receives Update and friends this frame: alive, awake, enabled, active.</summary>
        internal bool Ticking => !m_Destroyed && m_Awoken && m_On && enabled && m_GameObject != null && m_GameObject.activeInHierarchy;

        // ---- Invoke ----

        public void Invoke(string methodName, float time) =>
            m_Invokes.Add(new PendingInvoke { Method = methodName, Due = Time.m_Time + time, Repeat = -1f });

        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            m_Invokes.Add(new PendingInvoke { Method = methodName, Due = Time.m_Time + time, Repeat = repeatRate });

        public void CancelInvoke() => m_Invokes.Clear();
        public void CancelInvoke(string methodName) => m_Invokes.RemoveAll(i => i.Method == methodName);
        public bool IsInvoking() => m_Invokes.Count > 0;
        public bool IsInvoking(string methodName) => m_Invokes.Any(i => i.Method == methodName);

        /// <summary>Calls the invokes that are due by now (each at most once a frame).</summary>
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
                if (due.Repeat < 0f)
                {
                    m_Invokes.Remove(due);
                }
                else
                {
                    due.Due += Math.Max(due.Repeat, 1e-4f);
                    if (due.Due <= Time.m_Time)
                    {
                        due.Due = Time.m_Time + Math.Max(due.Repeat, 1e-4f);
                    }
                }
                if (Messages.Find(GetType(), due.Method) == null)
                {
                    Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + due.Method + " couldn't be called.");
                    continue;
                }
                Messages.Call(this, due.Method);
            }
        }

        // ---- Coroutines (stepped after Update: yield null waits a frame, WaitForSeconds waits game time) ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(routine);
            m_Coroutines.Add(co);
            co.Step(this);
            return co;
        }

        public void StopCoroutine(Coroutine routine) => m_Coroutines.Remove(routine);
        public void StopCoroutine(IEnumerator routine) => m_Coroutines.RemoveAll(c => c.Routine == routine);
        public void StopAllCoroutines() => m_Coroutines.Clear();

        internal void RunCoroutines()
        {
            foreach (Coroutine co in m_Coroutines.ToArray())
            {
                if (m_Destroyed)
                {
                    return;
                }
                if (m_Coroutines.Contains(co) && co.WaitUntil <= Time.m_Time)
                {
                    co.Step(this);
                }
            }
        }

        internal void EndCoroutine(Coroutine co) => m_Coroutines.Remove(co);

        public static void print(object message) => Debug.Log(message);
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) => m_Seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly IEnumerator Routine;
        internal double WaitUntil;

        internal Coroutine(IEnumerator routine) => Routine = routine;

        internal void Step(MonoBehaviour owner)
        {
            bool more;
            try
            {
                more = Routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e, owner);
                more = false;
            }
            if (!more)
            {
                owner.EndCoroutine(this);
                return;
            }
            WaitUntil = Routine.Current is WaitForSeconds wait ? Time.m_Time + wait.m_Seconds : Time.m_Time + 1e-9;
        }
    }
}
