/*
 * Logs each pointer press and invokes the assigned event on press.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MultiParameterButtonOverrider : MonoBehaviour,IPointerDownHandler
{
    public UnityEngine.Events.UnityEvent buttonDownEvent;
    
    public void OnPointerDown(PointerEventData data) {
        print("click");
        buttonDownEvent.Invoke();
    }

}
