/*
 * Turns a mouse press on this object's collider into a menu action sent to the scene's
 * MenuManager.
 */
using UnityEngine;

public class ThreeDimensionalButton : MonoBehaviour
{
    MenuManager menuManager;

    public Variables.MenuAction menuAction;

    void Awake() {
        menuManager = FindObjectOfType<MenuManager>();
    }

    private void OnMouseDown() {
        menuManager.Clicked(menuAction);
    }
}
