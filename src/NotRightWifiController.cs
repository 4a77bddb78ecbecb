/*
 * Start screen that reads the current Wi-Fi name, records which camera hardware it belongs to, and
 * shows either the play button or the fallback buttons. UpdateUI runs on start, on regaining focus
 * and on a network change. It first sets App.hardware and the stored Wi-Fi names, then checks the
 * name again to choose the buttons. The other public methods open scenes or the system settings.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotRightWifiController : MonoBehaviour {

	public bool isWep = false;
	public GameObject buttonGroup;
	public Button playButton;
	public Text titleText;
	public Text versionText;
	public Text mbpsText;
	public Button wifiButton;

	/// <summary>
	/// Seconds since the last speed refresh.
	/// </summary>
	private float time;

	public string jlWifiName = "wifi_camera";
	public string realtekWifiName = "ipcam";
	public string wifiPassword = "12345678";
	// Use this for initialization
	void Start () {
		Debug.Log ("Update UI");
		Debug.Log ("Version: " + Application.version);
		versionText.text = "Version: " + Application.version;
		UpdateUI ();
		Umeng.Analytics.StartWithAppKeyAndChannelId("YOUR_UMENG_APP_KEY", "Android");
		Umeng.GA.StartLevel("开始界面");
		

	}

	public void openWifiSetting(){
		GetComponent<NativeHelper> ().OpenWifiSetting ();
	}

	public void openSimulator(){
		LoadManager.Instance.LoadScene ("Simulator");
	}

	public void openMedia(){
		LoadManager.Instance.LoadSceneSync ("MediaBrowser");
	}

	public void play(){
		LoadManager.Instance.LoadSceneSync ("Control");
	}


	public void openHelp(){
		LoadManager.Instance.LoadSceneSync ("Help");
	}

	public void openSetting(){
		// Chooses the settings scene by a lowercase substring match on realtekWifiName, separate
		// from the App.isRealtekWifi check used for detection.
		string wifiName = GetComponent<NativeHelper> ().GetWifiSSID ().ToLower ();
		if (wifiName.Contains (realtekWifiName)) {
			LoadManager.Instance.LoadSceneSync ("RealtekSettings");
		} else {
			LoadManager.Instance.LoadSceneSync ("Settings");
		}
		

	}

	void OnApplicationFocus(bool focus){
		Debug.Log ("NotRightWifiController OnApplicationFocus " + focus);
		// Refreshes after returning to the app, for example from the system Wi-Fi settings opened
		// by openWifiSetting.
		if (focus) {
			UpdateUI ();
		}
	}

	void Update(){
		if (Application.platform == RuntimePlatform.Android) {
			if (Input.GetKeyDown (KeyCode.Escape)) {
				Application.Quit();
			}
		}

		// Polls the link speed about once per second; the timer resets to zero once it passes one
		// second.
		time += Time.deltaTime;
		if (time > 1)
		{
			time = 0;
			mbpsText.text = "连接速度: " + GetComponent<NativeHelper> ().GetWifiSpeed() + " Mbps";
		}
	}


	
	public void Quit(){
		Application.Quit ();
	}
	
	bool checkWifi(){
		string wifiName = GetComponent<NativeHelper> ().GetWifiSSID ();
		Debug.Log ("wifiName " + wifiName);
		if (App.isJLWifi (wifiName) || App.isRealtekWifi (wifiName)) {
			Debug.Log("wifi正确，进入场景");
			return true;
		}

		return false;
	}



	public void OnNetworkStatusChanged(){
		UpdateUI ();
	}

	void UpdateUI(){
		DetectHardware ();
		if (checkWifi ()) {
			buttonGroup.SetActive (false);
			playButton.gameObject.SetActive (true);
		} else {
			buttonGroup.SetActive (true);
			playButton.gameObject.SetActive (false);
		}
	}

	HardwardType DetectHardware(){
		NativeHelper helper = GetComponent<NativeHelper> ();
		App.currentWifiName = helper.GetWifiSSID ();
		string wifiName = helper.GetWifiSSID ();
		Debug.Log ("wifi name: " + wifiName);
		if (App.isJLWifi (wifiName)) {
			Debug.Log ("杰理的wifi");

			App.hardware = HardwardType.JieLi;
			App.preWifiName = helper.GetWifiSSID ();
		} else if (App.isRealtekWifi (wifiName)) {
			Debug.Log("Realtek的wifi");
			App.hardware = HardwardType.Realtek;
			App.preWifiName = helper.GetWifiSSID ();
		} else {
			Debug.Log("未知wifi ");
			if (App.hardware == HardwardType.JieLi) {
			}
			App.hardware = HardwardType.JieLi;
		}

		return App.hardware;
	}
}
