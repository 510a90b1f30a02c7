// Stand-in for the Unity engine: object model (Object, GameObject, Component, Behaviour, MonoBehaviour, Transform, ScriptableObject), Instantiate/Destroy, attributes, Debug, Application, PlayerPrefs, JsonUtility, Screen, QualitySettings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum Space { World, Self }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeReference : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    public class Object
    {
        static int nextId;
        int id;
        string objectName = "";
        internal bool destroyed;

        public virtual string name
        {
            get { return objectName ?? ""; }
            set { objectName = value; }
        }

        public int GetInstanceID()
        {
            // Ids are handed out on first request, counting up from 1, so they are always positive
            // here; in Unity every object has its id from creation, and objects made at runtime
            // get negative ones.
            if (id == 0) id = ++nextId;
            return id;
        }

        public override int GetHashCode() { return GetInstanceID(); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        // Unity's null rules: a destroyed object compares equal to null and is false as a bool.
        internal static bool Dead(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool da = Dead(a), db = Dead(b);
            if (da || db) return da && db;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object exists) { return !Dead(exists); }

        public static Object Instantiate(Object original) { return Engine.Instantiate(original, null, false, false, default, default); }
        public static Object Instantiate(Object original, Transform parent) { return Engine.Instantiate(original, parent, false, false, default, default); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Engine.Instantiate(original, parent, instantiateInWorldSpace, false, default, default); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Instantiate(original, null, false, true, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Engine.Instantiate(original, parent, false, true, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

        /// <summary>Deferred: the object goes at the end of the frame in which t (scaled) seconds have passed.</summary>
        public static void Destroy(Object obj, float t = 0f) { Engine.Destroy(obj, t); }
        public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (Dead(go)) return;
            // Here a target that is not a root marks its whole root hierarchy; Unity applies
            // DontDestroyOnLoad only to root objects and warns about any other.
            go.transform.root.gameObject.sceneData = SceneData.DontDestroy;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeFlag = true;
        internal bool isAsset;
        internal bool destroying;
        internal SceneData sceneData;
        string tagName = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            Init(name, typeof(Transform));
        }

        public GameObject(string name, params Type[] components)
        {
            Init(name, typeof(Transform));
            foreach (Type t in components) AddComponent(t);
        }

        GameObject(string name, Type transformType)
        {
            Init(name, transformType);
        }

        internal static GameObject Create(string name, Type transformType) { return new GameObject(name, transformType); }

        void Init(string name, Type transformType)
        {
            this.name = name;
            sceneData = SceneData.ForNewObject();
            Engine.objects.Add(this);
            Engine.CreateComponent(this, transformType);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeFlag; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parentT)
                    if (!t.go.activeFlag) return false;
                return true;
            }
        }

        public string tag
        {
            get { return tagName; }
            // Any string is stored here; Unity throws for a tag that is not defined in the
            // project's tag list.
            set { tagName = value; }
        }

        public bool CompareTag(string tag) { return tagName == tag; }

        public void SetActive(bool value) { Engine.SetActive(this, value); }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType) { return Engine.AddComponent(this, componentType); }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t) return t;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found, true);
            return found.Count > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found, false);
            return found.ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parentT)
            {
                if (!includeInactive && !t.go.activeInHierarchy) continue;
                T c = t.go.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        static bool Collect<T>(Transform t, bool includeInactive, List<T> into, bool firstOnly)
        {
            if (!includeInactive && !t.go.activeInHierarchy) return false;
            foreach (Component c in t.go.components)
            {
                if (c is T x)
                {
                    into.Add(x);
                    if (firstOnly) return true;
                }
            }
            foreach (Transform child in t.children)
                if (Collect(child, includeInactive, into, firstOnly) && firstOnly) return true;
            return false;
        }
    }

    public class Component : Object
    {
        // Set while a component is being constructed, so its constructor can already reach gameObject.
        [ThreadStatic] internal static GameObject constructing;
        internal GameObject go;

        /// <summary>
        /// A component made with new outside the engine gets a null gameObject here; Unity warns
        /// against creating a MonoBehaviour with new.
        /// </summary>
        public Component() { go = constructing; }

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }

        public override string name
        {
            get { return go.name; }
            set { go.name = value; }
        }

        public string tag
        {
            get { return go.tag; }
            set { go.tag = value; }
        }

        public bool CompareTag(string tag) { return go.CompareTag(tag); }
        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public bool TryGetComponent<T>(out T component) { return go.TryGetComponent(out component); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return go.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>(bool includeInactive = false) { return go.GetComponentInParent<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set { Engine.SetEnabled(this, value); }
        }

        /// <summary>For scripts: true between OnEnable and OnDisable (Unity's rule).</summary>
        public bool isActiveAndEnabled
        {
            get
            {
                if (this is MonoBehaviour mb) return mb.enableCalled && !destroyed;
                return enabledFlag && !destroyed && go.activeInHierarchy && !go.isAsset;
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, enableCalled, started, deferred;

        public Coroutine StartCoroutine(IEnumerator routine) { return Coroutine.Start(this, routine); }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopAllCoroutines() { Coroutine.StopFor(this, false); }

        /// <summary>Calls the named method after time (scaled) seconds; not stopped by deactivation.</summary>
        public void Invoke(string methodName, float time) { Coroutine.StartInvoke(this, methodName, time); }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var so = (T)Activator.CreateInstance(typeof(T), true);
            Ser.InitDefaults(so, 0);
            Engine.Call(so, "Awake");
            Engine.Call(so, "OnEnable");
            return so;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Vector3 lp = Vector3.zero;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        protected Transform() { }

        public Vector3 localPosition { get { return lp; } set { lp = value; } }
        public Quaternion localRotation { get { return lr; } set { lr = value; } }
        public Vector3 localScale { get { return ls; } set { ls = value; } }

        public Vector3 position
        {
            get { return parentT == null ? lp : parentT.TransformPoint(lp); }
            set { lp = parentT == null ? value : parentT.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentT == null ? lr : parentT.rotation * lr; }
            set { lr = parentT == null ? value : Inverse(parentT.rotation) * value; }
        }

        /// <summary>Approximate like Unity's: parent scales multiplied component-wise (rotation ignored).</summary>
        public Vector3 lossyScale { get { return parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls); } }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return lr.eulerAngles; }
            set { lr = Quaternion.Euler(value); }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 m = Matrix4x4.TRS(lp, lr, ls);
                return parentT == null ? m : parentT.localToWorldMatrix * m;
            }
        }

        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public Transform parent
        {
            get { return parentT; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentT != null) t = t.parentT;
                return t;
            }
        }

        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentT)) return;
            if (!ReferenceEquals(p, null) && p.IsChildOf(this))
            {
                Debug.LogError("Cannot parent " + name + " under its own child " + p.name);
                return;
            }
            bool wasActive = go.activeInHierarchy;
            SceneData scene = root.go.sceneData;
            Vector3 wp = position, wscale = lossyScale;
            Quaternion wr = rotation;
            if (!ReferenceEquals(parentT, null)) parentT.children.RemoveAll(c => ReferenceEquals(c, this));
            parentT = p;
            if (p != null) p.children.Add(this);
            else go.sceneData = scene;
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                // Dividing by the new parent's lossy scale ignores rotation, so under rotated,
                // non-uniformly scaled parents the kept world scale only approximates Unity's; a
                // parent axis of scale 0 gives a local scale of 0 on that axis.
                ls = p == null ? wscale : Div(wscale, p.lossyScale);
            }
            bool nowActive = go.activeInHierarchy;
            if (!wasActive && nowActive) Engine.Activate(go);
            else if (wasActive && !nowActive) Engine.Deactivate(go);
        }

        public void DetachChildren()
        {
            foreach (Transform c in children.ToArray()) c.SetParent(null, true);
        }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.parentT)
                if (ReferenceEquals(t, p)) return true;
            return false;
        }

        /// <summary>Path of child names separated by '/'.</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        /// <summary>
        /// A root object reports 0 here; Unity gives its index among the scene's root objects.
        /// </summary>
        public int GetSiblingIndex() { return parentT == null ? 0 : parentT.children.FindIndex(c => ReferenceEquals(c, this)); }

        public void SetSiblingIndex(int index)
        {
            // Root objects are left in place here; Unity reorders them among the scene's roots.
            if (parentT == null) return;
            List<Transform> list = parentT.children;
            list.RemoveAll(c => ReferenceEquals(c, this));
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 q = lp + lr * Vector3.Scale(ls, p);
            return parentT == null ? q : parentT.TransformPoint(q);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 q = parentT == null ? p : parentT.InverseTransformPoint(p);
            return Div(Inverse(lr) * (q - lp), ls);
        }

        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 InverseTransformDirection(Vector3 d) { return Inverse(rotation) * d; }

        public Vector3 TransformVector(Vector3 v)
        {
            Vector3 q = lr * Vector3.Scale(ls, v);
            return parentT == null ? q : parentT.TransformVector(q);
        }

        public Vector3 InverseTransformVector(Vector3 v)
        {
            Vector3 q = parentT == null ? v : parentT.InverseTransformVector(v);
            return Div(Inverse(lr) * q, ls);
        }

        public void Translate(Vector3 translation, Space relativeTo = Space.Self)
        {
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        }

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) lr = lr * q;
            else rotation = q * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
        public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 d = worldPosition - position;
            if (d.x * d.x + d.y * d.y + d.z * d.z < 1e-10f) return;
            rotation = Quaternion.LookRotation(d, worldUp);
        }

        /// <summary>Walks the children by index, as Unity does (reparenting during the loop skips some).</summary>
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++) yield return children[i];
        }

        internal static Quaternion Inverse(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (n < 1e-12f) return Quaternion.identity;
            return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
        }

        internal static Vector3 Div(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
        }
    }

    /// <summary>The object model's bookkeeping: registries, lifecycle calls, activation, destruction, Instantiate.</summary>
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> deferred = new List<MonoBehaviour>();
        internal static readonly List<KeyValuePair<Object, double>> pendingDestroy = new List<KeyValuePair<Object, double>>();
        internal static bool building;
        static readonly Dictionary<(Type, string, Type), MethodInfo> methods = new Dictionary<(Type, string, Type), MethodInfo>();

        internal static Component CreateComponent(GameObject go, Type type)
        {
            Component c;
            Component.constructing = go;
            try { c = (Component)Activator.CreateInstance(type, true); }
            finally { Component.constructing = null; }
            c.go = go;
            Ser.InitDefaults(c, 0);
            go.components.Add(c);
            components.Add(c);
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                if (building)
                {
                    mb.deferred = true;
                    deferred.Add(mb);
                }
            }
            return c;
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return ReplaceTransform(go, type);
            Component c = CreateComponent(go, type);
            if (c is MonoBehaviour mb && !mb.deferred && !go.isAsset && go.activeInHierarchy) AwakeAndEnable(mb);
            return c;
        }

        // A Transform subclass (RectTransform) takes the place of the plain Transform.
        static Transform ReplaceTransform(GameObject go, Type type)
        {
            Transform old = go.transform;
            if (type.IsInstanceOfType(old)) return old;
            Transform t;
            Component.constructing = go;
            try { t = (Transform)Activator.CreateInstance(type, true); }
            finally { Component.constructing = null; }
            t.go = go;
            t.lp = old.lp;
            t.lr = old.lr;
            t.ls = old.ls;
            t.parentT = old.parentT;
            t.children.AddRange(old.children);
            foreach (Transform c in t.children) c.parentT = t;
            if (old.parentT != null) old.parentT.children[old.parentT.children.FindIndex(c => ReferenceEquals(c, old))] = t;
            old.children.Clear();
            old.destroyed = true;
            go.components[0] = t;
            components.Add(t);
            return t;
        }

        internal static object Call(Object target, string method)
        {
            MethodInfo m = FindMethod(target.GetType(), method, null);
            return m == null ? null : Invoke(m, target, null);
        }

        internal static object Invoke(MethodInfo m, object target, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        // A method by name anywhere in the script's class chain, private ones too. argType null: no parameters;
        // otherwise no parameters or one parameter that accepts argType.
        internal static MethodInfo FindMethod(Type type, string name, Type argType)
        {
            var key = (type, name, argType);
            if (methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0 || (argType != null && ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(argType)))
                    {
                        found = m;
                        break;
                    }
                }
            }
            methods[key] = found;
            return found;
        }

        internal static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            if (mb.enabledFlag && !mb.enableCalled && !mb.destroyed && mb.go.activeInHierarchy)
            {
                mb.enableCalled = true;
                Call(mb, "OnEnable");
                if (!mb.started) pendingStarts.Add(mb);
            }
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.activeFlag == value) return;
            bool was = go.activeInHierarchy;
            go.activeFlag = value;
            bool now = go.activeInHierarchy;
            if (!was && now) Activate(go);
            else if (was && !now) Deactivate(go);
        }

        // The object became active in the hierarchy: Awake/OnEnable on it, then on its active children.
        internal static void Activate(GameObject go)
        {
            if (go.isAsset || go.destroyed) return;
            foreach (Component c in go.components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                if (c is MonoBehaviour mb && !mb.deferred && !mb.destroyed) AwakeAndEnable(mb);
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.go.activeFlag && go.activeInHierarchy) Activate(child.go);
        }

        // The object became inactive in the hierarchy: OnDisable, and its coroutines stop.
        internal static void Deactivate(GameObject go)
        {
            if (go.isAsset || go.destroyed) return;
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    Coroutine.StopFor(mb, false);
                    if (mb.enableCalled)
                    {
                        mb.enableCalled = false;
                        Call(mb, "OnDisable");
                    }
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.go.activeFlag) Deactivate(child.go);
        }

        internal static void SetEnabled(Behaviour b, bool value)
        {
            if (b.enabledFlag == value) return;
            b.enabledFlag = value;
            if (!(b is MonoBehaviour mb) || mb.deferred || mb.destroyed || !mb.awoken || mb.go.isAsset || !mb.go.activeInHierarchy) return;
            if (value && !mb.enableCalled)
            {
                mb.enableCalled = true;
                Call(mb, "OnEnable");
                if (!mb.started) pendingStarts.Add(mb);
            }
            else if (!value && mb.enableCalled)
            {
                mb.enableCalled = false;
                Call(mb, "OnDisable");
            }
        }

        internal static void Destroy(Object obj, float t)
        {
            if (Object.Dead(obj)) return;
            pendingDestroy.Add(new KeyValuePair<Object, double>(obj, Time.frameTimeD + t));
        }

        // End of frame: everything whose time has come (including what OnDestroy calls destroy).
        internal static void ProcessDestroys()
        {
            for (int i = 0; i < pendingDestroy.Count; i++)
            {
                if (pendingDestroy[i].Value > Time.frameTimeD + 1e-6) continue;
                Object o = pendingDestroy[i].Key;
                pendingDestroy.RemoveAt(i--);
                DestroyNow(o);
            }
            Compact();
        }

        internal static void Compact()
        {
            objects.RemoveAll(o => o.destroyed);
            components.RemoveAll(c => c.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }

        internal static void DestroyNow(Object o)
        {
            if (Object.Dead(o)) return;
            if (o is GameObject go) DestroyTree(go);
            else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (o is Component c) DestroyComponent(c);
            else o.destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            if (go.destroying) return;
            go.destroying = true;
            if (go.activeInHierarchy) Deactivate(go);
            CallOnDestroy(go.transform);
            MarkDestroyed(go.transform);
            Transform p = go.transform.parentT;
            if (!ReferenceEquals(p, null)) p.children.RemoveAll(c => ReferenceEquals(c, go.transform));
        }

        static void CallOnDestroy(Transform t)
        {
            foreach (Component c in t.go.components.ToArray())
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Call(mb, "OnDestroy");
            foreach (Transform child in t.children.ToArray()) CallOnDestroy(child);
        }

        static void MarkDestroyed(Transform t)
        {
            t.go.destroyed = true;
            t.go.destroying = true;
            foreach (Component c in t.go.components)
            {
                c.destroyed = true;
                if (c is MonoBehaviour mb) Coroutine.StopFor(mb, true);
            }
            foreach (Transform child in t.children) MarkDestroyed(child);
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.enableCalled)
                {
                    mb.enableCalled = false;
                    Call(mb, "OnDisable");
                }
                if (mb.awoken) Call(mb, "OnDestroy");
                Coroutine.StopFor(mb, true);
            }
            c.destroyed = true;
            c.go.components.RemoveAll(x => ReferenceEquals(x, c));
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldStays, bool hasPose, Vector3 pos, Quaternion rot)
        {
            if (Object.Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                Object copy = Ser.CloneObject(original);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneStructure(src, map);
            root.name = src.name + "(Clone)";
            foreach (KeyValuePair<object, object> pair in map.ToArray())
                if (pair.Key is Component sc) Ser.CopyFields(sc, pair.Value, map, 0);
            Transform st = src.transform, rt = root.transform;
            if (parent != null)
            {
                rt.parentT = parent;
                parent.children.Add(rt);
            }
            if (hasPose)
            {
                rt.position = pos;
                rt.rotation = rot;
            }
            else if (parent == null || worldStays)
            {
                rt.position = st.position;
                rt.rotation = st.rotation;
                if (parent != null) rt.ls = Transform.Div(st.lossyScale, parent.lossyScale);
            }
            if (root.activeInHierarchy) Activate(root);
            return original is GameObject ? root : (Object)map[original];
        }

        static GameObject CloneStructure(GameObject src, Dictionary<object, object> map)
        {
            GameObject go = GameObject.Create(src.name, src.transform.GetType());
            go.tag = src.tag;
            go.layer = src.layer;
            go.activeFlag = src.activeFlag;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.lp = src.transform.lp;
            go.transform.lr = src.transform.lr;
            go.transform.ls = src.transform.ls;
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                Component copy = CreateComponent(go, c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).enabledFlag = b.enabledFlag;
                map[c] = copy;
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject cg = CloneStructure(child.go, map);
                cg.transform.parentT = go.transform;
                go.transform.children.Add(cg.transform);
            }
            return go;
        }
    }

    /// <summary>
    /// Unity's serialization rules, used by Instantiate (field copy), new scripts (serialized fields get
    /// default values: "" strings, empty arrays/lists, new serializable objects) and JsonUtility.
    /// Fields of user scripts follow Unity's rules (public or [SerializeField], serializable type);
    /// fields declared by stand-in types are engine state and are all copied (except [NonSerialized]).
    /// </summary>
    internal static class Ser
    {
        static readonly Dictionary<Type, FieldInfo[]> copyFields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, FieldInfo[]> jsonFields = new Dictionary<Type, FieldInfo[]>();
        static readonly object Keep = new object();
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static bool IsStub(Type t) { return t.Assembly == typeof(Object).Assembly; }
        static bool NotSerialized(FieldInfo f) { return f.IsDefined(typeof(NonSerializedAttribute), false); }

        static bool IsBase(Type t)
        {
            return t == null || t == typeof(object) || t == typeof(ValueType) || t == typeof(Object) || t == typeof(Component)
                || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(ScriptableObject);
        }

        static bool UnitySerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || NotSerialized(f)) return false;
            if (f.IsDefined(typeof(SerializeReference), false)) return true;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
            return SerializableType(f.FieldType, true);
        }

        static bool SerializableType(Type t, bool allowContainer)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return allowContainer && t.GetArrayRank() == 1 && SerializableType(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return allowContainer && SerializableType(t.GetGenericArguments()[0], false);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsPointer) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            if (t.IsValueType && IsStub(t)) return true;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static FieldInfo[] CopyFieldList(Type type)
        {
            if (copyFields.TryGetValue(type, out FieldInfo[] list)) return list;
            var found = new List<FieldInfo>();
            for (Type t = type; !IsBase(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Declared))
                    if (IsStub(t) ? !f.IsLiteral && !NotSerialized(f) : UnitySerialized(f)) found.Add(f);
            return copyFields[type] = found.ToArray();
        }

        /// <summary>
        /// Fields typed as Unity objects are left out, so ToJson never writes them and FromJson
        /// never fills them; Unity writes such a reference as its instance id.
        /// </summary>
        internal static FieldInfo[] JsonFieldList(Type type)
        {
            if (jsonFields.TryGetValue(type, out FieldInfo[] list)) return list;
            var found = new List<FieldInfo>();
            for (Type t = type; !IsBase(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Declared))
                    if (UnitySerialized(f) && !typeof(Object).IsAssignableFrom(f.FieldType)) found.Add(f);
            return jsonFields[type] = found.ToArray();
        }

        // An instance made the way Unity does: the parameterless constructor if any, otherwise no constructor
        // (stand-in types without one give null).
        internal static object CreateBlank(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            if (t.IsAbstract || t.IsInterface) return null;
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null) return ctor.Invoke(null);
            if (IsStub(t)) return null;
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        internal static object DefaultFor(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (t.IsValueType || typeof(Object).IsAssignableFrom(t) || depth > 7) return null;
            object o = CreateBlank(t);
            if (o != null && !IsStub(t)) InitDefaults(o, depth + 1);
            return o;
        }

        // Serialized fields of scripts left null get Unity's defaults.
        internal static void InitDefaults(object obj, int depth)
        {
            foreach (FieldInfo f in CopyFieldList(obj.GetType()))
            {
                if (IsStub(f.DeclaringType) || f.FieldType.IsValueType || f.GetValue(obj) != null) continue;
                if (f.IsDefined(typeof(SerializeReference), false)) continue;
                object v = DefaultFor(f.FieldType, depth);
                if (v != null) f.SetValue(obj, v);
            }
        }

        internal static Object CloneObject(Object original)
        {
            Type t = original.GetType();
            var copy = (Object)(CreateBlank(t) ?? RuntimeHelpers.GetUninitializedObject(t));
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            map[original] = copy;
            CopyFields(original, copy, map, 0);
            return copy;
        }

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in CopyFieldList(src.GetType()))
            {
                object v = CopyValue(f.GetValue(src), IsStub(f.DeclaringType), map, depth);
                if (v != Keep) f.SetValue(dst, v);
            }
        }

        // all: engine-state copy (unknown reference types shared); otherwise Unity's serialized copy.
        static object CopyValue(object v, bool all, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
            if (depth > 10) return all ? v : null;
            if (v is UnityEventBase ev) return ev.CloneWith(d => Rebind(d, map));
            if (v is Delegate del) return all ? Rebind(del, map) : Keep;
            if (v is Array a)
            {
                if (a.Rank != 1) return all ? a.Clone() : Keep;
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(Unkeep(CopyValue(a.GetValue(i), all, map, depth + 1)), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) nl.Add(Unkeep(CopyValue(e, all, map, depth + 1)));
                return nl;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                if (!all) return Keep;
                var nd = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in (IDictionary)v) nd[e.Key] = Unkeep(CopyValue(e.Value, all, map, depth + 1));
                return nd;
            }
            if (t.Namespace != null && t.Namespace.StartsWith("System"))
                return !all ? Keep : t.Namespace == "System.Collections.Generic" ? Keep : v;
            if (t.IsValueType && !t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Any(f => !f.FieldType.IsValueType)) return v;
            if (all && !t.IsValueType && !t.IsDefined(typeof(SerializableAttribute), false)) return v;
            object copy = CreateBlank(t);
            if (copy == null) return v;
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }

        static object Unkeep(object v) { return v == Keep ? null : v; }

        // Listeners whose target is inside the cloned tree are rebound to the clone.
        static Delegate Rebind(Delegate d, Dictionary<object, object> map)
        {
            Delegate result = null;
            foreach (Delegate part in d.GetInvocationList())
            {
                Delegate p = part;
                if (part.Target is Object o && map.TryGetValue(o, out object nt))
                    p = Delegate.CreateDelegate(part.GetType(), nt, part.Method);
                result = Delegate.Combine(result, p);
            }
            return result;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { exceptions.Add(exception); Console.Error.WriteLine("Exception: " + exception); }

        /// <summary>Stand-in only: every exception logged since the last Host.Reset.</summary>
        public static readonly List<Exception> exceptions = new List<Exception>();
    }

    public static class Application
    {
        static string persistentPath;

        /// <summary>Settable by the host (stand-in); defaults to a folder under the system temp folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                string p = persistentPath ?? Path.Combine(Path.GetTempPath(), "unity-standin", "persistentData");
                Directory.CreateDirectory(p);
                return p;
            }
            set { persistentPath = value; }
        }

        /// <summary>
        /// Always true here; Unity gives false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }

        /// <summary>Stand-in only: every URL passed to OpenURL.</summary>
        public static readonly List<string> openedUrls = new List<string>();

        /// <summary>Stand-in only: Quit was called.</summary>
        public static bool quitRequested;

        public static void OpenURL(string url)
        {
            Console.WriteLine("[Application.OpenURL] " + url);
            openedUrls.Add(url);
        }

        /// <summary>
        /// Nothing exits here: the flag is recorded and the program runs on; Unity closes the
        /// player and ignores the call in the editor.
        /// </summary>
        public static void Quit()
        {
            Console.WriteLine("[Application.Quit]");
            quitRequested = true;
        }
    }

    /// <summary>Kept in memory; Save() (and Host.Reset, like quitting) writes PlayerPrefs.json under persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedFrom;

        static Dictionary<string, object> Values
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                // A changed persistentDataPath switches to the file in the new folder and drops
                // any values set but not yet saved.
                if (values != null && loadedFrom == path) return values;
                values = new Dictionary<string, object>();
                loadedFrom = path;
                if (File.Exists(path))
                {
                    foreach (JProperty p in JObject.Parse(File.ReadAllText(path)).Properties())
                    {
                        if (p.Value.Type == JTokenType.Integer) values[p.Name] = (int)p.Value;
                        else if (p.Value.Type == JTokenType.Float) values[p.Name] = (float)p.Value;
                        else values[p.Name] = (string)p.Value;
                    }
                }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static void SetInt(string key, int value) { Values[key] = value; }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static void SetString(string key, string value) { Values[key] = value; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); }

        public static void Save()
        {
            Dictionary<string, object> v = Values;
            Directory.CreateDirectory(Path.GetDirectoryName(loadedFrom));
            File.WriteAllText(loadedFrom, JsonConvert.SerializeObject(v, Formatting.Indented));
        }

        // Host.Reset: saved as on quit, then dropped so the next use reads the file again.
        internal static void Flush()
        {
            if (values == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(loadedFrom));
            File.WriteAllText(loadedFrom, JsonConvert.SerializeObject(values, Formatting.Indented));
            values = null;
        }
    }

    /// <summary>Newtonsoft.Json with Unity's field rules: public and [SerializeField] fields of serializable types, no properties, no nested collections or dictionaries.</summary>
    public static class JsonUtility
    {
        sealed class Resolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return Ser.JsonFieldList(objectType).Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                p.ValueProvider = new FieldValue((FieldInfo)member);
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract c = base.CreateObjectContract(objectType);
                c.DefaultCreator = () => Ser.CreateBlank(objectType) ?? RuntimeHelpers.GetUninitializedObject(objectType);
                c.DefaultCreatorNonPublic = false;
                return c;
            }
        }

        // Unity writes a null string/list/serializable object as its empty value.
        sealed class FieldValue : IValueProvider
        {
            readonly FieldInfo field;
            public FieldValue(FieldInfo field) { this.field = field; }
            public object GetValue(object target) { return field.GetValue(target) ?? Ser.DefaultFor(field.FieldType, 0); }
            public void SetValue(object target, object value) { field.SetValue(target, value); }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new Resolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        public static string ToJson(object obj, bool prettyPrint = false)
        {
            if (obj == null) return "";
            var sw = new StringWriter();
            using (var w = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
                JsonSerializer.Create(settings).Serialize(w, obj);
            return sw.ToString();
        }

        /// <summary>Text that is not JSON throws ArgumentException, as Unity's does.</summary>
        public static T FromJson<T>(string json)
        {
            try
            {
                // T is not checked here, so a MonoBehaviour type comes back with a null
                // gameObject; Unity throws ArgumentException for MonoBehaviour and
                // ScriptableObject types.
                return JsonConvert.DeserializeObject<T>(json, settings);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public override string ToString() { return width + " x " + height; }
    }

    /// <summary>A fixed monitor: 1920x1080 fullscreen. Like Unity, sizes are listed once per refresh rate (so some repeat).</summary>
    public static class Screen
    {
        static readonly int[] sizes = { 1280, 720, 1280, 720, 1920, 1080, 1920, 1080, 2560, 1440 };

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        /// <summary>
        /// Follows SetResolution here even when not full screen; in Unity a windowed player gets
        /// the desktop's resolution.
        /// </summary>
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }

        public static Resolution[] resolutions
        {
            get
            {
                var list = new Resolution[sizes.Length / 2];
                for (int i = 0; i < list.Length; i++) list[i] = new Resolution { width = sizes[2 * i], height = sizes[2 * i + 1] };
                return list;
            }
        }

        /// <summary>
        /// Applied at once here; Unity switches resolution only when the current frame ends, so
        /// width and height change later there.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        internal static void ResetState()
        {
            SetResolution(1920, 1080, true);
        }
    }

    /// <summary>Three levels as in a URP project template (Performant, Balanced, High Fidelity); starts at the highest.</summary>
    public static class QualitySettings
    {
        const int levels = 3;
        static int level = levels - 1;

        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { level = Math.Max(0, Math.Min(index, levels - 1)); }
        internal static void ResetState() { level = levels - 1; }
    }
}
