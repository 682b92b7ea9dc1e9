/*
 * Tracks whether the pointer is over this UI element through enter and exit events. Other code can
 * poll that flag, together with an event name set in the Inspector.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonHighlightCheck : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private bool isHighlighted;
    public string eventTriggerName;

    public void OnPointerEnter(PointerEventData eventData)
    {
        isHighlighted = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isHighlighted = false;
    }

    public bool GetHighlightState()
    {
        return isHighlighted;
    }

    public string GetEventName()
    {
        return eventTriggerName;
    }
}
