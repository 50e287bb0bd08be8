using UnityEngine;
using UnityEngine.EventSystems;

public class MultiTouchInput : MonoBehaviour,IPointerDownHandler,IPointerUpHandler {

	public ControlCenter reference;
    bool isTouched;
    
    public void OnPointerDown(PointerEventData eventData) {
        isTouched = true;
    }

    public void OnPointerUp(PointerEventData eventData) {
        // A release keeps the touch flag while any other finger is still down; the lifted touch is
        // still counted in its own frame.
        if (Input.touchCount <= 1)
            isTouched = false;
    }

    void Update() {
        if (isTouched) {
            if (Time.timeScale > 0) {
                // Two or more fingers steer toward the screen half under the pointer; a single
                // held finger calls JumpMotion every frame.
                if (Input.touchCount > 1) {
                    if (Camera.main.ScreenToViewportPoint(Input.mousePosition).x > 0.5f) {
                        reference.direction = MoveDirection.Right;
                    } else {
                        reference.direction = MoveDirection.Left;
                    }
                } else {
                    reference.direction = MoveDirection.None;
                    reference.JumpMotion();
                }
            }
        } else if (!isTouched) {
            reference.direction = MoveDirection.None;
        }
    }
}
