/*
 * Scroll view that on release snaps to the nearest of four stops: 0.6 becomes 1.8, rounds to 2,
 * and lands at 2/3.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class SnapPanelPurchasablePowerup : ScrollRect
{
    private float SnapSectionsCount = 3;

    public override void OnEndDrag(PointerEventData eventData)
    {
        base.OnEndDrag(eventData);

        horizontalNormalizedPosition = Mathf.Clamp(Mathf.RoundToInt(horizontalNormalizedPosition * SnapSectionsCount) / SnapSectionsCount, 0f, 1f);
    }
}
