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
        internal static double m_Unscaled;
        private static float _timeScale = 1f;

        public static float time => (float)m_Time;
        public static double timeAsDouble => m_Time;
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float smoothDeltaTime => deltaTime;
        public static int frameCount { get; internal set; }
        public static float unscaledTime => (float)m_Unscaled;
        public static double unscaledTimeAsDouble => m_Unscaled;

        /// <summary>Advances with the simulated (unscaled) time, not the wall clock.</summary>
        public static float realtimeSinceStartup => (float)m_Unscaled;
        public static double realtimeSinceStartupAsDouble => m_Unscaled;
        public static float timeSinceLevelLoad => (float)m_Time;
        public static float fixedTime => (float)m_Time;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;

        public static float timeScale
        {
            get => _timeScale;
            set => _timeScale = Math.Max(0f, value);
        }
    }

    /// <summary>
    /// The stand-in's player loop (not an engine type). Each frame: time moves on, due Invokes
    /// run, then Start (for behaviours not started yet), Update, coroutines, the IK pass
    /// (OnAnimatorIK(0) next to an enabled Animator), then LateUpdate. Each step walks a snapshot
    /// of the live behaviours, skipping any destroyed, disabled or inactive by then.
    /// </summary>
    public static class Frames
    {
        /// <summary>Runs <paramref name="frames"/> frames of <paramref name="deltaTime"/> seconds (scaled by Time.timeScale).</summary>
        public static void Run(int frames = 1, float deltaTime = 1f / 30f)
        {
            for (int i = 0; i < frames; i++)
            {
                Step(deltaTime);
            }
        }

        /// <summary>Runs frames until at least <paramref name="seconds"/> of unscaled time have passed.</summary>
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
            Time.unscaledDeltaTime = dt;
            Time.deltaTime = dt * Time.timeScale;
            Time.m_Unscaled += dt;
            Time.m_Time += Time.deltaTime;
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

            foreach (MonoBehaviour b in MonoBehaviour.s_All.ToArray())
            {
                if (b.m_Started && b.Ticking)
                {
                    b.RunCoroutines();
                }
            }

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
        /// as usual), Random reseeded, the render target, graphics device and the
        /// captured log lines put back to their start. Time goes on, as it does in a process.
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
            Debug.ClearLines();
        }
    }
}
