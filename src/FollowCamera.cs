/*
 * Each frame while time runs, places a camera at this object's position plus a fixed world-space
 * offset, falling back to the main camera.
 */
using UnityEngine;

public class FollowCamera : MonoBehaviour
{
    public Camera followCamera;          
    public Vector3 cameraFollowOffset = new Vector3(0, 5f, -5f);     

    void Start()
    {
        if (followCamera == null)
        {
            followCamera = Camera.main;
        }
    }

    void Update()
    {
        // A time scale of zero leaves the camera where it was.
        if (Time.timeScale > 0)
        {
            followCamera.transform.position = transform.position + cameraFollowOffset;
        }        
    }
}
