// Stand-in for Unity's UI Button (UnityEngine.UI): not Unity's code, only the members that the scripts call.
using System;

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        public class ButtonClickedEvent
        {
            private Action listeners;

            public void AddListener(Action call) => listeners += call;
            public void RemoveListener(Action call) => listeners -= call;
            public void Invoke() => listeners?.Invoke();
        }
    }
}
