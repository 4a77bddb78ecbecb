/*
 * Spins its object about Z, ten degrees more each physics step.
 */
using UnityEngine;

public class AutoRotation : MonoBehaviour {

	private float z;

	// Use this for initialization
	void Start () {
	
	}
	
	private void FixedUpdate() {
		z += 10;
		transform.rotation = Quaternion.Euler (new Vector3 (0, 0, z));
	}
}
