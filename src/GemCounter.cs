using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class GemCounter : MonoBehaviour
{
    Text text;

    // Start is called before the first frame update
    void Start()
    {
        text = GetComponent<Text>();
    }

    // Update is called once per frame
    void Update()
    {
        // Reads the preference every frame, so the label follows any balance change made elsewhere
        // without a callback.
        text.text = ObscuredPrefs.GetInt("premium_leagueofstrikers").ToString();
    }
}
