/*
 * Drives a settings panel for a remote Realtek device: it reads the stream profile, firmware
 * version and soft access point settings, mirrors them in dropdowns, and sends each user change
 * back. Device requests answer through callbacks. Each change first shows a progress HUD via
 * ShowToast, and the reply or a ten-second timeout turns that HUD into a success or error message.
 * Mute and delay choices are kept only in PlayerPrefs. A firmware update uploads an image, then
 * burns it, while a cover panel with a progress slider is moved into place.
 */
using UnityEngine;
using UnityEngine.UI;
using MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;

public class RealtekSettingController : MonoBehaviour {

  public Dropdown resolutionDropdown;
  public Dropdown frameRatesDropdown;
  public Dropdown bitRatesDropdown;
  public Dropdown channelDropdown;
  public Dropdown protocolDropdown;
  public Dropdown delayDropdown;
  public Switch voiceSwitch;
  public GameObject toastPrefab;

  public Text versionText;

  public Button fwUpdateButton;
  public RectTransform coverRect;
  public Slider slider;
  public Text percentText;
  public Text titleText;
  public GameObject hudPrefab;

  /// <summary>
  /// Index order matches the option order of resolutionDropdown; the same holds for frameRates,
  /// bitRates and delays with their dropdowns.
  /// </summary>
  private string[] resolutions = {
    "1280x720",
    "800x640",
    "720x480",
    "640x480",
    "320x240"
  };

  private long[] frameRates = {
    30,
    25,
    20,
    15,
    10
  };

  private long[] bitRates = {
    524288,
    786432,
    1048576
  };

  private int[] delays = { 
      5, 9, 12, 15
  };

  private RealtekRemoteDevice remoteDevice;
  /// <summary>
  /// Last soft AP settings read from the device; the channel and protocol handlers edit it and send
  /// the whole dictionary back.
  /// </summary>
  private Dictionary<string, object> softapInfo;

  /// <summary>
  /// HUD currently shown, or null once it has been finished or none was opened; timeoutCheck is the
  /// coroutine that will fail it after ten seconds.
  /// </summary>
  private HUD hud;
  private Coroutine timeoutCheck;

