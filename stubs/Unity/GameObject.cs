// Stand-in for part of the Unity engine: GameObject (components, activity, the registry of live
// objects the frame loop walks). Not the engine rebuilt: only the members the plug-in and the game
// stand-in call, working on their data.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        /// <summary>Every live GameObject, in the order they were made.</summary>
        internal static readonly List<GameObject> s_All = new List<GameObject>();

        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_Active = true;
        private bool m_Dying;
        private Transform m_Transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            s_All.Add(this);
            m_Transform = new Transform();
            Attach(m_Transform);
        }

        public Transform transform => m_Transform;
        /// <summary>
        /// Any int is kept as the layer here; Unity accepts only layers 0 to 31 and reports an
        /// error for others.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf => m_Active;

        public bool activeInHierarchy
        {
            get
            {
                // A destroyed object simply reads as inactive here, whereas Unity throws a
                // MissingReferenceException when a member of a destroyed GameObject is used.
                if (m_Destroyed)
                {
                    return false;
                }
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                {
                    if (!t.gameObject.m_Active)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_Active == value)
            {
                return;
            }
            m_Active = value;
            SyncTree();
        }

        // ---- Components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform))
            {
                Debug.LogError("Can't add a second Transform to " + name);
                return null;
            }
            var made = (Component)Copier.NewInstance(componentType);
            Attach(made);
            made.OnAdded();
            made.Sync();
            return made;
        }

        /// <summary>Puts a new component on this object, without any message.</summary>
        internal void Attach(Component component)
        {
            component.m_GameObject = this;
            m_Components.Add(component);
            component.OnAttached();
        }

        /// <summary>Destroys one component: OnDisable / OnDestroy as due, then it is gone.</summary>
        internal void Detach(Component component)
        {
            if (component.m_Destroyed)
            {
                return;
            }
            component.Dying();
            m_Components.Remove(component);
            component.m_Destroyed = true;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => m_Components.FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponents<T>() => m_Components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            foreach (GameObject go in Tree(includeInactive))
            {
                Component found = go.GetComponent(type);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) => Tree(includeInactive).SelectMany(go => go.GetComponents<T>()).ToArray();

        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);

        public Component GetComponentInParent(Type type, bool includeInactive = false)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                Component found = t.gameObject.GetComponent(type);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>This object and its descendants, depth first, skipping inactive ones unless asked.</summary>
        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                yield break;
            }
            yield return this;
            foreach (Transform child in m_Transform.m_Children.ToArray())
            {
                foreach (GameObject go in child.gameObject.Tree(includeInactive))
                {
                    yield return go;
                }
            }
        }

        // ---- Activity and destruction ----

        /// <summary>
        /// Brings every component under this object in line with whether it is active in the
        /// hierarchy now: Awake the first time, OnEnable / OnDisable as it switches.
        /// </summary>
        internal void SyncTree()
        {
            foreach (GameObject go in Tree(true).ToList())
            {
                if (go.m_Destroyed)
                {
                    continue;
                }
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (!c.m_Destroyed)
                    {
                        c.Sync();
                    }
                }
            }
        }

        /// <summary>Destroys this object, its children and all their components.</summary>
        internal void DestroyTree()
        {
            if (m_Dying || m_Destroyed)
            {
                return;
            }
            m_Dying = true;
            m_Transform.AttachTo(null);
            DestroyNodes();
        }

        private void DestroyNodes()
        {
            m_Dying = true;
            foreach (Transform child in m_Transform.m_Children.ToArray())
            {
                child.gameObject.DestroyNodes();
            }
            foreach (Component c in m_Components.ToArray())
            {
                if (!(c is Transform))
                {
                    Detach(c);
                }
            }
            m_Transform.m_Destroyed = true;
            m_Destroyed = true;
            s_All.Remove(this);
        }
    }
}
