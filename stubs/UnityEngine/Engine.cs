// Stand-in for Unity's player: the build list of scenes, the script lifecycle, the player loop and
// what a host calls to start the game and run its frames. Unity's own API lives in the files beside.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.LowLevel;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new();
        internal static readonly List<Object> pendingDestroy = new();
        internal static readonly List<(string name, Action build)> scenes = new();
        internal static Scene activeScene;
        static int sceneToLoad = -1;
        static bool running, building;
        static readonly BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>Adds a scene to the build list; its builder makes and wires the scene's objects.</summary>
        public static void AddScene(string name, Action build) => scenes.Add((name, build));

        /// <summary>Marks an object as an asset: out of every scene, never awoken, copied by Instantiate.</summary>
        public static T MarkAsset<T>(T go) where T : GameObject
        {
            foreach (var g in go.Tree()) g.asset = true;
            return go;
        }

        /// <summary>Ends a game that ran before: every object goes, with the build list, time and tweens; the player loop stays.</summary>
        public static void Reset()
        {
            foreach (var g in objects.Where(g => g.transform.parent == null).ToList()) DestroyNow(g);
            (running, sceneToLoad) = (false, -1);
            scenes.Clear();
            pendingDestroy.Clear();
            Physics.touching.Clear();
            PrimeTween.TweenData.running.Clear();
            (Time.timeScale, Time.time, Time.unscaledTime, Time.frameCount) = (1, 0, 0, 0);
        }

        /// <summary>Starts the game as Unity's player does: runtime initializers, build scene 0, focus.</summary>
        public static void Start()
        {
            // Every static method marked RuntimeInitializeOnLoadMethod runs here before scene 0 is
            // built, whatever load type the attribute names; Unity runs methods of its default
            // AfterSceneLoad type only after the first scene has loaded.
            foreach (var m in Assemblies().SelectMany(a => a.GetTypes()).SelectMany(t => t.GetMethods(All))
                         .Where(m => m.IsStatic && m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))))
                m.Invoke(null, null);
            running = true;
            Load(0);
            Flush();
            foreach (var g in Live().ToList()) g.SendMessage("OnApplicationFocus", true);
        }

        // The assemblies built on the engine, loaded as Unity loads them all before the first scene.
        static IEnumerable<Assembly> Assemblies()
        {
            var seen = new Dictionary<string, Assembly>();
            var todo = new Stack<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            while (todo.Count > 0)
            {
                var a = todo.Pop();
                if (!seen.TryAdd(a.FullName, a)) continue;
                foreach (var r in a.GetReferencedAssemblies().Where(r => !r.Name.StartsWith("System") && !r.Name.StartsWith("Microsoft")))
                    todo.Push(Assembly.Load(r));
            }
            return seen.Values.Where(a => a.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine"));
        }

        /// <summary>Runs one frame of the given unscaled length through every phase of the player loop.</summary>
        public static void Frame(float seconds)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = seconds;
            Time.deltaTime = seconds * Time.timeScale;
            Time.unscaledTime += seconds;
            Time.time += Time.deltaTime;
            Run(LowLevel.PlayerLoop.current);
        }

        static void Run(PlayerLoopSystem s)
        {
            s.updateDelegate?.Invoke();
            foreach (var sub in s.subSystemList ?? Array.Empty<PlayerLoopSystem>()) Run(sub);
        }

        /// <summary>
        /// The FixedUpdate phase steps physics exactly once a frame, whatever the frame's length,
        /// and no script gets a FixedUpdate message; Unity runs that phase zero or more times a
        /// frame as elapsed time needs, and calls FixedUpdate on scripts each time.
        /// </summary>
        internal static PlayerLoopSystem DefaultLoop() => new()
        {
            subSystemList = new[]
            {
                Phase<PlayerLoop.Initialization>(),
                Phase<PlayerLoop.EarlyUpdate>(),
                Phase<PlayerLoop.FixedUpdate>(Physics.Step),
                Phase<PlayerLoop.PreUpdate>(),
                Phase<PlayerLoop.Update>(ScriptsUpdate),
                Phase<PlayerLoop.PreLateUpdate>(Animator.Step, AI.NavMeshAgent.Step, PrimeTween.Tween.Step, () => Each("LateUpdate")),
                Phase<PlayerLoop.PostLateUpdate>(EndOfFrame),
            }
        };

        static PlayerLoopSystem Phase<T>(params PlayerLoopSystem.UpdateFunction[] work) => new()
        {
            type = typeof(T),
            subSystemList = work.Select(w => new PlayerLoopSystem { type = typeof(Engine), updateDelegate = w }).ToArray()
        };

        internal static IEnumerable<GameObject> Live() => objects.Where(g => !g.asset && g.activeInHierarchy).ToList();

        /// <summary>The components of one kind on the active objects of the loaded scenes.</summary>
        internal static List<T> Components<T>() => Live().SelectMany(g => g.components.OfType<T>()).ToList();

        static IEnumerable<MonoBehaviour> Scripts() => Components<MonoBehaviour>().Where(b => b.enabled && b.awoken && !b.destroyed).ToList();

        static void ScriptsUpdate()
        {
            foreach (var b in Scripts().Where(b => !b.started && b.isActiveAndEnabled && !b.destroyed))
            {
                b.started = true;
                Send(b, "Start", null);
            }
            Each("Update");
        }

        static void Each(string message)
        {
            foreach (var b in Scripts().Where(b => b.started && b.isActiveAndEnabled && !b.destroyed)) Send(b, message, null);
        }

        static void EndOfFrame()
        {
            if (sceneToLoad >= 0) Load(sceneToLoad);
            Flush();
        }

        static void Flush()
        {
            while (pendingDestroy.Count > 0)
            {
                var list = pendingDestroy.ToList();
                pendingDestroy.Clear();
                list.ForEach(DestroyNow);
            }
        }

        internal static void RequestLoad(int index)
        {
            if (index < 0 || index >= scenes.Count) Debug.LogError($"Scene with build index {index} is not in the build list");
            else sceneToLoad = index;
        }

        static void Load(int index)
        {
            sceneToLoad = -1;
            foreach (var g in objects.Where(g => !g.asset && !g.keep && g.transform.parent == null).ToList()) DestroyNow(g);
            activeScene = new Scene { name = scenes[index].name, buildIndex = index };
            var before = objects.ToList();
            building = true;
            scenes[index].build();
            building = false;
            foreach (var g in objects.Except(before).Where(g => !g.asset).ToList()) Awaken(g, false);
            SceneManager.RaiseLoaded(activeScene);
        }

        /// <summary>Awake, then OnEnable, for a new component or object that is active in a running game.</summary>
        internal static void Awaken(Object o, bool children = true)
        {
            var go = o as GameObject ?? ((Component)o).gameObject;
            if (!running || building || go.asset || !go.activeInHierarchy) return;
            var list = o is Component c ? new List<Component> { c } : (children ? go.Tree(true) : new[] { go }).SelectMany(g => g.components).ToList();
            foreach (var b in list.OfType<Behaviour>().Where(b => !b.awoken))
            {
                b.awoken = true;
                if (b is MonoBehaviour) Send(b, "Awake", null);
                if (b.enabled && !b.destroyed) Send(b, "OnEnable", null);
            }
        }

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            if (!running || building || go.asset) return;
            if (nowActive) { Awaken(go); return; }
            foreach (var b in go.Tree(true).SelectMany(g => g.components).OfType<Behaviour>().Where(b => b.awoken && b.enabled))
                Send(b, "OnDisable", null);
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o.destroyed) return;
            if (o is not GameObject && o is not Component) { o.destroyed = true; return; }
            var go = o as GameObject;
            var parts = go != null ? go.Tree().SelectMany(g => g.components).ToList() : new List<Component> { (Component)o };
            foreach (var b in parts.OfType<Behaviour>().Where(b => b.awoken))
            {
                if (b.isActiveAndEnabled) Send(b, "OnDisable", null);
                Send(b, "OnDestroy", null);
            }
            foreach (var c in parts) c.destroyed = true;
            if (go != null)
            {
                foreach (var g in go.Tree().ToList()) { g.destroyed = true; objects.Remove(g); }
                go.transform.SetParent(null, false);
            }
            else ((Component)o).gameObject.components.Remove((Component)o);
        }

        /// <summary>Calls a script's message method by name, private or public, as Unity does.</summary>
        internal static void Send(Component target, string message, object value)
        {
            var m = target.GetType().GetMethod(message, All & ~BindingFlags.Static);
            if (m == null || m.GetParameters().Length > 1) return;
            try { m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { value }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        /// <summary>Points a clone's references into the copied hierarchy, as Instantiate does.</summary>
        internal static void Remap(Component c, Dictionary<object, object> map)
        {
            for (var t = c.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(All & ~BindingFlags.Static | BindingFlags.DeclaredOnly))
                    if (f.GetValue(c) is { } v && map.TryGetValue(v, out var copy)) f.SetValue(c, copy);
        }
    }
}
