// Stand-in for UnityEngine.UI and the Canvas: plain components that hold their values and raise
// their events; nothing is drawn. The host's "click", "set" and "list" lines work through them.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : Behaviour
    {
        [SerializeField] Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public Material material;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        [SerializeField] float m_FillAmount = 1f;
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class Text : Graphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
        public FontStyle fontStyle;
    }

    public class Outline : Behaviour { }
    public class Mask : Behaviour { public bool showMaskGraphic = true; }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f), selectedColor = new Color(0.96f, 0.96f, 0.96f),
            disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f,
        };
    }

    [Serializable]
    public struct SpriteState
    {
        public Sprite highlightedSprite;
    }

    public class Selectable : Behaviour
    {
        public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2, Animation = 3 }
        public bool interactable = true;
        public ColorBlock colors = ColorBlock.defaultColorBlock;
        public SpriteState spriteState;
        public Transition transition = Transition.ColorTint;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        /// <summary>
        /// Any click counts here, and only this component's own interactable is checked; Unity's
        /// Button reacts only to the left button and also heeds parent CanvasGroups.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) { if (isActiveAndEnabled && interactable) onClick.Invoke(); }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;
        /// <summary>A change raises onValueChanged, as in Unity.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
        /// <summary>
        /// Unity's Toggle also reacts only to the left button, and a ToggleGroup that disallows
        /// switching off keeps its only on toggle on; this stub has no groups.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (!isActiveAndEnabled || !interactable) return;
            isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        /// <summary>
        /// These are plain fields here, so changing the range or wholeNumbers leaves the stored
        /// value as it is; Unity's setters clamp and round it again, which can raise
        /// onValueChanged.
        /// </summary>
        public float minValue = 0f, maxValue = 1f;
        public bool wholeNumbers;
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        [SerializeField] float m_Value;
        public float value
        {
            get => m_Value;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) v = Mathf.Round(v);
                if (m_Value == v) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
        public float normalizedValue { get => Mathf.InverseLerp(minValue, maxValue, value); set => this.value = Mathf.Lerp(minValue, maxValue, value); }
    }

    public class Scrollbar : Selectable
    {
        [SerializeField] float m_Value;
        /// <summary>
        /// No event is raised here; Unity's Scrollbar raises onValueChanged when the value changes.
        /// </summary>
        public float value { get => m_Value; set => m_Value = Mathf.Clamp01(value); }
    }

    public class ScrollRect : Behaviour
    {
        public Vector2 velocity;
        [SerializeField] float m_VerticalNormalizedPosition;
        /// <summary>
        /// The value is only stored here, unclamped; Unity works the position out from the content
        /// and viewport bounds, and setting it moves the content.
        /// </summary>
        public float verticalNormalizedPosition { get => m_VerticalNormalizedPosition; set => m_VerticalNormalizedPosition = value; }
    }

    public class InputField : Selectable
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        [SerializeField] string m_Text = "";
        public string text
        {
            get => m_Text;
            set
            {
                if (m_Text == (value ?? "")) return;
                m_Text = value ?? "";
                onValueChanged.Invoke(m_Text);
            }
        }
    }

    public abstract class LayoutGroup : Behaviour
    {
        public RectOffset padding = new RectOffset();
    }
    public class HorizontalLayoutGroup : LayoutGroup { public float spacing; }
    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing;
    }
    public class LayoutElement : Behaviour
    {
        public float minWidth = -1, minHeight = -1;
    }
    public class CanvasScaler : Behaviour
    {
        public float matchWidthOrHeight;
    }
    public class GraphicRaycaster : Behaviour
    {
        /// <summary>Nothing is drawn, so a ray finds what the pointer is on only where a click of the host has pointed at an object.</summary>
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            GameObject on = Input.PointedObject;
            if (on != null && on.activeInHierarchy && on.transform.IsChildOf(transform)) resultAppendList.Add(new RaycastResult { gameObject = on });
        }
    }
}

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
    }
    public enum TextAnchor { UpperLeft = 0, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }

    public class PointerEventData
    {
        /// <summary>The event system is kept by Unity only for members src does not call.</summary>
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position;
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class EventSystem : MonoBehaviour { }

    /// <summary>Delivers a pointer event to an object's handlers, as the event system does for a click.</summary>
    public static class ExecuteEvents
    {
        public static bool Click(GameObject target)
        {
            var data = new PointerEventData(null) { position = Input.mousePosition };
            bool handled = false;
            // Every handler on the target itself runs here; Unity's input module sends the press,
            // and then the click, to the nearest object up the hierarchy that handles it.
            foreach (var h in target.GetComponents<IPointerDownHandler>()) { h.OnPointerDown(data); handled = true; }
            foreach (var h in target.GetComponents<IPointerUpHandler>()) { h.OnPointerUp(data); handled = true; }
            foreach (var h in target.GetComponents<IPointerClickHandler>()) { h.OnPointerClick(data); handled = true; }
            return handled;
        }

        /// <summary>
        /// A click as the pointer makes it: the press is seen by the next frame's Updates
        /// (Input.GetMouseButtonDown), and the click reaches the object's handlers after them, as the
        /// event system delivers it on release. False when the object has no pointer handler.
        /// </summary>
        public static bool ClickAfterUpdate(GameObject target)
        {
            if (target.GetComponents<IPointerDownHandler>().Length + target.GetComponents<IPointerUpHandler>().Length + target.GetComponents<IPointerClickHandler>().Length == 0) return false;
            Action hook = null;
            hook = () => { StandIn.Player.FrameHooks.Remove(hook); Click(target); };
            StandIn.Player.FrameHooks.Add(hook);
            return true;
        }
    }
}
