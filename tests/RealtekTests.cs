/*
 * Exercises the Realtek camera path against a local RealtekCamera server, which each test instance
 * starts in its constructor and stops in Dispose. Fresh resets the engine, the phone and two
 * singletons, and points the app at the loopback address on a Realtek-style SSID. Enter then
 * builds the Control scene by hand, with the device, protocol and live-view prefabs under an
 * inactive root. Settings builds the Realtek settings screen with a HUD prefab. The tests check
 * control frames, photo and recording, live view, reads and writes of the settings with their
 * error and timeout paths, the firmware upload, and the JieLi screen's channel change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class RealtekTests : IDisposable
{
	/// <summary>
	/// xUnit makes one instance per test, so each test gets its own server. Its flags (Hung,
	/// Failing, SdCardInserted, Password) steer how it answers, and its counters record what
	/// arrived.
	/// </summary>
	readonly RealtekCamera camera = new RealtekCamera();
	ControlController cc;
	Realtek_SYSAREN_Controller rk;
	/// <summary>
	/// This is a property, so each read calls GetInstance again instead of keeping an instance from
	/// an earlier scene.
	/// </summary>
	RealtekRemoteDevice device => RealtekRemoteDevice.GetInstance();

	public RealtekTests() => camera.Start();

	public void Dispose()
	{
		// Unity's bool conversion is false when Enter never ran. Deactivating the controller stops
		// its updates before the server stops.
		if (cc)
			cc.gameObject.SetActive(false);
		camera.Stop();
	}

	// A fresh player with the Realtek camera module (kept across scenes) pointed at the camera stand-in.
	Transform Fresh()
	{
		var canvas = Scene.Reset();
		JLCamera.Reset();
		// Clears the private static instance field of both singletons, dropping whatever state
		// they held from an earlier test.
		foreach (var t in new[] { typeof(SYSAREN_Protocol), typeof(FYDUIState) })
			t.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		App.REALTEK_DATA_ADDRESS = "127.0.0.1";
		// Each call gets its own temporary media folder. That is why the photo and recording
		// checks can expect a single file, even after a second Enter.
		Phone.StorageDirectory = Directory.CreateTempSubdirectory("i8phone").FullName;
		Phone.WifiSSID = App.currentWifiName = "IPCAM_01";
		EngineHost.Frame();
		return canvas;
	}

	// The Control scene on a Realtek Wi-Fi: the screen, its parts and the Realtek (and JieLi) prefabs.
	void Enter()
	{
		var canvas = Fresh();
		var prefabs = new GameObject("Prefabs");
		// Prefabs sit under an inactive root so the templates never wake. The screen's
		// instantiated copies are the live ones.
		prefabs.SetActive(false);
		var toast = Scene.ToastPrefab();
		var dev = Scene.Object("RKDevice", prefabs.transform, typeof(RealtekRemoteDevice));
		dev.GetComponent<RealtekRemoteDevice>().urlBase = camera.UrlBase;
		var proto = Scene.Object("RKProtocol", prefabs.transform, typeof(NativeHelper));
		proto.AddComponent<Realtek_SYSAREN_Controller>().toastPrefab = toast;
		var view = Scene.Object("RKView", prefabs.transform, typeof(RawImage), typeof(IjkPlayer));
		var play = view.AddComponent<RealtekRTPlayControl>();
		play.ijkPlayer = view.GetComponent<IjkPlayer>();
		// remoteDevice is skipped so Fill does not give it a new child component; it stays empty
		// in the prefab.
		Scene.Fill(play, "remoteDevice");

		var go = new GameObject("NativeHelper");
		// The controller's object stays inactive until every field is set, so its Awake and Start
		// see the finished wiring when SetActive(true) runs at the end.
		go.SetActive(false);
		go.transform.SetParent(canvas);
		Scene.Fill(go.AddComponent<NativeHelper>());
		cc = go.AddComponent<ControlController>();
		(cc.realtekDeviceObj, cc.realtekprotocolObj, cc.realtekRTViewObj) = (dev, proto, view);
		cc.jieLiDeviceObj = Scene.Object("JLDevice", prefabs.transform, typeof(NativeHelper), typeof(JLRemoteDevice));
		// Each public Button field gets a button with an icon and a label, because Fill alone
		// would add only a bare Button component.
		foreach (var f in typeof(ControlController).GetFields().Where(f => f.FieldType == typeof(Button)))
			f.SetValue(cc, Scene.Button(f.Name, go.transform));
		(cc.leftJoystick, cc.rightJoystick) = (Scene.Stick("leftJoystick", go.transform), Scene.Stick("rightJoystick", go.transform));
		cc.recodingGroup = Scene.Object("recodingGroup", go.transform, typeof(RecordGroup));
		cc.dirJoystickGroup = Scene.Object("dirJoystickGroup", go.transform, typeof(CanvasGroup));
		cc.uiLineRenderer = Scene.Object("uiLineRenderer", go.transform, typeof(UILineRenderer)).GetComponent<UILineRenderer>();
		cc.littleDrone = Scene.Object("littleDrone", go.transform, typeof(Image)).GetComponent<Image>();
		Scene.Fill(cc.littleDrone.gameObject.AddComponent<MoveOnPath>()).lineRender = cc.uiLineRenderer;
		Scene.Fill(cc);
		cc.dataClient.data = "";
		cc.showHideButton.onClick.AddListener(cc.OnHideControlButtonClick);
		go.SetActive(true);
		// GameObject.Find sees only active objects, so this finds the clone the controller
		// instantiated on activation, not the inactive template.
		rk = GameObject.Find("RKProtocol(Clone)").GetComponent<Realtek_SYSAREN_Controller>();
	}

	// The Realtek settings scene (the module comes from the Control scene before it).
	RealtekSettingController Settings()
	{
		var canvas = Fresh();
		// The device sits at the scene root with the server's URL, where the settings screen can
		// find it.
		Scene.Object("RKDevice", null, typeof(RealtekRemoteDevice)).GetComponent<RealtekRemoteDevice>().urlBase = camera.UrlBase;
		var s = Scene.Object("NativeHelper", canvas, typeof(NativeHelper), typeof(RealtekSettingController)).GetComponent<RealtekSettingController>();
		s.hudPrefab = Hud();
		return s;
	}

	static GameObject Hud()
	{
		var prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		// Shown HUDs are copies of this inactive template placed under the Canvas, which is where
		// Shown reads them.
		return Scene.Object("HUD", prefabs.transform, typeof(HUD));
	}

	/// <summary>
	/// Each on-screen HUD reads as its type, a space and its text, joined with "|". One HUD gives
	/// "Success ..." and two give "Progress ...|Success ...".
	/// </summary>
	static string Shown() => string.Join("|", GameObject.Find("Canvas").GetComponentsInChildren<HUD>().Select(h => h.type + " " + h.text.text));
	static string[] Toasts() => Scene.Toasts();
	/// <summary>
	/// The condition never holds, so the engine always runs for the full number of seconds.
	/// </summary>
	static void Wait(float seconds) => EngineHost.RunUntil(() => false, seconds);
	static void Tap(Button b) => b.onClick.Invoke();

	[Fact] // Realtek parts wired, clock set, digest reused, control frames with the sticks, at most maxSendCount, none paused or off its Wi-Fi
	public void ControlFramesGoToTheRealtekCamera()
	{
		Enter();
		// One frame after activation lets the controller hand the Realtek module its device,
		// background and time label.
		EngineHost.Frame();
		Assert.Same(device, rk.remoteDevice);
		Assert.Same(cc.background, rk.rtPlayControl.transform.parent);
		Assert.Same(cc.usedTimeText, rk.usedTimeText);
		// Right stick fully right, speed, one AIL trim step down and headless mode together give
		// the frame expected below.
		cc.rightJoystick.InputVector = new Vector2(1, 0);
		Tap(cc.speedButton);
		Tap(cc.AILSeekbar.minusButton);
		Tap(cc.noHeadButton);
		byte[] want = { 0x66, 0xA3, 0x80, 0x00, 0x80, 0x10, 0xB3, 0x99 };
		// Waits until the clock is set, the latest frame matches and the time label has text. The
		// empty array keeps SequenceEqual from throwing before any frame has arrived.
		Assert.True(EngineHost.RunUntil(() => camera.TimeSet != null && want.SequenceEqual(camera.LastControlFrame ?? new byte[0]) && cc.usedTimeText.text != ""));
		Assert.InRange(camera.TimeSet.Value, DateTime.Now.AddMinutes(-1), DateTime.Now);
		Assert.Matches("^用时: \\d+ms$", cc.usedTimeText.text);
		int challenges = camera.Challenges, frames = camera.ControlFrames;
		Assert.InRange(challenges, 1, 10);
		// The challenge count stays the same over a further second of sending, so the digest from
		// the first exchange is reused for later frames.
		Wait(1);
		Assert.Equal(challenges, camera.Challenges);
		Assert.True(camera.ControlFrames > frames + 10);
		cc.leftJoystick.InputVector = new Vector2(0, 1);
		Assert.True(EngineHost.RunUntil(() => camera.LastControlFrame[3] == 0xFF));

		camera.Hung = true;
		Wait(0.5f);
		frames = camera.ControlFrames;
		camera.Hung = false;
		// SpinWait and Thread.Sleep do not advance the engine, so only requests already in flight
		// can arrive. Exactly maxSendCount of them reach the server after the hang, and none
		// arrive during the extra 300 ms.
		Assert.True(System.Threading.SpinWait.SpinUntil(() => camera.ControlFrames >= frames + rk.maxSendCount, 5000));
		System.Threading.Thread.Sleep(300);
		Assert.Equal(frames + rk.maxSendCount, camera.ControlFrames);

		int Sent()
		{
			// The one-second wait before counting keeps sends already in flight when the state
			// changed out of the half-second count.
			Wait(1);
			int before = camera.ControlFrames;
			Wait(0.5f);
			return camera.ControlFrames - before;
		}
		// Hiding the controls stops sending, and showing them again restarts it. Leaving the
		// camera's Wi-Fi stops it too.
		cc.OnHideControlButtonClick();
		Assert.Equal(0, Sent());
		cc.OnHideControlButtonClick();
		frames = camera.ControlFrames;
		Assert.True(EngineHost.RunUntil(() => camera.ControlFrames > frames + 5));
		Phone.WifiSSID = "HomeNet";
		Assert.Equal(0, Sent());
	}

	[Fact] // Photo and record into the phone's media folder, card recording rule, live view over RTSP, preview, reverse, VR
	public void PhotoRecordAndLiveView()
	{
		Enter();
		var player = rk.rtPlayControl.ijkPlayer;
		// Live view starts by itself once the scene is up. Its path must be an RTSP URL on the
		// loopback host.
		Assert.True(EngineHost.RunUntil(() => player.IsPlaying()));
		Assert.Matches("^rtsp://127\\.0\\.0\\.1.*:43794/profile1$", player.videoPath);

		// A photo hides the controls (alpha 0) and shows them again within 0.1 s.
		Tap(cc.photoButton);
		Assert.Equal(0, cc.controlWrapper.alpha);
		EngineHost.Run(0.1f);
		Assert.Equal(1, cc.controlWrapper.alpha);
		var jpg = Assert.Single(Directory.GetFiles(device.GetMediaPath(), "*.jpg"));
		Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(jpg).Take(2));

		// The private isSDCardOnline flag is read by reflection, and recording waits for it
		// because the card-recording rule depends on it.
		Assert.True(EngineHost.RunUntil(() => (bool)typeof(Realtek_SYSAREN_Controller).GetField("isSDCardOnline", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(rk)));
		Tap(cc.recordButton);
		EngineHost.Run(2.1f);
		Assert.True(cc.recodingGroup.activeSelf);
		// After 2.1 s the timer shows 00:02, which counts whole seconds only.
		Assert.Equal("00:02", cc.recodingGroup.GetComponent<RecordGroup>().timeText.text);
		// With a card present the camera records on it as well. Stopping ends that and leaves one
		// .avi in the phone's media folder.
		Assert.True(EngineHost.RunUntil(() => Toasts().Any(t => t.Contains("succeed"))) && camera.CardRecording);
		Tap(cc.recordButton);
		Assert.True(EngineHost.RunUntil(() => !camera.CardRecording));
		Assert.False(cc.recodingGroup.activeSelf);
		Assert.Single(Directory.GetFiles(device.GetMediaPath(), "*.avi"));

		Tap(cc.previewButton);
		Assert.False(rk.rtPlayControl.IsRTStreamOpened);
		Tap(cc.previewButton);
		Assert.True(rk.rtPlayControl.IsRTStreamOpened);
		Tap(cc.revButton);
		EngineHost.Frame();
		// Reverse turns the main image 180° about z, compared to three decimals.
		Assert.Equal(180, rk.rtPlayControl.mainImage.transform.rotation.eulerAngles.z, 3);
		Tap(cc.vrButton);
		// VR shows the left image instead of the main one, and it hides the controls and disables
		// the show/hide button until VR is turned off.
		Assert.True(rk.rtPlayControl.leftImage.gameObject.activeSelf && !rk.rtPlayControl.mainImage.gameObject.activeSelf);
		Assert.False(cc.controlWrapper.gameObject.activeSelf || cc.showHideButton.interactable);
		Tap(cc.vrButton);
		Assert.True(rk.rtPlayControl.mainImage.gameObject.activeSelf && cc.controlWrapper.gameObject.activeSelf);

		// The second Enter gets a new media folder, so the single .avi below comes from this
		// recording. Without a card, the only toasts are the start and stop messages.
		camera.SdCardInserted = false;
		Enter();
		Wait(0.5f);
		Tap(cc.recordButton);
		EngineHost.Frame();
		Assert.Equal(new[] { I18n.Instance.s("StartRecord") }, Toasts());
		Wait(0.5f);
		Tap(cc.recordButton);
		Assert.True(EngineHost.RunUntil(() => Toasts().SequenceEqual(new[] { I18n.Instance.s("StopRecord") })));
		Assert.Single(Directory.GetFiles(device.GetMediaPath(), "*.avi"));
	}

	[Fact] // Stream, firmware and soft-AP settings read into the screen; each change set with success, failure (refused or a server error) or timeout; voice and delay saved
	public void RealtekSettingsReadAndSet()
	{
		(camera.Resolution, camera.Fps, camera.BitRate, camera.FwVersion, camera.Channel, camera.Protocol) = ("720x480", 20, 786432, "2.1.0", 6, 1);
		var s = Settings();
		// The server's values map to dropdown indexes. For example, channel 6 shows as index 5,
		// because the channels count from 1, and 720x480 shows as resolution index 2.
		Assert.True(EngineHost.RunUntil(() => s.versionText.text != "" && s.channelDropdown.value == 5 && s.resolutionDropdown.value == 2));
		Assert.Equal((2, 1, 1, "固件版本: 2.1.0"), (s.frameRatesDropdown.value, s.bitRatesDropdown.value, s.protocolDropdown.value, s.versionText.text));

		s.resolutionDropdown.value = 3;
		// A change shows a Progress HUD at once, which becomes Success when the server answers.
		Assert.Equal("Progress 正在设置", Shown());
		Assert.True(EngineHost.RunUntil(() => Shown() == "Success 设置成功"));
		Assert.Equal("640x480", camera.Resolution);
		EngineHost.Run(1.1f);
		// A wrong password makes the server refuse, so the screen shows an error and the fps stays
		// at 20.
		camera.Password = "other";
		s.frameRatesDropdown.value = 0;
		Assert.True(EngineHost.RunUntil(() => Shown() == "Error 设置失败"));
		Assert.Equal(20, camera.Fps);
		EngineHost.Run(1.1f);
		camera.Password = "<password>";
		// Failing makes the server answer with an error, which the screen reports the same way as
		// a refusal.
		camera.Failing = true;
		s.resolutionDropdown.value = 4;
		Assert.True(EngineHost.RunUntil(() => Shown() == "Error 设置失败"));
		EngineHost.Run(1.1f);
		camera.Failing = false;
		camera.Hung = true;
		s.bitRatesDropdown.value = 2;
		EngineHost.Run(9.9f);
		// With the server hung, Progress is still up at 9.9 s and is a timeout error by 10.1 s, so
		// the timeout lies between the two.
		Assert.Equal("Progress 正在设置", Shown());
		EngineHost.Run(0.2f);
		Assert.Equal("Error 设置超时", Shown());
		camera.Hung = false;

		s.voiceSwitch.OnTouched();
		s.delayDropdown.value = 3;
		// Voice and delay go straight to PlayerPrefs without a request; delay index 3 is stored as
		// 15.
		Assert.Equal((1, 15), (PlayerPrefs.GetInt("Realtek_Mute"), PlayerPrefs.GetInt("Realtek_Delay")));
		s.channelDropdown.value = 10;
		Assert.EndsWith("Progress 正在设置", Shown()); // until the camera answers
		var t0 = Time.time;
		// Index 10 sets channel 11. About 4 s after that change the app is back at the start
		// scene, and the protocol change made meanwhile still reaches the camera.
		Assert.True(EngineHost.RunUntil(() => camera.Channel == 11));
		s.protocolDropdown.value = 0;
		Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "NotRightWifiScene"));
		Assert.InRange(Time.time - t0, 3.99f, 4.1f);
		Assert.True(EngineHost.RunUntil(() => camera.Protocol == 0));
	}

	[Fact] // The firmware goes up in 64 KB slices with the percentage and slider, then the burning step, then the cover hides; a failed slice hides it with the error
	public void FirmwareUpdateUploadsThenBurns()
	{
		var s = Settings();
		Directory.CreateDirectory(EngineHost.StreamingAssetsPath);
		// 150000 bytes make three 64 KB slices (65536, 65536 and 18928). Each step then reports
		// 65536/150000 = 43%, 131072/150000 = 87% and 100%. The server counts six slices and
		// 300000 bytes, twice the file.
		File.WriteAllBytes(Path.Combine(EngineHost.StreamingAssetsPath, "linux.bin"), new byte[150000]);
		// An offset of 1344 keeps the cover off screen. Starting the update moves it to zero, and
		// it goes back to 1344 when the update ends.
		s.coverRect.offsetMin = s.coverRect.offsetMax = new Vector2(1344, 0);
		s.fwUpdateButton.onClick.Invoke();
		Assert.Equal(("正在上传固件", Vector2.zero), (s.titleText.text, s.coverRect.offsetMin));
		var seen = new List<string>();
		Assert.True(EngineHost.RunUntil(() =>
		{
			// Title and percentage are sampled each frame, and Distinct keeps them in the order
			// first seen.
			seen.Add(s.titleText.text + " " + s.percentText.text);
			return s.coverRect.offsetMin.x == 1344;
		}));
		Assert.Equal(new[] { "正在上传固件 43%", "正在上传固件 87%", "正在升级... 100%", "正在升级... 43%", "正在升级... 87%" },
			seen.Where(t => t.EndsWith('%')).Distinct());
		Assert.Equal((6, 300000L, 1f), (camera.FirmwareSlices, camera.FirmwareBytes, s.slider.value));

		// A slice the camera fails (a server error), then one it refuses (an empty file): no burning step, the cover hides with the error.
		foreach (var failing in new[] { true, false })
		{
			camera.Failing = failing;
			// A full file with Failing gets a server error, and an empty file is refused. In both
			// cases the title stays on the upload step and no burning begins.
			File.WriteAllBytes(Path.Combine(EngineHost.StreamingAssetsPath, "linux.bin"), new byte[failing ? 150000 : 0]);
			s.fwUpdateButton.onClick.Invoke();
			Assert.True(EngineHost.RunUntil(() => Shown() == "Error firmware 更新失败 请重试"));
			Assert.Equal(("正在上传固件", 1344f), (s.titleText.text, s.coverRect.offsetMin.x));
			EngineHost.Run(1.1f);
		}
	}

	[Fact] // The JieLi settings scene on a Realtek Wi-Fi shows the camera's channel; a change sets it, reboots and returns to the start
	public void JieLiSettingsSetRealtekChannel()
	{
		var s = Scene.Object("NativeHelper", Fresh(), typeof(NativeHelper), typeof(SettingController)).GetComponent<SettingController>();
		Scene.Object("RKDevice", null, typeof(RealtekRemoteDevice)).GetComponent<RealtekRemoteDevice>().urlBase = camera.UrlBase;
		s.hudPrefabs = Hud();
		foreach (var c in new Component[] { s.togglePhone, s.channelDropdown })
		{
			// The phone toggle and the channel dropdown each get their own row, because the screen
			// shows or hides these parent rows.
			c.transform.SetParent(new GameObject("row").transform);
			c.transform.parent.SetParent(s.transform);
		}
		s.resilChannel.SetActive(false);
		// The Realtek channel row starts hidden and appears once the dropdown reads index 5 from
		// the camera.
		Assert.True(EngineHost.RunUntil(() => s.resilChannelDropdown.value == 5));
		Assert.True(s.resilChannel.activeSelf);
		s.resilChannelDropdown.value = 2;
		Assert.Equal("Progress 正在设置", Shown()); // until the camera answers
		Assert.True(EngineHost.RunUntil(() => Shown().StartsWith("Success")));
		// Index 2 sets channel 3 and reboots the camera once. Four seconds later the start scene
		// is active.
		Assert.True(EngineHost.RunUntil(() => camera.Channel == 3 && camera.RebootCount == 1));
		EngineHost.Run(4);
		Assert.Equal("NotRightWifiScene", SceneManager.GetActiveScene().name);
	}
}
