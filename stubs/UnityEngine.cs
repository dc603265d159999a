// Stand-in for the Unity engine, which no registry serves: not Unity's code, only the members that the
// scripts call, doing the engine work they rely on (objects and components, lifecycle messages,
// coroutines, game time). StandIn.Engine runs its frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StandIn;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        public static implicit operator bool(Object obj) => obj != null && !obj.destroyed;

        /// <summary>
        /// Copies the original's components onto a new object under parent; the copies get Awake and
        /// OnEnable as added components do.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            // Unlike Unity, which copies the whole hierarchy, this copies only the root's
            // components, not its children. MemberwiseClone also leaves each field pointing at the
            // original's objects.
            GameObject copy = new GameObject(original.name + "(Clone)") { activeSelf = original.activeSelf };
            copy.transform.parent = parent;
            foreach (Component component in original.components)
            {
                Component clone = (Component)component.MemberwiseClone();
                clone.awoken = clone.started = false;
                copy.Add(clone);
            }
            return copy;
        }

        /// <summary>
        /// Destroys at once: children first, then each component gets OnDisable (when active) and OnDestroy.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // Unity delays the actual destruction until after the current frame's update loop;
            // here it happens during the call.
            if (obj is GameObject gameObject)
            {
                foreach (Transform child in gameObject.transform.children.ToArray())
                {
                    Destroy(child.gameObject);
                }
                foreach (Component component in gameObject.components.ToArray())
                {
                    Destroy(component);
                }
                gameObject.transform.parent = null;
            }
            else if (obj is Component component && !component.destroyed)
            {
                if (component.gameObject.activeInHierarchy)
                {
                    component.Send("OnDisable");
                }
                if (component.awoken)
                {
                    component.Send("OnDestroy");
                }
                component.gameObject.components.Remove(component);
            }
            obj.destroyed = true;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            // The Transform is not put in components, so GetComponent<Transform>() gives null
            // here, unlike Unity, where it returns this transform.
            transform = new Transform { gameObject = this };
        }

        public Transform transform { get; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Adds the components named by RequireComponent first; Awake and OnEnable follow at once on an
        /// active object, else on its first activation.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            foreach (RequireComponent require in typeof(T).GetCustomAttributes<RequireComponent>(true))
            {
                if (components.All(component => !require.type.IsInstanceOfType(component)))
                {
                    Add((Component)Activator.CreateInstance(require.type, true));
                }
            }
            return (T)Add((Component)Activator.CreateInstance(typeof(T), true));
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            bool wasActive = activeInHierarchy;
            activeSelf = value;
            if (wasActive != activeInHierarchy)
            {
                Activate(value);
            }
        }

        internal Component Add(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            Engine.components.Add(component);
            if (activeInHierarchy)
            {
                component.Enable();
            }
            return component;
        }

        private void Activate(bool active)
        {
            foreach (Component component in components.ToArray())
            {
                if (active)
                {
                    component.Enable();
                }
                else
                {
                    component.Send("OnDisable");
                }
            }
            foreach (Transform child in transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    child.gameObject.Activate(active);
                }
            }
        }
    }

    public class Component : Object
    {
        internal bool awoken, started;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal void Enable()
        {
            if (!awoken)
            {
                awoken = true;
                Send("Awake");
            }
            Send("OnEnable");
        }

        /// <summary>
        /// Calls the most derived method of that name, private ones included, as Unity's messages do.
        /// </summary>
        internal void Send(string message)
        {
            for (Type type = GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (method != null)
                {
                    method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
                    return;
                }
            }
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 position { get; set; }
        public int childCount => children.Count;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Transform GetChild(int index) => children[index];
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Runs the routine to its first yield now, then one step a frame; yield return null waits a frame.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            // Whatever the routine yields waits one frame here, while Unity waits on yielded
            // instructions such as WaitForSeconds by their own timing.
            if (routine.MoveNext())
            {
                Engine.coroutines.Add((this, routine));
            }
        }

        public void StopAllCoroutines() => Engine.coroutines.RemoveAll(coroutine => coroutine.owner == this);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector2Int
    {
        public int x, y;

        public Vector2Int(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0, 1);
        public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static float Log10(float f) => MathF.Log10(f);
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        /// <summary>
        /// NextDouble is below 1, so maxInclusive is never returned, unlike Unity's float Range,
        /// which can return either end.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine($"[{Time.time:F2}s] {message}");
        public static void LogException(Exception exception) => Log(exception);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public class MinAttribute : Attribute
    {
        public MinAttribute(float min)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type type;

        public RequireComponent(Type requiredComponent)
        {
            type = requiredComponent;
        }
    }
}
