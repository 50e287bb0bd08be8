/*
 * Each frame eases the main camera toward 6 units behind and 1.5 above the target; velocity
 * carries SmoothDamp's state between frames.
 */
using UnityEngine;

public class TrackingCamera : MonoBehaviour
{
	public Transform target;
	private Vector3 velocity;

	void Update()
	{
		Camera.main.transform.position = Vector3.SmoothDamp(Camera.main.transform.position, target.position + Vector3.back * 6 + Vector3.up * 1.5f, ref velocity, 0.1f);
	}
}
