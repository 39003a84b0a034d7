/*
 * Spins the object by speed degrees every frame around each enabled local axis; when not
 * clockwise, Start flips the sign once.
 */
using UnityEngine;

public class InfiniteRotate : MonoBehaviour {
	public bool clockwise;
	public float speed;
	float _d;
	public bool RotateX;
	public bool RotateY;
	public bool RotateZ;
	
	// Use this for initialization
	void Start () {
		// The sign is set only in Start, so changing clockwise afterwards does not reverse the
		// spin.
		if(!clockwise)
			speed*=-1f;
	}
	
	void LateUpdate () {
		if (clockwise) {
			_d += Time.deltaTime / speed; 
		} else {
			_d -= Time.deltaTime / speed;
		}
		if (_d > 1f) _d = 0f;
		if (_d < 0f) _d = 1f;
		if(RotateX)
			transform.Rotate(Vector3.right, speed);
		if(RotateY)
			transform.Rotate(Vector3.up, speed);
		if(RotateZ)
			transform.Rotate(Vector3.forward, speed);
	}
}
