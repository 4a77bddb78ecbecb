/*
 * Drives the drone from the control screen. Each frame, Update turns the two joysticks, the trim
 * seekbars and the modes into the AIL, ELE, THR, RUDD and FLAG bytes of the shared
 * SYSAREN_Protocol. FixedUpdate then sends protocol.data through dataClient as space-separated hex
 * every duration seconds, but only while the device is connected and verified and the controller
 * is not paused. Start wires the device, live-stream and seekbar events, and restores the modes
 * from FYDUIState; the mode setters also swap button sprites and set up the joysticks. Timed
 * effects (take-off, land, stop and correction bits, the flip and the yaw burst) are coroutines
 * that set a bit or state and undo it after a delay. Voice results from PocketSphinx are mapped
 * onto the same actions.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class JL_SYSAREN_Controller : ProtocolController
{
    public JLRemoteDevice remoteDevice;
    public JLRTPlayControl rtPlayControl;
    public Joystick leftJoystick;
    public Joystick rightJoystick;
    public GameObject toastPrefab;
    public string controlScene;
    public bool isDefaultVGA;
    /// <summary>
    /// The frame's start and end bytes are copied into the protocol in Start, so later changes to
    /// them do not reach the frames.
    /// </summary>
    public byte HEAD = 0x66;
    public byte END = 0x99;
    public bool isDefaultLowSpeed;

    /// <summary>
    /// Anchored positions of the throttle stick group and the direction stick group; Start swaps
    /// them in right-hand mode.
    /// </summary>
    public Vector2 leftJoystickPostion;
    public Vector3 rightJoystickPostion;
    public bool isButterfly = false;
    private bool dialogShown = false;
    public static string PREF_SPEED_INDEX = "jl_pref_speed_index";

    private FYDUIState uiState;

    public GameObject recodingGroup;
    private float cost;
    private float costAudio;
    /// <summary>
    /// TurnOut arms the flip with readyToTurnOut. While beingTurnOut is set, Update leaves AIL and
    /// ELE untouched so the flip's extreme values stay in the frame.
    /// </summary>
    private bool readyToTurnOut;
    private bool beingTurnOut;
    private bool recording;
    private SYSAREN_Protocol protocol;
    private Vector2 prePoint;
    private PocketSphinx pocketSphinx;
    /// <summary>
    /// The last partial voice result. OnSphinxResult acts only on a final result equal to it, then
    /// clears it.
    /// </summary>
    private string sphinxResult;
    /// <summary>
    /// State of the yaw burst. readyRotate blocks a second burst until the yaw stick returns to the
    /// dead zone, and beginRotate is true during the 0.4 s burst itself.
    /// </summary>
    private bool beginRotate;
    private bool readyRotate;

    /// <summary>
    /// Seconds between sent frames. It is also passed on to dataClient on every Update.
    /// </summary>
    public float duration = 0.03f;
    /// <summary>
    /// Each trim step moves AIL and ELE by this many units; for example, a trim of 3 adds 12.
    /// </summary>
    public int perParameters = 4;
    /// <summary>
    /// The fraction of the 0–255 span that the direction stick covers at each speed index. 0.8
    /// gives 128 ± 102, that is 26..230; 1.0 gives 0..256, which is then clamped to 255.
    /// </summary>
    public float[] speedValues = new float[] { 0.8f, 0.9f, 1.0f };
    /// <summary>
    /// The yaw span per speed index. 0.2 gives 128 ± 25 (103..153) and 0.3 gives 90..166.
    /// </summary>
    public float[] rotateValues = new float[] { 0.2f, 0.3f, 1f };
    public float drawModeDirectionScale = 0.4f;

    public int speedIndex
    {
        get { return uiState.speedIndex; }
        // Besides storing the index, the setter relabels the speed button. An index outside 0..2
        // keeps the old label, and Update would also index past speedValues with it.
        set
        {
            uiState.speedIndex = value;
            if (speedIndex == 0)
            {
                speedButton.GetComponentInChildren<Text>(true).text = "30%";
            }
            else if (speedIndex == 1)
            {
                speedButton.GetComponentInChildren<Text>(true).text = "60%";
            }
            else if (speedIndex == 2)
            {
                speedButton.GetComponentInChildren<Text>(true).text = "100%";
            }
        }
    }

    private bool isControlHide
    {
        // When "hide_control" is 1, the mode setters leave the joysticks alone.
        get { return PlayerPrefs.GetInt("hide_control") == 1; }
    }

    private bool noHeadMode
    {
        get { return uiState.noHeadMode; }
        set
        {
            uiState.noHeadMode = value;
            if (noHeadMode)
            {
                GetComponentInChild<Image>(noHeadButton).sprite = openNoHeadSprite;
            }
            else
            {
                GetComponentInChild<Image>(noHeadButton).sprite = closeNoHeadSprite;
            }
        }
    }

    private bool EnableGyroscope
    {
        get { return uiState.enableGyroscope; }
        set
        {
            uiState.enableGyroscope = value;

            if (uiState.enableGyroscope)
            {
                GetComponentInChild<Image>(gyroscopeButton).sprite = openGyroscopeSprite;
            }
            else
            {
                GetComponentInChild<Image>(gyroscopeButton).sprite = closeGyroscopeSprite;
            }
        }
    }

    private bool oneKeyReturn
    {
        get { return uiState.oneKeyReturn; }
        set
        {
            uiState.oneKeyReturn = value;
            // The scene may have no return button; the flag is still stored and sent, and only the
            // sprite update is skipped.
            if (!returnButton)
                return;
            if (uiState.oneKeyReturn)
            {
                returnButton.GetComponent<Image>().sprite = openOneKeyReturnSprite;
            }
            else
            {
                returnButton.GetComponent<Image>().sprite = closeOneKeyReturnSprite;
            }
        }
    }

    // 定高模式
    public bool StaticHeightMode
    {
        get { return uiState.staticHeightMode; }
        set
        {
            uiState.staticHeightMode = value;
            // The land, take-off, stop and voice buttons exist only in this mode.
            landButton.gameObject.SetActive(uiState.staticHeightMode);
            takeOffButton.gameObject.SetActive(uiState.staticHeightMode);
            stopButton.gameObject.SetActive(uiState.staticHeightMode);
            voiceButton.gameObject.SetActive(uiState.staticHeightMode);
            if (uiState.staticHeightMode)
            {
                GetComponentInChild<Image>(staticHeightButton).sprite = openStaticHeightSprite;
                if (!isControlHide)
                {
                    // In this mode the throttle stick springs back to the vertical centre, which
                    // Update turns into THR 128. Otherwise it rests at (0,-1), which gives THR 0.
                    leftJoystick.bounceVertical = true;
                    leftJoystick.InputVector = new Vector2(0, 0);
                }
            }
            else
            {
                GetComponentInChild<Image>(staticHeightButton).sprite = closeStaticHeightSprite;
                if (!isControlHide)
                {
                    leftJoystick.bounceVertical = false;
                    leftJoystick.InputVector = new Vector2(0, -1);
                }
                // 如果正在倾听，则关闭倾听
                if (pocketSphinx != null && pocketSphinx.isRecognizing)
                {
                    OnVoiceButtonClick(voiceButton);
                }
            }
            // Calls Update directly so that the protocol bytes reflect the new mode before the
            // next frame.
            Update();
        }
    }

    // 重力感应模式
    public bool GravityMode
    {
        get { return uiState.gravityMode; }
        set
        {
            uiState.gravityMode = value;
            if (GravityMode)
            {
                GetComponentInChild<Image>(gravityButton).sprite = openGravitySprite;
                if (!isControlHide)
                {
                    // In gravity mode the right stick ignores touches, because Update feeds it
                    // from the accelerometer instead.
                    rightJoystick.touchable = false;
                }
            }
            else
            {
                GetComponentInChild<Image>(gravityButton).sprite = closeGravitySprite;
                if (!isControlHide)
                {
                    rightJoystick.touchable = true;
                    rightJoystick.InputVector = new Vector2(0, 0);
                }
            }
            Update();
        }
    }

    // Use this for initialization
    void Start()
    {
        Umeng.GA.StartLevel("VGA模式");
        remoteDevice = JLRemoteDevice.GetInstance();
        // The protocol is a shared instance. Whatever this controller writes into it is what
        // FixedUpdate sends.
        protocol = SYSAREN_Protocol.Instance;
        protocol.HEAD = HEAD;
        protocol.END = END;
        Debug.Log("persistentDataPath " + Application.persistentDataPath);
        Debug.Log(DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss"));
        remoteDevice.onTakePhoto.AddListener(() =>
        {
            GameObject toast = GameObject.Instantiate(toastPrefab);
            Toast toastInstance = toast.GetComponent<Toast>();
            toast.GetComponentInChildren<Text>().text = I18n.Instance.s("takephotoSuccess");
            toastInstance.Show();
            Toast.ShowToast(I18n.Instance.s("takephotoSuccess"));
        });
        recodingGroup.SetActive(false);

        // If the device is already connected when the screen starts, the data socket opens here;
        // otherwise OnDeviceConnect opens it.
        if (remoteDevice.isConnected)
        {
            dataClient.InitSocket();
        }

        remoteDevice.onConnect.AddListener(OnDeviceConnect);

        remoteDevice.onError.AddListener(error =>
        {
            Debug.Log("Jie Li client onError: " + error);
        });

        // For SD card state messages, any args[0] other than online or offline counts as an error.
        // A "device taken" answer shows its dialog only once, and any button on it quits the app.
        remoteDevice.onReceive.AddListener((msg) =>
        {
            if (msg.name.Equals(JLCommon.CMD_SDCARD_STATE))
            {
                if (msg.args[0].Equals(JLCommon.ARGS_SDCARD_ONLINE))
                {
                    ShowToast(I18n.Instance.s("SDCardOnline"));
                }
                else if (msg.args[0].Equals(JLCommon.ARGS_SDCARD_OFFLINE))
                {
                    ShowToast(I18n.Instance.s("SDCardOffline"));
                }
                else
                {
                    ShowToast(I18n.Instance.s("SDCardError"));
                }
            }
            else if (msg.name.Equals(JLCommon.CMD_APP_REQUEST_CONNECTION) && msg.args[0].Equals(JLCommon.ARGS_DEVICE_HAS_TAKEN))
            {
                // 如果已被绑定，则会收到此消息
                if (!dialogShown)
                {
                    dialogShown = true;
                    GetComponent<NativeHelper>().onClickIndex.AddListener(index =>
                    {
                        Application.Quit();
                    });
                    GetComponent<NativeHelper>().ShowDialog(string.Empty, "设备被其他人占用", "退出", null);
                }
            }
        });

        // When verification fails, a dialog whose every button quits is shown. FixedUpdate also
        // withholds frames until JLRemoteDevice.isVerified is set.
        remoteDevice.onVerifyDevcie.AddListener((isVerified) =>
        {
            Debug.Log("验证回调");
            if (!isVerified)
            {
                NotificationCenter.Instance.Post("RtMessage", "验证失败");
                GetComponent<NativeHelper>().onClickIndex.AddListener(index =>
                {
                    Application.Quit();
                });
                GetComponent<NativeHelper>().ShowDialog(I18n.Instance.s("Error"), I18n.Instance.s("UnknownDevice"), I18n.Instance.s("Close"), null);
            }
            else
            {
                NotificationCenter.Instance.Post("RtMessage", "验证成功");
            }
        });


        // Without 720P support the size button is hidden. Otherwise its label names the other
        // size, the one a tap on OnSizeModeButtonClick switches to.
        rtPlayControl.onRTStreamOpened.AddListener(() =>
        {
            if (!rtPlayControl.IsSupportHD)
            {
                sizeModeButton.gameObject.SetActive(false);
                NotificationCenter.Instance.Post("RtMessage", "不支持720");
            }
            else if (rtPlayControl.SizeMode.Equals(JLCommon.ARGS_RT_STREAM_VGA))
            {
                sizeModeButton.GetComponentInChildren<Text>().text = "720";
                NotificationCenter.Instance.Post("RtMessage", "VGA");
            }
            else
            {
                sizeModeButton.GetComponentInChildren<Text>().text = "VGA";
                NotificationCenter.Instance.Post("RtMessage", "720");
            }
        });

        remoteDevice.onError.AddListener((msg) =>
        {
            ShowToast("请靠近飞行器 " + msg);
            var helper = GetComponent<NativeHelper>();
            string ssid = helper.GetWifiSSID();

            // Only while the phone is still on a camera Wi-Fi network is the client recreated and
            // another scene loaded by name.
            if (App.isJLWifi(ssid))
            {
                Debug.Log("Error 重新连接");
                remoteDevice.CreateClient();

                Application.LoadLevel("sadsad");
            }
        });

        // The observer is removed first so that running Start again does not leave a second
        // "RtMessage" handler turning each post into two toasts.
        NotificationCenter.Instance.RemoveObserver("RtMessage");
        NotificationCenter.Instance.AddObserver("RtMessage", (name, msg) =>
        {
            ShowToast((string)msg);
        });

        uiState = FYDUIState.Instance;
        // Each property is assigned its own stored value so that its setter runs and refreshes
        // sprites and joysticks. uiState must be set first, since every getter reads it.
        StaticHeightMode = uiState.staticHeightMode;
        GravityMode = uiState.gravityMode;
        noHeadMode = uiState.noHeadMode;
        oneKeyReturn = uiState.oneKeyReturn;
        // The speed index is reset to 0 each time this screen starts, so the speed chosen earlier
        // is not kept.
        uiState.speedIndex = 0;

        beingTurnOut = false;
        readyToTurnOut = false;

        beginRotate = false;
        readyRotate = false;
        speedIndex = uiState.speedIndex;

        // Right-hand mode swaps the two stick groups and mirrors the ELE seekbar's x position. The
        // else branch keeps the seekbar where it is.
        if (uiState.rightHandMode)
        {
            gasJoystickGroup.GetComponent<RectTransform>().anchoredPosition = rightJoystickPostion;
            dirJoystickGroup.GetComponent<RectTransform>().anchoredPosition = leftJoystickPostion;

            Vector2 pos = ELESeekbar.GetComponent<RectTransform>().anchoredPosition;

            ELESeekbar.GetComponent<RectTransform>().anchoredPosition = new Vector2(-pos.x, pos.y);
        }
        else
        {
            gasJoystickGroup.GetComponent<RectTransform>().anchoredPosition = leftJoystickPostion;
            dirJoystickGroup.GetComponent<RectTransform>().anchoredPosition = rightJoystickPostion;
            Vector2 pos = ELESeekbar.GetComponent<RectTransform>().anchoredPosition;
            ELESeekbar.GetComponent<RectTransform>().anchoredPosition = new Vector2(pos.x, pos.y);

        }

        // Saved trims are restored only when auto-save is on, but the listeners below always write
        // the current values back to uiState.
        if (uiState.autoSaveParamters)
        {
            ELESeekbar.CurrentValue = uiState.ELESeekbarValue;
            AILSeekbar.CurrentValue = uiState.AILSeekbarValue;
            RUDDSeekbar.CurrentValue = uiState.RUDDSeekbarValue;
        }

        ELESeekbar.onValueChanged.AddListener(value =>
        {
            uiState.ELESeekbarValue = ELESeekbar.CurrentValue;
            // The middle tick marks the centre and either end. For example, with a maxValue of 10,
            // the values 0, 10 and -10 play it and every other value plays the turn tick.
            if (value == 0 || value == ELESeekbar.maxValue || value == -ELESeekbar.maxValue)
            {
                AudioManager.Instance.PlayMiddle();
            }
            else
            {
                AudioManager.Instance.PlayTurn();
            }
        });

        AILSeekbar.onValueChanged.AddListener(value =>
        {
            uiState.AILSeekbarValue = AILSeekbar.CurrentValue;
            if (value == 0 || value == AILSeekbar.maxValue || value == -AILSeekbar.maxValue)
            {
                AudioManager.Instance.PlayMiddle();
            }
            else
            {
                AudioManager.Instance.PlayTurn();
            }
        });

        RUDDSeekbar.onValueChanged.AddListener(value =>
        {
            uiState.RUDDSeekbarValue = RUDDSeekbar.CurrentValue;
            if (value == 0 || value == RUDDSeekbar.maxValue || value == -RUDDSeekbar.maxValue)
            {
                AudioManager.Instance.PlayMiddle();
            }
            else
            {
                AudioManager.Instance.PlayTurn();
            }
        });

        // In drawing mode the little drone follows the drawn path, and these callbacks turn its
        // movement into right-stick input.
        littleDrone.GetComponent<MoveOnPath>().onMoveStarted.AddListener(OnPathMoveStarted);
        littleDrone.GetComponent<MoveOnPath>().onMoveUpdate.AddListener(OnPathMoveUpdated);
        littleDrone.GetComponent<MoveOnPath>().onMoveEnded.AddListener(OnPathMoveEnded);

        if (uiState.rightHandMode)
        {
            // The drawing side follows the stick swap above: false in right-hand mode, true
            // otherwise.
            uiLineRenderer.rightAreaDraw = false;
        }
        else
        {
            uiLineRenderer.rightAreaDraw = true;
        }

        if (!drawingMode)
        {
            uiLineRenderer.gameObject.SetActive(false);
            littleDrone.gameObject.SetActive(false);
        }

        SetupPocketSphinx();

        GetComponent<NativeHelper>().onNetWorkStateChanged.AddListener(OnNetworkStateChanged);

        // If the device is still recording when the screen opens, the recording overlay resumes
        // with the elapsed time the device reports.
        if (remoteDevice.IsRecording)
        {
            recording = true;
            recodingGroup.GetComponent<RecordGroup>().recordingTime = remoteDevice.GetRecordingTime();
            recodingGroup.SetActive(true);
            recodingGroup.GetComponent<RecordGroup>().StartRecord();
            StartCoroutine(RecordingCounter());
        }
    }

    private void OnDeviceConnect()
    {
        remoteDevice.GetSDCardState(msg =>
        {
        });
        // Opens the data socket on every connection, as Start does when the device is already
        // connected.
        dataClient.InitSocket();
    }

    private void SetupPocketSphinx()
    {
        pocketSphinx = PocketSphinx.Instance;
        // The model is chosen once per Setup, so a language change takes effect only when this
        // runs again on the next Start.
        if (I18n.Instance.CurrentLocale == I18n.ZH_CN)
        {
            Debug.Log("使用中文语音识别");
            pocketSphinx.Setup("zh-ptm");
        }
        else
        {
            Debug.Log("使用英文语音识别");
            pocketSphinx.Setup("en");
        }

        pocketSphinx.onParticalResult.AddListener(OnSphinxParticalResult);
        pocketSphinx.onResult.AddListener(OnSphinxResult);
    }

    public void OnSphinxParticalResult(string result)
    {
        // Each partial result is remembered and listening is restarted; OnSphinxResult acts only
        // on a final result that equals it.
        sphinxResult = result.ToLower();

        pocketSphinx.Stop();
        pocketSphinx.StartListening();
    }

    public void OnSphinxResult(string result)
    {
        result = result.ToLower();
        if (result.Equals(sphinxResult))
        {
            Debug.Log("Result: " + result);
            Toast.ShowToast(result);

            // The commands are substring tests checked in this order, and the first match wins. A
            // phrase holding both "left" and "right" counts as left, and "一键起飞" is already caught
            // by "起飞".
            if (result.Contains("起飞") || result.Contains("一键起飞") || result.Contains("take off"))
            {
                TakeOff();
            }
            else if (result.Contains("降落") || result.Contains("一键降落") || result.Contains("landing"))
            {
                Land();
            }
            else if (result.Contains("停止") || result.Contains("紧急停止") || result.Contains("stop"))
            {
                Stop();
            }
            else if (result.Contains("高一点") || result.Contains("higher"))
            {
                // Height commands move the throttle stick for 0.5 s; the direction commands below
                // move the right stick for 2 s, then centre it.
                RunAction(() =>
                {
                    leftJoystick.InputVector = new Vector2(0, 1);
                }, () =>
                {
                    leftJoystick.InputVector = new Vector2(0, 0);
                }, 0.5f);
            }
            else if (result.Contains("低一点") || result.Contains("lower"))
            {
                RunAction(() =>
                {
                    leftJoystick.InputVector = new Vector2(0, -1);
                }, () =>
                {
                    leftJoystick.InputVector = new Vector2(0, 0);
                }, 0.5f);
            }
            else if (result.Contains("向前") || result.Contains("forward"))
            {
                RunAction(() =>
                {
                    rightJoystick.InputVector = new Vector2(0, 1);
                }, () =>
                {
                    rightJoystick.InputVector = new Vector2(0, 0);
                }, 2f);
            }
            else if (result.Contains("向左") || result.Contains("left"))
            {
                RunAction(() =>
                {
                    rightJoystick.InputVector = new Vector2(-1, 0);
                }, () =>
                {
                    rightJoystick.InputVector = new Vector2(0, 0);
                }, 2f);
            }
            else if (result.Contains("向后") || result.Contains("backward"))
            {
                RunAction(() =>
                {
                    rightJoystick.InputVector = new Vector2(0, -1);
                }, () =>
                {
                    rightJoystick.InputVector = new Vector2(0, 0);
                }, 2f);
            }
            else if (result.Contains("向右") || result.Contains("right"))
            {
                RunAction(() =>
                {
                    rightJoystick.InputVector = new Vector2(1, 0);
                }, () =>
                {
                    rightJoystick.InputVector = new Vector2(0, 0);
                }, 2f);
            }
        }
        // Cleared after every final result, so a repeated final result does nothing without a new
        // partial one.
        sphinxResult = string.Empty;
    }

    /// <summary>
    /// Each call runs on its own timer and is never cancelled. For example, "forward" followed 1 s
    /// later by "left" gets its stick centred by the forward timer at 2 s, which cuts the left move
    /// short.
    /// </summary>
    IEnumerator RunActionImpl(Action action1, Action action2, float waitBetween)
    {
        action1();
        yield return new WaitForSeconds(waitBetween);
        action2();
    }

    private void RunAction(Action action1, Action action2, float waitBetween)
    {
        StartCoroutine(RunActionImpl(action1, action2, waitBetween));
    }

    private void OnDisable()
    {
        // Saves the modes and trims so that the next screen restores them, then detaches from the
        // speech engine and stops listening.
        uiState.Save();
        remoteDevice.onConnect.RemoveListener(OnDeviceConnect);

        pocketSphinx.onParticalResult.RemoveListener(OnSphinxParticalResult);
        pocketSphinx.onResult.RemoveListener(OnSphinxResult);
        pocketSphinx.Stop();
    }

    public void OnNetworkStateChanged()
    {
    }

    /// <summary>
    /// Losing focus stops the stream and ends any recording, on the card or not. Regaining focus
    /// restarts only the stream.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            Debug.Log("后台返回，继续播放");
            rtPlayControl.StartRTPlay();
        }
        else
        {
            Debug.Log("退到后台停止播放");
            rtPlayControl.StopRTPlay();
            if (recording)
            {
                recording = false;
                if (recodingGroup.GetComponent<RecordGroup>().isCardRecord)
                    remoteDevice.SDCardStopRecord(msg => { });
                else
                    remoteDevice.StopNoCardRecord();
                recodingGroup.SetActive(false);
                recodingGroup.GetComponent<RecordGroup>().StopRecord();
            }
        }
    }

    void Update()
    {
        if (GravityMode)
        {
            float x = Input.acceleration.x;
            float y = Input.acceleration.y;
            float z = Input.acceleration.z;

            Debug.Log("x: " + x + " y: " + y + " z: " + z);

            // The accelerometer's x and y go straight to the stick without further scaling here.
            rightJoystick.InputVector = new Vector2(x, y);
        }

        // Skipped during a flip, so the extreme value written by the flip stays in AIL or ELE.
        if (!beingTurnOut)
        {
            int minRange = 128 - (int)(128f * speedValues[speedIndex]);
            int maxRange = 128 + (int)(128f * speedValues[speedIndex]);

            // Listening for voice narrows the range to 128 ± 51, and drawing mode narrows it to
            // 128 ± 32. Drawing mode is checked last, so it wins when both apply.
            if (pocketSphinx != null && pocketSphinx.isRecognizing)
            {
                minRange = 77;
                maxRange = 179;
            }

            if (drawingMode)
            {
                minRange = 96;
                maxRange = 160;
            }

            // Maps the stick's -1..1 linearly onto the range. For example, at index 0 (26..230), a
            // horizontal value of 0.5 gives 0.75 × 204 + 26 = 179.
            int ail = (int)((rightJoystick.Horizontal() + 1f) / 2f * (maxRange - minRange) + minRange);
            int ele = (int)((rightJoystick.Vertical() + 1f) / 2f * (maxRange - minRange) + minRange);

            // After the trim is added, any value off the centre is pushed one more step away from
            // 128, and the result is clamped to 0..255. For example, 179 with a trim of -2 becomes
            // 171, then 172; exactly 128 stays 128.
            ail += uiState.AILSeekbarValue * perParameters;
            if (ail < 128)
            {
                ail = ail - 1;
            }
            if (ail > 128)
            {
                ail = ail + 1;
            }
            if (ail > 255)
            {
                ail = 255;
            }
            else if (ail < 0)
            {
                ail = 0;
            }

            ele += uiState.ELESeekbarValue * perParameters;
            if (ele < 128)
            {
                ele = ele - 1;
            }
            if (ele > 128)
            {
                ele = ele + 1;
            }
            if (ele > 255)
            {
                ele = 255;
            }
            else if (ele < 0)
            {
                ele = 0;
            }

            protocol.AIL = (byte)ail;
            protocol.ELE = (byte)ele;
        }

        // The yaw range depends on the speed index; for example, index 0 gives 103..153.
        int minRuddRange = 128 - (int)(128f * (rotateValues[speedIndex]));
        int maxRuddRange = 128 + (int)(128f * (rotateValues[speedIndex]));
        Debug.Log("rotateValues [speedIndex]" + rotateValues[speedIndex]);
        Debug.Log("mino = " + minRuddRange + "maxo = " + maxRuddRange);

        // Throttle always uses the full span: -1 gives 0, 0 gives 128, and 1 gives 256, which is
        // capped to 255.
        protocol.THR = (byte)Mathf.Min((leftJoystick.Vertical() + 1f) / 2f * 256, 255f);
        int RUDD = (int)(((leftJoystick.Horizontal() + 1f) / 2f * (maxRuddRange - minRuddRange) + minRuddRange));
        Debug.Log("RUDDsss = " + RUDD);
        bool ruddAboveMiddle = false;

        if (RUDD > 128)
        {
            ruddAboveMiddle = true;
        }
        // 123..131 is the dead zone, and returning to it re-arms the burst. The first time the
        // stick leaves it, StartRotate sends full yaw for 0.4 s. After that, readyRotate blocks
        // another burst until the stick comes back.
        if (RUDD >= 123 && RUDD <= 131)
        {
            readyRotate = false;
            beginRotate = false;
        }
        else if (!beginRotate && RUDD != 128 && !readyRotate)
        {
            readyRotate = true;
            StartCoroutine(StartRotate());
        }
        // Small yaw is boosted by 12 and capped at 150 (or 104 below the centre). For example, 140
        // becomes 150 and 110 becomes 104, while 151 and 103 pass unchanged.
        if (RUDD <= 150 && RUDD > 128)
        {
            RUDD = RUDD + 12;
            if (RUDD >= 150)
                RUDD = 150;

        }
        if (RUDD < 128 && RUDD >= 104)
        {
            RUDD = RUDD - 12;
            if (RUDD <= 104)
                RUDD = 104;
        }
        // Yaw trim is 2 units per step, not perParameters.
        RUDD += uiState.RUDDSeekbarValue * 2;
        if (RUDD < 128)
        {
            RUDD = RUDD - 1;
        }
        if (RUDD > 128)
        {
            RUDD = RUDD + 1;
        }
        if (RUDD > 255)
        {
            RUDD = 255;
        }
        else if (RUDD < 0)
        {
            RUDD = 0;
        }

        // During the burst, the side is taken from the value before the boost: above 128 sends
        // 255, anything else sends 0.
        if (beginRotate)
        {
            if (ruddAboveMiddle)
            {
                protocol.RUDD = 255;
            }
            else
            {
                protocol.RUDD = 0;
            }
        }

        else
        {
            protocol.RUDD = (byte)RUDD;
        }
        Debug.Log("RUDD = " + protocol.RUDD);

        // While armed, the first direction past 0.75 sets that axis to its extreme and starts the
        // flip, with horizontal checked before vertical. Once readyToTurnOut is false, the else
        // branch clears TURN_OUT on the next frame, while AIL and ELE stay at the extreme until
        // StartTurnOut ends the flip.
        if (readyToTurnOut)
        {
            if (rightJoystick.Horizontal() >= 0.75f)
            {
                protocol.AIL = 255;
                beingTurnOut = true;
            }
            else if (rightJoystick.Horizontal() <= -0.75f)
            {
                protocol.AIL = 0;
                beingTurnOut = true;
            }
            else if (rightJoystick.Vertical() >= 0.75f)
            {
                protocol.ELE = 255;
                beingTurnOut = true;
            }
            else if (rightJoystick.Vertical() <= -0.75f)
            {
                protocol.ELE = 0;
                beingTurnOut = true;
            }
            protocol.FLAG |= (byte)TURN_OUT;
            if (beingTurnOut)
            {
                readyToTurnOut = false;
                StartCoroutine(StartTurnOut());
            }
        }
        else
        {
            protocol.FLAG &= (byte)~TURN_OUT;
        }

        if (noHeadMode)
        {
            protocol.FLAG |= (byte)NO_HEAD;
        }
        else
        {
            protocol.FLAG &= (byte)~NO_HEAD;
        }

        if (oneKeyReturn)
        {
            protocol.FLAG |= (byte)RETURN_BACK;
        }
        else
        {
            protocol.FLAG &= (byte)~RETURN_BACK;
        }

        // Pausing leaves drawing mode, so the drawn path stops driving the stick.
        if (pause && drawingMode)
        {
            OnDrawingModeButtonClick(drawingButton);
        }

        if (dataClient != null)
        {
            dataClient.pause = pause;
            dataClient.duration = duration;
        }
    }

    private IEnumerator StartRotate()
    {
        beginRotate = true;
        yield return new WaitForSeconds(0.4f);
        beginRotate = false;
    }

    /// <summary>
    /// Sends once the accumulated fixed steps reach duration, then restarts from zero. For example,
    /// with a fixedDeltaTime of 0.02 and a duration of 0.03, the second step reaches 0.04 and
    /// sends, so a frame goes out every 0.04 s.
    /// </summary>
    void FixedUpdate()
    {
        cost += UnityEngine.Time.fixedDeltaTime;
        if (cost >= duration)
        {
            cost = 0f;
            if (remoteDevice != null)
            {
                if (remoteDevice.isConnected && !pause)
                {
                    // BitConverter.ToString gives "66-80-…", and the bytes are re-joined with
                    // spaces, as in "66 80 …".
                    var info = BitConverter.ToString(protocol.data).Split(new char[] { '-' });
                    if (JLRemoteDevice.isVerified)
                    {
                        dataClient.Send(string.Join(" ", info));
                    }
                }
            }
        }

        costAudio += UnityEngine.Time.fixedDeltaTime;
        // costAudio is reset only in no-head mode, so it keeps growing while that mode is off, and
        // the first fixed step after turning it on beeps at once.
        if (noHeadMode && costAudio >= 1f)
        {
            costAudio = 0;
            AudioManager.Instance.PlayTurn();
        }
    }

    IEnumerator StartTurnOut()
    {
        // 模拟翻转
        yield return new WaitForSeconds(0.3f);
        // Ends the flip after 0.3 s: AIL and ELE follow the stick again and the button returns to
        // its closed sprite.
        protocol.FLAG &= (byte)~TURN_OUT;
        beingTurnOut = false;
        turnOutButton.GetComponent<Image>().sprite = closeTurnOut;
    }

    /// <summary>
    /// Holds a FLAG bit for 1 s. Two calls for the same bit within that second are both ended by
    /// the first one's clear. CORRECTION also switches gyroscope mode off, which lets
    /// OnGyroscopeButtonClick run again.
    /// </summary>
    IEnumerator AddFlag(int flag)
    {
        protocol.FLAG |= (byte)flag;
        yield return new WaitForSeconds(1f);
        protocol.FLAG &= (byte)~flag;
        if (flag == CORRECTION)
        {
            EnableGyroscope = false;
        }
    }

    /// <summary>
    /// Bit masks in FLAG: take-off 2, land 4, stop 8, return 16, no-head 32, flip 64 and correction
    /// 128. Bit 0 itself is never set in this file.
    /// </summary>
    private static int NULL_START = 1;
    private static int TAKE_OFF = NULL_START << 1;
    private static int LAND = NULL_START << 2;
    private static int STOP = NULL_START << 3;
    private static int RETURN_BACK = NULL_START << 4;
    private static int NO_HEAD = NULL_START << 5;
    private static int TURN_OUT = NULL_START << 6;
    private static int CORRECTION = NULL_START << 7;

    public override void TakeOff()
    {
        base.TakeOff();
        // The take-off bit is sent only in static height mode; otherwise only the base behaviour
        // runs.
        if (StaticHeightMode)
        {
            StartCoroutine(AddFlag(TAKE_OFF));
        }
    }

    public override void Land()
    {
        base.Land();
        if (StaticHeightMode)
        {
            StartCoroutine(AddFlag(LAND));
        }
    }

    public override void TurnOut()
    {
        base.TurnOut();
        // Ignored while a flip is running; otherwise each call arms or disarms the flip and swaps
        // the sprite.
        if (beingTurnOut) return;
        readyToTurnOut = !readyToTurnOut;
        if (readyToTurnOut)
        {
            turnOutButton.GetComponent<Image>().sprite = openTurnOut;
        }
        else
        {
            turnOutButton.GetComponent<Image>().sprite = closeTurnOut;
        }
    }

    public override void Stop()
    {
        base.Stop();

        Debug.Log("Stop");
        // In static height mode, stop sends the STOP bit for 1 s and also leaves drawing mode.
        if (StaticHeightMode)
        {
            StartCoroutine(AddFlag(STOP));
            if (drawingMode)
            {
                OnDrawingModeButtonClick(drawingButton);
            }
        }
    }

    public void ShowToast(string text)
    {
        Toast.ShowToast(text);
    }

    public void OnRecordError(int state, string text)
    {
        ShowToast("录像出错");
        Debug.Log("state " + state + " text " + text);
    }

    public override void OnPhotoClick(Button button)
    {
        base.OnPhotoClick(button);

        AudioManager.Instance.PlayShutter();
        // With the SD card online, the photo is taken on the card and its reply decides the toast;
        // otherwise TakePhoto is called on the device.
        if (remoteDevice.sdCardState.Equals(JLCommon.ARGS_SDCARD_ONLINE))
        {
            remoteDevice.SDCardTakePhoto(msg =>
            {
                if (msg.args[0].Equals(JLCommon.ARGS_TAKE_PHOTO_SUCCESS))
                {
                    ShowToast(I18n.Instance.s("SDCSuc"));

                    GameObject toast = GameObject.Instantiate(toastPrefab);
                    Toast toastInstance = toast.GetComponent<Toast>();
                    toast.GetComponentInChildren<Text>().text = I18n.Instance.s("SDCSuc");
                    toastInstance.Show();
                    Toast.ShowToast(I18n.Instance.s("SDCSuc"));
                }
                else
                {
                    ShowToast("错误：" + msg.args[1]);
                    GameObject toast = GameObject.Instantiate(toastPrefab);
                    Toast toastInstance = toast.GetComponent<Toast>();
                    toast.GetComponentInChildren<Text>().text = "错误：" + msg.args[1];
                    toastInstance.Show();
                }
            });
        }
        else
        {
            remoteDevice.TakePhoto();
        }
    }

    IEnumerator RecordingCounter()
    {
        while (recording)
        {
            // Card recording time is counted here in 0.5 s steps, while the time of a recording
            // not on the card is read from the device.
            if (recodingGroup.GetComponent<RecordGroup>().isCardRecord)
            {
                recodingGroup.GetComponent<RecordGroup>().recordingTime += 0.5f;
            }
            else
            {
                recodingGroup.GetComponent<RecordGroup>().recordingTime = remoteDevice.GetRecordingTime();
            }

            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Toggles recording. With the SD card online, the card's own recording state decides between
    /// starting and stopping. Otherwise the device's IsRecording decides, and starting also opens
    /// the live stream if it is closed.
    /// </summary>
    public void VALLATRODeviceRecord(Button button)
    {
        if (remoteDevice.sdCardState.Equals(JLCommon.ARGS_SDCARD_ONLINE))
        {
            recodingGroup.GetComponent<RecordGroup>().isCardRecord = true;
            if (!remoteDevice.sdCardRecordState.Equals(JLCommon.ARGS_IN_RECORDING))
            {
                remoteDevice.SDCardStartRecord(msg =>
                {
                    if (msg.args[0].Equals(JLCommon.ARGS_START_RECORD_SUCCESS))
                    {
                        ShowToast(I18n.Instance.s("SDCardStartRecord"));
                        recording = true;
                        recodingGroup.SetActive(true);
                        recodingGroup.GetComponent<RecordGroup>().StartRecord();
                        StartCoroutine(RecordingCounter());
                    }
                    else
                    {
                        ShowToast("错误: " + msg.args[1]);
                    }
                });
            }
            else
            {
                recodingGroup.GetComponent<RecordGroup>().isCardRecord = false;
                remoteDevice.SDCardStopRecord(msg =>
                {
                    if (msg.args[0].Equals(JLCommon.ARGS_STOP_RECORD_SUCCESS))
                    {
                        ShowToast(I18n.Instance.s("SDCardStopRecord"));
                    }
                    else
                    {
                        ShowToast("错误: " + msg.args[1]);
                    }
                    recording = false;
                    recodingGroup.GetComponent<RecordGroup>().recordingTime = 0;
                    recodingGroup.SetActive(false);
                    recodingGroup.GetComponent<RecordGroup>().StopRecord();
                });
            }
        }
        else
        {
            if (!remoteDevice.IsRecording)
            {
                if (!rtPlayControl.IsRTStreamOpened)
                {
                    rtPlayControl.StartRTPlay();
                }

                remoteDevice.StartNoCardRecord();
                recording = true;
                ShowToast(I18n.Instance.s("StartRecord"));
                recodingGroup.SetActive(true);
                recodingGroup.GetComponent<RecordGroup>().StartRecord();
                StartCoroutine(RecordingCounter());
            }
            else
            {
                remoteDevice.StopNoCardRecord();
                recording = false;
                recodingGroup.GetComponent<RecordGroup>().recordingTime = 0;
                ShowToast(I18n.Instance.s("StopRecord"));
                recodingGroup.SetActive(false);
                recodingGroup.GetComponent<RecordGroup>().StopRecord();
            }
        }
    }

    public override void OnRecordClick(Button button)
    {
        base.OnRecordClick(button);
        AudioManager.Instance.PlayTurn();
        // Only these devices record from this button; for the others, only the base behaviour
        // runs.
        if (App.isVALLATRODevice)
        {
            VALLATRODeviceRecord(button);
            return;
        }
    }

    public override void OnPreviewClick(Button button)
    {
        base.OnPreviewClick(button);
        // The sprite follows the new stream state: closed after a stop, open after a start.
        if (rtPlayControl.IsRTStreamOpened)
        {
            rtPlayControl.StopRTPlay();
            button.GetComponent<Image>().sprite = closePreviewSprite;
        }
        else
        {
            rtPlayControl.StartRTPlay();
            button.GetComponent<Image>().sprite = openPreviewSprite;
        }
    }

    /// <summary>
    /// Returns the first T, including one on an inactive object, that is on a child rather than on
    /// the parent itself, or null when there is none. It is used to reach a button's child Image
    /// instead of the button's own one.
    /// </summary>
    public T GetComponentInChild<T>(Component parent) where T : Component
    {
        T[] components = parent.GetComponentsInChildren<T>(true);

        foreach (var component in components)
        {
            if (component.gameObject != parent.gameObject)
            {
                return component;
            }
        }
        return null;
    }

    // 定高模式
    public override void OnStaticHeightClick(Button button)
    {
        StaticHeightMode = !StaticHeightMode;
    }

    // 重力感应模式
    public override void OnGravityClick(Button button)
    {
        GravityMode = !GravityMode;
    }

    public override void OnRevButtonClick(Button button)
    {
        rtPlayControl.reverse = !rtPlayControl.reverse;
    }

    public override void OnVRButtonClick(Button button)
    {
        Debug.Log("OnVRButtonClick");
        rtPlayControl.VRMode = !rtPlayControl.VRMode;
        vrMode = rtPlayControl.VRMode;

        // The show/hide button's label tells its state. Entering VR clicks it to hide the controls
        // and locks it; leaving VR clicks it back and unlocks it.
        if (vrMode && showHideButton.GetComponentInChildren<Text>(true).text.Equals("On"))
        {
            showHideButton.onClick.Invoke();
            showHideButton.interactable = false;
        }

        if (!vrMode && showHideButton.GetComponentInChildren<Text>(true).text.Equals("Off"))
        {
            showHideButton.onClick.Invoke();
            showHideButton.interactable = true;
        }
    }

    public override void OnNoHeadButtonClick(Button button)
    {
        Debug.Log("nohead");
        noHeadMode = !noHeadMode;
    }

    public override void OnGyroscopeButtonClick(Button button)
    {
        // Acts only when gyroscope mode is off. It sends CORRECTION for 1 s, after which AddFlag
        // turns the mode off again.
        if (!EnableGyroscope)
        {
            EnableGyroscope = true;
            StartCoroutine(AddFlag(CORRECTION));
        }
    }

    public override void OnSpeedButtonClick(Button button)
    {
        // Cycles the index 0 → 1 → 2 → 0.
        speedIndex = (speedIndex + 1) % speedValues.Length;
    }

    public override void OnSizeModeButtonClick(Button button)
    {
        if (rtPlayControl.SizeMode.Equals(JLCommon.ARGS_RT_STREAM_VGA))
        {
            rtPlayControl.SizeMode = JLCommon.ARGS_RT_STREAM_720P;
        }
        else
        {
            rtPlayControl.SizeMode = JLCommon.ARGS_RT_STREAM_VGA;
        }

        // Reopens the stream only if it is open; otherwise the new size applies at the next start.
        rtPlayControl.UpdateChanged();
    }

    public override void OnDrawingModeButtonClick(Button button)
    {
        drawingMode = !drawingMode;
        if (drawingMode)
        {
            // In drawing mode the direction stick stops taking touches and is hidden unless the
            // debug view is on. Leaving the mode centres the stick, clears the line and hides the
            // little drone.
            if (!App.showDebugView)
                dirJoystickGroup.GetComponent<CanvasGroup>().alpha = 0;
            dirJoystickGroup.GetComponent<CanvasGroup>().blocksRaycasts = false;

            uiLineRenderer.gameObject.SetActive(true);
            littleDrone.gameObject.SetActive(true);
            button.GetComponent<Image>().sprite = openDrawingSprite;
        }
        else
        {
            if (!App.showDebugView)
                dirJoystickGroup.GetComponent<CanvasGroup>().alpha = 1;
            dirJoystickGroup.GetComponent<CanvasGroup>().blocksRaycasts = true;

            rightJoystick.InputVector = new Vector2(0, 0);

            uiLineRenderer.Reset();
            littleDrone.GetComponent<MoveOnPath>().Hide();
            uiLineRenderer.gameObject.SetActive(false);
            littleDrone.gameObject.SetActive(false);
            button.GetComponent<Image>().sprite = closeDrawingSprite;
        }
    }

    private void OnPathMoveStarted()
    {
        prePoint = Vector2.zero;
    }

    private void OnPathMoveUpdated(Vector2 point)
    {
        // A zero prePoint means no point yet, so even a real point at (0,0) is only recorded.
        if (prePoint == Vector2.zero)
        {
            prePoint = point;
            return;
        }

        Vector2 direction = point - prePoint;
        direction = direction.normalized;

        // Gives a stick input of length 0.4 along the path. For example, moving right gives (0.4,
        // 0); with the drawing range 96..160 and no trim, that becomes AIL 140, then 141.
        rightJoystick.InputVector = direction * drawModeDirectionScale;

        prePoint = point;
    }

    private void OnPathMoveEnded()
    {
        rightJoystick.InputVector = new Vector2(0, 0);
    }

    public override void OnVoiceButtonClick(Button button)
    {
        if (pocketSphinx.isRecognizing)
        {
            pocketSphinx.Stop();
            button.GetComponent<Image>().sprite = openSpeechSprite;
        }
        else
        {
            pocketSphinx.StartListening();
            button.GetComponent<Image>().sprite = closeSpeechSprite;

            // The speech text is shown for 4 s after listening starts, on its own timer.
            RunAction(() =>
            {
                speechText.gameObject.SetActive(true);
            },
            () =>
            {
                speechText.gameObject.SetActive(false);
            }, 4f);
        }
    }

    public override void OnReturnBackButtonClick(Button button)
    {
        oneKeyReturn = !oneKeyReturn;
    }

    public override void OnControlWrapperHide(bool isHide)
    {
        base.OnControlWrapperHide(isHide);
        // When the controls come back in static height mode, the throttle stick springs to the
        // centre again.
        if (!isHide && StaticHeightMode)
        {
            leftJoystick.bounceVertical = true;
            leftJoystick.InputVector = new Vector2(0, 0);
        }
    }
}
