/*
 * Empty component: its Start method does nothing when the scene starts.
 */
using UnityEngine;

public class SceneNameAnnouncer : MonoBehaviour {

	void Start () {

	}
}
