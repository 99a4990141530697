/*
 * Stand-in for the Unity engine's object model, not the engine itself: Object, GameObject,
 * Component, MonoBehaviour and Transform as plain C# objects that hold the hierarchy and the
 * components set on them. Destroy acts at once; a destroyed object compares equal to null, as in
 * Unity, and leaves its parent.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private bool destroyed;

        public virtual string name { get; set; }

        public static void Destroy(Object obj)
        {
            if (obj != null)
                obj.DestroyNow();
        }

        /// <summary>
        /// Copies the whole hierarchy of the original with a copy of each component's settings,
        /// and puts the copy under the parent, named as Unity names a clone.
        /// </summary>
        public static GameObject Instantiate(
            GameObject original,
            Transform parent,
            bool instantiateInWorldSpace)
        {
            // Copy attaches shallow clones and runs no Awake, whereas Unity calls Awake on the
            // copy's active MonoBehaviours; fields that point at objects inside the original
            // hierarchy still point there, while Unity redirects them to the matching copies.
            GameObject copy = original.Copy();

            copy.name = original.name + "(Clone)";
            copy.transform.SetParent(parent, instantiateInWorldSpace);

            return copy;
        }

        internal virtual void DestroyNow()
        {
            destroyed = true;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;

            if (aNull || bNull)
                return aNull && bNull;

            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return this == other as Object;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            activeSelf = true;
            transform = new Transform();
            Attach(transform);
        }

        public Transform transform { get; }

        public int layer { get; set; }

        public bool activeSelf { get; private set; }

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        /// <summary>
        /// Creates the component; a MonoBehaviour's Awake runs at once, and a ParticleSystem gets
        /// the ParticleSystemRenderer that Unity adds beside it.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            T component = (T)Activator.CreateInstance(typeof(T), true);

            Attach(component);

            if (component is ParticleSystem && GetComponent<ParticleSystemRenderer>() == null)
                AddComponent<ParticleSystemRenderer>();

            MethodInfo awake = typeof(T).GetMethod(
                "Awake",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            // Awake runs whether or not the object is active, and OnEnable never runs, whereas
            // Unity calls Awake only on an active object and follows it with OnEnable.
            if (component is MonoBehaviour && awake != null)
                awake.Invoke(component, null);

            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T match)
                    return match;
            }

            return default(T);
        }

        /// <summary>
        /// This object's components and those of every child below it, depth first; inactive
        /// objects are left out unless includeInactive is set.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();

            Collect(found, includeInactive);

            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            // Only this object's own flag is checked, so an active object under an inactive parent
            // still returns its components, whereas Unity returns none from an object that is
            // inactive in the hierarchy.
            if (!includeInactive && !activeSelf)
                return;

            foreach (Component component in components)
            {
                if (component is T match)
                    found.Add(match);
            }

            foreach (Transform child in transform.Children)
                child.gameObject.Collect(found, includeInactive);
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        internal void Detach(Component component)
        {
            components.Remove(component);
        }

        internal GameObject Copy()
        {
            GameObject copy = new GameObject(name);

            copy.layer = layer;
            copy.activeSelf = activeSelf;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;

            foreach (Component component in components)
            {
                if (!(component is Transform))
                    copy.Attach(component.Clone());
            }

            foreach (Transform child in transform.Children)
                child.gameObject.Copy().transform.SetParent(copy.transform, false);

            return copy;
        }

        internal override void DestroyNow()
        {
            foreach (Transform child in transform.Children)
                child.gameObject.DestroyNow();

            foreach (Component component in components)
                component.MarkDestroyed();

            transform.SetParent(null, false);
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        /// <summary>
        /// A shallow copy of the settings; components holding mutable parts copy those too.
        /// </summary>
        internal virtual Component Clone()
        {
            return (Component)MemberwiseClone();
        }

        internal void MarkDestroyed()
        {
            base.DestroyNow();
        }

        internal override void DestroyNow()
        {
            gameObject.Detach(this);
            base.DestroyNow();
        }
    }

    public class MonoBehaviour : Component
    {
    }

    /// <summary>
    /// Local position, rotation and scale compose through the parents into world values.
    /// </summary>
    public class Transform : Component
    {
        private readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        internal Transform[] Children
        {
            get { return children.ToArray(); }
        }

        /// <summary>
        /// The world position can only be read here, while Unity's Transform.position also has a
        /// setter.
        /// </summary>
        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.TransformPoint(localPosition); }
        }

        public Quaternion rotation
        {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            get { return parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;

            if (parent != null)
                parent.children.Remove(this);

            parent = newParent;

            if (parent != null)
                parent.children.Add(this);

            if (!worldPositionStays)
                return;

            localPosition = parent == null ? worldPosition : parent.InverseTransformPoint(worldPosition);
            rotation = worldRotation;
            localScale = parent == null ? worldScale : Vector3.Divide(worldScale, parent.lossyScale);
        }

        /// <summary>
        /// Follows a slash-separated path of child names below this transform.
        /// </summary>
        public Transform Find(string path)
        {
            Transform current = this;

            foreach (string part in path.Split('/'))
            {
                current = current.children.Find(child => child.name == part);

                if (current == null)
                    return null;
            }

            return current;
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            return InverseTransformVector(point - position);
        }

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            return Vector3.Divide(Quaternion.Inverse(rotation) * vector, lossyScale);
        }

        private Vector3 TransformPoint(Vector3 point)
        {
            return position + rotation * Vector3.Scale(lossyScale, point);
        }
    }
}
