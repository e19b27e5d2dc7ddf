// Stand-in for the engine's host part: the scene's object list, the life cycle (Awake, Start, Update,
// FixedUpdate), coroutines, delayed destroys, Instantiate's copying, scene loading and the frame loop.
// Frames last a fixed 1/60 s and physics steps 0.02 s, so that runs repeat.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// Unity measures how long each frame really took, scaled by Time.timeScale; this stub
        /// always returns the same value.
        /// </summary>
        public static float deltaTime => Engine.frameTime;
    }

    public static class Engine
    {
        public const float frameTime = 1f / 60;
        public const float fixedTime = 0.02f;

        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<(Object obj, float time)> destroys = new List<(Object, float)>();
        internal static bool building;
        internal static bool inFrame;
        static float physicsTime;
        static int frame;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Empties the scene and sets time, input and randomness back to a program's start.</summary>
        public static void Reset()
        {
            Clear();
            Time.time = 0;
            physicsTime = 0;
            // Random is seeded with 0 here, whereas Unity seeds it differently at each start, so
            // random values repeat from run to run.
            Random.InitState(0);
            Input.buttons.Clear();
            Input.keysDown.Clear();
            Application.quitRequested = false;
            SceneManager.pending = -1;
        }

        /// <summary>Destroys the whole scene at once, with what is waiting to run in it.</summary>
        internal static void Clear()
        {
            objects.ToList().ForEach(DestroyNow);
            coroutines.Clear();
            destroys.Clear();
            Physics2D.touching.Clear();
        }

        /// <summary>Takes a built hierarchy out of the scene, to serve as a prefab for Instantiate.</summary>
        public static GameObject Prefab(GameObject root)
        {
            foreach (GameObject go in Hierarchy(root))
            {
                go.prefab = true;
                objects.Remove(go);
            }
            return root;
        }

        /// <summary>Active, not destroyed scene objects.</summary>
        internal static IEnumerable<GameObject> Live() => objects.Where(go => go && go.activeInHierarchy).ToList();

        internal static IEnumerable<GameObject> Hierarchy(GameObject root)
            => new[] { root }.Concat(root.transform.children.SelectMany(c => Hierarchy(c.gameObject)));

        internal static void AwakeAll(IEnumerable<GameObject> gameObjects)
        {
            if (building)
            {
                return;
            }
            foreach (GameObject go in gameObjects.ToList())
            {
                if (!go.prefab && go.activeInHierarchy)
                {
                    foreach (Component c in go.components.Where(c => !c.awoken).ToList())
                    {
                        c.awoken = true;
                        Call(c, "Awake");
                    }
                }
            }
        }

        internal static MethodInfo Method(Type type, string name)
        {
            if (!methods.TryGetValue((type, name), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                }
                methods[(type, name)] = method;
            }
            return method;
        }

        internal static void Call(Component c, string name, params object[] args)
        {
            MethodInfo method = Method(c.GetType(), name);
            if (method != null)
            {
                try
                {
                    method.Invoke(c, method.GetParameters().Length == 0 ? null : args);
                }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        /// <summary>Sends a message, such as OnApplicationPause, to every script of the scene.</summary>
        public static void SendMessageToAll(string name, object arg)
        {
            foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>())
            {
                Call(b, name, arg);
            }
        }

        static void Dispatch(string name)
        {
            foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>())
            {
                if (b && b.enabled && b.gameObject.activeInHierarchy)
                {
                    if (!b.started)
                    {
                        b.started = true;
                        Call(b, "Start");
                    }
                    if (name != null)
                    {
                        Call(b, name);
                    }
                }
            }
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Frame();
            }
        }

        public static void Frame()
        {
            frame++;
            inFrame = true;
            Time.time += frameTime;
            Dispatch(null);
            while (physicsTime <= Time.time)
            {
                physicsTime += fixedTime;
                Dispatch("FixedUpdate");
                Physics2D.Step(fixedTime);
            }
            Dispatch("Update");
            foreach (Coroutine c in coroutines.ToList())
            {
                if (coroutines.Contains(c) && c.ranInFrame != frame && c.resumeAt <= Time.time)
                {
                    Step(c);
                }
            }
            foreach (var d in destroys.Where(d => d.time <= Time.time).ToList())
            {
                destroys.Remove(d);
                DestroyNow(d.obj);
            }
            Input.keysDown.Clear();
            inFrame = false;
            SceneManager.LoadPending();
        }

        internal static Coroutine Run(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine c = new Coroutine { owner = owner, methodName = methodName };
            c.routines.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        /// <summary>Runs a coroutine to its next yield; ends it with its object.</summary>
        static void Step(Coroutine c)
        {
            c.ranInFrame = frame;
            if (!c.owner || !c.owner.gameObject.activeInHierarchy)
            {
                coroutines.Remove(c);
                return;
            }
            while (c.routines.Count > 0)
            {
                IEnumerator top = c.routines.Peek();
                if (!top.MoveNext())
                {
                    c.routines.Pop();
                    continue;
                }
                if (top.Current is WaitForSeconds wait)
                {
                    c.resumeAt = Time.time + wait.seconds;
                }
                else if (top.Current is IEnumerator nested)
                {
                    c.routines.Push(nested);
                    continue;
                }
                return;
            }
            coroutines.Remove(c);
        }

        static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (GameObject g in Hierarchy(go).ToList())
                {
                    g.destroyed = true;
                    g.components.ForEach(c => c.destroyed = true);
                    objects.Remove(g);
                }
                go.transform.parent?.children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
        }

        /// <summary>
        /// Copies an object's hierarchy with all its components. References inside the copy point at the
        /// copies; arrays and lists are the copy's own; references to anything outside stay as they are.
        /// </summary>
        internal static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            GameObject root = original is Component oc ? oc.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<object, object>();
            foreach (GameObject go in Hierarchy(root))
            {
                map[go] = go.Copy();
                foreach (Component c in go.components)
                {
                    map[c] = c.Copy();
                }
            }
            foreach (var pair in map.ToList())
            {
                Object copy = (Object)pair.Value;
                for (Type t = copy.GetType(); t != typeof(Object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    {
                        f.SetValue(copy, typeof(Delegate).IsAssignableFrom(f.FieldType) ? null : Remap(f.GetValue(pair.Key), map));
                    }
                }
                if (copy is Component component)
                {
                    component.awoken = false;
                    component.started = false;
                    component.OnCloned();
                }
            }
            GameObject clone = (GameObject)map[root];
            clone.name = root.name + "(Clone)";
            clone.transform.parent = null;
            foreach (GameObject go in Hierarchy(clone))
            {
                go.prefab = false;
                objects.Add(go);
            }
            clone.transform.localPosition = root.transform.position;
            clone.transform.localAngle = root.transform.eulerAngles.z;
            if (parent != null)
            {
                clone.transform.parent = parent;
            }
            if (position.HasValue)
            {
                clone.transform.position = position.Value;
                clone.transform.eulerAngles = new Vector3(0, 0, rotation.Value.z);
            }
            AwakeAll(Hierarchy(clone));
            return original is GameObject ? (T)(Object)clone : (T)map[original];
        }

        static object Remap(object value, Dictionary<object, object> map)
        {
            if (value == null)
            {
                return null;
            }
            if (map.TryGetValue(value, out object copy))
            {
                return copy;
            }
            if (value is Array array)
            {
                Array own = (Array)array.Clone();
                for (int i = 0; i < own.Length; i++)
                {
                    own.SetValue(Remap(own.GetValue(i), map), i);
                }
                return own;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                IList own = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    own.Add(Remap(item, map));
                }
                return own;
            }
            return value;
        }
    }
}
