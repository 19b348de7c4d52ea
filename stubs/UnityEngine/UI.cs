// Stand-in for the Unity engine: the UI types (UnityEngine.UI, UnityEngine.Events) and the
// SceneManagement namespace, with only the members the game and its scene use. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<Action> mListeners = new List<Action>();

        public void AddListener(Action call)
        {
            mListeners.Add(call);
        }

        public void Invoke()
        {
            foreach (Action call in mListeners.ToArray())
            {
                call();
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<Action<T0>> mListeners = new List<Action<T0>>();

        public void AddListener(Action<T0> call)
        {
            mListeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Action<T0> call in mListeners.ToArray())
            {
                call(arg0);
            }
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Image : Behaviour
    {
        public Color color = new Color(1f, 1f, 1f, 1f);
        public Sprite sprite;
    }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    // Changing isOn raises onValueChanged, which the scene links to a handler
    public class Toggle : Behaviour
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool mIsOn = true;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return mIsOn; }
            set
            {
                if (mIsOn == value)
                    return;
                mIsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class InputField : Behaviour
    {
        public string text = string.Empty;

        /// <summary>
        /// Empty here; in Unity it refreshes the displayed label text.
        /// </summary>
        public void ForceLabelUpdate()
        {
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Empty here, unlike Unity's SceneManager, which loads and manages scenes.
    /// </summary>
    public static class SceneManager
    {
    }
}
