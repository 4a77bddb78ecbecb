/*
 * Flies the simulator drone with the on-screen sticks and checks protocol values, physics, labels,
 * the range warning, Reset, Back and the following camera. Simulator builds the scene by hand: a
 * drone with a Rigidbody and a propeller, a main camera with CameraFollow and a Steps counter, and
 * a DroneInputControl whose fields are set before it is filled and woken. Steps counts physics
 * steps, so elapsed time can be turned into exact expected changes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class SimulatorTests
{
	/// <summary>
	/// The physics checks use this count of FixedUpdate calls rather than seconds, because the
	/// number of fixed steps in a run can vary.
	/// </summary>
	class Steps : MonoBehaviour { public int n; void FixedUpdate() => n++; }

	static Joystick Stick(string name, Transform canvas)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		go.transform.SetParent(canvas);
		Scene.Object("Circle", Scene.Object("JoystickKnob", go.transform, typeof(Image)).transform, typeof(Image));
		go.AddComponent<Image>();
		var stick = go.AddComponent<Joystick>();
		go.SetActive(true);
		return stick;
	}

	static T Make<T>(GameObject go, System.Action<T> set) where T : MonoBehaviour
	{
		go.SetActive(false);
		var c = go.AddComponent<T>();
		set(c);
		Scene.Fill(c);
		go.SetActive(true);
		return c;
	}

	// The simulator scene: the drone, its propeller, the following camera and the sticks with their labels.
	static DroneInputControl Simulator(out Steps steps)
	{
		var canvas = Scene.Canvas();
		var drone = Scene.Object("Drone", null, typeof(Rigidbody), typeof(AudioSource), typeof(Drone)).GetComponent<Drone>();
		drone.transform.position = new Vector3(0, 6, 20);
		Scene.Object("Propeller", drone.transform, typeof(AutoRotation));
		var cam = new GameObject("Main Camera");
		cam.transform.position = new Vector3(0, 10, 0);
		cam.AddComponent<Camera>();
		Make<CameraFollow>(cam, f => f.following = drone.transform);
		steps = cam.AddComponent<Steps>();
		return Make<DroneInputControl>(new GameObject("Control"), c => { c.drone = drone; c.leftJoystick = Stick("Left", canvas); c.rightJoystick = Stick("Right", canvas); });
	}

	/// <summary>
	/// The -1 to 1 direction is scaled by 50 for the pointer position.
	/// </summary>
	static void Press(Joystick stick, float x, float y) => stick.OnPointerDown(new PointerEventData { position = new Vector2(x * 50, y * 50) });

	// The sticks fly the drone; labels, range warning, Reset and Back
	[Fact]
	public void SticksFlyTheDrone()
	{
		Scene.Reset();
		// The start scene is loaded first so that Back has somewhere to return; the frame
		// completes the Simulator load.
		LoadManager.Instance.LoadSceneSync("NotRightWifiScene");
		LoadManager.Instance.LoadScene("Simulator");
		EngineHost.Frame();
		var input = Simulator(out var steps);
		var drone = input.drone;
		var body = drone.GetComponent<Rigidbody>();
		var p = SYSAREN_Protocol.Instance;
		void Falls()
		{
			float vy = body.velocity.y;
			int n = steps.n;
			EngineHost.Run(0.5f);
			// In free fall each 0.02 s fixed step lowers the vertical speed by 9.81 × 0.02 =
			// 0.1962, so 25 steps lower it by about 4.9.
			Assert.Equal(vy - 9.81f * 0.02f * (steps.n - n), body.velocity.y, 0.01);
		}
		Press(input.leftJoystick, 0, 1);
		EngineHost.Run(1);
		// Full up gives THR 255 while the other channels stay at 127.
		Assert.Equal(new byte[] { 127, 127, 255, 127 }, new[] { p.AIL, p.ELE, p.THR, p.RUDD });
		Assert.InRange(drone.transform.position.y, 10, 12);
		var pos = drone.transform.position;
		// The labels use 4 units per metre. Height is measured from y = 1 and distance from (0,
		// 15, 0); for example, y = 11 shows 2.5m.
		Assert.Equal($"{body.velocity.magnitude / 4:F2}m/s", input.speedText.text);
		Assert.Equal((pos.y - 1) / 4, float.Parse(input.heightText.text.TrimEnd('m')), 0.1);
		Assert.Equal((pos - new Vector3(0, 15, 0)).magnitude / 4, float.Parse(input.distanceText.text.TrimEnd('m')), 0.1);
		Assert.Matches("^00:00:0[0-9]$", input.timeText.text);

		Press(input.leftJoystick, 0, -1);
		Falls();
		Assert.Equal(0, p.THR);

		Press(input.leftJoystick, 0, 1);
		Press(input.rightJoystick, 0, 1);
		EngineHost.Run(0.5f);
		Assert.True(body.velocity.z > 0);
		// Full forward tilts the drone to about 20° about x.
		Assert.InRange(drone.transform.rotation.eulerAngles.x, 20, 20.2f);
		input.rightJoystick.OnPointerUp(null);
		Press(input.leftJoystick, 1, 1);
		int at = steps.n;
		float yaw = drone.transform.rotation.eulerAngles.y;
		EngineHost.Run(0.5f);
		// Left stick right gives RUDD 217 and turns the yaw 1° per physics step.
		Assert.Equal(217, p.RUDD);
		Assert.Equal(steps.n - at, drone.transform.rotation.eulerAngles.y - yaw, 0);

		input.controlDistance = 10;
		Press(input.leftJoystick, 0, 1);
		// At controlDistance 10 the drone is out of range, so it falls freely despite full
		// throttle and the warning shows.
		Falls();
		Assert.True(input.warningText.color.a > 0.5f);

		input.Reset();
		// Reset puts the drone back at its start with no rotation and no velocity.
		Assert.True(drone.transform.position == new Vector3(0, 6, 20) && drone.transform.rotation.Equals(Quaternion.identity) && body.velocity == Vector3.zero);
		input.controlDistance = 300;
		EngineHost.Run(0.5f);
		// Back within range the warning fades, and THR reads 0 after the Reset.
		Assert.True(input.warningText.color.a < 0.5f);
		Assert.Equal(0, p.THR);

		input.Back();
		EngineHost.Frame();
		Assert.Equal("NotRightWifiScene", SceneManager.GetActiveScene().name);
	}

	// The camera keeps the drone in view and widens as it comes closer; the propeller turns 10° a step
	[Fact]
	public void CameraFollowsAndPropellerTurns()
	{
		Scene.Reset();
		var input = Simulator(out var steps);
		var cam = Camera.main;
		EngineHost.Frame();
		// The field of view starts at 66 and returns to 66 after Reset.
		Assert.Equal(66, cam.fieldOfView);
		Press(input.leftJoystick, 0, 1);
		Press(input.rightJoystick, 0, 1);
		EngineHost.Run(3);
		var v = cam.WorldToViewportPoint(input.drone.transform.position);
		Assert.InRange(v.x, 0.45f, 0.55f);
		Assert.InRange(v.y, 0.3f, 0.71f);
		// After 3 s of climbing forward the drone stays near the view's horizontal centre, and the
		// field of view falls to between 30 and 60.
		Assert.InRange(cam.fieldOfView, 30, 60);
		input.Reset();
		EngineHost.Frame();
		Assert.Equal(66, cam.fieldOfView);
		// The propeller is compared through its rotated up vector, avoiding angle wrap: 10° about
		// z per physics step.
		Assert.True(input.drone.transform.Find("Propeller").rotation * Vector3.up == Quaternion.Euler(0, 0, steps.n * 10) * Vector3.up);
	}
}