	// Use this for initialization
	void Awake() {
    Debug.Log ("RealtekSettingController Awake");
    remoteDevice = RealtekRemoteDevice.GetInstance();
    remoteDevice.GetStreamProfile1(delegate(string error, string msg) {
      if (String.IsNullOrEmpty(error)) {
        Debug.Log(msg);
        Dictionary<string, object> msgObject = Json.Deserialize(msg) as Dictionary<string, object>;
        if (msgObject["status"].Equals("succeed")) {
          Dictionary<string, object> data = msgObject["data"] as Dictionary<string, object>;
          string resolution = data["resolution"] as string;
          long fps = (long)data["fps"];
          long br = (long)data["bitRate"];
          Debug.Log("resolution " + resolution);
          Debug.Log("FPS " + fps);
          Debug.Log("bitRate " + br);
          // A device value missing from the table leaves the dropdown at its prior index.
          for (int i = 0; i < resolutions.Length; i++) {
            if (resolutions[i].Equals(resolution)) {
              resolutionDropdown.value = i;
            }
          }

          for (int i = 0; i < frameRates.Length; i++) {
            if (frameRates[i] == fps) {
              frameRatesDropdown.value = i;
            }
          }

          for (int i = 0; i < bitRates.Length; i++) {
            if (bitRates[i] == br) {
              bitRatesDropdown.value = i;
            }
          }

          // Listeners are attached only after the initial values are set, so loading the device's
          // settings does not send them straight back to it.
          resolutionDropdown.onValueChanged.AddListener(OnResolutionOptionChanged);
          frameRatesDropdown.onValueChanged.AddListener(OnFrameRateOptionChanged);
          bitRatesDropdown.onValueChanged.AddListener(OnBitRateOptionChanged);
        }
      } else {
        Debug.LogError(error);
      }
    });

    remoteDevice.GetStatus(delegate(string error, string msg) {
      if (String.IsNullOrEmpty(error)) {
        Debug.Log (msg);
        Dictionary<string, object> msgObject = Json.Deserialize(msg) as Dictionary<string, object>;
        if (msgObject["status"].Equals("succeed")) {
          Dictionary<string, object> data = msgObject["data"] as Dictionary<string, object>;
          Dictionary<string, object> sysInfo = data["sysInfo"] as Dictionary<string, object>;
          string fwVersion = sysInfo["fwVersion"] as string;
          versionText.text = "固件版本: " + fwVersion;
          Debug.Log ("version " + fwVersion);
        }
      }
    });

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

          // Device channels count from 1 while dropdown options count from 0: channel 6 selects
          // index 5.
          channelDropdown.value = (int)channel - 1;
          protocolDropdown.value = (int)protocol;
          channelDropdown.onValueChanged.AddListener(OnChannelOptionChanged);
          protocolDropdown.onValueChanged.AddListener(OnProtocolOptionChanged);
        }
      }
    });

    int muteValue = PlayerPrefs.GetInt("Realtek_Mute", 0);
    // The pref stores 1 for muted, so the switch shows on when sound is enabled; the default 0
    // means unmuted.
    voiceSwitch.isOn = muteValue == 1 ? false : true;
    voiceSwitch.onValueChanged.AddListener(delegate(bool on) {
      PlayerPrefs.SetInt("Realtek_Mute", on ? 0 : 1);
    });

    // Default 5 matches the first delays entry; a stored value not in the table leaves the
    // dropdown unchanged.
    int delayValue = PlayerPrefs.GetInt("Realtek_Delay", 5);
    for (int i = 0; i < delays.Length; i++) {
      if (delays[i] == delayValue) {
        delayDropdown.value = i;
        break;
      }
    }
    delayDropdown.onValueChanged.AddListener(delegate(int index) {
      PlayerPrefs.SetInt("Realtek_Delay", delays[index]);
    });

	}
	
	void Start () {
    
	}

  void Update() {

  }

  /// <summary>
  /// Listeners are added on enable and all removed on disable, so repeated activation does not
  /// stack click handlers.
  /// </summary>
  void OnEnable() {
    fwUpdateButton.onClick.AddListener(OnFwUpdateButtonClick);
  }

  void OnDisable() {
    fwUpdateButton.onClick.RemoveAllListeners();
  }
  
  public void OnResolutionOptionChanged(int option) {
    Debug.Log ("option: " + option);
    remoteDevice.SetResolution(resolutions [option], delegate(string error, string msg) {
      if (RealtekRemoteDevice.Succeeded(error, msg)) {
        Debug.Log("Success!");
        Debug.Log(msg);
        HUDSuccess("设置成功");
      } else {
        Debug.LogError(error);
        HUDError("设置失败");
      }
    });
    // The HUD is opened after the request is issued; the callback finishes it through HUDSuccess
    // or HUDError.
    ShowToast("正在设置");
  }

  public void OnFrameRateOptionChanged(int option) {
    remoteDevice.SetFrameRate(frameRates[option], delegate(string error, string msg) {
      if (RealtekRemoteDevice.Succeeded(error, msg)) {
        Debug.Log("设置成功 " + msg);
        HUDSuccess("设置成功");
      } else {
        Debug.LogError(error);
        HUDError("设置失败");
      }
    });
    ShowToast("正在设置");
  }

  public void OnBitRateOptionChanged(int option) {
    remoteDevice.SetBitRate(bitRates[option], delegate(string error, string msg) {
      if (RealtekRemoteDevice.Succeeded(error, msg)) {
        Debug.Log("设置成功");
        HUDSuccess("设置成功");
      } else {
        Debug.LogError(error);
        HUDError("设置失败");
      }
    });
    ShowToast("正在设置");
  }

  public void OnChannelOptionChanged(int option) {
    // Converts back to the device's 1-based numbering, so index 0 becomes channel 1.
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
    // The scene change is scheduled four seconds out whatever the device replies.
    Invoke("LoadNotRightWifiScene", 4);
  }

  public void OnProtocolOptionChanged(int option) {
    softapInfo["protocol"] = option;
    remoteDevice.SetSoftApInfo(softapInfo, delegate(string error, string msg) {
      if (RealtekRemoteDevice.Succeeded(error, msg)) {
        Debug.Log("设置成功");
        ShowToast("设置成功");
      } else {
        Debug.LogError(error);
        ShowToast("设置失败");
      }
    });
    ShowToast("正在设置");
    Invoke("LoadNotRightWifiScene", 4);
  }

  private void LoadNotRightWifiScene() {
    Application.LoadLevel("NotRightWifiScene");
  }

  /// <summary>
  /// Replaces any HUD still shown and restarts the timeout, so only the newest request can time
  /// out.
  /// </summary>
  private void ShowToast(string text) {
    if (hud != null) {
      hud.Hide();
    }
    var go = Instantiate(hudPrefab);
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
  /// Does nothing if a reply already finished the HUD, because HUDSuccess and HUDError clear the
  /// hud field.
  /// </summary>
  void SetTimeOut() {
    if (hud != null) {
      HUDError ("设置超时");
    }
  }

  /// <summary>
  /// Shows the final message, hides the HUD after one second and drops the reference so a later
  /// reply or timeout cannot touch it again.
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



  public void OnFwUpdateButtonClick() {
    titleText.text = "正在上传固件";
    remoteDevice.StartOTAUpdate(delegate(long sent, long total) {
      // Progress is a 0..1 fraction: 512 of 2048 bytes gives 0.25, shown as 25%.
      float p = (float)sent / total;
      percentText.text = string.Empty + (int)(p * 100) + "%";
      slider.value = p;
    }, delegate(string error, string msg) {
      if (string.IsNullOrEmpty(error)) {
        Debug.Log(msg);
        // A successful upload chains straight into the burning step, which keeps the cover open.
        Burning();
      } else {
        Debug.LogError(error);
        HideFwUpdateCover();
        ShowToast(msg);
        HUDError(msg);
      }
    });
    // Zero offsets make the cover exactly fill its anchor rectangle for the duration of the
    // update.
    coverRect.offsetMax = new Vector2(0, 0);
    coverRect.offsetMin = new Vector2(0, 0);

    
  }

  private void Burning() {
    titleText.text = "正在升级...";
    remoteDevice.Burning(delegate(long sent, long total) {
      float p = (float)sent / total;
      percentText.text = string.Empty + (int)(p * 100) + "%";
      slider.value = p;
    }, delegate(string error, string msg) {
      if (string.IsNullOrEmpty(error)) {
        Debug.Log(msg);
      } else {
        Debug.LogError(error);
        ShowToast(msg);
        HUDError(msg);
      }
      // The cover is hidden whether burning succeeded or failed.
      HideFwUpdateCover();
    });
    
  }

  public void HideFwUpdateCover() {
    // Shifting both offsets by 1344 moves the cover that far to the right while keeping its size.
    coverRect.offsetMin = new Vector2(1344, 0);
    coverRect.offsetMax = new Vector2(1344, 0);
  }

  public void CancelFwUpdate() {
    HideFwUpdateCover();
  }
	
}
