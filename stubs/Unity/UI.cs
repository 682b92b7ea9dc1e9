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
        public int sortingOrder;
        public bool overrideSorting;
        public float planeDistance = 100f;
        public float scaleFactor = 1f;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : Behaviour
    {
        [SerializeField] Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public Material material;
        public bool raycastTarget = true;
        public virtual Texture mainTexture => null;
        public RectTransform rectTransform => (RectTransform)transform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => color = new Color(color.r, color.g, color.b, alpha);
        public void CrossFadeColor(Color target, float duration, bool ignoreTimeScale, bool useAlpha) => color = target;
        public virtual void SetAllDirty() { }
    }
    public abstract class MaskableGraphic : Graphic { public bool maskable = true; }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
        public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }
        public Sprite sprite;
        public Sprite overrideSprite;
        public Type type;
        public FillMethod fillMethod;
        public float fillAmount = 1f;
        public bool preserveAspect;
        public override Texture mainTexture => sprite?.texture;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
        public override Texture mainTexture => texture;
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
        public FontStyle fontStyle;
        public TextAnchor alignment;
    }

    public class Outline : Shadow { }
    public class Shadow : Behaviour
    {
        public Color effectColor = new Color(0, 0, 0, 0.5f);
        public Vector2 effectDistance = new Vector2(1, -1);
    }
    public class Mask : Behaviour { public bool showMaskGraphic = true; }
    public class RectMask2D : Behaviour { }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f,
        };
    }

    [Serializable]
    public struct SpriteState
    {
        public Sprite highlightedSprite, pressedSprite, selectedSprite, disabledSprite;
    }

    public class Selectable : Behaviour
    {
        public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2, Animation = 3 }
        public bool interactable = true;
        public ColorBlock colors = ColorBlock.defaultColorBlock;
        public SpriteState spriteState;
        public Transition transition = Transition.ColorTint;
        public Graphic targetGraphic;
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
        public virtual void Select() { if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject); }
        /// <summary>Whether the user can work it now, as Unity's event system decides: active, enabled, interactable, and no CanvasGroup above that blocks it.</summary>
        public bool IsInteractable()
        {
            if (!interactable) return false;
            foreach (var g in GetComponentsInParent<CanvasGroup>()) if (g.enabled && !g.interactable) return false;
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public void OnPointerClick(PointerEventData eventData) { if (isActiveAndEnabled && IsInteractable()) onClick.Invoke(); }
    }

    public class ToggleGroup : Behaviour
    {
        public bool allowSwitchOff;
        readonly List<Toggle> m_Toggles = new List<Toggle>();
        internal void Register(Toggle t) { if (!m_Toggles.Contains(t)) m_Toggles.Add(t); }
        internal void TurnOthersOff(Toggle on) { foreach (var t in m_Toggles.ToArray()) if (t != on && t.isOn) t.isOn = false; }
        public void SetAllTogglesOff() { foreach (var t in m_Toggles.ToArray()) t.isOn = false; }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        public Graphic graphic;
        [SerializeField] bool m_IsOn;
        ToggleGroup m_Group;
        public ToggleGroup group { get => m_Group; set { m_Group = value; value?.Register(this); } }
        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);
        void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (value && m_Group != null) m_Group.TurnOthersOff(this);
            if (notify) onValueChanged.Invoke(value);
        }
        public void OnPointerClick(PointerEventData eventData)
        {
            if (!isActiveAndEnabled || !IsInteractable()) return;
            if (m_IsOn && m_Group != null && !m_Group.allowSwitchOff) return;
            isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue = 0f, maxValue = 1f;
        public bool wholeNumbers;
        public RectTransform fillRect, handleRect;
        [SerializeField] float m_Value;
        public float value
        {
            get => m_Value;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) v = Mathf.Round(v);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
        public float normalizedValue { get => Mathf.InverseLerp(minValue, maxValue, value); set => this.value = Mathf.Lerp(minValue, maxValue, value); }
        public void SetValueWithoutNotify(float v) => m_Value = Mathf.Clamp(v, minValue, maxValue);
    }

    public class Scrollbar : Selectable
    {
        [Serializable] public class ScrollEvent : UnityEvent<float> { }
        public ScrollEvent onValueChanged = new ScrollEvent();
        public float size = 0.2f;
        public int numberOfSteps;
        [SerializeField] float m_Value;
        public float value { get => m_Value; set { float v = Mathf.Clamp01(value); if (v == m_Value) return; m_Value = v; onValueChanged.Invoke(v); } }
    }

    public class ScrollRect : Behaviour
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        public RectTransform content;
        public RectTransform viewport;
        public Scrollbar horizontalScrollbar, verticalScrollbar;
        public bool horizontal = true, vertical = true;
        public float scrollSensitivity = 1f;
        public Vector2 velocity;
        public Vector2 normalizedPosition;
        public float verticalNormalizedPosition { get => normalizedPosition.y; set { normalizedPosition.y = value; onValueChanged.Invoke(normalizedPosition); } }
        public float horizontalNormalizedPosition { get => normalizedPosition.x; set { normalizedPosition.x = value; onValueChanged.Invoke(normalizedPosition); } }
        public void StopMovement() => velocity = Vector2.zero;
    }

    public class InputField : Selectable
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public Text textComponent;
        public Graphic placeholder;
        public int characterLimit;
        public bool isFocused { get; internal set; }
        [SerializeField] string m_Text = "";
        public string text { get => m_Text; set { string v = value ?? ""; if (v == m_Text) return; m_Text = v; onValueChanged.Invoke(v); } }
    }

    public abstract class LayoutGroup : Behaviour
    {
        public RectOffset padding = new RectOffset();
        public TextAnchor childAlignment;
    }
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childForceExpandWidth = true, childForceExpandHeight = true, childControlWidth, childControlHeight;
    }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing;
        public Constraint constraint;
        public int constraintCount = 2;
    }
    public class LayoutElement : Behaviour
    {
        public bool ignoreLayout;
        public float minWidth = -1, minHeight = -1, preferredWidth = -1, preferredHeight = -1, flexibleWidth = -1, flexibleHeight = -1;
    }
    public class ContentSizeFitter : Behaviour
    {
        public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }
        public FitMode horizontalFit, verticalFit;
    }
    public class AspectRatioFitter : Behaviour { public float aspectRatio = 1f; }
    public class CanvasScaler : Behaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution = new Vector2(800, 600);
        public float matchWidthOrHeight;
        public float scaleFactor = 1f;
    }
    public class GraphicRaycaster : Behaviour
    {
        /// <summary>Nothing is drawn, so a ray finds what the pointer is on only where the host has pointed at an object.</summary>
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            if (eventData.pointerEnter != null && eventData.pointerEnter.transform.IsChildOf(transform))
                resultAppendList.Add(new RaycastResult { gameObject = eventData.pointerEnter });
        }
    }
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }
    public enum TextAnchor { UpperLeft = 0, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
        public GameObject selectedObject => EventSystem.current?.currentSelectedGameObject;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position;
        public Vector2 pressPosition;
        public InputButton button;
        public int clickCount = 1;
        public GameObject pointerEnter;
        public GameObject pointerPress;
        public RaycastResult pointerCurrentRaycast;
        public RaycastResult pointerPressRaycast;
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public float distance;
        public Vector3 worldPosition;
        public Vector2 screenPosition;
        public bool isValid => gameObject != null;
    }

    public abstract class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        static EventSystem s_Current;
        public static EventSystem current { get => s_Current != null ? s_Current : (s_Current = FindObjectOfType<EventSystem>()); set => s_Current = value; }
        public GameObject currentSelectedGameObject { get; private set; }
        public bool sendNavigationEvents = true;
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
        public bool IsPointerOverGameObject() => Pointed != null;
        /// <summary>The object the host last pointed at or clicked.</summary>
        public static GameObject Pointed { get; set; }
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            if (Pointed != null) raycastResults.Add(new RaycastResult { gameObject = Pointed, screenPosition = eventData.position });
        }
        void OnEnable() { if (s_Current == null) s_Current = this; }
        void OnDisable() { if (s_Current == this) s_Current = null; }
    }

    /// <summary>Delivers a pointer event to an object's handlers, as the event system does for a click.</summary>
    public static class ExecuteEvents
    {
        public static bool Click(GameObject target)
        {
            EventSystem.Pointed = target;
            var data = new PointerEventData(EventSystem.current) { pointerEnter = target, pointerPress = target, position = Input.mousePosition };
            bool handled = false;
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
            hook = () =>
            {
                StandIn.Player.FrameHooks.Remove(hook);
                try { Click(target); }
                catch (Exception e) { StandIn.Player.Log(e); }
            };
            StandIn.Player.FrameHooks.Add(hook);
            return true;
        }
    }
}
