/*
 * Runs the start screen: shows the app version, starts analytics, binds the fixed-height switch to
 * FYDUIState, and shows or hides a title depending on whether the current Wi-Fi SSID is the
 * device's network. Its public methods are button handlers that load other scenes through
 * LoadManager or quit. Quit closes the JLRemoteDevice client first if it is connected.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Net.Sockets;
using System.Net.NetworkInformation;

public class YTYLMainController : MonoBehaviour
{
	public bool isWep;

	public Button playButton;
	public Text titleText;
	public Text versionText;
	public Text mbpsText;

	public Switch fixedModeSwitch;

	private float time = 0;

	/// <summary>
	/// Compared against the lowercased SSID in openSetting, so a value with capital letters never
	/// matches.
	/// </summary>
	public string realtekWifiName = "ipcam";
	public string wifiPassword = "12345678";

	// Use this for initialization
	void Start ()
	{
		Debug.Log ("Update UI");
		Debug.Log ("Version: " + Application.version);
		versionText.text = "Version: " + Application.version;
		Umeng.Analytics.StartWithAppKeyAndChannelId ("YOUR_UMENG_APP_KEY", "Android");
		Umeng.GA.StartLevel ("开始界面");

		// The switch starts from the stored mode and writes each change back to FYDUIState.
		fixedModeSwitch.isOn = FYDUIState.Instance.staticHeightMode;
		fixedModeSwitch.UpdatePosition();
		fixedModeSwitch.onValueChanged.AddListener(delegate(bool isOn) { FYDUIState.Instance.staticHeightMode = isOn; });

		// Runs once here and again from OnNetworkStatusChanged.
		checkWifi ();
	}
	
	public void openWifiSetting ()
	{
		gameObject.GetComponent<NativeHelper> ().OpenWifiSetting ();
	}
	
	public void openSimulator ()
	{
		LoadManager.Instance.LoadScene ("Simulator");
	}

	public void openMedia ()
	{
		LoadManager.Instance.LoadSceneSync ("MediaBrowser");
	}
	
	public void play ()
	{
		LoadManager.Instance.LoadSceneSync ("YTYLControl");
	}

	public void openHelp()
	{
		LoadManager.Instance.LoadSceneSync ("YTYLHelp");
	}

    public void openSetting()
    {
        // A lowercase substring match picks the Realtek settings scene; any other SSID gets the
        // standard one.
        string wifiName = gameObject.GetComponent<NativeHelper>().GetWifiSSID().ToLower();
        if (wifiName.Contains(realtekWifiName))
        {
            LoadManager.Instance.LoadSceneSync("RealtekSettings");
        }
        else
        {
            LoadManager.Instance.LoadSceneSync("Settings");
        }
    }

	void OnApplicationFocus (bool focus)
	{
		Debug.Log ("NotRightWifiController OnApplicationFocus " + focus);
		if (focus) {
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		// The Android back key closes the app without the device cleanup done in Quit.
		if (Application.platform == RuntimePlatform.Android && Input.GetKeyDown (KeyCode.Escape)) {
			Application.Quit ();
		}
	}

	public void Quit ()
	{
		if (JLRemoteDevice.GetInstance () != null && JLRemoteDevice.GetInstance ().isConnected) {
			JLRemoteDevice.GetInstance ().CloseClient ();
		}
		Application.Quit ();
	}

	private bool checkWifi ()
	{
		string wifiName = gameObject.GetComponent<NativeHelper> ().GetWifiSSID ();
		Debug.Log ("wifiName " + wifiName);
		
		// The title is shown only when the SSID is not the device's network.
		if (App.isJLWifi (wifiName)) {
			titleText.gameObject.SetActive (false);
			return true;
		} else {
			titleText.gameObject.SetActive (true);
			return false;
		}
	}
	
	public void OnNetworkStatusChanged ()
	{
		checkWifi ();
	}
}
