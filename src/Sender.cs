/*
 * A component holding an inspector-set duration, default 0; its Unity callbacks have empty bodies.
 */
using UnityEngine;

public class Sender : MonoBehaviour {
	public int duration = 0;

	// Use this for initialization
	void Start () {

	
	}
	
	// Update is called once per frame
	void Update () {

	}

	void FixedUpdate(){
		
	}


}
