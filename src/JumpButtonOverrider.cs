/*
 * Triggers a jump on each press, dropping presses that come within 0.2 seconds of the last
 * accepted one.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class JumpButtonOverrider : MonoBehaviour,IPointerDownHandler
{
    public ControlCenter reference;
    float lastClickTimeStamp;

    public void OnPointerDown(PointerEventData eventData) {
        // Uses unscaled real time, so the debounce still holds when timeScale changes.
        if (Time.realtimeSinceStartup > lastClickTimeStamp + 0.2f)
        {
            lastClickTimeStamp = Time.realtimeSinceStartup;
            reference.JumpMotion();
        }
        
    }
}
