/*
 * Builds the app settings screen: Start reads stored choices from PlayerPrefs and shared state,
 * sets each toggle, switch and dropdown, and only then attaches listeners that write changes back.
 * Stream size, quality, storage location, local channel and voice go to PlayerPrefs. Hand mode,
 * stick values and debug view go to FYDUIState or App, and packet buffer size goes to JLBridge. On
 * a Realtek Wi-Fi network it also reads the device's soft AP channel and lets the user change it,
 * which resets the device and leaves the scene. Device requests show a HUD that a reply or a
 * ten-second timeout closes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using MiniJSON;
using System.Collections.Generic;

public class SettingController : MonoBehaviour {

	public Toggle toggle720;
	public Toggle toggleVGA;

	public Toggle toggleFluency;
	public Toggle toggleSD;
	public Toggle toggleHD;

	public Toggle togglePhone;
	public Toggle toggleTF;

	public Switch autoSaveParametersSwitch;
  public Dropdown channelDropdown;

  public Switch rtsVoiceSwitch;

  public Switch rightHandModeSwitch;

  public Button resetParameters;

  public GameObject hudPrefabs;

  public Switch debugMode;

  public Switch dontLossData;

  public Dropdown resilChannelDropdown;

  public GameObject resilChannel;

  private RealtekRemoteDevice remoteDevice;
  private Dictionary<string, object> softapInfo;

	private string sizeMode;
	private string videoQuality;
	private int saveInPhone;
  private int channel;

  private HUD hud;
  private Coroutine timeoutCheck;

  /// <summary>
  /// Shared UI state; hand mode, the auto-save flag and the three stick values are read and written
  /// through it.
  /// </summary>
  private FYDUIState uiState;

	// Use this for initialization
	void Start () {
		sizeMode = PlayerPrefs.GetString ("JL_SizeMode");
		videoQuality = PlayerPrefs.GetString ("JL_VideoQuality");
		saveInPhone = PlayerPrefs.GetInt ("JL_SaveInPhone", 1);
    channel = PlayerPrefs.GetInt ("JL_Channel", 0);

    bool support720 = PlayerPrefs.GetInt("JL_SupportHD", 0) == 1 ? true : false;

    // The phone storage row and the channel dropdown are shown only when App.isVALLATRODevice is
    // set.
    if (!App.isVALLATRODevice) {
      togglePhone.gameObject.transform.parent.gameObject.SetActive(false);
      channelDropdown.transform.parent.gameObject.SetActive(false);
    }

    if (!support720) {
      toggle720.gameObject.SetActive(false);
    }
			
		// VGA is forced when HD is unsupported; otherwise any stored value other than VGA,
		// including an empty one, selects 720.
		if (sizeMode.Equals(JLCommon.ARGS_RT_STREAM_VGA) || !support720) {
			toggleVGA.isOn = true;
		} else {
			toggle720.isOn = true;
		}

		// Any stored quality that is neither fluency nor SD, including none, selects HD.
		if (videoQuality.Equals (JLCommon.ARGS_RT_STREAM_OPEN_FLUENCY)) {
			toggleFluency.isOn = true;
		} else if (videoQuality.Equals (JLCommon.ARGS_RT_STREAM_OPEN_SD)) {
			toggleSD.isOn = true;
		} else {
			toggleHD.isOn = true;
		}

		if (saveInPhone == 1) {
			togglePhone.isOn = true;
		} else {
			toggleTF.isOn = true;
		}

    channelDropdown.value = channel;

		// Listeners are attached after the initial isOn values so that loading the screen does not
		// write preferences.
		toggle720.onValueChanged.AddListener (OnFormatToggleChanged);
		toggleVGA.onValueChanged.AddListener (OnFormatToggleChanged);
		toggleFluency.onValueChanged.AddListener (OnQualityToggleChanged);
		toggleSD.onValueChanged.AddListener (OnQualityToggleChanged);
		toggleHD.onValueChanged.AddListener (OnQualityToggleChanged);
				
		togglePhone.onValueChanged.AddListener (OnSaveLocationChanged);
		toggleTF.onValueChanged.AddListener (OnSaveLocationChanged);
    channelDropdown.onValueChanged.AddListener(delegate(int value) {
      channel = channelDropdown.value;
      PlayerPrefs.SetInt ("JL_Channel", channel);
    });

    bool rtsVoiceOpened = PlayerPrefs.GetInt("JL_RTSVoiceOpened", 0) == 1 ? true : false;
    rtsVoiceSwitch.isOn = rtsVoiceOpened;
    // UpdatePosition moves the thumb to match an isOn set from code, since setting the field alone
    // raises no event and moves nothing.
    rtsVoiceSwitch.UpdatePosition();
    rtsVoiceSwitch.onValueChanged.AddListener(OnRTSVoiceValueChanged);

    uiState = FYDUIState.Instance;
    rightHandModeSwitch.isOn = uiState.rightHandMode;
    rightHandModeSwitch.UpdatePosition();
    rightHandModeSwitch.onValueChanged.AddListener(delegate(bool isOn) {
      uiState.rightHandMode = isOn;
    });

    // 舵量摇杆恢复成0
    resetParameters.onClick.AddListener(delegate {
      uiState.AILSeekbarValue = 0;
      uiState.ELESeekbarValue = 0;
      uiState.RUDDSeekbarValue = 0;
      var go = Instantiate(hudPrefabs);
      var controller = go.GetComponent<HUD>();
      controller.message = I18n.Instance.s("ResetSuc");
      controller.type = HUD.Type.Success;
      controller.Show();
      controller.Hide(2);
    });

    autoSaveParametersSwitch.isOn = uiState.autoSaveParamters;
    autoSaveParametersSwitch.UpdatePosition();
    autoSaveParametersSwitch.onValueChanged.AddListener(delegate(bool isOn) {
      uiState.autoSaveParamters = isOn;
      if (!isOn) {
        // 点到关，舵量摇杆恢复成0
        uiState.AILSeekbarValue = 0;
        uiState.ELESeekbarValue = 0;
        uiState.RUDDSeekbarValue = 0;
      }
    });

    debugMode.isOn = App.showDebugView;
    debugMode.UpdatePosition();
    debugMode.onValueChanged.AddListener(delegate(bool isOn) {
      App.showDebugView = isOn;
    });

    // A buffer size of exactly 2 reads as data loss allowed; any other size shows the switch on,
    // and switching it on sets 50.
    dontLossData.isOn = JLBridge.GetBufferSize() == 2 ? false : true;
    dontLossData.UpdatePosition();
    dontLossData.onValueChanged.AddListener(delegate(bool isOn) {
      if (isOn) {
        JLBridge.SetBufferSize(50);
      } else {
        JLBridge.SetBufferSize(2);
      }
    });

    String ssid = GetComponent<NativeHelper>().GetWifiSSID();

    // The device channel row is shown and the soft AP query is made only on a Realtek network;
    // otherwise softapInfo stays null.
    if (App.isRealtekWifi(ssid)) {
      resilChannel.SetActive(true);
      remoteDevice = RealtekRemoteDevice.GetInstance();
      remoteDevice.GetSoftApInfo(delegate(string error, string msg) {
	      if (String.IsNullOrEmpty(error)) {
	        Debug.Log(msg);
	        Dictionary<string, object> msgObject = Json.Deserialize(msg) as Dictionary<string, object>;
	        if (msgObject["status"].Equals("succeed")) {
	          Dictionary<string, object> data = msgObject["data"] as Dictionary<string, object>;
	          softapInfo = data["softapInfo"] as Dictionary<string, object>;
	          long channel = (long)softapInfo["channel"];
	          long protocol = (long)softapInfo["protocol"];
	          Debug.Log("channel " + channel);
	          Debug.Log("protocol " + protocol);

	          // Device channels are 1-based and dropdown options 0-based: channel 11 selects index
	          // 10.
	          resilChannelDropdown.value = (int)channel - 1;
	          resilChannelDropdown.onValueChanged.AddListener(OnChannelOptionChanged);
	        }
	      }
	    });
    }

	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void Back () {
		LoadManager.Instance.Back (false);
	}
		
	/// <summary>
	/// Both format toggles call this when they change, so it reads the toggles instead of isOn; if
	/// neither is on, the previous sizeMode is saved again.
	/// </summary>
	public void OnFormatToggleChanged(bool isOn) {
		if (toggleVGA.isOn) {
			sizeMode = JLCommon.ARGS_RT_STREAM_VGA;
			Debug.Log ("选择VGA");
		} else if (toggle720.isOn) {
			sizeMode = JLCommon.ARGS_RT_STREAM_720P;
			Debug.Log ("选择HD");
		}
			
		PlayerPrefs.SetString ("JL_SizeMode", sizeMode);
	}

	public void OnQualityToggleChanged(bool isOn) {
		if (toggleFluency.isOn) {
			videoQuality = JLCommon.ARGS_RT_STREAM_OPEN_FLUENCY;
			Debug.Log ("选择流畅");
		} else if (toggleSD.isOn) {
			videoQuality = JLCommon.ARGS_RT_STREAM_OPEN_SD;
			Debug.Log ("选择普清");
		} else if (toggleHD.isOn) {
			videoQuality = JLCommon.ARGS_RT_STREAM_OPEN_HD;
			Debug.Log ("选择高清");
		}

		PlayerPrefs.SetString ("JL_VideoQuality", videoQuality);
	}

	public void OnRTSVoiceValueChanged(bool isOn) {
		PlayerPrefs.SetInt ("JL_RTSVoiceOpened", isOn ? 1 : 0);
	}

	public void OnSaveLocationChanged(bool isOn) {
		if (togglePhone.isOn) {
			saveInPhone = 1;
		} else if (toggleTF.isOn) {
			saveInPhone = 0;
		}

		PlayerPrefs.SetInt ("JL_SaveInPhone", saveInPhone);
	}

  /// <summary>
  /// Sends the new 1-based channel, then asks the device to reset and loads another scene four
  /// seconds later whatever the replies.
  /// </summary>
  public void OnChannelOptionChanged(int option) {
    softapInfo["channel"] = option + 1;
    remoteDevice.SetSoftApInfo(softapInfo, delegate(string error, string msg) {
      if (string.IsNullOrEmpty(error)) {
        Debug.Log("设置成功");
        HUDSuccess("设置成功");
      } else {
        Debug.LogError(error);
        HUDError("设置失败");
      }
    });
    ShowToast("正在设置");
    // Both this request and the reset answer through HUDSuccess or HUDError; the first reply
    // closes the HUD, and the second finds hud null and shows nothing.
    resetDevice();
    Invoke("LoadNotRightWifiScene", 4);
  }

  /// <summary>
  /// Finalizes the open HUD as a success, hides it after one second and clears the field.
  /// </summary>
  private void HUDSuccess(string text) {
    if (hud != null) {
      hud.message = text;
      hud.type = HUD.Type.Success;
      hud.Hide(1);
      hud = null;
    }
  }

  private void HUDError(string text) {
    if (hud != null) {
      hud.message = text;
      hud.type = HUD.Type.Error;
      hud.Hide(1);
      hud = null;
    }
  }

  /// <summary>
  /// Closes any HUD still open, opens a new one and restarts the ten-second timeout, so only the
  /// latest request can time out.
  /// </summary>
  private void ShowToast(string text) {
    if (hud != null) {
      hud.Hide();
    }
    var go = Instantiate(hudPrefabs);
    hud = go.GetComponent<HUD>();
    hud.message = text;
    hud.Show();

    if (timeoutCheck != null) {
      StopCoroutine(timeoutCheck);
      timeoutCheck = null;
    }
    timeoutCheck = StartCoroutine(TimeOutCheck());
  }


  IEnumerator TimeOutCheck() {
    yield return new WaitForSeconds(10);
    SetTimeOut();
  }

  /// <summary>
  /// Skips the error when a reply has already closed the HUD.
  /// </summary>
  void SetTimeOut() {
    if (hud != null) {
      HUDError ("设置超时");
    }
  }

  private void LoadNotRightWifiScene() {
    Application.LoadLevel("NotRightWifiScene");
  }

  private void resetDevice() {
    remoteDevice.resetDevice(delegate(string error, string msg) {
      if (string.IsNullOrEmpty(error)) {
        Debug.Log("设置成功");
        HUDSuccess("重启成功");
      } else {
        Debug.LogError(error);
        HUDError("重启失败");
      }
    });
  }
}
