/*
 * Calls registered actions once per second of game time. Add and Remove combine delegates per tick
 * type in a dictionary. Update adds each frame's deltaTime to a timer and fires the PerSecond
 * delegate once for each whole second passed. Instance is the component that last ran Awake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelviNia.TickSystem
{
    /// <summary>
    /// Calls the actions added for a tick type at that type's rate of game time, until they are removed.
    /// </summary>
    public class TimeTickSystem : MonoBehaviour
    {
        public static TimeTickSystem Instance { get; private set; }

        private Dictionary<TickType, Action> tickActions = new Dictionary<TickType, Action>();
        private float perSecondTimer;

        private void Awake()
        {
            Instance = this;
        }

        public void Add(TickType tickType, Action action)
        {
            // A type with no entry leaves actions null, and null + action is just action.
            tickActions.TryGetValue(tickType, out Action actions);
            tickActions[tickType] = actions + action;
        }

        public void Remove(TickType tickType, Action action)
        {
            if (tickActions.TryGetValue(tickType, out Action actions))
            {
                tickActions[tickType] = actions - action;
            }
        }

        private void Update()
        {
            perSecondTimer += Time.deltaTime;

            // This is a loop, not an if: a 2.5 s frame fires twice and carries 0.5 s over.
            while (perSecondTimer >= 1f)
            {
                perSecondTimer -= 1f;

                if (tickActions.TryGetValue(TickType.PerSecond, out Action actions))
                {
                    actions?.Invoke();
                }
            }
        }
    }
}
