/*
 * Jumps 1500 units forward when a Player-tagged collider enters after the main camera has passed
 * its z.
 */
using UnityEngine;

public class Tunnel : MonoBehaviour
{
	void OnTriggerEnter(Collider collider)
	{
		if (collider.tag == "Player")
		{
			if (Camera.main.transform.position.z > transform.position.z)
			{
				transform.position += Vector3.forward * 1500;
			}
		}
	}
}
