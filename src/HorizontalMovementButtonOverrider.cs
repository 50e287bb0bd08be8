/*
 * Turns presses on an on-screen button into movement and jump commands on a shared ControlCenter:
 * a press sets this button's direction and a release clears it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HorizontalMovementButtonOverrider : MonoBehaviour,IPointerDownHandler,IPointerUpHandler
{
    public ControlCenter reference;
    public MoveDirection direction;

    public bool tiltControl;

    public void OnPointerUp(PointerEventData eventData) {
        reference.direction = MoveDirection.None;
    }

    public void OnPointerDown(PointerEventData eventData) {
        // In tilt mode the button never steers and only jumps.
        if (tiltControl)
        {
            reference.direction = MoveDirection.None;
            reference.JumpMotion();
            return;
        }


        // Presses are ignored while the game is paused at timeScale 0.
        if (Time.timeScale > 0)
        {
            // A press while some direction is already held clears movement and jumps instead.
            if (reference.direction == MoveDirection.None)
            {
                reference.direction = direction;
                return;
            }

            reference.direction = MoveDirection.None;
            reference.JumpMotion();
        }
    }

    
}
