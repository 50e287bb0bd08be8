/*
 * On start, shows the app version with a "v" prefix in a UI text field.
 */
using UnityEngine;
using UnityEngine.UI;

public class VersionControl : MonoBehaviour {

    public Text version;
    // Use this for initialization
    void Start () {
        version.text = "v" + Application.version;


    }

}
