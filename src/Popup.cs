/*
 * Deactivate hides the GameObject this component is attached to.
 */
using UnityEngine;

public class Popup : MonoBehaviour
{
    public void Deactivate()
    {
        gameObject.SetActive(false);
    }
}
