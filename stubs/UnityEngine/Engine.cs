// Stand-in for the Unity engine: the player loop. Every Awake, then every Start in the script
// order the host sets, then frames of Update and coroutines on a simulated clock, so that
// waits cost no real time. The host (example/ or a test) builds the scene and drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 30f;

        // Where the device's outputs (sounds, opened links, ads) are written, one line each
        public static TextWriter Output = Console.Out;

        public static float Time { get; private set; }

        private static readonly List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
        private static readonly HashSet<MonoBehaviour> sAwoken = new HashSet<MonoBehaviour>();
        private static readonly HashSet<MonoBehaviour> sStarted = new HashSet<MonoBehaviour>();
        private static readonly Dictionary<Type, int> sScriptOrder = new Dictionary<Type, int>();
        private static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
        private static readonly Dictionary<string, MethodInfo> sMethods = new Dictionary<string, MethodInfo>();
        internal static readonly HashSet<KeyCode> sKeysDown = new HashSet<KeyCode>();

        internal static IEnumerable<MonoBehaviour> Behaviours
        {
            get { return sBehaviours.OrderBy(b => sScriptOrder.TryGetValue(b.GetType(), out int order) ? order : 0).ToList(); }
        }

        public static void Print(string line)
        {
            Output.WriteLine(line);
        }

        // Starts afresh as a new run of the app: no objects, clock at zero, and the static
        // fields of the given assemblies back to their initial values
        public static void Restart(params Assembly[] assemblies)
        {
            sBehaviours.Clear();
            sAwoken.Clear();
            sStarted.Clear();
            sScriptOrder.Clear();
            sCoroutines.Clear();
            sKeysDown.Clear();
            Time = 0f;

            foreach (Type type in assemblies.SelectMany(a => a.GetTypes()))
            {
                if (type == typeof(Engine) || type.IsGenericTypeDefinition || type.IsDefined(typeof(CompilerGeneratedAttribute)))
                    continue;
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsLiteral && !field.IsInitOnly)
                        field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                }
                if (type.TypeInitializer != null)
                    RunAgain(type.TypeInitializer);
            }
        }

        // Runs a static constructor once more (reflection's Invoke only makes sure it has run)
        private static unsafe void RunAgain(ConstructorInfo typeInitializer)
        {
            ((delegate*<void>)typeInitializer.MethodHandle.GetFunctionPointer())();
        }

        // As a Unity project's Script Execution Order: lower runs first, the default is 0
        public static void SetScriptOrder(Type type, int order)
        {
            sScriptOrder[type] = order;
        }

        internal static void Register(MonoBehaviour behaviour)
        {
            sBehaviours.Add(behaviour);
        }

        internal static void Register(GameObject obj)
        {
            foreach (MonoBehaviour behaviour in obj.GetComponentsInChildren<MonoBehaviour>())
            {
                Register(behaviour);
            }
        }

        // Loads the scene: every Awake, then every Start
        public static void Load()
        {
            foreach (MonoBehaviour behaviour in Behaviours)
            {
                if (behaviour.gameObject.activeInHierarchy)
                    Awake(behaviour);
            }
            StartNew();
        }

        private static void Awake(MonoBehaviour behaviour)
        {
            if (sAwoken.Add(behaviour))
                Send(behaviour, "Awake");
        }

        private static void StartNew()
        {
            foreach (MonoBehaviour behaviour in Behaviours)
            {
                if (behaviour.gameObject.activeInHierarchy)
                {
                    Awake(behaviour);
                    if (behaviour.enabled && sStarted.Add(behaviour))
                        Send(behaviour, "Start");
                }
            }
        }

        public static void RunFrame()
        {
            Time += FrameTime;
            StartNew();
            foreach (MonoBehaviour behaviour in Behaviours)
            {
                if (behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                    Send(behaviour, "Update");
            }
            foreach (Coroutine coroutine in sCoroutines.ToList())
            {
                if (!coroutine.Finished && IsReady(coroutine))
                    Advance(coroutine);
            }
            sCoroutines.RemoveAll(c => c.Finished);
            sKeysDown.Clear();
        }

        // Runs frames until no coroutine waits; false if something still waits after maxSeconds
        public static bool RunUntilIdle(float maxSeconds = 3600f)
        {
            return Run(maxSeconds, true);
        }

        // Runs frames for this many simulated seconds
        public static void Wait(float seconds)
        {
            Run(seconds, false);
        }

        private static bool Run(float seconds, bool untilIdle)
        {
            float end = Time + seconds;
            RunFrame();
            while (Time < end)
            {
                List<Coroutine> waiting = sCoroutines.Where(c => c.Owner.gameObject.activeInHierarchy).ToList();
                if (untilIdle && waiting.Count == 0)
                    return true;
                float next = end;
                foreach (Coroutine coroutine in waiting)
                {
                    next = Math.Min(next, coroutine.Waiting is WaitForSeconds ? coroutine.WakeTime : Time + FrameTime);
                }
                Time = Math.Max(Time, next - FrameTime);
                RunFrame();
            }
            return !untilIdle || !sCoroutines.Any(c => c.Owner.gameObject.activeInHierarchy);
        }

        // The key counts as pressed during the next frame
        public static void PressKey(KeyCode key)
        {
            sKeysDown.Add(key);
        }

        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour behaviour in Behaviours)
            {
                Send(behaviour, "OnApplicationPause", paused);
            }
        }

        // The player leaves the app and it is closed: it is paused first, as on a phone, and
        // PlayerPrefs are written, as Unity does on quit
        public static void Quit()
        {
            Pause(true);
            PlayerPrefs.Save();
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var coroutine = new Coroutine { Owner = owner, MethodName = methodName, Routine = routine };
            sCoroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine coroutine in sCoroutines)
            {
                if (coroutine.Owner == owner && coroutine.MethodName == methodName)
                    coroutine.Finished = true;
            }
        }

        private static bool IsReady(Coroutine coroutine)
        {
            if (!coroutine.Owner.gameObject.activeInHierarchy)
                return false;
            if (coroutine.Waiting is WaitForSeconds)
                return Time >= coroutine.WakeTime - 0.0001f;
            return true;
        }

        // Runs the coroutine to its next yield
        private static void Advance(Coroutine coroutine)
        {
            bool more;
            try
            {
                more = coroutine.Routine.MoveNext();
            }
            catch
            {
                coroutine.Finished = true;
                throw;
            }
            if (!more)
                coroutine.Finished = true;
            if (coroutine.Finished)
                return;
            coroutine.Waiting = coroutine.Routine.Current;
            if (coroutine.Waiting is WaitForSeconds wait)
                coroutine.WakeTime = Time + wait.Seconds;
        }

        internal static MethodInfo FindMethod(Type type, string name, Type[] parameters)
        {
            string key = type.FullName + "." + name + parameters.Length;
            if (!sMethods.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = type; method == null && t != null; t = t.BaseType)
                {
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
                }
                sMethods[key] = method;
            }
            return method;
        }

        // Calls a message method (Awake, Start, Update, ...) if the script has one
        private static void Send(MonoBehaviour behaviour, string message, params object[] args)
        {
            MethodInfo method = FindMethod(behaviour.GetType(), message, args.Select(a => a.GetType()).ToArray());
            if (method == null)
                return;
            try
            {
                method.Invoke(behaviour, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }
}
