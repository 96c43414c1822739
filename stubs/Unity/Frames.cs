// Stand-in for part of the Unity engine: Time, and the player loop that drives the behaviours'
// messages. Frames is not an engine type: it is how the stand-in world (tests, the example) runs
// frames by hand. Not the engine rebuilt: only what the plug-in and the game stand-in call.
using System;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        internal static double m_Time;

        public static float time => (float)m_Time;
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }

        /// <summary>Advances with the simulated time, not the wall clock.</summary>
        public static float realtimeSinceStartup => (float)m_Time;
    }

    /// <summary>
    /// The stand-in's player loop (not an engine type). Each frame: time moves on, due Invokes
    /// run, then Start (for behaviours not started yet), Update, the IK pass
    /// (OnAnimatorIK(0) next to an enabled Animator), then LateUpdate. Each step walks a snapshot
    /// of the live behaviours, skipping any destroyed, disabled or inactive by then.
    /// </summary>
    public static class Frames
    {
        /// <summary>Runs <paramref name="frames"/> frames of <paramref name="deltaTime"/> seconds.</summary>
        public static void Run(int frames = 1, float deltaTime = 1f / 30f)
        {
            for (int i = 0; i < frames; i++)
            {
                Step(deltaTime);
            }
        }

        /// <summary>Runs frames until at least <paramref name="seconds"/> of time have passed.</summary>
        public static void RunFor(float seconds, float deltaTime = 1f / 30f)
        {
            if (deltaTime <= 0f)
            {
                throw new ArgumentOutOfRangeException(nameof(deltaTime));
            }
            Run(Math.Max(0, (int)Math.Ceiling(seconds / deltaTime - 1e-4)), deltaTime);
        }

        private static void Step(float dt)
        {
            Time.deltaTime = dt;
            Time.m_Time += dt;
            Time.frameCount++;

            foreach (MonoBehaviour b in MonoBehaviour.s_All.ToArray())
            {
                if (!b.m_Destroyed)
                {
                    b.RunInvokes();
                }
            }

            foreach (MonoBehaviour b in MonoBehaviour.s_All.ToArray())
            {
                if (!b.m_Started && b.Ticking)
                {
                    b.m_Started = true;
                    Messages.Call(b, "Start");
                }
            }

            Each("Update");

            foreach (Animator animator in Animator.s_All.ToArray())
            {
                if (!animator.isActiveAndEnabled)
                {
                    continue;
                }
                foreach (MonoBehaviour b in animator.gameObject.GetComponents<MonoBehaviour>())
                {
                    if (b.m_Started && b.Ticking && animator.isActiveAndEnabled)
                    {
                        Messages.Call(b, "OnAnimatorIK", 0);
                    }
                }
            }

            Each("LateUpdate");
        }

        private static void Each(string message)
        {
            foreach (MonoBehaviour b in MonoBehaviour.s_All.ToArray())
            {
                if (b.m_Started && b.Ticking)
                {
                    Messages.Call(b, message);
                }
            }
        }

        /// <summary>
        /// An empty world: every live GameObject and ScriptableObject is destroyed (with OnDestroy
        /// as usual), Random reseeded, the render target and graphics device put back to their
        /// start. Time goes on, as it does in a process.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in GameObject.s_All.Where(g => g.transform.parent == null).ToArray())
            {
                Object.DestroyImmediate(go);
            }
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                Object.DestroyImmediate(go);
            }
            foreach (ScriptableObject so in ScriptableObject.s_All.ToArray())
            {
                Object.DestroyImmediate(so);
            }
            GameObject.s_All.Clear();
            MonoBehaviour.s_All.Clear();
            ScriptableObject.s_All.Clear();
            Animator.s_All.Clear();
            Random.InitState(0);
            RenderTexture.active = null;
            SystemInfo.SetGraphicsDevice(Rendering.GraphicsDeviceType.Vulkan);
        }
    }
}
