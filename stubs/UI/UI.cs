// Stand-in for Unity's UI (UnityEngine.Events, UnityEngine.UI, UnityEngine.EventSystems, TMPro),
// UnityEngine.SceneManagement and UnityEngine.Rendering: the state that the scripts set and read, the
// listeners that the host wires as a designer would, and the layout that stacks the map.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    /// <summary>A call wired in the editor: copied with its object by Instantiate, its target remapped.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string method;
        public object[] arguments;
    }

    [Serializable]
    public class UnityEventBase
    {
        public List<PersistentCall> calls = new List<PersistentCall>();
        [NonSerialized] internal List<Delegate> listeners = new List<Delegate>();

        /// <summary>Wires target.method(arguments) as the editor's inspector does; with no arguments the event's own value is passed.</summary>
        public void AddPersistentListener(Object target, string method, params object[] arguments)
            => calls.Add(new PersistentCall { target = target, method = method, arguments = arguments });

        protected void Call(object[] value)
        {
            foreach (PersistentCall call in calls.ToList())
            {
                if (!Engine.Send(call.target, call.method, call.arguments.Length > 0 ? call.arguments : value))
                {
                    Engine.Send(call.target, call.method);
                }
            }
            foreach (Delegate d in listeners.ToList())
            {
                try
                {
                    d.DynamicInvoke(value);
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    Engine.Report(e.InnerException);
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(Action call) => listeners.Add(call);

        public void Invoke() => Call(new object[0]);
    }

    [Serializable]
    public class UnityEvent<T> : UnityEventBase
    {
        public void AddListener(Action<T> call) => listeners.Add(call);

        public void Invoke(T value) => Call(new object[] { value });
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
        public float fillAmount = 1f;
        public bool raycastTarget = true;
        public Material material = new Material();

        public virtual Material materialForRendering => material;
    }

    public class Button : MonoBehaviour
    {
        public bool interactable = true;
        public UnityEvent onClick = new UnityEvent();
    }

    public class Slider : MonoBehaviour
    {
        [SerializeField] private float sliderValue;
        public float minValue = 0f;
        public float maxValue = 1f;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        public float value
        {
            get => sliderValue;
            set
            {
                float clamped = Math.Clamp(value, minValue, maxValue);
                if (clamped != sliderValue)
                {
                    sliderValue = clamped;
                    onValueChanged.Invoke(clamped);
                }
            }
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
        public Vector2 velocity;
        /// <summary>The height of the visible part; the content's top edge sits at its local y, measured from the view's centre.</summary>
        public float viewportHeight = 1030f;
        public UnityEvent<Vector2> onValueChanged = new UnityEvent<Vector2>();

        /// <summary>
        /// The viewport height here is a fixed field, not measured from a viewport rect as in
        /// Unity, and Range is at least 1. For example, content 3030 high gives a Range of 2000,
        /// and a normalized position of 0.5 puts the content's local y at 515 + 1000 = 1515.
        /// </summary>
        private float Range => Math.Max(1f, content.sizeDelta.y - viewportHeight);

        public float verticalNormalizedPosition
        {
            get => 1f - (content.localPosition.y - viewportHeight / 2) / Range;
            set => content.localPosition = new Vector3(content.localPosition.x, viewportHeight / 2 + (1f - value) * Range, content.localPosition.z);
        }
    }

    /// <summary>Stacks its children top down by their heights, as a vertical layout group with a size fitter.</summary>
    public class LayoutGroup : MonoBehaviour, IFrameDriven
    {
        public TextAnchor childAlignment = TextAnchor.UpperCenter;

        /// <summary>
        /// childAlignment is never read, and there is no spacing or padding. Active children are
        /// stacked downward from local y 0, each keeping its own x, and the group's height becomes
        /// their summed height. For example, heights 100 and 200 give centres at -50 and -200 and a
        /// group height of 300.
        /// </summary>
        void IFrameDriven.Advance(float deltaTime)
        {
            float top = 0;
            foreach (RectTransform child in transform.children.OfType<RectTransform>().Where(c => c.gameObject.selfActive))
            {
                child.localPosition = new Vector3(child.localPosition.x, top - child.sizeDelta.y / 2, child.localPosition.z);
                top -= child.sizeDelta.y;
            }
            ((RectTransform)transform).sizeDelta = new Vector2(((RectTransform)transform).sizeDelta.x, -top);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public enum EventTriggerType
    {
        BeginDrag = 13,
        EndDrag = 15
    }

    public class EventTrigger : MonoBehaviour
    {
        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID;
            public UnityEvent callback = new UnityEvent();
        }

        public List<Entry> triggers = new List<Entry>();
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public static class SceneManager
    {
        /// <summary>
        /// mode is ignored, so Additive also clears the current scene when the load runs, unlike
        /// Unity, which keeps the loaded scenes for Additive.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.LoadScene(sceneName);
    }
}

namespace UnityEngine.Rendering
{
    public enum CompareFunction
    {
        Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text = "";
        public float fontSize = 36f;
    }
}
