/*
 * Drives the start screens through the scenes they open and back, checking the active scene's name
 * after each call. StartScene hooks SceneManager.sceneLoaded, so the screen component is rebuilt
 * each time its scene loads again, and the returned getter yields the newest one. Off adds a
 * component to an inactive object, so a scene's open or back method can be called without that
 * component's Awake or Start running. The first test covers the JieLi start screen, the Realtek
 * settings branch picked by the Wi-Fi name, the frame-delayed simulator load, Wi-Fi settings and
 * quit. The second covers the YTYL screen's mode switch, title visibility and disconnecting on
 * quit.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class NavigationTests
{
	static string Active => SceneManager.GetActiveScene().name;

	/// Loads the start scene named name, whose screen T (with its NativeHelper) is built each time it loads; returns a getter for it.
	static Func<T> StartScene<T>(string name) where T : Component
	{
		T screen = null;
		// The handler stays subscribed for the whole test. It runs on every scene load but acts
		// only when the name matches, so each return to this scene builds a new screen on a new
		// Canvas and replaces the captured one.
		SceneManager.sceneLoaded += (s, m) => { if (s.name == name) screen = Scene.Object("NativeHelper", Scene.Canvas(), typeof(NativeHelper), typeof(T)).GetComponent<T>(); };
		SceneManager.LoadScene(name);
		// A getter is returned rather than the screen, because the instance held before a scene
		// change is not the one present after coming back.
		return () => screen;
	}

	static T Off<T>() where T : Component
	{
		var go = new GameObject(typeof(T).Name);
		// Deactivating before AddComponent keeps the component from waking, so only the method the
		// test calls runs.
		go.SetActive(false);
		return go.AddComponent<T>();
	}

	[Fact]
	public void StartScreenOpensEachSceneAndBackReturnsThere()
	{
		Scene.Reset();
		// With this SSID openSetting loads Settings. With the name set further down it loads
		// RealtekSettings instead.
		Phone.WifiSSID = "wifi_camera_01";
		var start = StartScene<NotRightWifiController>("NotRightWifiScene");

		start().play();
		Assert.Equal("Control", Active);
		Off<ControlController>().OpenSetting();
		Assert.Equal("Settings", Active);
		Off<SettingController>().Back();
		Assert.Equal("Control", Active);
		Off<ControlController>().OnBack();
		Assert.Equal("NotRightWifiScene", Active);
		start().openMedia();
		Assert.Equal("MediaBrowser", Active);
		Off<Toolbar>().GoBack();
		Assert.Equal("NotRightWifiScene", Active);
		start().openHelp();
		Assert.Equal("Help", Active);
		Off<HDHelpController>().OnBack();
		Assert.Equal("NotRightWifiScene", Active);
		start().openSetting();
		Assert.Equal("Settings", Active);
		Off<SettingController>().Back();
		Assert.Equal("NotRightWifiScene", Active);

		Phone.WifiSSID = "My-IpCam";
		start().openSetting();
		Assert.Equal("RealtekSettings", Active);
		var toolbar = Off<Toolbar>();
		// Without backSceneName the toolbar's back leaves the active scene as it is. The same call
		// goes to the start scene only after the name is set.
		toolbar.OnBackButtonTouched();
		Assert.Equal("RealtekSettings", Active);
		toolbar.backSceneName = "NotRightWifiScene";
		toolbar.OnBackButtonTouched();
		Assert.Equal("NotRightWifiScene", Active);

		start().openSimulator();
		// openSimulator does not switch scenes within the call; the load finishes on the next
		// engine frame, and the simulator's Back is likewise finished by a frame.
		Assert.Equal("NotRightWifiScene", Active);
		EngineHost.Frame();
		Assert.Equal("Simulator", Active);
		Off<DroneInputControl>().Back();
		EngineHost.Frame();
		Assert.Equal("NotRightWifiScene", Active);

		start().openWifiSetting();
		// Opening the Wi-Fi settings is seen as a count on Phone, not as a scene change.
		Assert.Equal(1, Phone.WifiSettingsOpened);
		start().Quit();
		Assert.True(EngineHost.HasQuit);
	}

	[Fact]
	public void YtylStartScreenSwitchTitleScenesAndQuit()
	{
		Scene.Reset();
		JLCamera.Reset();
		// Starting in static-height mode puts the switch thumb at +31. A touch clears the flag and
		// moves the thumb to -31.
		FYDUIState.Instance.staticHeightMode = true;
		Phone.WifiSSID = "wifi_camera_01";
		var start = StartScene<YTYLMainController>("YTYLMain");
		// The network-change event is wired by hand here so that the SSID change below reaches
		// OnNetworkStatusChanged on the next frame. The title shows on HomeNet but is hidden on
		// the camera's Wi-Fi.
		start().GetComponent<NativeHelper>().onNetWorkStateChanged.AddListener(start().OnNetworkStatusChanged);
		EngineHost.Frame();
		var sw = start().fixedModeSwitch;
		Assert.Equal(31, sw.thumb.rectTransform.anchoredPosition.x);
		Assert.False(start().titleText.gameObject.activeSelf);
		sw.OnTouched();
		Assert.False(FYDUIState.Instance.staticHeightMode);
		Assert.Equal(-31, sw.thumb.rectTransform.anchoredPosition.x);
		Phone.WifiSSID = "HomeNet";
		EngineHost.Frame();
		Assert.True(start().titleText.gameObject.activeSelf);

		start().play();
		Assert.Equal("YTYLControl", Active);
		LoadManager.Instance.Back(false);
		start().openHelp();
		Assert.Equal("YTYLHelp", Active);
		LoadManager.Instance.Back(false);

		var device = Scene.Object("JLRemoteDevice", null, typeof(JLRemoteDevice)).GetComponent<JLRemoteDevice>();
		device.CreateClient();
		// Quit is called only after the device reports a connection, so the check that JLCamera is
		// disconnected covers an actual teardown.
		Assert.True(EngineHost.RunUntil(() => device.isConnected));
		start().Quit();
		Assert.False(JLCamera.Connected);
		Assert.True(EngineHost.HasQuit);
	}
}
