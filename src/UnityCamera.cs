/*
 * Keeps the camera's position, read from its transform by Init.
 */
using UnityEngine;

public class UnityCamera : MonoBehaviour {
	
	public Vector3 cam_position;
	
	public void Init(float ratio, bool tablet){
		cam_position = transform.position;
	}
	
}
