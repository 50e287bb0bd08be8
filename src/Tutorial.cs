/*
 * Any collider entering the trigger pauses time and shows the panel; Resume hides it and restores
 * a timeScale of 1.
 */
using UnityEngine;

public class Tutorial : MonoBehaviour
{
    public GameObject TutorialPanel;

	void OnTriggerEnter(Collider collider)
	{
        Time.timeScale = 0;

        TutorialPanel.SetActive(true);
    }

    public void Resume()
    {
        TutorialPanel.SetActive(false);

        Time.timeScale = 1;
    }
}
