/*
 * Shows one power-up's timer slot. Activate receives the time left, fills the remainder image as a
 * fraction of the full duration and speeds up the animator as time runs low. The first Activate
 * after a Deactivate widens the slot and panel over several frames, and Deactivate shrinks them
 * back. Only one scaling coroutine runs at a time, because starting a new one stops the old.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;

public class PowerUpUI : MonoBehaviour
{
    private Coroutine scaleRoutine;
    public Animator animator;
    public Image remainder;
    public Variables.PowerUpType powerUpType;
    public PowerUpManager powerUpManager;
    public RectTransform powerUpUIPanel;
    /// <summary>
    /// Step added to or taken from the layout width each frame.
    /// </summary>
    private ObscuredFloat differentialWidth = 15f;
    private Vector2 deltaSize = new Vector2(500f, 0f);
    private ObscuredBool activated = false;

    public void Activate(float duration)
    {
        animator.SetFloat("alpha", 0);

        if (activated == false)
        {
            if(scaleRoutine != null)
            {
                StopCoroutine(scaleRoutine);
            }
            activated = true;
            scaleRoutine = StartCoroutine(GradualScaling(true));
        }
        // The fill is the time remaining over the full duration; for example, 3 of 6 gives 0.5.
        remainder.fillAmount = duration / powerUpManager.GetPowerUpDuration(powerUpType);
        // The speed stays 1 at half fill or more and rises to 3.5 at empty; a fill of 0.2 gives 1
        // + 0.3 × 5 = 2.5.
        animator.speed = 1 + (0.5f - Mathf.Clamp(remainder.fillAmount, 0f, 0.5f)) * 5;

        if (remainder.fillAmount < 0.5f)
        {
            animator.SetFloat("alpha", 1);
        }
        else animator.SetFloat("alpha", 0);
    }

    public void Deactivate()
    {
        if(activated == true)
        {
            if (scaleRoutine != null)
            {
                StopCoroutine(scaleRoutine);
            }
            activated = false;
            scaleRoutine = StartCoroutine(GradualScaling(false));
        }
    }

    private IEnumerator GradualScaling(bool scaleUp)
    {
        if (scaleUp)
        {
            if (animator != null)
            {
                animator.SetBool("activate", true);
            }
            // The width grows by one step per frame until it reaches PowerupUISize, and it can
            // overshoot by less than a step. The panel grows by 500 per second of unscaled time,
            // so it still animates when the time scale is zero.
            while (this.GetComponent<LayoutElement>().preferredWidth < powerUpManager.PowerupUISize)
            {
                this.GetComponent<LayoutElement>().preferredWidth += differentialWidth;
                this.powerUpUIPanel.sizeDelta += Time.unscaledDeltaTime * deltaSize;
                yield return null;
            }
        }
        else
        {
            if(animator != null)
            {
                animator.SetBool("activate", false);
            }
            while (this.GetComponent<LayoutElement>().preferredWidth > 0f)
            {
                this.GetComponent<LayoutElement>().preferredWidth -= differentialWidth;
                this.powerUpUIPanel.sizeDelta -= Time.unscaledDeltaTime * deltaSize;
                yield return null;
            }
        }
        yield return null;
    }
}
