// The host's side of the Unity stand-in, not a Unity API: Engine runs the frames (Start, Update,
// coroutines and async continuations on one loop, as Unity's player loop and synchronization context do),
// and Serialized sets [SerializeField] fields as Unity's scene loading does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Engine
    {
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<(MonoBehaviour owner, IEnumerator routine)> coroutines = new List<(MonoBehaviour, IEnumerator)>();
        private static readonly LoopContext context = new LoopContext();
        private static List<Action> nextFrame = new List<Action>();

        internal static void NextFrame(Action action) => nextFrame.Add(action);

        /// <summary>
        /// One frame: advances game time, runs what was posted for this frame, then Start (once) and
        /// Update on active components, then one step of each coroutine whose object is still active.
        /// </summary>
        public static void Step(float deltaTime)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;

            List<Action> due = nextFrame;
            nextFrame = new List<Action>();
            foreach (Action action in due)
            {
                action();
            }

            foreach (Component component in components.ToArray())
            {
                if (component.destroyed || !component.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (!component.started)
                {
                    component.started = true;
                    component.Send("Start");
                }
                component.Send("Update");
            }
            components.RemoveAll(component => component.destroyed);

            foreach (var coroutine in coroutines.ToArray())
            {
                if (coroutines.Contains(coroutine) && (coroutine.owner.destroyed || !coroutine.owner.gameObject.activeInHierarchy || !coroutine.routine.MoveNext()))
                {
                    coroutines.Remove(coroutine);
                }
            }
        }

        public static void Run(float seconds, float deltaTime)
        {
            for (int frame = (int)Math.Round(seconds / deltaTime); frame > 0; frame--)
            {
                Step(deltaTime);
            }
        }

        /// <summary>
        /// Destroys every object of the last scene and starts game time again at 0.
        /// </summary>
        public static void Reset()
        {
            foreach (Component component in components.ToArray())
            {
                if (!component.destroyed)
                {
                    Object.Destroy(component.gameObject);
                }
            }
            components.Clear();
            coroutines.Clear();
            nextFrame.Clear();
            Time.time = 0;
            SynchronizationContext.SetSynchronizationContext(context);
        }

        private class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback callback, object state) => NextFrame(() => callback(state));
        }
    }

    public static class Serialized
    {
        /// <summary>
        /// Sets fields by name, private ones included: Set(target, "field", value, ...). An object[][]
        /// fills an array of a serializable class, one entry of names and values for each element.
        /// </summary>
        public static T Set<T>(T target, params object[] namesAndValues)
        {
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                FieldInfo field = null;
                for (Type type = target.GetType(); field == null; type = type.BaseType)
                {
                    field = type.GetField((string)namesAndValues[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                }

                object value = namesAndValues[i + 1];
                if (value is object[][] entries)
                {
                    Type elementType = field.FieldType.GetElementType();
                    Array array = Array.CreateInstance(elementType, entries.Length);
                    for (int j = 0; j < entries.Length; j++)
                    {
                        array.SetValue(Set(Activator.CreateInstance(elementType, true), entries[j]), j);
                    }
                    value = array;
                }
                field.SetValue(target, value);
            }
            return target;
        }
    }
}
