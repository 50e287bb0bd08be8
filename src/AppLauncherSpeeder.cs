/*
 * Forwards pointer press and release on this UI element to two events assigned in the inspector,
 * so holding the element can switch something on and off.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class AppLauncherSpeeder : MonoBehaviour,IPointerDownHandler,IPointerUpHandler
{
    [SerializeField]
    UnityEngine.Events.UnityEvent PointerDownAction;
    [SerializeField]
    UnityEngine.Events.UnityEvent PointerUpAction;

    public void OnPointerDown(PointerEventData eventData) {
        PointerDownAction.Invoke();
    }

    public void OnPointerUp(PointerEventData eventData) {
        PointerUpAction.Invoke();
    }
}
