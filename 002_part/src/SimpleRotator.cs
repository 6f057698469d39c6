/*
 * Rotates the object each physics step by rotation times speed per second.
 */
using UnityEngine;

public class SimpleRotator : MonoBehaviour {
	public float speed = 1;
	public Vector3 rotation;

	void Start () {
		
	}
	
	void FixedUpdate () {
		this.transform.Rotate(rotation*speed*Time.fixedDeltaTime);
	}
}
