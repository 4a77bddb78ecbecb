/*
 * Drives the flight-control screen. On enable it reads the current Wi-Fi SSID to pick one of two
 * hardware back ends, then builds that back end's device singleton, protocol controller and
 * live-view object, hands the protocol controller this screen's widgets, and connects. Control
 * buttons forward their clicks to the shared protocolController field and skip the call while it
 * is null. The "hide_control" preference stores whether the control overlay is hidden; when it is,
 * the top bar and border fade after a delay or on a touch. Network changes and regained focus run
 * detection and connection again.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class ControlController : MonoBehaviour
{

    public string controlScene = "Control";

    /// <summary>
    /// Copied into whichever protocol controller SwitchHardware creates; HEAD and END are handed
    /// only to the JieLi controller.
    /// </summary>
    public bool isDefaultVGA = true;
    public byte HEAD = 0x66;
    public byte END = 0x99;

    /// <summary>
    /// Backing field for the lazily filled remoteDevice property.
    /// </summary>
    JLRemoteDevice _remoteDevice;
    NativeHelper nativeHelper;

    public CanvasGroup controlWrapper;
    public GameObject wifiWarnnigDialog;
    /// <summary>
    /// Lets Connect hide the warning dialog only when it is actually showing.
    /// </summary>
    private bool wifiDialogShown;

    public Button showHideButton;
    public Sprite showSprite;
    public Sprite hideSprite;

    public CanvasGroup topBarGroup;
    public CanvasGroup borderGroup;

    /// <summary>
    /// Handle of the pending delayed hide, kept so OnTouchedMain can cancel it before the user's
    /// tap takes effect.
    /// </summary>
    public Coroutine hideCoroutine;

    public string realtekWifiName;


    public Transform background;
    public GameObject jieLiDeviceObj;
    public GameObject jieLiProtocolObj;
    public GameObject jieLiRTViewObj;
    public GameObject realtekDeviceObj;
    public GameObject realtekprotocolObj;
    public GameObject realtekRTViewObj;

    public Joystick leftJoystick;
    public Joystick rightJoystick;

    public Button previewButton;
    public Button photoButton;
    public Button recordButton;
    public Text usedTimeText;
    public GameObject recodingGroup;

    public Text fpsText;

    public Button takeOffButton;
    public Button landButton;
    public Button turnOutButton;
    public Button stopButton;
    public Text delayText;

    public Button staticHeightButton;
    public Button gravityButton;
    public Button speedButton;
    public Button moreButton;
    public GameObject moreMenuGroup;

    public Button revButton;
    public Button vrButton;
    public Button noHeadButton;
    public Button gyroscopeButton;
    public Button simulatorButton;
    public Button sizeModeButton;
    public Button voiceButton;
    public Button drawingButton;
    public Text speechText;

    public Button returnButton;

    public Seekbar AILSeekbar;
    public Seekbar ELESeekbar;
    public Seekbar RUDDSeekbar;

    public GameObject gasJoystickGroup;
    public GameObject dirJoystickGroup;

    public UILineRenderer uiLineRenderer;
    public Image littleDrone;

    public Text unityFPSText;
    /// <summary>
    /// Frame counter and timestamp of the last once-per-second FPS readout in Update.
    /// </summary>
    public int frames = 0;
    public float times = 0;

    public CustomDataClient dataClient;



    /// <summary>
    /// Fetches the JieLi singleton on first use and caches it; if GetInstance returns null, the
    /// next access tries again.
    /// </summary>
    private JLRemoteDevice remoteDevice
    {
        get
        {
            if (_remoteDevice == null)
            {
                _remoteDevice = JLRemoteDevice.GetInstance();

            }
            return _remoteDevice;
        }
    }

    void Awake()
    {
        // The FPS readouts are only meant for the debug view, so both are switched off unless it
        // is enabled.
        if (!App.showDebugView)
        {
            unityFPSText.gameObject.SetActive(false);
            fpsText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Created once by SwitchHardware and null until then, which is why every forwarding click
    /// handler checks it first.
    /// </summary>
    private ProtocolController protocolController;

    void Start()
    {
        // Keeps the display awake while flying.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Umeng.GA.StartLevel("控制界面");
    }

    public Text consoleText;
    public NotificationCenter.Observer observer;
    public bool isShowMore;
    public bool isDefaultHide = false;
    public bool isDefaultLowSpeed = false;
    void OnEnable()
    {

       
        // Appends each "Message" payload to the console text as a new line.
        NotificationCenter.Instance.AddObserver("Message", (evetName, data) =>
        {
            consoleText.text = consoleText.text + (string)data+"\n";
        });

        // nativeHelper must be set before DetectHardware, which reads the SSID through it.
        nativeHelper = GetComponent<NativeHelper>();
        nativeHelper.onNetWorkStateChanged.AddListener(OnNetworkStateChanged);

        HideWifiWarnningDialog();
        // Order matters: detection sets App.hardware, SwitchHardware creates the device and
        // controller, and Connect then uses the device that now exists.
        HardwardType type = DetectHardware();
        SwitchHardware(type);
        Connect(type);

        //默认初始是否隐藏操作界面
        if (isDefaultHide)
        {
            PlayerPrefs.SetInt("hide_control", 1);
        }
        // GetInt returns 0 for a missing key, so the overlay starts shown until the preference is
        // first set to 1.
        int hide = PlayerPrefs.GetInt("hide_control");
        Debug.Log("hide = " + hide);
        if (hide == 1)
        {
            controlWrapper.alpha = 0;
            controlWrapper.gameObject.SetActive(false);
            showHideButton.GetComponentInChildren<Text>().text = "Off";
            // Schedules the top bar and border to fade five seconds after the screen opens hidden.
            hideCoroutine = StartCoroutine(ScheduleHideViews());
        }
        else
        {
            controlWrapper.alpha = 1;
            controlWrapper.gameObject.SetActive(true);
            showHideButton.GetComponentInChildren<Text>().text = "On";
        }

        moreMenuGroup.SetActive(isShowMore);
        
        //button events
        photoButton.onClick.AddListener(delegate
            {
                if (protocolController != null)
                {
                    // type is the value detected in this OnEnable, not re-read on click. For
                    // Realtek the overlay and top bar go transparent for the capture, and
                    // TakePhotoSuc restores them 0.05 s later.
                    if (type == HardwardType.Realtek)
                    {
                        controlWrapper.alpha = 0;
                        topBarGroup.alpha = 0;
                        Invoke("TakePhotoSuc", 0.05f);
                    }
                    protocolController.OnPhotoClick(photoButton);
                }
            });

        recordButton.onClick.AddListener(delegate
            {
                if (protocolController != null)
                {
                    protocolController.OnRecordClick(recordButton);
                }

            });

        previewButton.onClick.AddListener(delegate
            {
                if (protocolController != null)
                {
                    protocolController.OnPreviewClick(previewButton);
                }
            });
        
        


        takeOffButton.onClick.AddListener(delegate
        {
            if (protocolController != null)
            {
                protocolController.TakeOff();
            }
        });

        landButton.onClick.AddListener(delegate
        {
            if (protocolController != null)
            {
                protocolController.Land();
            }
        });

        turnOutButton.onClick.AddListener(delegate
        {
            if (protocolController != null)
            {
                protocolController.TurnOut();
            }
        });

        stopButton.onClick.AddListener(delegate
        {
            if (protocolController != null)
            {
                protocolController.Stop();
            }
        });
        
        staticHeightButton.onClick.AddListener(delegate
        {
            if (protocolController != null)
            {
                protocolController.OnStaticHeightClick(staticHeightButton);
            }
        });

        gravityButton.onClick.AddListener(delegate
        {
            if (protocolController != null)
            {
                protocolController.OnGravityClick(gravityButton);
            }
        });

        moreButton.onClick.AddListener(delegate 
		{
			// Toggles the extra menu and shows the ELE seekbar only while the menu is closed, so
			// the two never appear together.
			if(moreMenuGroup.activeSelf)
			{
				moreMenuGroup.SetActive(false);
                ELESeekbar.gameObject.SetActive(true);
			}
			else
			{
				moreMenuGroup.SetActive(true);
                ELESeekbar.gameObject.SetActive(false);
			}		
        });

        revButton.onClick.AddListener(delegate
        {
            if (protocolController != null)
            {
                protocolController.OnRevButtonClick(revButton);
            }
        });

        vrButton.onClick.AddListener(delegate
        {
            if (protocolController != null)
            {
                protocolController.OnVRButtonClick(vrButton);
            }
        });

        noHeadButton.onClick.AddListener(delegate
        {
            if (protocolController != null)
            {
                protocolController.OnNoHeadButtonClick(noHeadButton);
            }
        });

        gyroscopeButton.onClick.AddListener(delegate
        {
            if (protocolController != null)
            {
                protocolController.OnGyroscopeButtonClick(gyroscopeButton);
            }
        });

        speedButton.onClick.AddListener(delegate
        {
            if (protocolController != null)
            {
                protocolController.OnSpeedButtonClick(speedButton);
            }
        });


        sizeModeButton.onClick.AddListener(delegate
        {
            if (protocolController != null)
            {
                protocolController.OnSizeModeButtonClick(sizeModeButton);
            }
        });

        drawingButton.onClick.AddListener(delegate
        {
            if (protocolController != null)
            {
                protocolController.OnDrawingModeButtonClick(drawingButton);
            }
        });


        voiceButton.onClick.AddListener(delegate
        {
            if (protocolController != null)
            {
                protocolController.OnVoiceButtonClick(voiceButton);
            }
        });


        // The return button is optional, so a listener is only added when one is assigned.
        if (returnButton)
        {
            returnButton.onClick.AddListener(delegate
            {
                if (protocolController != null)
                {
                    protocolController.OnReturnBackButtonClick(returnButton);
                }
            });
        }

       
       
    }

	void OnDisable()
	{
        // OnEnable adds all listeners and the observer again on every enable, so they are removed
        // here; otherwise each re-enable would stack duplicate handlers.
        NotificationCenter.Instance.RemoveObserver("Message");

        GetComponent<NativeHelper>().onNetWorkStateChanged.RemoveAllListeners();
        foreach (var button in new Button[] { photoButton, recordButton, previewButton, takeOffButton, landButton, turnOutButton, stopButton, staticHeightButton, gravityButton, moreButton, revButton, vrButton, noHeadButton, gyroscopeButton, speedButton, sizeModeButton, drawingButton, voiceButton, returnButton })
            button.onClick.RemoveAllListeners();
    }

    void OnApplicationFocus(bool focus)
    {
        Debug.Log("OnApplicationFocus " + focus);
        // On regaining focus the network is classified again and Connect is retried.
        // SwitchHardware is not called here, so the existing protocol controller is kept.
        if (focus)
        {
            DetectHardware();
            if (App.hardware != HardwardType.Unknown)
                Connect(App.hardware);
        }
    }

    void Update()
    {
	
        if (App.showDebugView)
        {
            frames++;
            // Publishes the number of frames counted in each second of level time; for example, 58
            // frames since the last readout shows "Unity FPS: 58" and restarts the count.
            if (Time.timeSinceLevelLoad - times >= 1)
            {
                unityFPSText.text = "Unity FPS: " + frames;
                frames = 0;
                times = Time.timeSinceLevelLoad;
            }
        }

    }



    bool isJLWifi(string wifiName)
    {
        return App.isJLWifi(wifiName);
    }

    /// <summary>
    /// Stores the SSID in App and classifies it. Only a recognised network updates App.preWifiName.
    /// An unrecognised SSID falls back to JieLi; if the device was already JieLi it is marked
    /// disconnected, so the next Connect creates a fresh client instead of assuming the old link is
    /// alive.
    /// </summary>
    HardwardType DetectHardware()
    {
        App.currentWifiName = nativeHelper.GetWifiSSID();
        string ssid = nativeHelper.GetWifiSSID();
        Debug.Log("wifi name: " + ssid);
        if (isJLWifi(ssid))
        {
            Debug.Log("杰理的wifi");
            App.hardware = HardwardType.JieLi;
            App.preWifiName = nativeHelper.GetWifiSSID();
        }
        else if (App.isRealtekWifi(ssid)) //realtek wifi 
        {
            Debug.Log("Realtek的wifi");
            App.hardware = HardwardType.Realtek;
            App.preWifiName = nativeHelper.GetWifiSSID();
        }
        else
        {
            Debug.Log("未知wifi ");
            if (App.hardware == HardwardType.JieLi)
            {
                remoteDevice.isConnected = false;
            }
            App.hardware = HardwardType.JieLi;
        }
        return App.hardware;
    }

    /// <summary>
    /// Destroys the other back end's device singleton and creates this back end's if absent. The
    /// protocol controller and live view are built only while protocolController is null, so once
    /// one exists a later call only re-wires widgets.
    /// </summary>
    private void SwitchHardware(HardwardType type)
    {
        if (type == HardwardType.JieLi)
        {
            //断掉realtek
            if (RealtekRemoteDevice.GetInstance() != null)
            {
                RealtekRemoteDevice.GetInstance().Destroy();
            }
            if (JLRemoteDevice.GetInstance() == null)
            {
                Instantiate(jieLiDeviceObj);
            }
            if (protocolController == null)
            {
                GameObject protocolObj = Instantiate(jieLiProtocolObj);
                JL_SYSAREN_Controller jl = protocolObj.GetComponent<JL_SYSAREN_Controller>();
                jl.leftJoystick = leftJoystick;
                jl.rightJoystick = rightJoystick;
                jl.recodingGroup = recodingGroup;
                jl.controlScene = controlScene;
                jl.isDefaultVGA = isDefaultVGA;
                jl.HEAD = HEAD;
                jl.END = END;
                jl.isDefaultLowSpeed = isDefaultLowSpeed;
                protocolController = jl;

                GameObject rtViewObj = Instantiate(jieLiRTViewObj);
                // SetParent keeps world scale by default, so the scale is reset to 1. The zero
                // offsets make the view's edges sit on its anchors inside the background.
                rtViewObj.transform.SetParent(background);
                RectTransform rect = rtViewObj.GetComponent<RectTransform>();
                rect.offsetMin = new Vector2(0, 0);
                rect.offsetMax = new Vector2(0, 0);
                rect.localScale = new Vector3(1, 1, 1);
                jl.rtPlayControl = rtViewObj.GetComponent<JLRTPlayControl>();
                jl.rtPlayControl.fpsText = fpsText;

                // The JieLi back end shows neither recording time nor delay, unlike Realtek, which
                // receives both texts.
                usedTimeText.gameObject.SetActive(false);
                delayText.gameObject.SetActive(false);
                // The controller starts paused when the overlay is stored as hidden, matching
                // OnHideControlButtonClick.
                int hide = PlayerPrefs.GetInt("hide_control");
                if(hide == 1)
                {
                    jl.pause = true;
                }
                else
                {
                    jl.pause = false;
                }
            }
        }
        else if (type == HardwardType.Realtek)
        {
            //断掉jieli
            if (JLRemoteDevice.GetInstance() != null)
            {
                JLRemoteDevice.GetInstance().Destroy();
            }
            if (RealtekRemoteDevice.GetInstance() == null)
            {
                Instantiate(realtekDeviceObj);
            }
            if (protocolController == null)
            {
                GameObject protocolObj = Instantiate(realtekprotocolObj);
                Realtek_SYSAREN_Controller rk = protocolObj.GetComponent<Realtek_SYSAREN_Controller>();
                rk.leftJoystick = leftJoystick;
                rk.rightJoystick = rightJoystick;
                rk.recodingGroup = recodingGroup;
                rk.controlScene = controlScene;
                rk.isDefaultVGA = isDefaultVGA;
                rk.usedTimeText = usedTimeText;

                protocolController = rk;

                GameObject rtViewObj = Instantiate(realtekRTViewObj);
                rtViewObj.transform.SetParent(background);
                RectTransform rect = rtViewObj.GetComponent<RectTransform>();
                rect.offsetMin = new Vector2(0, 0);
                rect.offsetMax = new Vector2(0, 0);
                rect.localScale = new Vector3(1, 1, 1);
                rk.rtPlayControl = rtViewObj.GetComponent<RealtekRTPlayControl>();
                rk.rtPlayControl.fpsText = fpsText;
                rk.rtPlayControl.delayText = delayText;
            }
        }

        // The shared widgets are reassigned on every call, including calls where the controller
        // already existed.
        if (protocolController != null)
        {
            protocolController.recordButton = recordButton;
            protocolController.showHideButton = showHideButton;
            protocolController.landButton = landButton;
            protocolController.takeOffButton = takeOffButton;
            protocolController.turnOutButton = turnOutButton;
            protocolController.stopButton = stopButton;
            protocolController.revButton = revButton;
            protocolController.vrButton = vrButton;
            protocolController.noHeadButton = noHeadButton;
            protocolController.gyroscopeButton = gyroscopeButton;
            protocolController.speedButton = speedButton;
            protocolController.gravityButton = gravityButton;
            protocolController.staticHeightButton = staticHeightButton;

            protocolController.sizeModeButton = sizeModeButton;

            protocolController.voiceButton = voiceButton;
            protocolController.drawingButton = drawingButton;
            protocolController.speechText = speechText;

            protocolController.AILSeekbar = AILSeekbar;
            protocolController.ELESeekbar = ELESeekbar;
            protocolController.RUDDSeekbar = RUDDSeekbar;

            protocolController.gasJoystickGroup = gasJoystickGroup;
            protocolController.dirJoystickGroup = dirJoystickGroup;

            protocolController.uiLineRenderer = uiLineRenderer;
            protocolController.littleDrone = littleDrone;


            protocolController.dataClient = dataClient;
            protocolController.returnButton = returnButton;

        }
    }

    /// <summary>
    /// For JieLi a client is created only while the device reports it is not connected, so repeated
    /// calls from focus or network events do not open extra clients. For Realtek the device clock
    /// is set, and the callback logs either the error or the returned message.
    /// </summary>
    void Connect(HardwardType type)
    {
        if (type == HardwardType.JieLi)
        {
            if (!remoteDevice.isConnected)
            {
                remoteDevice.CreateClient();
                if (wifiDialogShown)
                {
                    HideWifiWarnningDialog();
                }
            }
        }
        else if (type == HardwardType.Realtek)
        {
            if (wifiDialogShown)
            {
                HideWifiWarnningDialog();
            }
            if (RealtekRemoteDevice.GetInstance() != null)
            {
                RealtekRemoteDevice.GetInstance().SetTime(new RealtekRemoteDevice.Finished((error, msg) =>
                {
                    if (!string.IsNullOrEmpty(error))
                    {
                        Debug.LogError(error);
                    }
                    else
                    {
                        Debug.Log("设置时间:" + msg);
                    }
                }));

            }
        }
    }

    public void ShowWifiWarnningDialog()
    {
        wifiWarnnigDialog.SetActive(true);
        wifiDialogShown = true;
    }
    public void HideWifiWarnningDialog()
    {
        wifiWarnnigDialog.SetActive(false);
        wifiDialogShown = false;
    }

    /// <summary>
    /// rk is null when the controller is JieLi or missing. After a 15-second wait, an existing
    /// Realtek controller is asked to reconnect; otherwise the control scene is reloaded.
    /// </summary>
    IEnumerator ReConnectRealteck()
    {
        Realtek_SYSAREN_Controller rk = protocolController as Realtek_SYSAREN_Controller;
        Toast.ShowToast("链接上WiFi！");
        yield return new WaitForSeconds(15);
        if (rk != null)
            rk.ReConnectRealteck();
        else
            Application.LoadLevel(controlScene); // the screen makes the Realtek parts as it loads
    }

    /// <summary>
    /// The SSID read here is only logged. A JieLi network is switched and connected at once, while
    /// Realtek goes through the delayed reconnect coroutine.
    /// </summary>
    public void OnNetworkStateChanged()
    {
        string ssid = GetComponent<NativeHelper>().GetWifiSSID();
        Debug.Log("当前SSID " + ssid);
        HardwardType type = DetectHardware();
        if (type == HardwardType.JieLi)
        {
            SwitchHardware(type);
            Connect(type);
        }
        else if (type == HardwardType.Realtek)
        {
            StartCoroutine(ReConnectRealteck());
        }
    }
    public void OpenMediaBrowserScene()
    {
		LoadManager.Instance.LoadSceneSync ("MediaBrowser");
    }
    public void OnBack()
    {
		LoadManager.Instance.Back (false);
    }
    public void OpenSimulatorScene()
    {
		LoadManager.Instance.LoadScene ("Simulator");
    }

    /// <summary>
    /// Any hardware value other than Realtek opens the JieLi settings scene.
    /// </summary>
    public void OpenSetting()
    {
        if (App.hardware == HardwardType.JieLi)
        {
            Application.LoadLevel("Settings");
        }
        else if (App.hardware == HardwardType.Realtek)
        {
            Application.LoadLevel("RealtekSettings");
        }
        else
        {
            Application.LoadLevel("Settings");
        }
    }


    /// <summary>
    /// Flips the stored preference and shows or hides the overlay. Showing resets alpha to 1
    /// because OnEnable may have left it at 0. The protocol controller is paused while hidden, and
    /// hiding also schedules the top bar fade.
    /// </summary>
    public void OnHideControlButtonClick()
    {
        int hide = PlayerPrefs.GetInt("hide_control");
        if (hide == 1)
        {
            PlayerPrefs.SetInt("hide_control", 0);
            controlWrapper.alpha = 1;
            controlWrapper.gameObject.SetActive(true);
            showHideButton.GetComponentInChildren<Text>(true).text = "On";

            if (protocolController is JL_SYSAREN_Controller)
            {
                JL_SYSAREN_Controller jl = protocolController as JL_SYSAREN_Controller;
                jl.pause = false;
            }
            else if (protocolController is Realtek_SYSAREN_Controller)
            {
                Realtek_SYSAREN_Controller rk = protocolController as Realtek_SYSAREN_Controller;
                rk.pause = false;
            }
        }
        else
        {
            PlayerPrefs.SetInt("hide_control", 1);
            controlWrapper.gameObject.SetActive(false);
            hideCoroutine = StartCoroutine(ScheduleHideViews());
            showHideButton.GetComponentInChildren<Text>(true).text = "Off";

			if(protocolController is JL_SYSAREN_Controller)
			{
				JL_SYSAREN_Controller jl = protocolController as JL_SYSAREN_Controller;
				jl.pause = true;
			}
            else if (protocolController is Realtek_SYSAREN_Controller)
            {
                Realtek_SYSAREN_Controller rk = protocolController as Realtek_SYSAREN_Controller;
                rk.pause = true;
            }
        }

        if (protocolController != null)
        {
            // The preference was just written, so true means the overlay is now hidden.
            protocolController.OnControlWrapperHide(PlayerPrefs.GetInt("hide_control") == 1?true:false);
        }
    }

    /// <summary>
    /// Does nothing while the overlay is shown. Otherwise it fades the top bar and border and
    /// disables the top-bar buttons, so invisible buttons cannot receive taps.
    /// </summary>
    public void HideViews()
    {
        if (!controlWrapper.gameObject.activeSelf)
        {
            topBarGroup.alpha = 0;

            borderGroup.alpha = 0;
            Button[] buttons = topBarGroup.GetComponentsInChildren<Button>();
            foreach (Button button in buttons)
            {
                button.interactable = false;
            }
        }
    }

    public void ShowViews()
    {
        if (!controlWrapper.gameObject.activeSelf)
        {
            topBarGroup.alpha = 1;
            borderGroup.alpha = 1;
            Button[] buttons = topBarGroup.GetComponentsInChildren<Button>();
            foreach (Button button in buttons)
            {
                // In VR mode the show/hide button stays disabled even when the top bar reappears.
                if (button == showHideButton && protocolController != null && protocolController.vrMode == true)
                {
                    button.interactable = false;
                }
                else
                    button.interactable = true;
            }
        }
    }

    public IEnumerator ScheduleHideViews()
    {
        yield return new WaitForSeconds(5);
        HideViews();
    }
    /// <summary>
    /// Called by name through Invoke from the photo handler, undoing the transparency set for the
    /// Realtek capture.
    /// </summary>
    public void TakePhotoSuc()
    {
        controlWrapper.alpha = 1;
        topBarGroup.alpha = 1;
    }

	public void OnTouchedMain()
	{	
        Debug.Log("OnTouchedMain");
        // Cancels the pending timed hide, so a tap is not undone by a fade scheduled earlier.
        if (hideCoroutine != null)
        {
            StopCoroutine(hideCoroutine);
        }

		// alpha 0 means the bar is currently faded. While the overlay is shown, both ShowViews and
		// HideViews return without effect.
		if (topBarGroup.alpha==0) {
			ShowViews ();
		} else
			HideViews ();
	}
}
