// Stand-in for the Unity engine's player loop. EngineLoop is not part of the engine's API: it is
// the host's handle on the stand-in runtime (load a scene, run frames, see whether anything runs).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public const float FrameTime = 1f / 60f;

        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int frame;

        /// <summary>
        /// Forgets every object, coroutine and the clock, as when a new scene loads.
        /// </summary>
        public static void Reset()
        {
            GameObject.all.Clear();
            coroutines.Clear();
            frame = 0;
            Time.time = 0f;
            Time.deltaTime = 0f;
            Input.Set(Vector3.zero, false, false);
        }

        /// <summary>
        /// Calls Awake on every behaviour of the scene, then Start (a Start that returns
        /// IEnumerator runs as a coroutine).
        /// </summary>
        public static void Load()
        {
            List<MonoBehaviour> behaviours = Behaviours();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                behaviour.SendMessage("Awake");
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.SendMessage("Start") is System.Collections.IEnumerator routine)
                {
                    behaviour.StartCoroutine(routine);
                }
            }
        }

        /// <summary>
        /// One frame: the clock advances, Update runs, due coroutines resume, animators advance.
        /// </summary>
        public static void Frame()
        {
            frame++;
            Time.deltaTime = FrameTime;
            Time.time += FrameTime;

            foreach (MonoBehaviour behaviour in Behaviours().Where(b => b.enabled))
            {
                behaviour.SendMessage("Update");
            }

            foreach (Coroutine coroutine in coroutines.ToList())
            {
                if (!coroutine.stopped && !coroutine.done && frame > coroutine.waitFrame && Time.time >= coroutine.wakeTime - 0.0001f)
                {
                    Step(coroutine);
                }
            }
            coroutines.RemoveAll(c => c.stopped || c.done);

            foreach (Animator animator in Object.FindObjectsOfType<Animator>())
            {
                animator.Advance(FrameTime);
            }
            Input.Set(Input.mousePosition, false, false);
        }

        /// <summary>
        /// True while a coroutine runs or an animator plays a clip that ends by itself.
        /// </summary>
        public static bool Busy
        {
            get { return coroutines.Any(c => !c.stopped && !c.done) || Object.FindObjectsOfType<Animator>().Any(a => a.Playing); }
        }

        /// <summary>
        /// Sends a message such as OnApplicationPause to every behaviour.
        /// </summary>
        public static void Broadcast(string message, params object[] args)
        {
            foreach (MonoBehaviour behaviour in Behaviours())
            {
                behaviour.SendMessage(message, args);
            }
        }

        static List<MonoBehaviour> Behaviours()
        {
            return Object.FindObjectsOfType<MonoBehaviour>().ToList();
        }

        internal static void Step(Coroutine coroutine)
        {
            if (!coroutine.routine.MoveNext())
            {
                coroutine.done = true;
                return;
            }
            coroutine.waitFrame = frame;
            coroutine.wakeTime = coroutine.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
        }
    }

    public static class Time
    {
        public static float time;
        public static float deltaTime;
    }

    public class YieldInstruction
    {
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }
}
