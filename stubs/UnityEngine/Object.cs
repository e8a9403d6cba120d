// Stand-in for Unity's object model (UnityEngine.CoreModule): Object with Unity's destroyed-equals-null rule,
// GameObject, Component, Transform hierarchy, Instantiate cloning hierarchies and assets.
using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine
{
    [Flags] public enum HideFlags { None = 0, DontUnloadUnusedAsset = 32 }

    public class Object : Il2CppObjectBase
    {
        private string _name = "";
        public virtual string name { get => _name; set => _name = value; }
        public HideFlags hideFlags;
        internal bool Destroyed;

        private static bool Alive(Object o) => o is not null && !o.Destroyed;
        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b)) return true;
            bool la = Alive(a), lb = Alive(b);
            if (!la || !lb) return !la && !lb;
            return false;
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && !Alive(this);
        public override int GetHashCode() => Pointer.GetHashCode();
        public override string ToString() => name;

        /// <summary>
        /// Destruction is immediate here, so the object counts as null right after the call,
        /// whereas Unity defers Destroy to the end of the frame.
        /// </summary>
        public static void Destroy(Object o) { if (Alive(o)) o.OnDestroy(); }
        public static void DontDestroyOnLoad(Object o)
        {
            var go = o as GameObject ?? (o as Component)?.gameObject;
            // The root is marked even for a child object, whereas Unity applies DontDestroyOnLoad
            // only to root GameObjects or their components and warns otherwise.
            if (go != null) go.transform.root.gameObject.KeepOnLoad = true;
        }
        internal virtual void OnDestroy() => Destroyed = true;

        /// <summary>A copy of this object; a GameObject copies its whole hierarchy.</summary>
        protected internal virtual Object CloneObject()
        {
            // A Component sent to Instantiate is copied alone and still points at the original's
            // GameObject, whereas Unity clones the whole GameObject and returns the matching
            // component.
            var c = (Object)MemberwiseClone();
            c.NewPointer();
            c.Destroyed = false;
            return c;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var c = (T)original.CloneObject();
            c.name = original.name + "(Clone)";
            return c;
        }
    }

    public sealed class GameObject : Object
    {
        /// <summary>Every live GameObject, so a scene change can clear the ones not kept.</summary>
        public static readonly List<GameObject> All = new();
        internal readonly List<Component> Components = new();
        internal bool KeepOnLoad;
        private bool _active = true;
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            var t = new Transform();
            t.Attach(this);
            All.Add(this);
        }

        public Transform transform => Components.Count > 0 ? (Transform)Components[0] : null;
        public GameObject gameObject => this;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool on) => _active = on;

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T();
            if (c is Transform t)
            {
                // A RectTransform takes the place of the plain Transform, keeping its place in the tree.
                t.TakeOver(transform);
                Components[0] = t;
                t.SetOwner(this);
                return c;
            }
            c.Attach(this);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in Components) if (c is T t && !c.Destroyed) return t;
            return default;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in Components) if (c is T t && !c.Destroyed) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            // Inactive GameObjects on the way up are searched too, whereas Unity's
            // GetComponentInParent skips them by default.
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public T GetComponentInChildren<T>()
        {
            var all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, list, includeInactive);
            return list.ToArray();
        }

        private static void Collect<T>(GameObject go, List<T> into, bool inactive)
        {
            if (!inactive && !go.activeInHierarchy) return;
            foreach (var c in go.Components) if (c is T t && !c.Destroyed) into.Add(t);
            foreach (var child in go.transform.Children) Collect(child.gameObject, into, inactive);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            // Every primitive gets a BoxCollider here, whereas Unity gives spheres a
            // SphereCollider, capsules and cylinders a CapsuleCollider, and planes and quads a
            // MeshCollider.
            var box = go.AddComponent<BoxCollider>();
            box.size = type == PrimitiveType.Quad ? new Vector3(1, 1, 0) : type == PrimitiveType.Cylinder ? new Vector3(1, 2, 1) : Vector3.one;
            return go;
        }

        internal override void OnDestroy()
        {
            foreach (var child in transform.Children.ToArray()) child.gameObject.OnDestroy();
            foreach (var c in Components) c.Destroyed = true;
            transform.SetParent(null);
            All.Remove(this);
            base.OnDestroy();
        }

        protected internal override Object CloneObject()
        {
            var go = new GameObject(name) { _active = _active, layer = layer };
            var t = go.transform;
            t.localPosition = transform.localPosition;
            t.localRotation = transform.localRotation;
            t.localScale = transform.localScale;
            // Starting at 1 skips the transform, so a RectTransform on the original becomes a
            // plain Transform in the copy, whereas Unity keeps the RectTransform.
            for (int i = 1; i < Components.Count; i++)
            {
                if (Components[i].Destroyed) continue;
                var c = (Component)Components[i].CloneObject();
                c.Attach(go);
            }
            foreach (var child in transform.Children)
            {
                var cc = (GameObject)child.gameObject.CloneObject();
                cc.transform.SetParent(t, false);
            }
            return go;
        }
    }

    public class Component : Object
    {
        private GameObject _go;
        public GameObject gameObject => _go;
        public Transform transform => _go?.transform;
        public override string name { get => _go?.name ?? base.name; set { if (_go != null) _go.name = value; else base.name = value; } }
        internal void Attach(GameObject go) { _go = go; go.Components.Add(this); }
        internal void SetOwner(GameObject go) => _go = go;
        public T GetComponent<T>() => _go.GetComponent<T>();
        public T GetComponentInParent<T>() => _go.GetComponentInParent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _go.GetComponentsInChildren<T>(includeInactive);
        internal override void OnDestroy() { _go?.Components.Remove(this); base.OnDestroy(); }
    }

    public class Behaviour : Component { public bool enabled = true; }
    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new();
        private Transform _parent;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => _parent; set => SetParent(value); }
        public Transform root => _parent == null ? this : _parent.root;

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = localPosition + localRotation * Vector3.Scale(localScale, p);
            return _parent == null ? local : _parent.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 w)
        {
            var p = _parent == null ? w : _parent.InverseTransformPoint(w);
            var q = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(Div(q.x, localScale.x), Div(q.y, localScale.y), Div(q.z, localScale.z));
        }
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        private static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position; Quaternion rot = rotation;
            _parent?.Children.Remove(this);
            _parent = p;
            p?.Children.Add(this);
            // Only position and rotation are kept; localScale is left as is, whereas Unity also
            // adjusts it to keep the world scale.
            if (worldPositionStays) { position = pos; rotation = rot; }
        }

        /// <summary>A direct child by name, or a path of names split by '/'.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.Children) if (c.gameObject.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        internal void TakeOver(Transform old)
        {
            localPosition = old.localPosition; localRotation = old.localRotation; localScale = old.localScale;
            _parent = old._parent;
            if (_parent != null) _parent.Children[_parent.Children.IndexOf(old)] = this;
            Children.AddRange(old.Children);
            foreach (var c in Children) c._parent = this;
        }
    }
}
