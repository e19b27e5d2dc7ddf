// Stand-in for the engine's object model (UnityEngine): objects, game objects, components, transforms and
// coroutines. The host part that the engine itself would play is in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        internal bool destroyed;

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (!a && !b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        internal Object Copy() => (Object)MemberwiseClone();

        public static T Instantiate<T>(T original) where T : Object => Engine.Clone(original, null, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Clone(original, parent, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => Engine.Clone(original, null, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => Engine.Clone(original, parent, position, rotation);

        public static void Destroy(Object obj, float t = 0)
        {
            Engine.destroys.Add((obj, Time.time + t));
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object
            => Engine.Live().SelectMany(go => go.components).OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool prefab;
        bool active = true;

        public string tag = "Untagged";
        public Transform transform;
        public GameObject gameObject => this;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform();
            transform.Attach(this);
            Engine.objects.Add(this);
        }

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            active = value;
            if (value)
            {
                Engine.AwakeAll(Engine.Hierarchy(this));
            }
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.Attach(this);
            Engine.AwakeAll(new[] { this });
            return component;
        }

        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();

        /// <summary>
        /// A tag that is not defined just matches nothing and gives an empty array here, while
        /// Unity throws for such a tag.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Live().Where(go => go.tag == tag).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject;

        internal bool awoken;
        internal bool started;

        internal void Attach(GameObject owner)
        {
            gameObject = owner;
            owner.components.Add(this);
        }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>Gives a copy its own state where sharing it with the original would be wrong.</summary>
        internal virtual void OnCloned()
        {
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.Run(this, routine, null);

        public Coroutine StartCoroutine(string methodName)
            => Engine.Run(this, (IEnumerator)Engine.Method(GetType(), methodName).Invoke(this, null), methodName);

        public void StopCoroutine(string methodName)
        {
            Engine.coroutines.RemoveAll(c => c.owner == this && c.methodName == methodName);
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal string methodName;
        internal Stack<IEnumerator> routines = new Stack<IEnumerator>();
        internal float resumeAt;
        internal int ranInFrame;
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>Position, z rotation and scale, each relative to the parent.</summary>
    public class Transform : Component, IEnumerable
    {
        public Vector3 localPosition;
        internal float localAngle;
        public Vector3 localScale = new Vector3(1, 1, 1);
        internal List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 worldPosition = position;
                float worldAngle = Angle;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = worldPosition;
                Angle = worldAngle;
            }
        }

        float Angle
        {
            get => localAngle + (parent is null ? 0 : parent.Angle);
            set => localAngle = value - (parent is null ? 0 : parent.Angle);
        }

        public Vector3 position
        {
            get => parent is null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent is null ? value : parent.InverseTransformPoint(value);
        }

        public Vector3 eulerAngles
        {
            get => new Vector3(0, 0, ((Angle % 360) + 360) % 360);
            set => Angle = value.z;
        }

        public Vector3 up => Rotate(Vector3.up, Angle);
        public Vector3 right => Rotate(Vector3.right, Angle);

        public Vector3 lossyScale
        {
            get
            {
                Vector3 p = parent is null ? new Vector3(1, 1, 1) : parent.lossyScale;
                return new Vector3(localScale.x * p.x, localScale.y * p.y, localScale.z * p.z);
            }
        }

        static Vector3 Rotate(Vector3 v, float degrees)
        {
            float a = degrees * Mathf.Deg2Rad;
            return new Vector3(v.x * Mathf.Cos(a) - v.y * Mathf.Sin(a), v.x * Mathf.Sin(a) + v.y * Mathf.Cos(a), v.z);
        }

        Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPosition + Rotate(new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z), localAngle);
            return parent is null ? local : parent.TransformPoint(local);
        }

        Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = Rotate((parent is null ? p : parent.InverseTransformPoint(p)) - localPosition, -localAngle);
            return new Vector3(Divide(local.x, localScale.x), Divide(local.y, localScale.y), Divide(local.z, localScale.z));
        }

        static float Divide(float a, float b) => b == 0 ? 0 : a / b;

        /// <summary>
        /// Matches only a direct child by exact name; Unity's Find also takes a slash-separated
        /// path to reach deeper children.
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(c => c.name == name);

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }
}
