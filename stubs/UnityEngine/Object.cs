// Stand-in for the Unity engine: objects, components, messages and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object
    {
        public virtual string name { get; set; }

        // A destroyed object compares equal to null, as in the engine.
        internal virtual bool alive => true;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || !a.alive, bNull = b is null || !b.alive;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object o) => o is Object other && this == other;
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Unlike Unity, only a GameObject can be cloned here. A component passed in gives null
        /// from the cast, and Copy then throws. The clone is also always made active, whereas Unity
        /// keeps the original's active state.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject copy = GameObject.Copy(original as GameObject, null);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.name = original.name + "(Clone)";
            copy.SetActive(true);
            return copy as T;
        }

        /// <summary>
        /// Unlike Unity, a component passed in throws on the cast instead of being removed. With no
        /// delay, the object and its children are destroyed at once rather than at the end of the
        /// frame.
        /// </summary>
        public static void Destroy(Object obj, float t = 0)
        {
            if (t <= 0) ((GameObject)obj).DestroyNow();
            else Host.destroyAt[(GameObject)obj] = Time.time + t;
        }

        public static T[] FindObjectsOfType<T>() where T : Component =>
            GameObject.Active().SelectMany(go => go.components.OfType<T>()).ToArray();
        public static T FindObjectOfType<T>() where T : Component => FindObjectsOfType<T>().FirstOrDefault();
        public static Object FindObjectOfType(Type type) =>
            GameObject.Active().SelectMany(go => go.components).FirstOrDefault(type.IsInstanceOfType);
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool destroyed;
        public string tag = "Untagged";
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }
        public GameObject gameObject => this;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            all.Add(this);
        }

        internal override bool alive => !destroyed;
        public bool activeInHierarchy => !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal static IEnumerable<GameObject> Active() => all.Where(go => go.activeInHierarchy).ToArray();
        internal IEnumerable<GameObject> Hierarchy() =>
            new[] { this }.Concat(transform.children.ToArray().SelectMany(c => c.gameObject.Hierarchy()));

        public static GameObject Find(string name) => Active().FirstOrDefault(go => go.name == name);
        public static GameObject FindGameObjectWithTag(string tag) => Active().FirstOrDefault(go => go.tag == tag);

        public T AddComponent<T>() where T : Component
        {
            T component = Activator.CreateInstance<T>();
            component.gameObject = this;
            components.Add(component);
            if (activeInHierarchy) component.Awaken();
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() where T : Component => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>() where T : Component =>
            Hierarchy().Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<T>()).ToArray();

        public void SetActive(bool value)
        {
            activeSelf = value;
            foreach (Component c in GetComponentsInChildren<Component>()) c.Awaken();
            // Deactivating an object stops the coroutines of its behaviours, as in the engine.
            if (!value) foreach (MonoBehaviour b in Hierarchy().SelectMany(go => go.components.OfType<MonoBehaviour>())) b.routines.Clear();
        }

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToArray()) received |= b.Message(methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        internal void DestroyNow()
        {
            foreach (GameObject go in Hierarchy().ToArray())
            {
                go.destroyed = true;
                all.Remove(go);
            }
            transform.SetParent(null);
        }

        internal static GameObject Copy(GameObject original, Transform parent)
        {
            GameObject copy = new GameObject(original.name) { tag = original.tag, layer = original.layer };
            copy.activeSelf = parent != null && original.activeSelf;
            copy.transform.parent = parent;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            // Components are shallow copies made by MemberwiseClone. A field that points at
            // another object inside the original still points there in the clone, whereas Unity
            // remaps such references to the copied objects.
            foreach (Component c in original.components.Skip(1)) copy.components.Add(c.CloneTo(copy));
            foreach (Transform child in original.transform.children) Copy(child.gameObject, copy.transform);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        internal bool awoken;
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        internal override bool alive => gameObject != null && gameObject.alive;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() where T : Component => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() where T : Component => gameObject.GetComponentsInChildren<T>();

        internal virtual Component CloneTo(GameObject owner)
        {
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            copy.awoken = false;
            return copy;
        }

        internal virtual void Awaken() => awoken = true;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal string name;
        internal float resumeAt;
        internal int resumeFrame;
    }

    public class MonoBehaviour : Behaviour
    {
        internal List<Coroutine> routines = new List<Coroutine>();
        internal bool started;

        internal override Component CloneTo(GameObject owner)
        {
            MonoBehaviour copy = (MonoBehaviour)base.CloneTo(owner);
            copy.routines = new List<Coroutine>();
            copy.started = false;
            return copy;
        }

        internal override void Awaken()
        {
            if (awoken) return;
            base.Awaken();
            Message("Awake", null);
        }

        // Calls the method of that name, public or private; a returned IEnumerator runs as a coroutine.
        // As in the engine, an exception in a script is logged and the game goes on.
        internal bool Message(string methodName, object value, string routineName = null)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null) return false;
            try
            {
                object result = method.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { value });
                if (result is IEnumerator routine) Run(routine, routineName);
            }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
            return true;
        }

        public Coroutine StartCoroutine(IEnumerator routine) => Run(routine, null);
        public void StartCoroutine(string methodName, object value = null) => Message(methodName, value, methodName);
        public void StopCoroutine(string methodName) => routines.RemoveAll(c => c.name == methodName);

        Coroutine Run(IEnumerator routine, string name)
        {
            Coroutine c = new Coroutine { routine = routine, name = name };
            routines.Add(c);
            Step(c);
            return c;
        }

        internal void Step(Coroutine c)
        {
            bool running;
            try { running = c.routine.MoveNext(); }
            catch (Exception e) { Debug.LogError(e); running = false; }
            if (!running) { routines.Remove(c); return; }
            c.resumeFrame = Time.frameCount + 1;
            c.resumeAt = c.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}
