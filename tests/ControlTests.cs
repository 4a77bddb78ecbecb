using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class ControlTests : IDisposable
{
	/// <summary>
	/// Port 0 lets the system pick a free loopback port; Enter writes the chosen one into
	/// App.JL_DATA_PORT, so the app's control frames land here.
	/// </summary>
	readonly UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
	ControlController cc;
	JL_SYSAREN_Controller jl;
	JLRemoteDevice device => JLRemoteDevice.GetInstance();
	static SYSAREN_Protocol P => SYSAREN_Protocol.Instance;

	public void Dispose()
	{
		Leave();
		udp.Dispose();
	}

	void Leave()
	{
		if (cc)
			cc.gameObject.SetActive(false);
		// Whatever is read here is thrown away, so frames still in flight from the old screen
		// don't reach the next Heard.
		Heard(0.1f);
	}

	// The Control scene loaded on a JieLi Wi-Fi (setup runs on the fresh player first): the screen, its parts and the JieLi prefabs.
	void Enter(bool verify = false, Action setup = null)
	{
		Leave();
		Scene.Reset();
		JLCamera.Reset();
		JLRemoteDevice.isVerified = false;
		// Clearing the private static instance fields makes both singletons build afresh on next
		// use, so the previous screen's values don't carry over and the PlayerPrefs set in setup
		// are read again.
		foreach (var t in new[] { typeof(SYSAREN_Protocol), typeof(FYDUIState) })
			t.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		App.JL_DATA_ADDRESS = "127.0.0.1";
		App.JL_DATA_PORT = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
		(JLCamera.CardFolder, Phone.StorageDirectory) = (Fresh("i6card"), Fresh("i6phone"));
		Phone.WifiSSID = "wifi_camera_01";
		// setup runs after every reset and before the scene loads, so the camera, Wi-Fi and
		// PlayerPrefs values it sets are what the screen sees when it starts.
		setup?.Invoke();
		// The handler is never removed, so a later load of "Control" in the same test, such as
		// after OnBack, goes through Build again.
		SceneManager.sceneLoaded += (s, m) => { if (s.name == "Control") Build(verify); };
		SceneManager.LoadSceneAsync("Control");
		// 0.1 s lets the async load finish, Build run and the controller's start-up work happen
		// before the test looks.
		EngineHost.Run(0.1f);
	}

	static string Fresh(string name)
	{
		var dir = Path.Combine(Path.GetTempPath(), name);
		if (Directory.Exists(dir))
			Directory.Delete(dir, true);
		return dir;
	}

	void Build(bool verify)
	{
		var prefabs = new GameObject("Prefabs");
		// Inactive, so the prefab objects themselves stay out of play and only the copies the
		// screen makes from them are live.
		prefabs.SetActive(false);
		var toast = Scene.ToastPrefab();
		var dev = Scene.Object("JLDevice", prefabs.transform, typeof(NativeHelper), typeof(JLRemoteDevice));
		// Set on the prefab, so the copy the screen makes carries whether it checks the device.
		dev.GetComponent<JLRemoteDevice>().allowVerifyDevice = verify;
		var proto = Scene.Object("JLProtocol", prefabs.transform, typeof(NativeHelper));
		var m = proto.AddComponent<JL_SYSAREN_Controller>();
		(m.toastPrefab, m.leftJoystickPostion, m.rightJoystickPostion) = (toast, new Vector2(-400, 0), new Vector3(400, 0));
		var view = Scene.Object("JLRTView", prefabs.transform);
		Scene.Fill(view.AddComponent<JLRTPlayControl>(), "remoteDevice");

		var go = new GameObject("Control");
		// Stays inactive while its fields are filled in and is switched on only at the end, so the
		// controller starts with every reference set.
		go.SetActive(false);
		go.transform.SetParent(Scene.Canvas());
		Scene.Fill(go.AddComponent<NativeHelper>());
		cc = go.AddComponent<ControlController>();
		go.AddComponent<CustomizationController>();
		(cc.jieLiDeviceObj, cc.jieLiProtocolObj, cc.jieLiRTViewObj) = (dev, proto, view);
		cc.topBarGroup = Scene.Object("topBarGroup", go.transform, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
		// Each public Button field of ControlController gets a button named after it;
		// showHideButton goes under the top bar, where ControlsHideAndTopBarFades expects it.
		foreach (var f in typeof(ControlController).GetFields())
			if (f.FieldType == typeof(Button))
				f.SetValue(cc, Scene.Button(f.Name, f.Name == "showHideButton" ? cc.topBarGroup.transform : go.transform));
		(cc.leftJoystick, cc.rightJoystick) = (Scene.Stick("leftJoystick", go.transform), Scene.Stick("rightJoystick", go.transform));
		cc.recodingGroup = Scene.Object("recodingGroup", go.transform, typeof(RecordGroup));
		cc.dirJoystickGroup = Scene.Object("dirJoystickGroup", go.transform, typeof(CanvasGroup));
		cc.uiLineRenderer = Scene.Object("uiLineRenderer", go.transform, typeof(UILineRenderer)).GetComponent<UILineRenderer>();
		cc.littleDrone = Scene.Object("littleDrone", go.transform, typeof(Image)).GetComponent<Image>();
		cc.littleDrone.gameObject.AddComponent<MoveOnPath>().lineRender = cc.uiLineRenderer;
		Scene.Fill(cc.littleDrone.GetComponent<MoveOnPath>());
		Scene.Fill(cc);
		cc.dataClient.data = ""; // a serialized string field is never null
		cc.showHideButton.onClick.AddListener(cc.OnHideControlButtonClick); // wired in the scene
		go.SetActive(true);
		// Found by its "(Clone)" name: the JieLi controller the screen made from the JLProtocol
		// prefab, not the inactive prefab.
		jl = GameObject.Find("JLProtocol(Clone)").GetComponent<JL_SYSAREN_Controller>();
	}

	// The non-empty datagrams the camera's UDP port gets while the app runs for seconds (real time).
	List<string> Heard(float seconds)
	{
		var got = new List<string>();
		// The predicate always returns false, so RunUntil keeps the engine running for the whole
		// time, and each pass reads every queued datagram without blocking.
		EngineHost.RunUntil(() =>
		{
			while (udp.Client.Poll(0, SelectMode.SelectRead))
			{
				IPEndPoint from = null;
				var text = Encoding.ASCII.GetString(udp.Receive(ref from));
				if (text != "")
					got.Add(text);
			}
			return false;
		}, seconds);
		return got;
	}

	static void Tap(Button b) => b.onClick.Invoke();
	static string Label(Button b) => b.GetComponentInChildren<Text>().text;
	static string[] Toasts() => Scene.Toasts();
	static Vector2 Pos(GameObject go) => ((RectTransform)go.transform).anchoredPosition;

	[Fact] // Entering wires the JieLi parts, connects, asks the statuses, verifies and sends the SYSAREN frame
	public void EnteringConnectsVerifiesAndSendsTheFrame()
	{
		Enter(verify: true);
		Assert.True(JLCamera.Connected && device.isConnected);
		Assert.Same(device, jl.remoteDevice);
		Assert.Same(cc.background, jl.rtPlayControl.transform.parent);
		Assert.Same(cc.rightJoystick, jl.rightJoystick);
		Assert.Same(cc.dataClient, jl.dataClient);
		// With the default fake camera, the statuses asked on connect come back as video mode, no
		// card recording and card offline.
		Assert.Equal((JLCommon.ARGS_VIDEO_MODE, JLCommon.ARGS_NULL, JLCommon.ARGS_SDCARD_OFFLINE), (device.deviceMode, device.sdCardRecordState, device.sdCardState));
		Assert.True(JLRemoteDevice.isVerified);
		Assert.Null(Phone.PendingDialog);

		cc.rightJoystick.InputVector = new Vector2(1, 0);
		var frames = Heard(1);
		Assert.Contains("66 E7 80 00 80 00 E7 99", frames);
		// At one frame per 0.03 s, 1 s gives about 33; the wide range allows for real-time
		// scheduling.
		Assert.InRange(frames.Count, 10, 45); // one every duration (0.03 s)
		cc.OnHideControlButtonClick();
		// This first listen swallows frames sent before hiding took effect; the next half second
		// must stay silent.
		Heard(0.5f);
		Assert.Empty(Heard(0.5f));
		cc.OnHideControlButtonClick();
		Assert.Contains("66 E7 80 00 80 00 E7 99", Heard(1));

		// A VerifyKey1 of 20 makes the check fail: the UnknownDevice dialog shows, nothing is
		// sent, and its first button quits after one frame.
		Enter(verify: true, setup: () => JLCamera.VerifyKey1 = 20);
		Assert.False(JLRemoteDevice.isVerified);
		Assert.Equal(I18n.Instance.s("UnknownDevice"), Phone.PendingDialog.Message);
		Assert.Empty(Heard(0.5f));
		Phone.TapDialogButton(0);
		EngineHost.Frame();
		Assert.True(EngineHost.HasQuit);

		// A camera reporting itself taken gives the app's Chinese message, and its first button
		// quits as well.
		Enter(setup: () => JLCamera.Taken = true);
		Assert.Equal("设备被其他人占用", Phone.PendingDialog.Message);
		Phone.TapDialogButton(0);
		EngineHost.Frame();
		Assert.True(EngineHost.HasQuit);
	}

	[Fact] // Speed, trims, static-height commands, flip, head-less, return, gyro, gravity and right-hand mode shape the frame
	public void FlyingControlsShapeTheFrame()
	{
		// Auto-save is on with an ELE trim of -2 saved, so the screen starts with that trim
		// restored.
		Enter(setup: () => { PlayerPrefs.SetInt(FYDUIState.PREF_AUTO_SAVE_PARAMETERS, 1); PlayerPrefs.SetInt(FYDUIState.PREF_ELE_SEEKBAR_VALUE, -2); });
		var left = cc.leftJoystick;
		left.InputVector = new Vector2(0.05f, left.InputVector.y); // a nudge inside the rudder's dead zone turns at the trimmed rate, not full
		EngineHost.Run(0.5f);
		Assert.Equal(142, P.RUDD);
		left.InputVector = new Vector2(0, left.InputVector.y);
		var right = cc.rightJoystick;
		right.InputVector = new Vector2(1, 0);
		EngineHost.Frame();
		Assert.Equal("-2", cc.ELESeekbar.valueText.text);
		// Full right stick gives AIL 231 at 30%, 244 at 60% and 253 at 100%; each speed tap moves
		// one step in that order, and with auto-save the AIL minus tap is stored at once.
		Assert.Equal(("30%", 231, 119, 0), (Label(cc.speedButton), P.AIL, P.ELE, P.THR));
		Tap(cc.speedButton);
		EngineHost.Frame();
		Assert.Equal(("60%", 244), (Label(cc.speedButton), P.AIL));
		Tap(cc.speedButton);
		Tap(cc.AILSeekbar.minusButton);
		EngineHost.Frame();
		Assert.Equal(("100%", 253, -1), (Label(cc.speedButton), P.AIL, PlayerPrefs.GetInt(FYDUIState.PREF_AIL_SEEKBAR_VALUE)));

		Assert.False(cc.takeOffButton.gameObject.activeSelf);
		// Take-off, land and stop appear only once static-height mode is on.
		Tap(cc.staticHeightButton);
		Assert.True(cc.takeOffButton.gameObject.activeSelf && cc.landButton.gameObject.activeSelf && cc.stopButton.gameObject.activeSelf);
		Tap(cc.takeOffButton);
		Tap(cc.landButton);
		Tap(cc.stopButton);
		EngineHost.Frame();
		// The one-shot commands are bits 2, 4 and 8 of FLAG, set together here while THR holds
		// 128; all clear within 1.1 s.
		Assert.Equal((128, 2 | 4 | 8), (P.THR, P.FLAG));
		EngineHost.Run(1.1f);
		Assert.Equal(0, P.FLAG);

		right.InputVector = Vector2.zero;
		// Flip (64) is armed with the stick centred, holds while the stick first pushes (AIL 255),
		// and within 0.4 s FLAG and AIL fall back to 0 and 253.
		Tap(cc.turnOutButton);
		EngineHost.Frame();
		Assert.Equal(64, P.FLAG);
		right.InputVector = new Vector2(1, 0);
		EngineHost.Frame();
		Assert.Equal((255, 64), (P.AIL, P.FLAG));
		EngineHost.Run(0.4f);
		Assert.Equal((253, 0), (P.AIL, P.FLAG));

		// Head-less (32) and return (16) stay set while on and clear on a second tap; the
		// gyroscope bit 128 clears by itself within 1.1 s.
		Tap(cc.noHeadButton);
		Tap(cc.returnButton);
		EngineHost.Frame();
		Assert.Equal(32 | 16, P.FLAG);
		Tap(cc.noHeadButton);
		Tap(cc.returnButton);
		Tap(cc.gyroscopeButton);
		EngineHost.Frame();
		Assert.Equal(128, P.FLAG);
		EngineHost.Run(1.1f);
		Assert.Equal(0, P.FLAG);

		Tap(cc.gravityButton);
		// In gravity mode a tilt of 0.5 along x drives AIL to 189 and the right stick stops taking
		// touches.
		EngineHost.SetAcceleration(new Vector3(0.5f, 0, 0));
		EngineHost.Frame();
		Assert.Equal((false, 189), (right.touchable, P.AIL));
		Assert.Equal(new Vector2(-400, 0), Pos(cc.gasJoystickGroup));

		// Right-hand mode swaps the throttle and direction groups' sides and stops the line
		// renderer drawing on the right.
		Enter(setup: () => PlayerPrefs.SetInt(FYDUIState.PREF_RIGHT_HAND_MODE, 1));
		Assert.Equal((new Vector2(400, 0), new Vector2(-400, 0)), (Pos(cc.gasJoystickGroup), Pos(cc.dirJoystickGroup)));
		Assert.False(cc.uiLineRenderer.rightAreaDraw);
	}

	[Fact] // A photo goes to the camera's card (photo mode first) with a toast, else to the phone's media folder
	public void PhotoGoesToTheCardOrThePhone()
	{
		Enter(setup: () => JLCamera.SdCardState = JLCommon.ARGS_SDCARD_ONLINE);
		// With a card in, the photo tap switches the camera to photo mode first; the camera stores
		// IMG_0001.JPG and a toast reports it.
		Tap(cc.photoButton);
		EngineHost.Run(0.2f);
		Assert.Equal(JLCommon.ARGS_PHOTO_MODE, JLCamera.DeviceMode);
		Assert.True(File.Exists(Path.Combine(JLCamera.DcimFolder, "IMG_0001.JPG")));
		Assert.Contains(I18n.Instance.s("SDCSuc"), Toasts());

		Enter();
		// Without a card the picture is saved on the phone; FF D8 is the JPEG start-of-image
		// marker.
		Tap(cc.photoButton);
		EngineHost.Run(0.2f);
		var jpg = Assert.Single(Directory.GetFiles(device.GetMediaPath(), "*.jpg"));
		Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(jpg).Take(2));
		Assert.Contains(I18n.Instance.s("takephotoSuccess"), Toasts());
	}

	[Fact] // Recording on the card (video mode first) or to an AVI on the phone, with the indicator's time
	public void RecordOnTheCardOrThePhone()
	{
		Enter(setup: () => { JLCamera.SdCardState = JLCommon.ARGS_SDCARD_ONLINE; JLCamera.DeviceMode = JLCommon.ARGS_PHOTO_MODE; });
		Tap(cc.recordButton);
		EngineHost.Run(1.8f);
		Assert.True(JLCamera.CardRecording && cc.recodingGroup.activeSelf);
		Assert.Equal(JLCommon.ARGS_VIDEO_MODE, JLCamera.DeviceMode);
		Assert.Equal("00:02", cc.recodingGroup.GetComponent<RecordGroup>().timeText.text);
		Tap(cc.recordButton);
		EngineHost.Run(0.2f);
		Assert.False(JLCamera.CardRecording || cc.recodingGroup.activeSelf);
		Assert.True(File.Exists(Path.Combine(JLCamera.DcimFolder, "VID_0001.AVI")));
		// The stop toast comes later than the tap, so RunUntil waits for it.
		Assert.True(EngineHost.RunUntil(() => Toasts().Contains(I18n.Instance.s("SDCardStopRecord"))));

		Enter();
		Tap(cc.recordButton);
		// Without a card the AVI is written on the phone; 46 frames over the 2.3 s run is 20 per
		// second.
		EngineHost.Run(2.3f);
		Assert.True(cc.recodingGroup.activeSelf);
		Assert.Equal("00:02", cc.recodingGroup.GetComponent<RecordGroup>().timeText.text);
		Tap(cc.recordButton);
		Assert.False(cc.recodingGroup.activeSelf);
		var avi = Avi.Read(Assert.Single(Directory.GetFiles(device.GetMediaPath(), "*.avi")));
		Assert.Equal((46, 640), (avi.Value.frames, avi.Value.width));
	}

	[Fact] // The stream opens with the saved quality and size; preview, reverse, VR and the size button
	public void LiveViewOpensTogglesTurnsSplitsAndResizes()
	{
		Enter(setup: () => { PlayerPrefs.SetString("JL_VideoQuality", JLCommon.ARGS_RT_STREAM_OPEN_SD); PlayerPrefs.SetString("JL_SizeMode", JLCommon.ARGS_RT_STREAM_720P); });
		var view = jl.rtPlayControl;
		// The stream opens with the saved quality and size; 720P gives a 1280-wide picture, while
		// the button's label names the other size, "VGA".
		Assert.Equal((JLCommon.ARGS_RT_STREAM_OPEN_SD, JLCommon.ARGS_RT_STREAM_720P), (JLCamera.StreamQuality, JLCamera.StreamSize));
		Assert.Equal(("VGA", 1280), (Label(cc.sizeModeButton), view.mainImage.texture.width));
		Tap(cc.previewButton);
		Assert.False(JLCamera.RTPlayOn || view.IsRTStreamOpened);
		Tap(cc.previewButton);
		EngineHost.Frame();
		Assert.True(JLCamera.RTPlayOn && view.IsRTStreamOpened);

		Tap(cc.revButton);
		EngineHost.Run(0.2f);
		Assert.Equal(180, view.mainImage.transform.rotation.eulerAngles.z, 3);
		Tap(cc.vrButton);
		// VR mode splits the picture into left and right images and hides the controls and the
		// show/hide button; a second tap undoes it.
		Assert.True(view.leftImage.gameObject.activeSelf && view.rightImage.gameObject.activeSelf && !view.mainImage.gameObject.activeSelf);
		Assert.False(cc.controlWrapper.gameObject.activeSelf || cc.showHideButton.interactable);
		Tap(cc.vrButton);
		Assert.True(view.mainImage.gameObject.activeSelf && cc.controlWrapper.gameObject.activeSelf && cc.showHideButton.interactable);

		Tap(cc.sizeModeButton);
		EngineHost.Frame();
		Assert.Equal((JLCommon.ARGS_RT_STREAM_VGA, "720"), (JLCamera.StreamSize, Label(cc.sizeModeButton)));

		Enter(setup: () => JLCamera.SupportsHD = false);
		Assert.False(cc.sizeModeButton.gameObject.activeSelf);
	}

	[Fact] // A drawn path moves the little drone and steers the right stick; stop or hiding the controls ends drawing
	public void DrawnPathSteersUntilStopOrHide()
	{
		Enter(setup: () => PlayerPrefs.SetInt(FYDUIState.PREF_STATIC_HEIGHT_MODE, 1));
		var line = cc.uiLineRenderer;
		Assert.False(line.gameObject.activeSelf);
		Tap(cc.drawingButton);
		Assert.True(line.gameObject.activeSelf && cc.littleDrone.gameObject.activeSelf);
		Assert.Equal(0, cc.dirJoystickGroup.GetComponent<CanvasGroup>().alpha);
		// A level stroke at y 300, from x 700 to 900 in 50-pixel steps.
		line.OnPointerDown(new UnityEngine.EventSystems.PointerEventData { position = new Vector2(700, 300) });
		for (int x = 750; x <= 900; x += 50)
			line.OnDrag(new UnityEngine.EventSystems.PointerEventData { position = new Vector2(x, 300) });
		line.OnPointerUp(null);
		EngineHost.Run(0.7f);
		// 0.7 s in, the little drone follows it: the right stick points 0.4 right and nothing
		// vertical, giving AIL 141, and a second later the path is done and the stick is back at
		// centre.
		Assert.Equal(0.4f, cc.rightJoystick.Horizontal(), 3);
		Assert.Equal((0f, 141), (cc.rightJoystick.Vertical(), (int)P.AIL));
		Assert.Equal(300, Pos(cc.littleDrone.gameObject).y);
		EngineHost.Run(1);
		Assert.Equal(Vector2.zero, cc.rightJoystick.inputVector);

		Tap(cc.stopButton);
		// Stop ends drawing, hides the path and the little drone, and shows the direction stick
		// again; hiding the controls ends drawing too.
		Assert.False(jl.drawingMode || line.gameObject.activeSelf || cc.littleDrone.gameObject.activeSelf);
		Assert.Equal(1, cc.dirJoystickGroup.GetComponent<CanvasGroup>().alpha);
		Tap(cc.drawingButton);
		cc.OnHideControlButtonClick();
		EngineHost.Frame();
		Assert.False(jl.drawingMode || line.gameObject.activeSelf);
	}

	[Fact] // The voice button toggles listening; each heard command runs
	public void VoiceCommandsRun()
	{
		Enter(setup: () => PlayerPrefs.SetInt(FYDUIState.PREF_STATIC_HEIGHT_MODE, 1));
		Tap(cc.voiceButton);
		Assert.True(SpeechRecognizer.Listening && cc.speechText.gameObject.activeSelf);
		// Each phrase, English or Chinese, maps to a FLAG bit or one stick pushed fully one way,
		// read 0.1 s after it is heard.
		foreach (var (phrase, want) in new[] { ("take off", "2 (0.0, 0.0) (0.0, 0.0)"), ("Landing", "4 (0.0, 0.0) (0.0, 0.0)"), ("停止", "8 (0.0, 0.0) (0.0, 0.0)"),
			("higher", "0 (0.0, 1.0) (0.0, 0.0)"), ("低一点", "0 (0.0, -1.0) (0.0, 0.0)"), ("forward", "0 (0.0, 0.0) (0.0, 1.0)"),
			("backward", "0 (0.0, 0.0) (0.0, -1.0)"), ("向左", "0 (0.0, 0.0) (-1.0, 0.0)"), ("right", "0 (0.0, 0.0) (1.0, 0.0)") })
		{
			SpeechRecognizer.Say(phrase);
			EngineHost.Run(0.1f);
			Assert.Equal(want, $"{P.FLAG} {cc.leftJoystick.inputVector} {cc.rightJoystick.inputVector}");
			// The 2.1 s wait lets each command's effect end before the next phrase.
			EngineHost.Run(2.1f);
		}
		Assert.False(cc.speechText.gameObject.activeSelf);
		Tap(cc.voiceButton);
		Assert.False(SpeechRecognizer.Listening);
	}

	[Fact] // Show / hide the controls (saved), the top bar fading after 5 s and back on a touch, the more menu
	public void ControlsHideAndTopBarFades()
	{
		Enter();
		Tap(cc.showHideButton);
		// Hiding saves hide_control as 1, hides the controls, pauses the JieLi controller and
		// labels the button "Off".
		Assert.Equal(("Off", 1, false, true), (Label(cc.showHideButton), PlayerPrefs.GetInt("hide_control"), cc.controlWrapper.gameObject.activeSelf, jl.pause));
		EngineHost.Run(4.9f);
		// The top bar is still shown at 4.9 s and gone by 5.1 s; while faded the show/hide button
		// can't be pressed, and a touch brings both back.
		Assert.Equal(1, cc.topBarGroup.alpha);
		EngineHost.Run(0.2f);
		Assert.Equal((0, false), (cc.topBarGroup.alpha, cc.showHideButton.interactable));
		cc.OnTouchedMain();
		Assert.Equal((1, true), (cc.topBarGroup.alpha, cc.showHideButton.interactable));

		Enter(setup: () => PlayerPrefs.SetInt("hide_control", 1));
		Assert.Equal(("Off", false, true), (Label(cc.showHideButton), cc.controlWrapper.gameObject.activeSelf, jl.pause));
		Tap(cc.showHideButton);
		Assert.Equal(("On", 0, true, false), (Label(cc.showHideButton), PlayerPrefs.GetInt("hide_control"), cc.controlWrapper.gameObject.activeSelf, jl.pause));
		Assert.False(cc.moreMenuGroup.activeSelf);
		Tap(cc.moreButton);
		Assert.Equal((true, false), (cc.moreMenuGroup.activeSelf, cc.ELESeekbar.gameObject.activeSelf));
		Tap(cc.moreButton);
		Assert.Equal((false, true), (cc.moreMenuGroup.activeSelf, cc.ELESeekbar.gameObject.activeSelf));
	}

	[Fact] // Media and back keep the camera; a network change or regained focus reconnects, and only the live screen's frames go out; settings by camera kind, simulator
	public void NavigationAndReconnectsKeepOneSender()
	{
		Enter();
		var first = device;
		// Going to the media browser and back keeps the same device instance.
		cc.OpenMediaBrowserScene();
		Assert.Equal("MediaBrowser", SceneManager.GetActiveScene().name);
		cc.OnBack();
		EngineHost.Frame();
		Assert.Equal("Control", SceneManager.GetActiveScene().name);
		Assert.Same(first, device);

		void Lose()
		{
			// Switching to a non-camera network and then dropping the link must leave the device
			// disconnected.
			Phone.WifiSSID = "HomeNet";
			EngineHost.Run(0.1f);
			JLCamera.Drop("lost");
			EngineHost.Frame();
			Assert.False(device.isConnected);
		}
		Lose();
		// Joining a camera-named network reconnects and records it as App.preWifiName; regained
		// focus reconnects as well.
		Phone.WifiSSID = "YD-720P-UFO";
		EngineHost.Run(0.1f);
		Assert.True(device.isConnected && JLCamera.Connected);
		Assert.Equal("YD-720P-UFO", App.preWifiName);
		Lose();
		EngineHost.SendFocus(true);
		EngineHost.Run(0.1f);
		Assert.True(device.isConnected && JLCamera.Connected);
		Phone.WifiSSID = "wifi_camera_01";
		EngineHost.Run(0.1f);
		// A drop while on the camera's Wi-Fi reconnects within 0.1 s without leaving the screen.
		JLCamera.Drop("lost");
		EngineHost.Run(0.1f);
		Assert.Equal("Control", SceneManager.GetActiveScene().name);
		Assert.True(device.isConnected && JLCamera.Connected);
		cc.rightJoystick.InputVector = new Vector2(1, 0);
		Heard(0.3f);
		// Every frame heard in half a second is the same one.
		Assert.Equal("66 E7 80 00 80 00 E7 99", Assert.Single(Heard(0.5f).Distinct()));

		cc.OpenSetting();
		Assert.Equal("Settings", SceneManager.GetActiveScene().name);
		App.hardware = HardwardType.Realtek;
		cc.OpenSetting();
		Assert.Equal("RealtekSettings", SceneManager.GetActiveScene().name);
		cc.OpenSimulatorScene();
		EngineHost.Frame();
		Assert.Equal("Simulator", SceneManager.GetActiveScene().name);
	}

	[Fact] // Joining the Realtek camera's Wi-Fi on the JieLi screen loads the screen again, to make the Realtek parts
	public void JoiningTheRealtekWifiLoadsTheScreenAgain()
	{
		Enter();
		var left = cc;
		Phone.WifiSSID = "IPCAM_01";
		// 15.1 s gives the app time to notice the Realtek Wi-Fi and load the screen again; the
		// first load's controller is gone after that.
		EngineHost.Run(15.1f);
		Assert.True(left == null);
	}

	[Fact] // The no-control camera's Wi-Fi hides the control buttons; its JieLi controller still starts, so voice, VR and leaving run
	public void NoControlWifiHidesTheControlButtons()
	{
		foreach (var wifi in new[] { "wifi_camera_01", App.VALLATRO_NO_CONTROL_WIFI_NAME })
		{
			// On the no-control Wi-Fi the listed controls are hidden while the photo button stays.
			Enter(setup: () => Phone.WifiSSID = wifi);
			var shown = new Component[] { cc.controlWrapper, cc.speedButton, cc.staticHeightButton, cc.gravityButton, cc.showHideButton, cc.moreButton, cc.simulatorButton };
			Assert.All(shown, c => Assert.Equal(wifi != App.VALLATRO_NO_CONTROL_WIFI_NAME, c.gameObject.activeSelf));
			Assert.True(cc.photoButton.gameObject.activeSelf);
		}
		// These run on the no-control screen left by the last pass; leaving for the media browser
		// stops listening.
		Tap(cc.voiceButton);
		Tap(cc.vrButton);
		Assert.True(SpeechRecognizer.Listening && jl.rtPlayControl.VRMode);
		cc.OpenMediaBrowserScene();
		Assert.False(SpeechRecognizer.Listening);
	}
}
