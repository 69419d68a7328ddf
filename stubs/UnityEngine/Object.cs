// Stand-in for the Unity engine, not its code: the object model that src/ calls, written from
// those calls. Objects, components and their lookup; the scene loop that runs them is SceneLoop.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static int lastInstanceId;
        private int instanceId = ++lastInstanceId;

        public int GetInstanceID() => instanceId;

        /// <summary>
        /// Copies a GameObject with its children and components, puts the copy in the scene and
        /// wakes it at once.
        /// </summary>
        public static GameObject Instantiate(GameObject original)
        {
            var copy = original.Copy();
            SceneLoop.Add(copy);
            return copy;
        }

        internal Object CopyWithNewId()
        {
            var copy = (Object)MemberwiseClone();
            copy.instanceId = ++lastInstanceId;
            return copy;
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public string name { get; set; }
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy =>
            activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal IEnumerable<Component> Components => components;

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());

        /// <summary>Takes interfaces too: the first component of this object that is a T.</summary>
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>This object's and its descendants' components, active objects only.</summary>
        public T[] GetComponentsInChildren<T>() =>
            SelfAndDescendants().Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();

        internal IEnumerable<GameObject> SelfAndDescendants() =>
            new[] { this }.Concat(transform.children.SelectMany(child => child.gameObject.SelfAndDescendants()));

        internal GameObject Copy()
        {
            var copy = new GameObject(name) { activeSelf = activeSelf };
            transform.CopyLocalTo(copy.transform);
            foreach (var component in components.Where(c => !(c is Transform)))
            {
                copy.Attach(component.CopyComponent());
            }
            foreach (var child in transform.children)
            {
                child.gameObject.Copy().transform.AttachTo(copy.transform);
            }
            return copy;
        }

        private Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>A copy of this component with its fields, for the copy of its object.</summary>
        internal virtual Component CopyComponent() => (Component)CopyWithNewId();
    }

    public class MonoBehaviour : Component
    {
    }
}
