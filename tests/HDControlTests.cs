/*
 * Drives the HD control screen, the video test screen and HNVerification frame by frame through
 * EngineHost. A loopback UDP socket receives what the app sends to the camera and answers it.
 * Camera binds that socket and points App's data address at it. Next waits for a datagram starting
 * with a given byte, and Drain counts what arrives in a short wait, so tests check both what was
 * sent and that sending stopped. HD assembles the screen from inactive templates and activates it
 * only once every field is wired. Each test resets the scene and JLCamera, then changes camera
 * state through the JLCamera and Phone statics between frames.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HDControlTests
{
	// The camera's UDP side: the app's data address points at this socket.
	static UdpClient Camera()
	{
		// The 5-second receive timeout makes Next throw instead of hanging when the app sends
		// nothing.
		var cam = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
		cam.Client.ReceiveTimeout = 5000;
		App.JL_DATA_ADDRESS = "127.0.0.1";
		App.JL_DATA_PORT = ((IPEndPoint)cam.Client.LocalEndPoint).Port;
		return cam;
	}

	/// <summary>
	/// Skips datagrams whose first byte is not code. On the first match it connects the socket to
	/// the sender, so later cam.Send calls without an endpoint reach the app.
	/// </summary>
	static byte[] Next(UdpClient cam, byte code)
	{
		IPEndPoint from = null;
		byte[] d;
		// A datagram of another kind is dropped, so an earlier frame of a different type cannot
		// satisfy the wait.
		do d = cam.Receive(ref from); while (d[0] != code);
		if (!cam.Client.Connected)
			cam.Connect(from);
		return d;
	}

	/// <summary>
	/// Waits 150 ms for datagrams in flight, then reads everything queued and returns how many were
	/// non-empty. Called twice, the first call clears what was already sent and the second shows
	/// whether sending has stopped.
	/// </summary>
	static int Drain(UdpClient cam)
	{
		Thread.Sleep(150);
		IPEndPoint from = null;
		int n = 0;
		while (cam.Available > 0)
			n += cam.Receive(ref from).Length > 0 ? 1 : 0;
		return n;
	}

	static GameObject Prefab(Transform holder, params Type[] types)
	{
		// The object takes the last type's name, e.g. "HD_SYSAREN_Controller" for the protocol
		// template.
		var go = new GameObject(types.Last().Name);
		go.transform.SetParent(holder);
		// Components deriving from ProtocolController are added but not passed to Scene.Fill.
		foreach (var c in types.Select(go.AddComponent))
			if (!(c is ProtocolController))
				Scene.Fill(c, "remoteDevice");
		return go;
	}

	// The HD control scene on the camera's Wi-Fi: its device, protocol-controller and live-view prefabs are inactive templates.
	static HDControlController HD(string wifi = "wifi_camera_01")
	{
		var canvas = Scene.Reset();
		JLCamera.Reset();
		Phone.WifiSSID = wifi;
		var prefabs = new GameObject("Prefabs");
		// Everything under this inactive holder stays inactive, so the templates never run their
		// own Awake or Update.
		prefabs.SetActive(false);
		Scene.ToastPrefab();
		var go = new GameObject("NativeHelper"); // as RealtekRemoteDevice finds the screen
		// Unity defers Awake and OnEnable of components added to an inactive object until
		// SetActive(true) at the end, so the controller starts with every reference assigned.
		go.SetActive(false);
		go.transform.SetParent(canvas);
		Scene.Fill(go.AddComponent<NativeHelper>());
		var hd = go.AddComponent<HDControlController>();
		hd.jieLiDeviceObj = Prefab(prefabs.transform, typeof(JLRemoteDevice));
		hd.jieLiProtocolObj = Prefab(prefabs.transform, typeof(NativeHelper), typeof(HD_SYSAREN_Controller));
		hd.jieLiRTViewObj = Prefab(prefabs.transform, typeof(JLRTPlayControl));
		hd.realtekDeviceObj = Prefab(prefabs.transform, typeof(NativeHelper), typeof(RealtekRemoteDevice));
		hd.realtekDeviceObj.GetComponent<RealtekRemoteDevice>().urlBase = "http://127.0.0.1:1"; // no camera answers
		hd.leftJoystick = Scene.Stick("leftJoystick", go.transform);
		hd.rightJoystick = Scene.Stick("rightJoystick", go.transform);
		hd.littleDrone = Scene.Object("littleDrone", go.transform, typeof(Image), typeof(MoveOnPath)).GetComponent<Image>();
		hd.cardRecodingGroup = Scene.Object("cardRecodingGroup", go.transform, typeof(RecordGroup));
		hd.cardRecodingGroup.SetActive(false);
		Scene.Fill(hd);
		hd.dataClient.data = ""; // as Unity loads a serialized string
		hd.realtekWifiName = "ipcam"; // as the start screens hold it
		// Every public Button field of the controller gets an Image and a child "icon" carrying an
		// Image and a Text.
		foreach (var b in typeof(HDControlController).GetFields().Select(f => f.GetValue(hd)).OfType<Button>())
			Scene.Object("icon", b.gameObject.AddComponent<Image>().transform, typeof(Image), typeof(Text));
		go.SetActive(true);
		return hd;
	}

	[Fact] // HD control
	public void HdControlOnOffCardRecordBottomPanelAndFullScreen()
	{
		using var cam = Camera();
		var hd = HD();
		// Connection and the "Off" label come from start-up alone; while control is off no
		// datagram may reach the camera.
		Assert.True(EngineHost.RunUntil(() => JLRemoteDevice.GetInstance().isConnected && hd.hideText.text == "Off"));
		Assert.False(hd.controlWrapper.gameObject.activeSelf || hd.bottomWrapper.gameObject.activeSelf);
		Assert.Equal(0, Drain(cam));

		hd.OnOnOffbuttonClick();
		Assert.Equal("On", hd.hideText.text);
		Assert.True(hd.controlWrapper.gameObject.activeSelf && hd.bottomWrapper.gameObject.activeSelf);
		EngineHost.Run(0.1f);
		// Switching on makes the app send a text frame of "66", six two-digit hex bytes and "99",
		// space-separated; Next matches its first character '6'.
		Assert.Matches("^66( [0-9A-F]{2}){6} 99$", Encoding.Default.GetString(Next(cam, (byte)'6')));
		hd.OnOnOffbuttonClick();
		EngineHost.Run(0.1f);
		// The first Drain discards frames sent before switching off took effect; the second proves
		// none follow.
		Drain(cam);
		Assert.Equal(0, Drain(cam));
		Assert.Equal("Off", hd.hideText.text);

		// While the card state is not online the record button changes neither the flag nor the
		// recording group.
		hd.cardRecordButton.onClick.Invoke();
		EngineHost.Run(0.1f);
		Assert.False(JLCamera.CardRecording || hd.cardRecodingGroup.activeSelf);
		JLCamera.SdCardState = JLCommon.ARGS_SDCARD_ONLINE;
		EngineHost.Frame();
		hd.cardRecordButton.onClick.Invoke();
		Assert.True(EngineHost.RunUntil(() => hd.cardRecodingGroup.activeSelf));
		Assert.True(JLCamera.CardRecording);
		Assert.False(hd.recodingGroup.activeSelf);
		// 1.1 s of engine time shows as "00:01" on the card-recording timer.
		EngineHost.Run(1.1f);
		Assert.Equal("00:01", hd.cardRecodingGroup.GetComponent<RecordGroup>().timeText.text);
		hd.cardRecordButton.onClick.Invoke();
		Assert.True(EngineHost.RunUntil(() => !hd.cardRecodingGroup.activeSelf));
		Assert.False(JLCamera.CardRecording);

		// Each touch toggles the bottom panel between y 84.5 and y -56.
		hd.OnBottomButonTouch();
		Assert.Equal(84.5f, hd.bottomBG.rectTransform.anchoredPosition.y);
		hd.OnBottomButonTouch();
		Assert.Equal(-56f, hd.bottomBG.rectTransform.anchoredPosition.y);

		// The six buttons that full-screen mode hides and the return button shows again.
		var buttons = new[] { hd.photoButton, hd.recordButton, hd.vrButton, hd.onOffButton, hd.mediaButton, hd.speedButton };
		hd.OnHideControlButtonClick();
		Assert.True(hd.fullReturnButton.gameObject.activeSelf);
		Assert.DoesNotContain(buttons, b => b.gameObject.activeSelf);
		hd.OnFullReturnButtonClick();
		Assert.False(hd.fullReturnButton.gameObject.activeSelf);
		Assert.All(buttons, b => Assert.True(b.gameObject.activeSelf));
		EngineHost.Run(0.1f);
		Drain(cam);
		// Leaving full screen must not switch control back on: no frames arrive and the label
		// still reads "Off".
		Assert.Equal((0, "Off"), (Drain(cam), hd.hideText.text));
		hd.OnOnOffbuttonClick();
		EngineHost.Run(0.1f);
		Assert.Matches("^66( [0-9A-F]{2}){6} 99$", Encoding.Default.GetString(Next(cam, (byte)'6')));

		// Leaving the camera's Wi-Fi shows the warning. After the link drops and the SSID returns,
		// the device reconnects and the warning closes.
		Phone.WifiSSID = "HomeNet";
		EngineHost.Run(0.1f);
		Assert.True(hd.wifiWarnnigDialog.activeSelf);
		JLCamera.Drop("lost");
		EngineHost.Frame();
		Phone.WifiSSID = "wifi_camera_01";
		EngineHost.Run(0.1f);
		Assert.True(JLRemoteDevice.GetInstance().isConnected);
		Assert.False(hd.wifiWarnnigDialog.activeSelf);
		// Deactivating the canvas disables the screen's components once the test is done.
		hd.transform.parent.gameObject.SetActive(false);
	}

	static string Label(Button b) => b.GetComponentInChildren<Text>().text;

	[Fact] // On the Realtek camera's Wi-Fi (named in capitals) the HD screen makes the Realtek module, not the JieLi one, and opens, switches On/Off and leaves full screen without a JieLi protocol controller
	public void HdControlOnTheRealtekWifiMakesTheRealtekModule()
	{
		var errors = new StringWriter();
		var stderr = Console.Error;
		Console.SetError(errors); // the engine logs what a frame or a coroutine throws
		try
		{
			var hd = HD("IPCAM_01");
			Assert.Equal(HardwardType.Realtek, App.hardware);
			Assert.True(RealtekRemoteDevice.GetInstance() != null && JLRemoteDevice.GetInstance() == null);
			EngineHost.Run(0.2f);
			hd.OnOnOffbuttonClick();
			Assert.Equal("On", hd.hideText.text);
			hd.OnOnOffbuttonClick();
			Assert.Equal("Off", hd.hideText.text);
			hd.OnHideControlButtonClick();
			hd.OnFullReturnButtonClick();
			hd.transform.parent.gameObject.SetActive(false);
		}
		finally { Console.SetError(stderr); }
		// Checked after the finally, so Console.Error is back in place even if an assertion inside
		// failed.
		Assert.DoesNotContain("Exception", errors.ToString());
	}

	[Fact] // The video test screen
	public void VideoScreenStreamsCyclesQualityAndSizeAndSendsTheFlyCommand()
	{
		var canvas = Scene.Reset();
		JLCamera.Reset();
		var device = Scene.Object("JLRemoteDevice", null, typeof(JLRemoteDevice)).GetComponent<JLRemoteDevice>();
		Scene.Object("JLRemoteDevice", null, typeof(JLRemoteDevice)); // a second copy, as when a scene holding it loads again, goes
		// The first instance stays the singleton.
		Assert.Same(device, JLRemoteDevice.GetInstance());
		var go = new GameObject("Video");
		go.SetActive(false);
		go.transform.SetParent(canvas);
		var v = Scene.Fill(go.AddComponent<VideoHandler>(), "remoteDevice");
		// Label reads these Text components.
		foreach (var b in new[] { v.startButton, v.qualityButton, v.sizeButton })
			b.gameObject.AddComponent<Text>();
		// Device data and stream open/close events reach the handler through these listeners.
		device.onReceive.AddListener(v.OnReceive);
		v.rtPlayControl.onRTStreamOpened.AddListener(v.OnRTPlayOpen);
		v.rtPlayControl.onRTStreamClosed.AddListener(v.OnRTPlayClose);
		go.SetActive(true);
		var rt = v.rtPlayControl;
		// Activating the object opens the stream by itself, and the start button then shows its
		// close label.
		Assert.True(EngineHost.RunUntil(() => rt.IsRTStreamOpened));
		Assert.True(JLCamera.StreamOpen && JLCamera.RTPlayOn);
		Assert.Equal("关闭", Label(v.startButton));
		v.OnStartButtonTouched();
		Assert.False(JLCamera.RTPlayOn || rt.IsRTStreamOpened);
		Assert.Equal("打开", Label(v.startButton));
		v.OnStartButtonTouched();
		Assert.True(EngineHost.RunUntil(() => rt.IsRTStreamOpened && JLCamera.RTPlayOn));

		// Each quality touch moves one step, fluency then SD then HD. It updates the label and
		// JLCamera.StreamQuality, and the stream must open again after each change.
		foreach (var (quality, label) in new[] { (JLCommon.ARGS_RT_STREAM_OPEN_FLUENCY, "流畅"), (JLCommon.ARGS_RT_STREAM_OPEN_SD, "普清"), (JLCommon.ARGS_RT_STREAM_OPEN_HD, "高清") })
		{
			v.OnQualityButtonTouched();
			Assert.Equal(label, Label(v.qualityButton));
			Assert.Equal(quality, JLCamera.StreamQuality);
			Assert.True(EngineHost.RunUntil(() => rt.IsRTStreamOpened));
		}
		// Size alternates, first to 720P, then to VGA.
		foreach (var size in new[] { JLCommon.ARGS_RT_STREAM_720P, JLCommon.ARGS_RT_STREAM_VGA })
		{
			v.OnSizeButtonTouched();
			Assert.Equal(size == JLCommon.ARGS_RT_STREAM_720P ? "720P" : "VGA", Label(v.sizeButton));
			Assert.Equal(size, JLCamera.StreamSize);
			Assert.True(EngineHost.RunUntil(() => rt.IsRTStreamOpened));
		}

		v.OnCommandButtonTouched();
		// The frame is recorded as decimal strings. The message log must end with the fly command
		// code and the same eight numbers, and hold a stream-open line earlier.
		Assert.Equal(new[] { "102", "128", "128", "255", "128", "1", "0", "153" }, JLCamera.LastFlyFrame);
		Assert.True(EngineHost.RunUntil(() => v.msgText.text.EndsWith("\n" + JLCommon.CMD_CUSTOM_FLY + " 102 128 128 255 128 1 0 153")));
		Assert.Contains("\n" + JLCommon.CMD_RT_STREAM_OPEN + " ", v.msgText.text);
	}

	[Fact] // HNVerification over CustomDataClient
	public void HnVerificationAnswersTheCameraAndFinishesOnTheCheckedEcho()
	{
		using var cam = Camera();
		Scene.Reset();
		// Reset because the test waits for it to turn true.
		App.hardware = HardwardType.JieLi;
		App.isVerficationOK = false;
		bool posted = false, raised = false;
		NotificationCenter.Instance.AddObserver("HNVerification", (n, d) => posted = true);
		var go = Scene.Object("HNVerification", null, typeof(HNVerification));
		var main = Thread.CurrentThread;
		// raised records whether the success event ran on the test's own thread.
		go.GetComponent<HNVerification>().m_OnVerifySucess.AddListener(() => raised = Thread.CurrentThread == main);
		go.GetComponent<HNVerification>().dataClient.pause = true;
		var lengths = new System.Collections.Generic.List<int>();
		// Each datagram handed to the check event adds its length, so the count tracks how many
		// camera replies were handled.
		go.GetComponent<HNVerification>().dataClient.m_OnCheckRecvEvent.AddListener(d => lengths.Add(d.Length));
		// Within 1.1 s the app sends its 0xAA frame at least twice, and both copies must be
		// identical.
		EngineHost.Run(1.1f);
		var aa = Next(cam, 0xAA);
		Assert.Equal(aa, Next(cam, 0xAA));
		// The check value is the 0xAA frame after its first byte, decrypted with the key pair the
		// test shares with the app.
		var check = new Cipher(0xe2, 0x62).Decrypt(aa.Skip(1).ToArray());

		var secret = Enumerable.Range(1, 10).Select(i => (byte)(i * 7)).ToArray();
		// Each reply is 11 bytes, a marker plus ten data bytes. First the check reversed, then
		// 0xBB with the secret encrypted under the second key pair.
		cam.Send(new byte[] { 0xAA }.Concat(check.Reverse()).ToArray(), 11);
		cam.Send(new byte[] { 0xBB }.Concat(new Cipher(0xa1, 0xc5).Encrypt(secret)).ToArray(), 11);
		Assert.True(EngineHost.RunUntil(() => lengths.Count == 2));
		// The app answers 0xBB with the secret decrypted, yet neither reply has finished
		// verification.
		Assert.Equal(new byte[] { 0xBB }.Concat(secret), Next(cam, 0xBB));
		Assert.False(App.isVerficationOK || posted || raised);

		// The check is now sent back unreversed.
		cam.Send(new byte[] { 0xAA }.Concat(check).ToArray(), 11);
		Assert.True(EngineHost.RunUntil(() => lengths.Count == 3));
		Assert.False(App.isVerficationOK || posted || raised); // the camera has not confirmed the upload yet
		// A single 0xCC byte completes it: the flag, the notification and the event all follow.
		cam.Send(new byte[] { 0xCC }, 1);
		Assert.True(EngineHost.RunUntil(() => App.isVerficationOK && posted && raised));
		// Four handled datagrams: three 11-byte frames and the 1-byte 0xCC.
		Assert.Equal(new[] { 11, 11, 11, 1 }, lengths);
		Drain(cam);
		EngineHost.Run(0.2f);
		// After success the app sends nothing more.
		Assert.Equal(0, Drain(cam));
		go.SetActive(false);
		// NotificationCenter.Instance outlives this test, so its observer is removed.
		NotificationCenter.Instance.RemoveObserver("HNVerification");
	}
}
