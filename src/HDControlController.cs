/*
 * Runs the flight-control screen. On enable it reads the current Wi-Fi SSID to choose between the
 * JieLi and Realtek hardware paths, creates the matching device singleton and, for JieLi, a
 * protocol controller with a live-video view, then connects. Button clicks go to that protocol
 * controller, which SwitchHardware hands this screen's buttons, seekbars and joystick groups.
 * Network-change and focus events repeat detection and connection. The persisted hide_control
 * preference and the isFullScreen and isHideControl flags decide which controls are visible and
 * whether the protocol controller is paused or sending.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class HDControlController : MonoBehaviour
{
    private JLRemoteDevice _remoteDevice;
    /// <summary>
    /// Caches JLRemoteDevice.GetInstance() on first non-null result. While the singleton does not
    /// exist the getter returns null and asks again on the next access, so the JieLi device must be
    /// instantiated (SwitchHardware) before Connect uses it.
    /// </summary>
    private JLRemoteDevice remoteDevice
    {
        get
        {
            if (_remoteDevice == null)
                _remoteDevice = JLRemoteDevice.GetInstance();
            return _remoteDevice;
        }
    }

    NativeHelper nativeHelper;

    public CanvasGroup controlWrapper;
    public GameObject wifiWarnnigDialog;
    /// <summary>
    /// Tracks the warning dialog's active state and is set only by ShowWifiWarnningDialog and
    /// HideWifiWarnningDialog. OnNetworkStateChanged reads it to avoid reopening the dialog, and
    /// Connect reads it to close the dialog once a known network appears.
    /// </summary>
    bool wifiDialogShown;

    public Button showHideButton;
    public Sprite showSprite;
    public Sprite hideSprite;

    public CanvasGroup topBarGroup;
    public CanvasGroup borderGroup;
    /// <summary>
    /// Handle of the ScheduleHideViews timer that OnEnable starts when hide_control is 1.
    /// OnTouchedMain stops it, so a touch within the 5 s window cancels the pending hide.
    /// </summary>
    public Coroutine hideCoroutine;

    /// <summary>
    /// SSID prefix compared case-insensitively in DetectHardware. For example, a prefix of "Cam"
    /// matches "CAM_01". The JieLi test runs first, so an SSID that App.isJLWifi accepts is treated
    /// as JieLi even if it also starts with this prefix.
    /// </summary>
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
    public Button cardRecordButton;
    public Text usedTimeText;
    public GameObject recodingGroup;
    public GameObject cardRecodingGroup;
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

    /// <summary>
    /// Starts true, meaning the control overlay is off. OnOnOffbuttonClick flips it: false shows
    /// the overlay and sets protocolController.isSend, and true hides the overlay and clears
    /// isSend. Unlike hide_control, this flag is not persisted.
    /// </summary>
    public bool isHideControl = true;
    public GameObject gasJoystickGroup;
    public GameObject dirJoystickGroup;
    public UILineRenderer uiLineRenderer;

    public Image littleDrone;

    public Text unityFPSText;
    /// <summary>
    /// Frame count and the level time of the last FPS report, both used only by Update while the
    /// debug view is on.
    /// </summary>
    public int frames;
    public float times;

    public CustomDataClient dataClient;

    /// <summary>
    /// Created only in the JieLi branch of SwitchHardware and never cleared here. On a Realtek-only
    /// session it stays null, so every click handler checks it first and does nothing in that case.
    /// </summary>
    HD_SYSAREN_Controller protocolController;

    public Text consoleText;

    public  NotificationCenter.Observer observer;

    public Image bottomBG;
    public Sprite bottomUp;
    public Sprite bottomDown;
    public Button bottomButton;
    public CanvasGroup bottomWrapper;
    public Button bottomReturnButton;
    public Image voiceImg;
    public Button fullReturnButton;

    public Button onOffButton;
    public Button mediaButton;
    public Button fuweiButton;
    public Text hideText;
    public Button onOfffffButton;

    static RealtekRemoteDevice.Finished tf;
    /// <summary>
    /// Runs before OnEnable. Both FPS labels are hidden unless the debug view is enabled.
    /// </summary>
    private void Awake()
    {
        if (!App.showDebugView)
        {
            unityFPSText.gameObject.SetActive(false);
            fpsText.gameObject.SetActive(false);
        }
    }
    private void Start()
    {
        // Stops the device screen from dimming or sleeping while this scene is open.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        Umeng.GA.StartLevel("控制界面");
    }
    void OnEnable()
    {
        // Appends each "Message" notification payload to the on-screen console. The payload is
        // cast to string, so a payload of another type throws inside the callback.
        NotificationCenter.Instance.AddObserver("Message", (evetName, data) =>
        {
            consoleText.text += (string)data + "\n";
        });

        // Must be assigned before DetectHardware, which reads the SSID through it.
        nativeHelper = GetComponent<NativeHelper>();
        nativeHelper.onNetWorkStateChanged.AddListener(OnNetworkStateChanged);

        HideWifiWarnningDialog();
        var type = DetectHardware();

        // An Unknown network still builds the JieLi path, so a protocol controller and video view
        // exist. Connect(Unknown) then does nothing, and the connection waits for a network-change
        // or focus event.
        SwitchHardware(type == HardwardType.Realtek ? type : HardwardType.JieLi);
        Connect(type);

        // GetInt returns 0 for a missing key, so on first run the controls start visible.
        // Whichever branch runs, StartSetOff below hides controlWrapper 0.1 s later.
        int hide = PlayerPrefs.GetInt("hide_control");
        Debug.Log("hide = " + hide);
        if (hide == 1)
        {
            controlWrapper.alpha = 0;
            controlWrapper.gameObject.SetActive(false);
            showHideButton.GetComponentInChildren<Text>().text = "Off";
            hideCoroutine = StartCoroutine(ScheduleHideViews());
        }
        else
        {
            controlWrapper.alpha = 1;
            controlWrapper.gameObject.SetActive(true);
        }
        moreMenuGroup.SetActive(false);


        // The protocol controller starts paused. Only the show branch of OnHideControlButtonClick
        // and OnFullReturnButtonClick unpause it.
        if (protocolController != null)
            protocolController.pause = true;

        // Puts the on/off overlay into its Off state after 0.1 s. This matches isHideControl's
        // initial true, so the first OnOnOffbuttonClick shows the controls.
        StartCoroutine(StartSetOff());


        // Each handler reads protocolController when clicked rather than when registered, so a
        // controller created by a later SwitchHardware call still receives clicks. OnDisable
        // removes these listeners, so a disable/enable cycle does not register them twice.
        photoButton.onClick.AddListener(() =>
        {
            if (protocolController != null)
                protocolController.OnPhotoClick(photoButton);
        });


        recordButton.onClick.AddListener(() =>
        {
            if (protocolController != null)
                protocolController.OnRecordClick(recordButton);
        });


        takeOffButton.onClick.AddListener(() =>
        {
            if (protocolController != null)
                protocolController.TakeOff();
        });

        landButton.onClick.AddListener(() =>
        {
            if (protocolController != null)
                protocolController.Land();
        });

        turnOutButton.onClick.AddListener(() =>
        {
            if (protocolController != null)
                protocolController.TurnOut();
        });

        stopButton.onClick.AddListener(() =>
        {
            if (protocolController != null)
                protocolController.Stop();
        });

        staticHeightButton.onClick.AddListener(() =>
        {
            if (protocolController != null)
                protocolController.OnStaticHeightClick(staticHeightButton);
        });

        gravityButton.onClick.AddListener(() =>
        {
            if (protocolController != null)
                protocolController.OnGravityClick(gravityButton);
        });

        // Toggles the extra menu locally. This is the only button here that works without a
        // protocol controller.
        moreButton.onClick.AddListener(() =>
        {
            if (moreMenuGroup.activeSelf)
                moreMenuGroup.SetActive(false);
            else
                moreMenuGroup.SetActive(true);
        });

        revButton.onClick.AddListener(() =>
        {
            if (protocolController != null)
                protocolController.OnRevButtonClick(revButton);
        });

        vrButton.onClick.AddListener(() =>
        {
            if (protocolController != null)
                protocolController.OnVRButtonClick(vrButton);
        });

        noHeadButton.onClick.AddListener(() =>
        {
            if (protocolController != null)
                protocolController.OnNoHeadButtonClick(noHeadButton);
        });

        gyroscopeButton.onClick.AddListener(() =>
        {
            if (protocolController != null)
                protocolController.OnGyroscopeButtonClick(gyroscopeButton);
        });

        speedButton.onClick.AddListener(() =>
        {
            if (protocolController != null)
                protocolController.OnSpeedButtonClick(speedButton);
        });

        sizeModeButton.onClick.AddListener(() =>
        {
            if (protocolController != null)
                protocolController.OnSizeModeButtonClick(sizeModeButton);
        });

        drawingButton.onClick.AddListener(() =>
        {
            if (protocolController != null)
                protocolController.OnDrawingModeButtonClick(drawingButton);
        });

        voiceButton.onClick.AddListener(() =>
        {
            if (protocolController != null)
                protocolController.OnVoiceButtonClick(voiceButton);
        });


        returnButton.onClick.AddListener(() =>
        {
            if (protocolController != null)
                protocolController.OnReturnBackButtonClick(returnButton);
        });

        bottomReturnButton.onClick.AddListener(() =>
        {
            if (protocolController != null)
                protocolController.OnBottomReturnButtonClick(bottomReturnButton);
        });

        cardRecordButton.onClick.AddListener(() =>
        {
            if (protocolController != null)
                protocolController.OnCardRecordClick(cardRecordButton);
        });
    }

    /// <summary>
    /// Undoes OnEnable's registrations. RemoveAllListeners drops every listener added from script
    /// to these buttons, including any that another component added.
    /// </summary>
    void OnDisable()
    {
        NotificationCenter.Instance.RemoveObserver("Message");
        GetComponent<NativeHelper>().onNetWorkStateChanged.RemoveAllListeners();
        foreach (var button in new Button[] { photoButton, recordButton, takeOffButton, landButton, turnOutButton, stopButton, staticHeightButton, gravityButton, moreButton, revButton, vrButton, noHeadButton, gyroscopeButton, speedButton, sizeModeButton, drawingButton, voiceButton, returnButton, bottomReturnButton, cardRecordButton })
            button.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// On regaining focus, the SSID is classified again and the current hardware is reconnected.
    /// SwitchHardware is not called, so device objects from the earlier setup are reused. An
    /// Unknown result skips connecting.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        Debug.Log("OnApplicationFocus " + focus);
        if (focus)
        {
            DetectHardware();
            if (App.hardware != HardwardType.Unknown)
            {
                Connect(App.hardware);
            }
        }
    }
    /// <summary>
    /// Counts frames and reports the count once at least one second of level time has passed, then
    /// restarts the count. For example, 58 frames in 1.02 s shows "Unity FPS: 58".
    /// </summary>
    private void Update()
    {
        if (App.showDebugView)
        {
            frames++;
            if (Time.timeSinceLevelLoad - times >= 1)
            {
                this.unityFPSText.text = "Unity FPS: " + frames;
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
    /// Classifies the SSID, stores the result in App.hardware and returns it. App.currentWifiName
    /// is updated on every call, but App.preWifiName is updated only for a recognised network, so
    /// it keeps the last known SSID. Leaving a JieLi network marks the remote device disconnected,
    /// so the next Connect(JieLi) creates a new client.
    /// </summary>
    HardwardType DetectHardware()
    {
        App.currentWifiName = nativeHelper.GetWifiSSID();
        string wifiName = nativeHelper.GetWifiSSID();
        Debug.Log("wifi name: " + wifiName);

        if (isJLWifi(wifiName))
        {
            Debug.Log("杰理的wifi");
            App.hardware = HardwardType.JieLi;
            App.preWifiName = nativeHelper.GetWifiSSID();
        }
        else if (wifiName.ToLower().StartsWith(realtekWifiName.ToLower()))
        {
            Debug.Log("Realtek的wifi");
            App.hardware = HardwardType.Realtek;
            App.preWifiName = nativeHelper.GetWifiSSID();
        }
        else
        {
            Debug.Log("未知wifi ");
            if (App.hardware == HardwardType.JieLi)
                remoteDevice.isConnected = false;

            App.hardware = HardwardType.Unknown;
        }

        return App.hardware;
    }
    /// <summary>
    /// Keeps only the chosen type's device singleton: it destroys the other type's instance and
    /// instantiates its own prefab if missing. For JieLi the protocol controller and video view are
    /// built only once and reused on later calls. Realtek gets no protocol controller here.
    /// </summary>
    void SwitchHardware(HardwardType type)
    {
        if (type == HardwardType.JieLi)
        {
            if (RealtekRemoteDevice.GetInstance() != null)
            {
                RealtekRemoteDevice.GetInstance().Destroy();
            }

            if (JLRemoteDevice.GetInstance() == null)
            {
                GameObject.Instantiate(jieLiDeviceObj);
            }

            if (protocolController == null)
            {
                GameObject protocolObj = GameObject.Instantiate(jieLiProtocolObj);
                // The joysticks and recording indicators are handed over before the controller is
                // stored and wired below.
                var pc = protocolObj.GetComponent<HD_SYSAREN_Controller>();
                pc.leftJoystick = leftJoystick;
                pc.rightJoystick = rightJoystick;

                pc.recodingGroup = recodingGroup;
                pc.cardRecodingGroup = cardRecodingGroup;


                protocolController = pc;

                GameObject rtViewObj = GameObject.Instantiate(jieLiRTViewObj);
                // SetParent keeps world position by default, which can change local scale. Zero
                // offsets make the rect match its anchors, and the scale is reset to 1 after
                // reparenting.
                rtViewObj.transform.SetParent(background);
                RectTransform rtViewRect = rtViewObj.GetComponent<RectTransform>();
                rtViewRect.offsetMin = new Vector2(0, 0);
                rtViewRect.offsetMax = new Vector2(0, 0);
                rtViewRect.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                // The video control gets this screen's FPS label so it can report stream frame
                // rate there.
                pc.rtPlayControl = rtViewObj.GetComponent<JLRTPlayControl>();

                pc.rtPlayControl.fpsText = this.fpsText;

                // The elapsed-time and delay labels are hidden on the JieLi path.
                usedTimeText.gameObject.SetActive(false);
                delayText.gameObject.SetActive(false);
                int hide = PlayerPrefs.GetInt("hide_control");
                if (hide == 1)
                    pc.pause = true;
                else
                    pc.pause = true;
            }

        }
        else if (type == HardwardType.Realtek)
        {
            if (JLRemoteDevice.GetInstance() != null)
            {
                JLRemoteDevice.GetInstance().Destroy();
            }

            if (RealtekRemoteDevice.GetInstance() == null)
            {
                GameObject.Instantiate(realtekDeviceObj);
            }
        }


        // Runs on every call, not only when the controller is first created. It re-applies this
        // screen's references whenever a controller exists, including one left from an earlier
        // JieLi setup after a switch to Realtek.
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

            protocolController.bottomWrapper = bottomWrapper;
            protocolController.bottomReturnButton = bottomReturnButton;
            protocolController.voiceImg = voiceImg;
        }
    }

    /// <summary>
    /// JieLi creates a client only while not connected, then closes the warning dialog. Realtek
    /// closes the dialog and, if its device exists, sends a time sync whose callback logs either
    /// the error or the reply. Unknown does nothing.
    /// </summary>
    void Connect(HardwardType type)
    {
        if (type == HardwardType.JieLi)
        {
            if (remoteDevice.isConnected == false)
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
                RealtekRemoteDevice.GetInstance().SetTime((error, msg) =>
                {
                    if (!string.IsNullOrEmpty(error))
                    {
                        Debug.LogError(error);
                        return;
                    }
                    else
                    {
                        Debug.Log("设置时间:" + msg);
                    }
                });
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
    /// Listener registered in OnEnable. On an unknown network it shows the warning once and leaves
    /// the existing hardware objects untouched. Otherwise it switches and then connects, in the
    /// same order as OnEnable, so the device exists before Connect uses it. The SSID read here is
    /// only logged.
    /// </summary>
    public void OnNetworkStateChanged()
    {
        string currentName = GetComponent<NativeHelper>().GetWifiSSID();

        Debug.Log("当前SSID " + currentName);
        HardwardType type = DetectHardware();
        if (type == HardwardType.Unknown)
        {
            if (!wifiDialogShown)
                ShowWifiWarnningDialog();
            return;
        }
        SwitchHardware(type);
        Connect(type);

    }
    public void OpenMediaBrowserScene()
    {
        LoadManager.Instance.LoadSceneSync("HDMediaBrowser");
    }
    public void OnBack()
    {
        LoadManager.Instance.Back(false);
    }

    public void OpenSimulatorScene()
    {
        LoadManager.Instance.LoadScene("Simulator");
    }
    /// <summary>
    /// Realtek opens its own settings scene. JieLi and Unknown both open "Settings".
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
            Application.LoadLevel("Settings");
    }

    /// <summary>
    /// Flips the persisted hide_control value. The hidden state is full-screen: it hides the
    /// overlay, bottom bar and listed buttons, shows the full-return button, and pauses the
    /// protocol controller. The show branch reverses this. OnFullReturnButtonClick does the same
    /// restore and also turns off the video view's VR mode.
    /// </summary>
    public void OnHideControlButtonClick()
    {
        int hide = PlayerPrefs.GetInt("hide_control");
        if (hide == 1)
        {
            PlayerPrefs.SetInt("hide_control", 0);
            controlWrapper.alpha = 1;
            controlWrapper.gameObject.SetActive(true);
            bottomWrapper.gameObject.SetActive(true);
            fullReturnButton.gameObject.SetActive(false);
            foreach (var button in new Button[] { vrButton, onOffButton, onOfffffButton, fuweiButton, mediaButton, gravityButton, revButton, speedButton, noHeadButton, photoButton, recordButton })
                button.gameObject.SetActive(true);
            isFullScreen = false;
            if (protocolController != null)
                protocolController.pause = false;
        }
        else
        {
            PlayerPrefs.SetInt("hide_control", 1);
            controlWrapper.alpha = 0;
            controlWrapper.gameObject.SetActive(false);
            bottomWrapper.gameObject.SetActive(false);
            fullReturnButton.gameObject.SetActive(true);

            vrButton.gameObject.SetActive(false);
            onOffButton.gameObject.SetActive(false);
            onOfffffButton.gameObject.SetActive(false);
            fuweiButton.gameObject.SetActive(false);
            mediaButton.gameObject.SetActive(false);
            gravityButton.gameObject.SetActive(false);
            revButton.gameObject.SetActive(false);
            speedButton.gameObject.SetActive(false);
            noHeadButton.gameObject.SetActive(false);
            photoButton.gameObject.SetActive(false);
            recordButton.gameObject.SetActive(false);

            isFullScreen = true;

            if (protocolController != null)
                protocolController.pause = true;
        }
    }

    /// <summary>
    /// Toggles overlay visibility without touching hide_control, isFullScreen or pause. It gates
    /// isSend instead, so hiding here stops sending while the protocol controller stays unpaused.
    /// </summary>
    public void OnOnOffbuttonClick()
    {
        isHideControl = !isHideControl;
        if (isHideControl == false)
        {
            hideText.text = "On";
            controlWrapper.alpha = 1;
            controlWrapper.gameObject.SetActive(true);
            bottomWrapper.gameObject.SetActive(true);
            if (protocolController != null)
                protocolController.isSend = true;
        }
        else
        {
            hideText.text = "Off";
            controlWrapper.alpha = 0;
            controlWrapper.gameObject.SetActive(false);
            bottomWrapper.gameObject.SetActive(false);
            if (protocolController != null)
                protocolController.isSend = false;
        }
    }
    public void HideViews()
    {
    }

    /// <summary>
    /// Acts only while controlWrapper is inactive. It restores the top bar and border and enables
    /// their buttons, except that the show/hide button stays disabled while the protocol controller
    /// is in VR mode.
    /// </summary>
    public void ShowViews()
    {
        if (controlWrapper.gameObject.activeSelf == false)
        {
            topBarGroup.alpha = 1;
            borderGroup.alpha = 1;

            Button[] buttons = topBarGroup.GetComponentsInChildren<Button>();
            foreach (var button in buttons)
            {
                if (button == showHideButton)
                {
                    if (protocolController != null && protocolController.vrMode == true)
                        button.interactable = false;
                    else
                        button.interactable = true;
                }
                else
                    button.interactable = true;
            }
        }
    }

    /// <summary>
    /// Waits 5 s and then calls HideViews. OnTouchedMain can stop it first through hideCoroutine.
    /// </summary>
    public IEnumerator ScheduleHideViews()
    {
        yield return new WaitForSeconds(5f);
        HideViews();
    }

    /// <summary>
    /// Cancels any pending hide timer. In full screen it shows the listed buttons again but leaves
    /// isFullScreen set and the full-return button visible. It then shows the top bar when its
    /// alpha is 0 and calls HideViews otherwise.
    /// </summary>
    public void OnTouchedMain()
    {

        Debug.Log("OnTouchedMain");
        if (hideCoroutine != null)
            StopCoroutine(hideCoroutine);
        if (isFullScreen == true)
        {
            vrButton.gameObject.SetActive(true);
            onOffButton.gameObject.SetActive(true);
            onOfffffButton.gameObject.SetActive(true);
            fuweiButton.gameObject.SetActive(true);
            mediaButton.gameObject.SetActive(true);
            gravityButton.gameObject.SetActive(true);
            revButton.gameObject.SetActive(true);
            speedButton.gameObject.SetActive(true);
            noHeadButton.gameObject.SetActive(true);
            recordButton.gameObject.SetActive(true);
            photoButton.gameObject.SetActive(true);
        }
        if (topBarGroup.alpha == 0)
        {
            ShowViews();
        }
        else
        {
            HideViews();
        }

    }

    /// <summary>
    /// Starts false, so the first touch moves the bottom panel to its raised position.
    /// </summary>
    private bool isBottomShow;
    /// <summary>
    /// Switches the bottom background between anchored y -56 with the bottomUp sprite and y 84.5
    /// with the bottomDown sprite, and flips isBottomShow to match.
    /// </summary>
    public void OnBottomButonTouch()
    {
        if (isBottomShow == true)
        {
            bottomBG.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, -56.0f, 0);
            bottomButton.GetComponent<Image>().sprite = bottomUp;
            isBottomShow = false;
        }
        else
        {
            bottomBG.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 84.5f, 0);
            bottomButton.GetComponent<Image>().sprite = bottomDown;
            isBottomShow = true;
        }
    }

    /// <summary>
    /// Set when OnHideControlButtonClick enters the hidden state, cleared by its show branch and by
    /// OnFullReturnButtonClick, and read by OnTouchedMain.
    /// </summary>
    private bool isFullScreen;
    /// <summary>
    /// Leaves full screen and clears hide_control so the next enable starts visible. The VR reset
    /// reads rtPlayControl, which only the JieLi branch of SwitchHardware assigns.
    /// </summary>
    public void OnFullReturnButtonClick()
    {
        isFullScreen = false;
        PlayerPrefs.SetInt("hide_control", 0);
        controlWrapper.alpha = 1;
        controlWrapper.gameObject.SetActive(true);
        bottomWrapper.gameObject.SetActive(true);
        fullReturnButton.gameObject.SetActive(false);
        vrButton.gameObject.SetActive(true);
        onOffButton.gameObject.SetActive(true);
        onOfffffButton.gameObject.SetActive(true);
        fuweiButton.gameObject.SetActive(true);
        mediaButton.gameObject.SetActive(true);
        gravityButton.gameObject.SetActive(true);
        revButton.gameObject.SetActive(true);
        speedButton.gameObject.SetActive(true);
        noHeadButton.gameObject.SetActive(true);
        photoButton.gameObject.SetActive(true);
        recordButton.gameObject.SetActive(true);
        if (protocolController != null)
            protocolController.pause = false;
        if (protocolController != null)
            protocolController.rtPlayControl.VRMode = false;
    }

    /// <summary>
    /// After a 0.1 s wait it sets the label to "Off", hides the overlay and bottom bar, and stops
    /// sending. This matches isHideControl's initial value of true.
    /// </summary>
    IEnumerator StartSetOff()
    {
        yield return new WaitForSeconds(0.1f);
        hideText.text = "Off";
        controlWrapper.alpha = 0;
        controlWrapper.gameObject.SetActive(false);
        bottomWrapper.gameObject.SetActive(false);
        if (protocolController != null)
            protocolController.isSend = false;
    }
}
