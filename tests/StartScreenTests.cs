/*
 * Checks the start screen against a faked phone Wi-Fi state, with time advanced by the engine
 * host. A recognised network name must show the play button and a plain one the fallback button
 * group, and the name and hardware type must be stored on the static App fields. Each test starts
 * from Scene.Reset, so no earlier objects or phone values carry over.
 */
using UnityEngine;
using Xunit;

public class StartScreenTests
{
	[Fact]
	public void WifiNameChoosesPlayOrTheFallbackButtons()
	{
		Scene.Reset();
		Phone.WifiSSID = "wifi_camera_01";
		var scene = Scene.Object("NativeHelper", null, typeof(NativeHelper), typeof(NotRightWifiController));
		var start = scene.GetComponent<NotRightWifiController>();
		// Here the network-change event is wired by hand, while the second test switches networks
		// only through focus events.
		scene.GetComponent<NativeHelper>().onNetWorkStateChanged.AddListener(start.OnNetworkStatusChanged);
		EngineHost.Frame();

		Assert.True(start.playButton.gameObject.activeSelf);
		Assert.False(start.buttonGroup.activeSelf);
		Assert.Equal(HardwardType.JieLi, App.hardware);
		Assert.Equal("wifi_camera_01", App.preWifiName);
		Assert.StartsWith("Version: ", start.versionText.text);

		Phone.WifiSSID = "HomeNet";
		EngineHost.Frame();
		Assert.False(start.playButton.gameObject.activeSelf);
		Assert.True(start.buttonGroup.activeSelf);
		Assert.Equal("HomeNet", App.currentWifiName);
	}

	[Fact] // Focus refresh, Realtek name, link speed
	public void RealtekNameShowsPlayOnFocusAndLinkSpeedRefreshes()
	{
		Scene.Reset();
		Phone.WifiSSID = "HomeNet";
		var start = Scene.Object("NativeHelper", null, typeof(NativeHelper), typeof(NotRightWifiController)).GetComponent<NotRightWifiController>();
		EngineHost.Frame();
		Assert.True(start.buttonGroup.activeSelf);
		Assert.Equal(HardwardType.JieLi, App.hardware);

		Phone.WifiSSID = "YD_R_5G";
		// Losing focus alone must leave the screen unchanged; only regaining it re-reads the
		// network name.
		EngineHost.SendFocus(false);
		Assert.True(start.buttonGroup.activeSelf);
		EngineHost.SendFocus(true);
		Assert.True(start.playButton.gameObject.activeSelf);
		Assert.False(start.buttonGroup.activeSelf);
		Assert.Equal(HardwardType.Realtek, App.hardware);
		Assert.Equal("YD_R_5G", App.preWifiName);

		Phone.WifiSpeed = 72;
		// The speed text must still lack 72 after 0.9 s and must show it by 1.1 s, so its refresh
		// falls inside that window.
		EngineHost.Run(0.9f);
		Assert.DoesNotContain("72", start.mbpsText.text);
		EngineHost.Run(0.2f);
		Assert.Equal("连接速度: 72 Mbps", start.mbpsText.text);
	}
}
