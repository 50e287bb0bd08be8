/*
 * Runs a three-prize chest screen. ToggleLuckyChestUI shows or hides it, and a horizontal swipe
 * fires the animator's left or right trigger. OpenBox draws one random sprite from each prize list
 * and fires open, then BoxOpenedEvent swaps the open button for OK. Both Reset and showing the UI
 * restore the open button; start_pos carries the press position from pointer down to pointer up.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System;

public class LuckyChestManager : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField] Animator LuckyChestAnimator;
    [SerializeField] List<Sprite> PotentialPrizes1;
    [SerializeField] List<Sprite> PotentialPrizes2;
    [SerializeField] List<Sprite> PotentialPrizes3;
    [SerializeField] Image PrizeHolder1;
    [SerializeField] Image PrizeHolder2;
    [SerializeField] Image PrizeHolder3;
    [SerializeField] Image Detector;
    [SerializeField] GameObject LuckyChestMainUI;
    [SerializeField] GameObject OpenBoxButton;
    [SerializeField] GameObject OKButton;

    /// <summary>
    /// Screen x of the pointer at press, measured against on release.
    /// </summary>
    float start_pos;

    public void ToggleLuckyChestUI(bool toggle)
    {
        Detector.raycastTarget = toggle;

        // Showing also restores the buttons, so a chest opened earlier does not leave OK showing;
        // hiding touches only the main UI.
        if (toggle)
        {
            LuckyChestMainUI.SetActive(toggle);
            OpenBoxButton.SetActive(true);
            OpenBoxButton.GetComponent<Button>().interactable = true;
            OKButton.SetActive(false);
        }
        else
        {
            LuckyChestMainUI.SetActive(toggle);
        }
    }

    public void Reset()
    {
        LuckyChestAnimator.SetTrigger("reset");
        OpenBoxButton.SetActive(true);
        OpenBoxButton.GetComponent<Button>().interactable = true;
        OKButton.SetActive(false);
    }

    public void OnPointerDown(PointerEventData event_data)
    {
        start_pos = Input.mousePosition.x;
    }

    public void OnPointerUp(PointerEventData event_data)
    {
        print($"{Input.mousePosition.x} : {start_pos}");
        // A swipe must exceed a tenth of the screen width: on a 1080-pixel-wide screen, more than
        // 108 pixels; shorter moves do nothing.
        if (Mathf.Abs(Input.mousePosition.x - start_pos) > (Screen.width * 0.1f))
        {
            // A leftward drag fires right and a rightward drag fires left.
            LuckyChestAnimator.SetTrigger((Input.mousePosition.x < start_pos) ? "right" : "left");
        }
    }

    public void OpenBox()
    {
        // Stays disabled until Reset or a reshow, so a second press cannot redraw the prizes.
        OpenBoxButton.GetComponent<Button>().interactable = false;
        // The int overload of Random.Range excludes its maximum, so the index runs from 0 to Count
        // - 1.
        PrizeHolder1.sprite = PotentialPrizes1[UnityEngine.Random.Range(0, PotentialPrizes1.Count)];
        PrizeHolder2.sprite = PotentialPrizes2[UnityEngine.Random.Range(0, PotentialPrizes2.Count)];
        PrizeHolder3.sprite = PotentialPrizes3[UnityEngine.Random.Range(0, PotentialPrizes3.Count)];
        LuckyChestAnimator.SetTrigger("open");
    }

    public void BoxOpenedEvent()
    {
        OpenBoxButton.SetActive(false);
        OKButton.SetActive(true);
    }
}
