/*
 * Keeps a camera aimed at a target Transform and scales its field of view with distance. Start
 * aims at the target once. Each frame, Update re-aims so the target stays inside a vertical
 * viewport band and then recomputes the field of view.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour {


	private Camera camera;
	public Transform following;

	public float maxFieldView = 66;
	public float minFieldView = 30;
	public float distanceToStartScale = 30;

	// Use this for initialization
	void Start () {
		camera = GetComponent<Camera>();
		Debug.Log ("pixel width: " + camera.pixelWidth);
		Debug.Log ("pixel height: " + camera.pixelHeight);
		Vector3 followingViewportPoint = camera.WorldToViewportPoint(following.position);
		Debug.Log ("x " + followingViewportPoint.x + " y " + followingViewportPoint.y + " z " + followingViewportPoint.z);

		Vector3 vp = new Vector3(followingViewportPoint.x, followingViewportPoint.y, followingViewportPoint.z);
		Vector3 worldPoint = camera.ViewportToWorldPoint(vp);
		transform.LookAt(worldPoint);
	}

	void Update () {
		
		Vector3 followingViewportPoint = camera.WorldToViewportPoint(following.position);
		float yOffset = 0;
		float xOffset = 0;
		float zOffset = 0;
		// A target between 0.3 and 0.7 of viewport height needs no shift; at 0.8 the offset is
		// 0.1, so the camera aims at height 0.6.
		if (followingViewportPoint.y > 0.7f) {
			yOffset = followingViewportPoint.y - 0.7f;
		} else if (followingViewportPoint.y < 0.3f) {
			yOffset = followingViewportPoint.y - 0.3f;
		}

		if (followingViewportPoint.x > 0.6f) {
			xOffset = followingViewportPoint.x - 0.6f;
		} else if (followingViewportPoint.x < 0.4f) {
			xOffset = followingViewportPoint.y - 0.4f;
		}

		Vector3 vp = new Vector3(followingViewportPoint.x, 0.5f + yOffset, followingViewportPoint.z);
		Vector3 worldPoint = camera.ViewportToWorldPoint(vp);
		transform.LookAt(worldPoint);

		float distance = (transform.position - following.position).magnitude;

		// Lerp clamps the ratio to 0..1: at 30 units or closer the view is 66, and at 60 units it
		// is 48.
		camera.fieldOfView = Mathf.Lerp (minFieldView, maxFieldView, distanceToStartScale / distance);
	}

}
