/*
 * Relays an OpenBoxAction call to the listeners wired to a serialized UnityEvent.
 */
using UnityEngine;
using UnityEngine.Events;

public class LuckyChestAnimatorPlugin : MonoBehaviour
{
    [SerializeField] UnityEvent OpenBoxEvent;

    public void OpenBoxAction() { OpenBoxEvent.Invoke(); }
}
