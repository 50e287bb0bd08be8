/*
 * Fills a Text label in Awake with one of two subscription prompts, inserting the weekly price
 * that the PelleVio singleton holds for its ContestTelco.
 */
using UnityEngine;
using UnityEngine.UI;
using PelleVio;

public class ChangeSubscribeText : MonoBehaviour {

	public Text price;
	public int msgType;
    string msg1 = "we have detected that you are not a subscriber. would you like to subscribe?" +
				"\n\n{0} per week (excl.gst)";
	string msg2 = "You will be charged {0}/week(Excl. GST 6%) once you are subscribed to the service.\nClick YES to confirm.";
	// Use this for initialization
	void Awake () {
		if (price != null) {
			string msg = string.Empty;
			// Any msgType other than 1 or 2 leaves msg empty, so Format returns an empty string
			// and the label is cleared.
			switch (msgType) {
				case 1:
					msg = msg1;
					break;
				case 2:
					msg = msg2;
					break;
			}
			price.text = string.Format (msg, PelleVio.PelleVio.Instance.GetTelcoData(PelleVio.PelleVio.Instance.ContestTelco).subscriptionPrice);
		}
	}
}
