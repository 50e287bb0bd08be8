/*
 * Scroll view that reports its horizontal position to an EquipmentManager while dragging and, on
 * release, snaps to one of the manager's SnapSectionsCount steps and calls EndPress.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class SnapPanel : ScrollRect
{
    public EquipmentManager EquipmentManagerReference;

    public void SwitchTab()
    {
        if (EquipmentManagerReference == null)
        {
            // Only SwitchTab looks the manager up; the drag handlers use the field as assigned.
            EquipmentManagerReference = FindObjectOfType<EquipmentManager>();
        }

        EquipmentManagerReference.AnimateStorefrontArrows(horizontalNormalizedPosition);
        EquipmentManagerReference.EndPress();
    }

    public void ResetPosition() {
        // Zero is the leftmost end of the scroll.
        horizontalNormalizedPosition = 0;
    }

    public override void OnDrag(PointerEventData eventData)
    {
        base.OnDrag(eventData);

        EquipmentManagerReference.AnimateStorefrontArrows(horizontalNormalizedPosition);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        base.OnEndDrag(eventData);

        horizontalNormalizedPosition = Mathf.Clamp(Mathf.RoundToInt(horizontalNormalizedPosition * EquipmentManagerReference.SnapSectionsCount) / EquipmentManagerReference.SnapSectionsCount, 0f, 1f);

        EquipmentManagerReference.EndPress();
    }
}
