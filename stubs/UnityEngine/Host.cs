// Stand-in for the game engine (not the engine itself): the host's part. It starts a fresh scene,
// runs the deterministic player loop frame by frame, and presses and releases keys.
using System.Linq;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public static class Host
    {
        public const double FrameSeconds = 1.0 / 60.0;

        private static int fixedSteps;

        public static int Frame { get; private set; }

        /// <summary>Destroys every object (so handlers unsubscribe), sets the clocks to 0 and releases the keys.</summary>
        public static void NewScene()
        {
            foreach (GameObject root in GameObject.scene.Where(go => go.transform.parent is null).ToArray())
                Object.DestroyNow(root);
            Object.FlushDestroyed();
            GameObject.scene.Clear();
            MonoBehaviour.all.Clear();
            Frame = 0;
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.fixedTimeAsDouble = fixedSteps = 0;
            foreach (var key in Keyboard.current.keys.Values)
            {
                key.held = false;
                key.Update();
                key.Update();
            }
        }

        public static void Press(string key) => Keyboard.current.Key(key).held = true;

        public static void Release(string key) => Keyboard.current.Key(key).held = false;

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
                RunFrame();
        }

        /// <summary>
        /// One frame of 1/60 s: Start, the fixed steps that are due (FixedUpdate, then physics), the
        /// input update, Update, LateUpdate, then the deferred destroys.
        /// </summary>
        private static void RunFrame()
        {
            Frame++;
            double now = Frame * FrameSeconds;
            Time.time = (float)now;
            Time.deltaTime = (float)FrameSeconds;

            foreach (MonoBehaviour behaviour in Ordered())
            {
                if (behaviour.live && !behaviour.started)
                {
                    behaviour.started = true;
                    behaviour.Send("Start");
                }
            }

            while ((fixedSteps + 1) * 0.02 <= now + 1e-9)
            {
                Time.fixedTimeAsDouble = ++fixedSteps * 0.02;
                Send("FixedUpdate");
                Physics2D.Step(Time.fixedDeltaTime);
            }

            foreach (var key in Keyboard.current.keys.Values)
                key.Update();
            Send("Update");
            Send("LateUpdate");
            Object.FlushDestroyed();
        }

        private static void Send(string message)
        {
            foreach (MonoBehaviour behaviour in Ordered())
            {
                if (behaviour.live && behaviour.started)
                    behaviour.Send(message);
            }
        }

        /// <summary>Lower DefaultExecutionOrder first, then creation order.</summary>
        private static MonoBehaviour[] Ordered() => MonoBehaviour.all.OrderBy(behaviour => behaviour.executionOrder).ToArray();
    }
}
