/*
 * Checks the JieLi settings screen: what it shows for the stored HD-support flag and the current
 * Wi-Fi, and what each control writes to PlayerPrefs, FYDUIState, App and JLCamera. Open resets
 * the player and stores JL_SupportHD. It then builds the screen with a HUD prefab and moves the
 * save toggles and the channel dropdown into rows of their own, since the screen shows or hides
 * those parent rows. One frame then lets the screen read its state.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettingsTests
{
	static SettingController Open(bool support720, string wifi = "wifi_camera_01")
	{
		var canvas = Scene.Reset();
		JLCamera.Reset();
		App.showDebugView = false;
		Phone.WifiSSID = App.currentWifiName = wifi;
		PlayerPrefs.SetInt("JL_SupportHD", support720 ? 1 : 0);
		var hud = Scene.Object("HUD", null, typeof(HUD));
		var s = Scene.Object("Setting", canvas, typeof(NativeHelper), typeof(SettingController)).GetComponent<SettingController>();
		s.hudPrefabs = hud;
		var saveRow = new GameObject("saveRow").transform;
		saveRow.SetParent(s.transform);
		s.togglePhone.transform.SetParent(saveRow);
		s.toggleTF.transform.SetParent(saveRow);
		s.channelDropdown.transform.SetParent(new GameObject("channelRow").transform);
		s.channelDropdown.transform.parent.SetParent(s.transform);
		EngineHost.Frame();
		return s;
	}

	// The JieLi settings show and save the user's choices
	[Fact]
	public void JieLiSettingsShowAndSaveChoices()
	{
		var s = Open(false);
		// Without 720p support the 720 toggle is hidden, and VGA is the choice shown.
		Assert.True(!s.toggle720.gameObject.activeSelf && s.toggleVGA.isOn && !s.toggle720.isOn);
		s = Open(true);
		// With support, the 720 toggle shows, HD and phone saving are on, and on the camera's
		// Wi-Fi both rows are visible.
		Assert.True(s.toggle720.gameObject.activeSelf && s.toggleHD.isOn && s.togglePhone.isOn);
		Assert.True(s.togglePhone.transform.parent.gameObject.activeSelf && s.channelDropdown.transform.parent.gameObject.activeSelf);
		s.toggle720.isOn = false; s.toggleVGA.isOn = true;
		s.toggleHD.isOn = false; s.toggleSD.isOn = true;
		s.togglePhone.isOn = false; s.toggleTF.isOn = true;
		s.channelDropdown.value = 2;
		s.rtsVoiceSwitch.OnTouched();
		s.rightHandModeSwitch.OnTouched();
		// Each toggle, the dropdown and the two switches write their choice at once, with no
		// further call needed.
		Assert.Equal(JLCommon.ARGS_RT_STREAM_VGA, PlayerPrefs.GetString("JL_SizeMode"));
		Assert.Equal(JLCommon.ARGS_RT_STREAM_OPEN_SD, PlayerPrefs.GetString("JL_VideoQuality"));
		Assert.Equal(0, PlayerPrefs.GetInt("JL_SaveInPhone"));
		Assert.Equal(2, PlayerPrefs.GetInt("JL_Channel"));
		Assert.Equal(1, PlayerPrefs.GetInt("JL_RTSVoiceOpened"));
		Assert.True(FYDUIState.Instance.rightHandMode);
		s.toggleVGA.isOn = false; s.toggle720.isOn = true;
		Assert.Equal(JLCommon.ARGS_RT_STREAM_720P, PlayerPrefs.GetString("JL_SizeMode"));

		var ui = FYDUIState.Instance;
		ui.AILSeekbarValue = ui.ELESeekbarValue = ui.RUDDSeekbarValue = 5;
		// Reset zeroes the three trims and shows a ResetSuc HUD. The HUD is still up 1.8 s later
		// and gone by 2 s.
		s.resetParameters.onClick.Invoke();
		Assert.Equal(new[] { 0, 0, 0 }, new[] { ui.AILSeekbarValue, ui.ELESeekbarValue, ui.RUDDSeekbarValue });
		HUD Shown() => GameObject.Find("Canvas").GetComponentsInChildren<HUD>().SingleOrDefault();
		EngineHost.Frame();
		Assert.Equal(I18n.Instance.s("ResetSuc"), Shown().text.text);
		EngineHost.Run(1.8f);
		Assert.NotNull(Shown());
		EngineHost.Run(0.2f);
		Assert.Null(Shown());

		s.autoSaveParametersSwitch.OnTouched();
		ui.AILSeekbarValue = ui.ELESeekbarValue = ui.RUDDSeekbarValue = 5;
		s.autoSaveParametersSwitch.OnTouched();
		Assert.False(ui.autoSaveParamters);
		// Turning auto-save on and then off clears the trims set while it was on.
		Assert.Equal(new[] { 0, 0, 0 }, new[] { ui.AILSeekbarValue, ui.ELESeekbarValue, ui.RUDDSeekbarValue });
		s.debugMode.OnTouched();
		Assert.True(App.showDebugView);
		s.dontLossData.OnTouched();
		// Don't-lose-data switches the JLCamera buffer size between 50 and 2.
		Assert.Equal(50, JLCamera.BufferSize);
		s.dontLossData.OnTouched();
		Assert.Equal(2, JLCamera.BufferSize);

		s = Open(true, "HomeNet");
		// On a Wi-Fi that is not the camera's, both rows are hidden.
		Assert.False(s.togglePhone.transform.parent.gameObject.activeSelf || s.channelDropdown.transform.parent.gameObject.activeSelf);
	}
}
