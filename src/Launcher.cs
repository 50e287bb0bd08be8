/*
 * On start it erases every stored preference, stores LEVEL as 3, and after two seconds loads the
 * next scene in build order.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Launcher : MonoBehaviour
{

    void Start()
    {
        ObscuredPrefs.DeleteAll();
        ObscuredPrefs.SetInt("LEVEL", 3);
        ObscuredPrefs.Save();
        StartCoroutine(LoadNextScene());
    }

    IEnumerator LoadNextScene() {
        yield return new WaitForSeconds(2);
        SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().buildIndex + 1);
    }
}
