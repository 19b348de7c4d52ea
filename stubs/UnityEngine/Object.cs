// Stand-in for the Unity engine: the scene's objects (GameObject, Component, Transform,
// Behaviour, MonoBehaviour with coroutines), in memory, with only the members the game calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    // Marks a private field that the scene fills in
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Only a null reference gives false here; in Unity, a destroyed object also gives false.
        /// </summary>
        public static implicit operator bool(Object obj)
        {
            return obj != null;
        }

        // Copies a GameObject with its children and components; references inside the copy point into the copy
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyHierarchy(source, map);
            foreach (var pair in map)
            {
                if (pair.Key is Component)
                {
                    RemapFields(pair.Value, map);
                }
            }
            copy.name = source.name + "(Clone)";
            Engine.Register(copy);
            return (T)map[original];
        }

        /// <summary>
        /// Searches only the scripts in Engine.Behaviours, so unlike Unity, a Transform or any
        /// other non-script component is never found.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (MonoBehaviour behaviour in Engine.Behaviours)
            {
                if (behaviour is T found)
                    return found;
            }
            return null;
        }

        private static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name);
            copy.mActiveSelf = source.mActiveSelf;
            map[source] = copy;
            foreach (Component component in source.mComponents)
            {
                Component clone = component is Transform ? copy.transform : (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                if (!(component is Transform))
                    copy.mComponents.Add(clone);
                map[component] = clone;
            }
            foreach (Transform child in source.transform.mChildren)
            {
                CopyHierarchy(child.gameObject, map).transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        private static void RemapFields(Object target, Dictionary<Object, Object> map)
        {
            for (Type type = target.GetType(); type != typeof(Object); type = type.BaseType)
            {
                // Unity resets the fields it does not serialize, but the memberwise clone here
                // keeps every field, and only direct references and arrays are remapped, not
                // lists.
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(target);
                    if (value is Object obj && map.TryGetValue(obj, out Object mapped))
                        field.SetValue(target, mapped);
                    else if (value is UnityEventBase)
                        field.SetValue(target, Activator.CreateInstance(value.GetType())); // listeners added at run time are not copied
                    else if (value is Object[] array)
                    {
                        var copy = (Object[])array.Clone();
                        for (int i = 0; i < copy.Length; i++)
                        {
                            if (copy[i] != null && map.TryGetValue(copy[i], out mapped))
                                copy[i] = mapped;
                        }
                        field.SetValue(target, copy);
                    }
                }
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> mComponents = new List<Component>();
        internal bool mActiveSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            mComponents.Add(transform);
        }

        public Transform transform { get; private set; }
        public bool activeSelf { get { return mActiveSelf; } }
        public bool activeInHierarchy { get { return mActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        /// <summary>
        /// Only the flag changes here; Unity would also call OnEnable or OnDisable on the scripts.
        /// </summary>
        public void SetActive(bool value)
        {
            mActiveSelf = value;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in mComponents)
            {
                if (component is T found)
                    return found;
            }
            return default(T);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            component.gameObject = this;
            mComponents.Add(component);
            if (component is MonoBehaviour behaviour)
                Engine.Register(behaviour);
            return component;
        }

        public T GetComponentInChildren<T>()
        {
            T[] found = GetComponentsInChildren<T>();
            return found.Length > 0 ? found[0] : default(T);
        }

        // Depth first, this object's own components first, inactive children included
        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            Collect(this, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject obj, List<T> found)
        {
            foreach (Component component in obj.mComponents)
            {
                if (component is T match)
                    found.Add(match);
            }
            foreach (Transform child in obj.transform.mChildren)
            {
                Collect(child.gameObject, found);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.GetComponentsInChildren<T>();
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> mChildren = new List<Transform>();

        public Transform parent { get; private set; }

        public Transform FindChild(string childName)
        {
            return mChildren.Find(child => child.name == childName);
        }

        /// <summary>
        /// The worldPositionStays flag is ignored, as this stub keeps no positions.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            if (parent != null)
                parent.mChildren.Remove(this);
            parent = newParent;
            if (parent != null)
                parent.mChildren.Add(this);
        }

        public void SetAsLastSibling()
        {
            if (parent != null)
            {
                parent.mChildren.Remove(this);
                parent.mChildren.Add(this);
            }
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field here; in Unity, enabled is a property, and changing it calls OnEnable or
        /// OnDisable.
        /// </summary>
        public bool enabled = true;
    }

    public class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal string MethodName;
        internal IEnumerator Routine;
        internal float WakeTime;
        internal object Waiting;
        internal bool Finished;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine, null);
        }

        // Starts a coroutine by the name of an IEnumerator method of this script
        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo method = Engine.FindMethod(GetType(), methodName, Type.EmptyTypes);
            return Engine.StartCoroutine(this, (IEnumerator)method.Invoke(this, null), methodName);
        }

        public void StopCoroutine(string methodName)
        {
            Engine.StopCoroutines(this, methodName);
        }
    }
}
