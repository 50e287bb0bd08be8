/*
 * Fires the assigned event as soon as the pointer goes down, without waiting for a full click.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CashShopButtonOverride : MonoBehaviour, IPointerDownHandler {

    public UnityEngine.Events.UnityEvent clickEvent;

    public void OnPointerDown(PointerEventData eventData) {
        clickEvent.Invoke();
    }
}
