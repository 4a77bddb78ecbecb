/*
 * Turns on-screen joysticks, trim seekbars, accelerometer tilt, a drawn path and recognized voice
 * commands into the channel bytes and flag bits of the shared SYSAREN_Protocol instance, and posts
 * those bytes to the device over HTTP. Update recomputes AIL, ELE, THR, RUDD and the persistent
 * FLAG bits every frame, and FixedUpdate serializes protocol.data into a setParam command and
 * sends it every duration seconds. One-shot actions such as take-off, land, stop, flip and
 * gyroscope correction set a FLAG bit from a coroutine and clear it after a short delay. Mode
 * properties write through to the shared FYDUIState, which Start reads back, and swap button
 * sprites as they change. Start must assign protocol and uiState before any mode property or
 * Update runs, because both read them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Realtek_SYSAREN_Controller : ProtocolController
{
	/// <summary>
	/// PlayerPrefs key read in Start for the initial speed index; a missing key gives index 2, the
	/// 100% setting.
	/// </summary>
	public static string PREF_SPEED_INDEX = "jl_pref_speed_index";

	/// <summary>
	/// Seconds of fixed-step time between posts of the control packet.
	/// </summary>
	public float duration = 0.04f;

	public RealtekRemoteDevice remoteDevice;
	public RealtekRTPlayControl rtPlayControl;

	public Joystick leftJoystick;

	public Joystick rightJoystick;

	public GameObject toastPrefab;
	public Vector2 leftJoystickPostion;
	public Vector3 rightJoystickPostion;
	public string controlScene;

    public bool isDefaultVGA;
	private bool dialogShown = false;
	private FYDUIState uiState;
	public GameObject recodingGroup;
	private float cost;
	private float costAudio;

	/// <summary>
	/// Fractions of the half-range around 128 that the right stick may use, indexed by speedIndex;
	/// 0.3 gives AIL and ELE a range of 90..166.
	/// </summary>
	public float[] speedValues = new float[]{0.3f, 0.6f, 1f};

	/// <summary>
	/// Units added to AIL, ELE or RUDD per step of the matching trim seekbar; a seekbar value of -3
	/// moves the channel by -12.
	/// </summary>
	public int perParameters = 4;

    /// <summary>
    /// readyToTurnOut means TurnOut has armed a flip that waits for a strong right-stick push;
    /// beingTurnOut means the 0.3-second flip pulse is running, during which Update leaves AIL and
    /// ELE at the forced extreme.
    /// </summary>
    private bool readyToTurnOut = false;
    private bool beingTurnOut = false;

    private bool recording = false;
    private Coroutine recordingCounter;

    /// <summary>
    /// Bit masks for protocol.FLAG, one bit each from 1 to 128, so all eight fit in the byte;
    /// NO_HEAD and RETURN_BACK are rewritten every frame, the others are set and then cleared by
    /// coroutines.
    /// </summary>
    private static int TAKE_OFF = 1;
    private static int LAND = TAKE_OFF << 1;
    private static int STOP = TAKE_OFF << 2;
    private static int TURN_OUT = TAKE_OFF << 3;
    private static int NO_HEAD = TAKE_OFF << 4;
    private static int RETURN_BACK = TAKE_OFF << 5;
    private static int TURN_OUT2 = TAKE_OFF << 6;
    private static int CORRECTION = TAKE_OFF << 7;

    public Text usedTimeText;
    /// <summary>
    /// Posts sent but not yet answered; FixedUpdate stops sending once this reaches maxSendCount,
    /// and each response callback frees a slot whether it reports an error or not.
    /// </summary>
    private int usedSendCount = 0;
    public int maxSendCount = 5;
    private float endTime;

    private SYSAREN_Protocol protocol;

    private bool isSDCardRecord;
    private bool isSDCardOnline = false;

    /// <summary>
    /// Length of the right-stick vector produced while following a drawn path; the direction is
    /// normalized first, so this is the deflection used.
    /// </summary>
    public float drawModeDirectionScale = 0.4f;

    /// <summary>
    /// Previous path point; Vector2.zero means none yet, so a real point at the origin is also
    /// treated as a first point.
    /// </summary>
    private Vector2 prePoint = new Vector2(0, 0);

    private PocketSphinx pocketSphinx;

    /// <summary>
    /// Last partial voice result, lowercased; a final result is acted on only when it equals this,
    /// and it is cleared after each final result.
    /// </summary>
    private string sphinxResult;


    /// <summary>
    /// Stored in the shared UI state and shown on the speed button; Update indexes speedValues with
    /// it, so it must stay within 0..2 for the default array, and other values leave the label
    /// unchanged.
    /// </summary>
    public int speedIndex
    {
        get
        {
            return uiState.speedIndex;
        }
        set
        {
            uiState.speedIndex = value;
            if (speedIndex == 0)
            {
                speedButton.GetComponentInChildren<Text>().text = "30%";
            }
            else if (speedIndex == 1)
            {
                speedButton.GetComponentInChildren<Text>().text = "60%";
            }
            else if (speedIndex == 2)
            {
                speedButton.GetComponentInChildren<Text>().text = "100%";
            }
        }
    }

    /// <summary>
    /// Reads the hide_control preference; a missing key reads as 0, so controls count as shown by
    /// default.
    /// </summary>
    private bool isControlHide
    {
        get
        {
            return (PlayerPrefs.GetInt("hide_control") == 1);
        }
    }

    /// <summary>
    /// Kept in the shared UI state; Update copies it into the NO_HEAD bit each frame and
    /// FixedUpdate plays a turn sound about once a second while it is on.
    /// </summary>
    private bool noHeadMode
    {
        get
        {
            return uiState.noHeadMode;
        }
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

    /// <summary>
    /// Set by the gyroscope button and cleared when the CORRECTION pulse ends, so the button
    /// ignores presses while a correction is running.
    /// </summary>
    private bool EnableGyroscope
    {
        get
        {
            return uiState.enableGyroscope;
        }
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

    /// <summary>
    /// Copied into the RETURN_BACK bit each frame by Update; the sprite change is skipped when no
    /// return button is assigned.
    /// </summary>
    private bool oneKeyReturn
    {
        get
        {
            return uiState.oneKeyReturn;
        }
        set
        {
            uiState.oneKeyReturn = value;
            if (returnButton == null)
            {
                return;
            }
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
	/// <summary>
	/// In static-height mode the take-off, land and stop buttons are shown and the throttle stick
	/// springs back to center; outside it they are hidden and, when controls are shown, the
	/// throttle stick is held at the bottom.
	/// </summary>
	public bool StaticHeightMode
	{
		get
		{	
            return uiState.staticHeightMode;
		}
		set
		{
            uiState.staticHeightMode = value;
            landButton.gameObject.SetActive(uiState.staticHeightMode);
            takeOffButton.gameObject.SetActive(uiState.staticHeightMode);
            stopButton.gameObject.SetActive(uiState.staticHeightMode);
            if (uiState.staticHeightMode)
			{
				GetComponentInChild<Image> (staticHeightButton).sprite = openStaticHeightSprite;
                // Joystick changes are skipped while controls are hidden; OnControlWrapperHide
                // applies the static-height settings when they reappear.
                if (!isControlHide)
                {
                    leftJoystick.bounceVertical = true;
                    leftJoystick.InputVector = new Vector2(0, 0);
                }
			}
			else
			{
				GetComponentInChild<Image> (staticHeightButton).sprite = closeStaticHeightSprite;
                if (!isControlHide)
                {
                    leftJoystick.bounceVertical = false;
                    // A vertical of -1 maps to THR 0 in Update, so leaving static-height mode
                    // starts from zero throttle.
                    leftJoystick.InputVector = new Vector2(0, -1);
                }
                // Recognition is stopped through the voice button handler so its sprite is
                // switched too.
                if(pocketSphinx != null) {
                    if (pocketSphinx.isRecognizing)
                    {
                        OnVoiceButtonClick(voiceButton);
                    }
                }
			}

            // Update is called directly so protocol reflects the new stick positions before the
            // next frame; pocketSphinx is still null when Start reaches this, which Update checks
            // for.
            Update ();
		}
	}

    /// <summary>
    /// While on, the right stick ignores touch and Update feeds accelerometer x and y into it each
    /// frame; turning it off restores touch and recenters the stick.
    /// </summary>
    public bool GravityMode
    {
        get
        {
            return uiState.gravityMode;
        }
        set
        {
            uiState.gravityMode = value;
            if (GravityMode)
            {
                GetComponentInChild<Image>(gravityButton).sprite = openGravitySprite;
                if (!isControlHide)
                {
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
	void Start ()
	{
		sizeModeButton.gameObject.SetActive(false);
		Umeng.GA.StartLevel("720模式");
		protocol = SYSAREN_Protocol.Instance;
		recodingGroup.SetActive(false);
		usedTimeText.gameObject.SetActive(false);
		
		Debug.Log("Realtek_SYSAREN_Controller Start");
		remoteDevice = RealtekRemoteDevice.GetInstance();
		// When the player raises its cached-large event the Control scene is loaded; OnDisable
		// removes this listener.
		rtPlayControl.cachedLargeEvent.AddListener(delegate()
		{
			LoadManager.Instance.LoadSceneSync("Control");
		});

		// The SD-card status decides whether OnRecordClick also controls recording on the card; it
		// stays false until this callback reports success.
		remoteDevice.GetSDCardStatus(delegate(string error, string msg) {
			if (RealtekRemoteDevice.Succeeded(error, msg))
			{
				isSDCardOnline = true;
			}
			else
			{
				isSDCardOnline = false;
			}
		});
		recodingGroup.SetActive(false);
		// The mode properties below read uiState and call Update, which uses protocol, so both
		// must be assigned before them; assigning each property its stored value refreshes sprites
		// and joysticks.
		uiState = FYDUIState.Instance;
        StaticHeightMode = uiState.staticHeightMode;
        GravityMode = uiState.gravityMode;
		noHeadMode = uiState.noHeadMode;
        oneKeyReturn = uiState.oneKeyReturn;
        beingTurnOut = false;
        readyToTurnOut = false;
		speedIndex = PlayerPrefs.GetInt(Realtek_SYSAREN_Controller.PREF_SPEED_INDEX, 2);
		// Right-hand mode swaps the throttle and direction joystick groups and mirrors the ELE
		// seekbar's x position; the Vector3 rightJoystickPostion loses its z when assigned to
		// anchoredPosition.
		if (uiState.rightHandMode)
		{
			gasJoystickGroup.GetComponent<RectTransform> ().anchoredPosition = rightJoystickPostion;
			dirJoystickGroup.GetComponent<RectTransform> ().anchoredPosition = leftJoystickPostion;
            Vector2 aPos = ELESeekbar.GetComponent<RectTransform>().anchoredPosition;
            ELESeekbar.GetComponent<RectTransform>().anchoredPosition = new Vector2(-aPos.x, aPos.y);
		}
		else
		{
			gasJoystickGroup.GetComponent<RectTransform> ().anchoredPosition = leftJoystickPostion;
			dirJoystickGroup.GetComponent<RectTransform> ().anchoredPosition = rightJoystickPostion;
            Vector2 aPos = ELESeekbar.GetComponent<RectTransform>().anchoredPosition;
            ELESeekbar.GetComponent<RectTransform>().anchoredPosition = new Vector2(aPos.x, aPos.y);
        }
        // Trim values saved in uiState are restored only when auto-save is on; the listeners below
        // keep uiState updated either way.
        if (uiState.autoSaveParamters)
        {
            ELESeekbar.CurrentValue = uiState.ELESeekbarValue;
            AILSeekbar.CurrentValue = uiState.AILSeekbarValue;
            RUDDSeekbar.CurrentValue = uiState.RUDDSeekbarValue;
        }

        // Each trim listener records its value in uiState, where Update reads it, and plays the
        // middle sound at center or either end and a turn click otherwise.
        ELESeekbar.onValueChanged.AddListener(delegate(int value) {
            uiState.ELESeekbarValue = ELESeekbar.CurrentValue;
            if (value == 0 || value == ELESeekbar.maxValue || value == -ELESeekbar.maxValue)
            {
                AudioManager.Instance.PlayMiddle();
            }
            else
            {
                AudioManager.Instance.PlayTurn();
            }
        });

        AILSeekbar.onValueChanged.AddListener(delegate (int value) {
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

        RUDDSeekbar.onValueChanged.AddListener(delegate (int value) {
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

        // The path follower drives the right joystick through these three callbacks while drawing
        // mode is on.
        littleDrone.GetComponent<MoveOnPath>().onMoveStarted.AddListener(OnPathMoveStarted);
        littleDrone.GetComponent<MoveOnPath>().onMoveUpdate.AddListener(OnPathMoveUpdated);
        littleDrone.GetComponent<MoveOnPath>().onMoveEnded.AddListener(OnPathMoveEnded);

        // rightAreaDraw is true exactly when the direction group was placed at
        // rightJoystickPostion above.
        if (uiState.rightHandMode) {
            uiLineRenderer.rightAreaDraw = false;
        } else {
            uiLineRenderer.rightAreaDraw = true;
        }

        if (!drawingMode)
        {
            uiLineRenderer.gameObject.SetActive(false);
            littleDrone.gameObject.SetActive(false);
        }

        SetupPocketSphinx();

        // 仍然在录制中
        if (isSDCardRecord)
        {
            recording = true;
        }
	}

    /// <summary>
    /// Chooses the Mandarin model when the locale is ZH_CN and the English model otherwise, then
    /// subscribes to partial and final results; OnDisable unsubscribes.
    /// </summary>
    private void SetupPocketSphinx()
    {
        pocketSphinx = PocketSphinx.Instance;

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

    /// <summary>
    /// Stores the partial text and restarts listening; OnSphinxResult acts on a final result only
    /// if it matches this text.
    /// </summary>
    public void OnSphinxParticalResult(string result)
    {
        sphinxResult = result.ToLower();
        pocketSphinx.Stop();
        pocketSphinx.StartListening();
    }

    /// <summary>
    /// Matching is by substring and the first matching branch wins, so a phrase holding both a
    /// take-off and a stop keyword only takes off. Altitude commands push the throttle stick for
    /// 0.5 seconds and direction commands push the right stick fully for 2 seconds, both through
    /// RunAction.
    /// </summary>
    public void OnSphinxResult(string result)
    {
        result = result.ToLower();

        if (result.Equals(sphinxResult))
        {
            Debug.Log("Result: " + result);
            Toast.ShowToast(result, 1);

            if (result.Contains("起飞") || result.Contains("一键起飞") || result.Contains("take off"))
            {
                TakeOff();
            }
            else
            if (result.Contains("降落") || result.Contains("一键降落") || result.Contains("landing"))
            {
                Land();
            }
            else
            if (result.Contains("停止") || result.Contains("紧急停止") || result.Contains("stop"))
            {
                Stop();
            }
            else
            if (result.Contains("高一点") || result.Contains("higher"))
            {
                RunAction(delegate() {
                    leftJoystick.InputVector = new Vector2(0, 1);
                }, delegate () {
                    leftJoystick.InputVector = new Vector2(0, 0);
                }, 0.5f);
            } else
            if (result.Contains("低一点") || result.Contains("lower"))
            {
                RunAction(delegate () {
                    leftJoystick.InputVector = new Vector2(0, -1);
                }, delegate () {
                    leftJoystick.InputVector = new Vector2(0, 0);
                }, 0.5f);
            } else
            if (result.Contains("向前") || result.Contains("forward"))
            {
                RunAction(delegate () {
                    rightJoystick.InputVector = new Vector2(0, 1);
                }, delegate () {
                    rightJoystick.InputVector = new Vector2(0, 0);
                }, 2);
            } else
            if (result.Contains("向左") || result.Contains("left"))
            {
                RunAction(delegate () {
                    rightJoystick.InputVector = new Vector2(-1, 0);
                }, delegate () {
                    rightJoystick.InputVector = new Vector2(0, 0);
                }, 2);
            } else
            if (result.Contains("向后") || result.Contains("backward"))
            {
                RunAction(delegate () {
                    rightJoystick.InputVector = new Vector2(0, -1);
                }, delegate () {
                    rightJoystick.InputVector = new Vector2(0, 0);
                }, 2);
            } else
            if (result.Contains("向右") || result.Contains("right"))
            {
                RunAction(delegate () {
                    rightJoystick.InputVector = new Vector2(1, 0);
                }, delegate () {
                    rightJoystick.InputVector = new Vector2(0, 0);
                }, 2);
            } 
        }

        // Cleared after every final result, matched or not, so each command needs a fresh partial
        // result.
        sphinxResult = string.Empty;
    }

    /// <summary>
    /// Runs action1, waits waitBetween seconds, then runs action2; overlapping calls each reset the
    /// stick when their own wait ends, so an earlier command can cut a later one short.
    /// </summary>
    private IEnumerator RunActionImpl(Action action1, Action action2, float waitBetween)
    {
        action1();
        yield return new WaitForSeconds(waitBetween);
        action2();
    }

    private void RunAction(Action action1, Action action2, float waitBetween)
    {
        StartCoroutine(RunActionImpl(action1, action2, waitBetween));
    }

    /// <summary>
    /// Removes the listeners added in Start and stops recognition; RemoveAllListeners also drops
    /// any other listeners on cachedLargeEvent.
    /// </summary>
    void OnDisable()
    {
        rtPlayControl.cachedLargeEvent.RemoveAllListeners();
        pocketSphinx.onParticalResult.RemoveListener(OnSphinxParticalResult);
        pocketSphinx.onResult.RemoveListener(OnSphinxResult);
        pocketSphinx.Stop();
    }
	
	// Update is called once per frame
	void Update ()
	{
		// Gravity mode writes raw accelerometer x and y as the right stick input each frame,
		// overriding touch.
		if (GravityMode)
		{
			var xAcceleration = Input.acceleration.x;
			var yAcceleration = Input.acceleration.y;
			var zAcceleration = Input.acceleration.z;	
			Debug.Log("x: " + xAcceleration + " y: " + yAcceleration + " z: " + zAcceleration);
            rightJoystick.InputVector = new Vector2(xAcceleration, yAcceleration);
		}

        // Skipped during a flip pulse so the extreme AIL or ELE set below is not overwritten for
        // those 0.3 seconds.
        if (!beingTurnOut)
        {
            //0: 30%Speed
            //1: 60%Speed
            //2: 100%Speed
            int min = 128 - (int)(128 * speedValues[speedIndex]);
            // The range is 128 ± 128 × speedValues[speedIndex], truncated: 0.3 gives 90..166, 0.6
            // gives 52..204 and 1 gives 0..256.
            int max = 128 + (int)(128 * speedValues[speedIndex]);
            // While recognition runs the range is fixed at 77..179, and drawing mode, checked
            // after, narrows it to 96..160 regardless of speed or voice.
            if(pocketSphinx != null)
            {
                if (pocketSphinx.isRecognizing)
                {
                    min = 77;
                    max = 179;
                }
            }

            if (drawingMode)
            {
                min = 96;
                max = 160;
            }
            
            // Stick values -1..1 map linearly onto min..max, so a centered stick gives 128 for
            // these symmetric ranges. At speed 0.3 with full right deflection: (1+1)/2 × 76 + 90 =
            // 166.
            int AIL = (int)((rightJoystick.Horizontal() + 1f) / 2f * (max - min) + min);
            int ELE = (int)((rightJoystick.Vertical() + 1f) / 2f * (max - min) + min);
            // Trim is added, then any value off 128 is pushed one further away, so 127 and 129 are
            // never sent, and the result is clamped to a byte. Example: 166 with AIL trim 2
            // becomes 174, then 175; at 100% a full push gives 256, then 257, clamped to 255.
            AIL = AIL + uiState.AILSeekbarValue * perParameters;
            if (AIL < 128) {
                AIL = AIL - 1;
            }
            if (AIL > 128) {
                AIL = AIL + 1;
            }
            if (AIL > 255)
            {
                AIL = 255;
            }
            else if (AIL < 0)
            {
                AIL = 0;
            }
            // ELE takes the same trim, nudge and clamp steps as AIL.
            ELE = ELE + uiState.ELESeekbarValue * perParameters;
            if (ELE < 128) {
                ELE = ELE - 1;
            }
            if (ELE > 128) {
                ELE = ELE + 1;
            }
            if (ELE > 255)
            {
                ELE = 255;
            }
            else if (ELE < 0)
            {
                ELE = 0;
            }
            protocol.AIL = (byte)AIL;
            protocol.ELE = (byte)ELE;
            Debug.Log("AIL = " + AIL + "ELE = " + ELE);
        }

		// Throttle uses the full 0..256 span with no speed scaling, capped at 255; a stick at the
		// bottom gives 0 and at center gives 128.
		protocol.THR = (byte)Mathf.Min((leftJoystick.Vertical() + 1) / 2f * 256, 255f);
		// RUDD maps the left stick's horizontal over 0..256, then takes the same trim, nudge and
		// clamp steps as AIL, unaffected by speed, voice or drawing mode.
		int RUDD = (int)((leftJoystick.Horizontal() + 1) / 2f * 256);
        RUDD = RUDD + uiState.RUDDSeekbarValue * perParameters;
        if (RUDD < 128) {
            RUDD = RUDD - 1;
        }
        if (RUDD > 128) {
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
        protocol.RUDD = (byte)RUDD;

        // When armed, the first right-stick axis past 0.75, horizontal checked before vertical,
        // forces that channel to 0 or 255 and starts the flip: both TURN_OUT bits are set and
        // StartTurnOut clears them after 0.3 seconds.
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

            if (beingTurnOut)
            {
                readyToTurnOut = false;
                protocol.FLAG |= (byte)TURN_OUT;
                protocol.FLAG |= (byte)TURN_OUT2;
                StartCoroutine(StartTurnOut());
            }
        }

        // These two bits follow the mode flags every frame, unlike the pulsed bits.
        if (noHeadMode) {
            protocol.FLAG |= (byte)NO_HEAD;
		} else {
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

        // Drawing mode is turned off as soon as pause is set.
        if (pause && drawingMode)
        {
            OnDrawingModeButtonClick(drawingButton);
        }
	}

	/// <summary>
	/// Every duration seconds, when the Wi-Fi SSID passes App.isRealtekWifi, the controller is not
	/// paused and fewer than maxSendCount posts are pending, posts protocol.data as a setParam JSON
	/// command and shows the round trip in milliseconds.
	/// </summary>
	void FixedUpdate()
	{
		cost += Time.fixedDeltaTime;
		if (cost >= duration)
		{
			// Reset to zero rather than reduced by duration, so leftover time is dropped at each
			// send and the real period is a whole number of fixed steps.
			cost = 0f;
			string data = MiniJSON.Json.Serialize(new Dictionary<string, object>()
				{
					{ "command", "setParam"},
					{"data", protocol.data}
				});
            string wifiName = GetComponent<NativeHelper>().GetWifiSSID();
			if (App.isRealtekWifi(wifiName)) {
				if (!pause && usedSendCount < maxSendCount)
				{
					Debug.Log("发送数据");
					usedSendCount++;
					float sendTime = Time.timeSinceLevelLoad;
					remoteDevice.Post("/cgi-bin/ufoCtrl.cgi", data, delegate(string error, string msg) {
						if (!String.IsNullOrEmpty(error))
						{
							Debug.LogError("Post error: " + error);
						}
						endTime = Time.timeSinceLevelLoad;
						// A response arriving 0.0375 seconds after sending is shown as 37 ms,
						// since the value is truncated.
						float timeDiff = endTime - sendTime; 
						usedTimeText.text = "用时: " + ((int) (timeDiff * 1000)) + "ms";
						usedSendCount--;
					});
				}
			}
		}

        // costAudio keeps growing while no-head mode is off, so turning the mode on plays the
        // sound at the next fixed step if a second has already passed.
        costAudio += Time.fixedDeltaTime;
        if (noHeadMode && costAudio >= 1f)
        {
            costAudio = 0f;
            AudioManager.Instance.PlayTurn();
        }
	}

    /// <summary>
    /// Ends a flip 0.3 seconds after Update started it: clears both TURN_OUT bits, lets Update
    /// compute AIL and ELE again and resets the flip button sprite.
    /// </summary>
    IEnumerator StartTurnOut()
    {
        yield return new WaitForSeconds(0.3f);
        protocol.FLAG &= (byte)~TURN_OUT;
        protocol.FLAG &= (byte)~TURN_OUT2;
        beingTurnOut = false;
        turnOutButton.GetComponent<Image>().sprite = closeTurnOut;
    }

    /// <summary>
    /// Holds a FLAG bit for one second, then clears it; ending a CORRECTION pulse also turns
    /// EnableGyroscope off so the gyroscope button accepts a new press.
    /// </summary>
    IEnumerator AddFlag(int flag)
    {
        protocol.FLAG |= (byte)flag;
        yield return new WaitForSeconds(1);
        protocol.FLAG &= (byte)~flag;

        if (flag == CORRECTION)
        {
            EnableGyroscope = false;
        }
    }

    /// <summary>
    /// Take-off, land and stop set their bits only in static-height mode; the base handlers run
    /// first in every mode.
    /// </summary>
    public override void TakeOff()
    {
        base.TakeOff();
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

    /// <summary>
    /// Toggles the armed state unless a flip is running. Arming starts a four-second TurnOutReset
    /// that disarms if no flip started; disarming clears both TURN_OUT bits at once.
    /// </summary>
    public override void TurnOut()
    {
        base.TurnOut();
        if (beingTurnOut)
        {
            return;
        }
        readyToTurnOut = !readyToTurnOut;
        if (readyToTurnOut)
        {
            turnOutButton.GetComponent<Image>().sprite = openTurnOut;
            StartCoroutine(TurnOutReset());
        }
        else
        {
            protocol.FLAG &= (byte)~TURN_OUT;
            protocol.FLAG &= (byte)~TURN_OUT2;
            turnOutButton.GetComponent<Image>().sprite = closeTurnOut;
        }
    }

    /// <summary>
    /// Disarms after four seconds unless a flip is running, in which case StartTurnOut restores the
    /// sprite.
    /// </summary>
    IEnumerator TurnOutReset()
    {
        yield return new WaitForSeconds(4f);
        if (!beingTurnOut)
        {
            protocol.FLAG &= (byte)~TURN_OUT;
            protocol.FLAG &= (byte)~TURN_OUT2;
            beingTurnOut = false;
            turnOutButton.GetComponent<Image>().sprite = closeTurnOut;
            readyToTurnOut = false;
        }
    }

	public override void Stop()
	{
		base.Stop();
		Debug.Log("Stop");
		if (StaticHeightMode)
		{
			StartCoroutine(AddFlag(STOP));
			// Stop in static-height mode also leaves drawing mode, which recenters the right
			// stick.
			if (drawingMode)
			{
				OnDrawingModeButtonClick(drawingButton);
			}
		}
	}

	/// <summary>
	/// Shows the toast prefab for one second without setting its text; the string overload uses
	/// Toast.ShowToast instead.
	/// </summary>
	public void ShowToast()
	{
		GameObject toast = Instantiate(toastPrefab);
		Toast toastScript = toast.GetComponent<Toast>();
		toastScript.Show(1);
	}

	public void ShowStartRecordToast()
	{
		ShowToast(I18n.Instance.s("StartRecord"));
	}

	public void ShowStopRecordToast()
	{
		ShowToast(I18n.Instance.s("StopRecord"));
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

	public void OnDeviceConnected()
	{
	}

	/// <summary>
	/// The photo is saved under the device's media path, set on the player before capturing.
	/// </summary>
	public override void OnPhotoClick(Button button)
	{
        base.OnPhotoClick(button);
		IjkPlayer player = rtPlayControl.GetComponent<IjkPlayer>();
		player.SetRecordSavePath(remoteDevice.GetMediaPath());
		rtPlayControl.takePhoto();
	}

	/// <summary>
	/// Always toggles phone-side recording through Record; when the SD card reported online it also
	/// starts or finishes recording on the card, and isSDCardRecord flips only when the device
	/// reports success. Each result toast shows the error if there is one, otherwise the message,
	/// for five seconds.
	/// </summary>
	public override void OnRecordClick(Button button)
    {
        base.OnRecordClick(button);
		IjkPlayer player = rtPlayControl.GetComponent<IjkPlayer>();
		player.SetRecordSavePath(remoteDevice.GetMediaPath());
		Record();

        if (!isSDCardOnline)
        {
            return;
        }

        // 不是录制中，
        if (!isSDCardRecord)
		{
			ShowStartRecordToast();
            // The device clock is set before each card recording starts; its reply is ignored.
            remoteDevice.SetTime(delegate (string error, string msg) {
            });
			remoteDevice.StartSDCardRecord(delegate(string error, string msg) {
				if (RealtekRemoteDevice.Succeeded(error, msg))
				{
					recodingGroup.SetActive(true);
					isSDCardRecord = true;
				}
				GameObject toast = Instantiate(toastPrefab);
				Toast toastScript = toast.GetComponent<Toast>();
				toast.GetComponentInChildren<Text>().text = string.IsNullOrEmpty(error) ? msg : error;
				toastScript.Show(5);
			});
        }
        else
        {
            ShowStopRecordToast();
			remoteDevice.FinishSDCardRecord(delegate(string error, string msg) {
                if (RealtekRemoteDevice.Succeeded(error, msg))
                {
                    recodingGroup.SetActive(false);
                    isSDCardRecord = false;
                }
				GameObject toast = Instantiate(toastPrefab);
				Toast toastScript = toast.GetComponent<Toast>();
				toast.GetComponentInChildren<Text>().text = string.IsNullOrEmpty(error) ? msg : error;
				toastScript.Show(5);
			});
        }
	}

    /// <summary>
    /// recording is set from the player's state before the toggle, so it is true exactly when this
    /// call starts a recording. Record(1) starts and Record(0) stops; stopping also ends the time
    /// counter.
    /// </summary>
    private void Record()
    {
        IjkPlayer player = rtPlayControl.GetComponent<IjkPlayer>();
        recording = !player.IsRecording();
        if (player.IsRecording())
		{
			player.Record(0);
			ShowStopRecordToast();
			recodingGroup.SetActive(false);
			recodingGroup.GetComponent<RecordGroup>().StopRecord();
			StopCoroutine(recordingCounter);
		}
		else
		{
			player.Record(1);
			ShowStartRecordToast();
			recodingGroup.SetActive(true);
			recodingGroup.GetComponent<RecordGroup>().StartRecord();
            recordingCounter = StartCoroutine(RecordingCounter());
		}
    }


	/// <summary>
	/// Same start and stop steps as Record, without the recording flag or the time counter.
	/// </summary>
	private void AndroidStartRecord()
    {
        IjkPlayer player = rtPlayControl.GetComponent<IjkPlayer>();
        player.Record(1);
        ShowStartRecordToast();
        recodingGroup.SetActive(true);
        recodingGroup.GetComponent<RecordGroup>().StartRecord();
    }

    private void AndroidStopRecord()
    {
        IjkPlayer player = rtPlayControl.GetComponent<IjkPlayer>();
        player.Record(0);
        ShowStopRecordToast();
        recodingGroup.SetActive(false);
        recodingGroup.GetComponent<RecordGroup>().StopRecord();
    }

    /// <summary>
    /// Adds 0.5 to the record group's time every half second while recording is true, so the shown
    /// time advances in half-second steps.
    /// </summary>
    private IEnumerator RecordingCounter()
    {
        while (recording)
        {
            recodingGroup.GetComponent<RecordGroup>().recordingTime += 0.5f;
            yield return new WaitForSeconds(0.5f);
        }
    }

	/// <summary>
	/// Toggles the live stream and switches the preview button sprite to match.
	/// </summary>
	public override void OnPreviewClick(Button button)
    {
        base.OnPreviewClick(button);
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
	/// Returns the first T in com's hierarchy that is not on com's own GameObject, or null;
	/// GetComponentsInChildren includes com's own object, so this skips a button's own Image and
	/// returns its child's.
	/// </summary>
	public T GetComponentInChild<T>(UnityEngine.Component com) where T: Component
	{

		foreach(T c in com.GetComponentsInChildren<T>())
		{
			if (c.gameObject != com.gameObject)
				return c;
		}
		return null;
	}

    public override void OnStaticHeightClick(Button button)
	{
		StaticHeightMode = !StaticHeightMode;
	}

    public override void OnGravityClick(Button button)
    {
        GravityMode = !GravityMode;
    }

    public override void OnRevButtonClick(Button button)
    {
        rtPlayControl.reverse = !rtPlayControl.reverse;
    }

	/// <summary>
	/// Entering VR clicks the show/hide button when its label reads On and locks it; leaving VR
	/// clicks it when the label reads Off and unlocks it. Other labels leave it untouched.
	/// </summary>
	public override void OnVRButtonClick(Button button)
	{
		Debug.Log("OnVRButtonClick");
		rtPlayControl.VRMode = !rtPlayControl.VRMode;
		if (rtPlayControl.VRMode && showHideButton.GetComponentInChildren<Text>().text.Equals("On"))
		{
			showHideButton.onClick.Invoke();
			showHideButton.interactable = false;
		}
		if (!rtPlayControl.VRMode && showHideButton.GetComponentInChildren<Text>().text.Equals("Off"))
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

    /// <summary>
    /// Starts a one-second CORRECTION pulse; presses while EnableGyroscope is true are ignored, so
    /// pulses never overlap.
    /// </summary>
    public override void OnGyroscopeButtonClick(Button button)
    {
        if(!EnableGyroscope)
        {
            EnableGyroscope = true;
            StartCoroutine(AddFlag(CORRECTION));
        }
    }

    /// <summary>
    /// Cycles 0, 1, 2, 0 with three speed values; the choice is kept in uiState.
    /// </summary>
    public override void OnSpeedButtonClick(Button button)
    {
        speedIndex = (speedIndex + 1) % speedValues.Length;
    }

    public override void OnSizeModeButtonClick(Button button)
    {
    }

    /// <summary>
    /// Entering drawing mode hides the direction joystick group unless the debug view is on and
    /// stops it blocking raycasts, so touches pass through it; leaving restores it, recenters the
    /// right stick, clears the drawn line and hides the path drone.
    /// </summary>
    public override void OnDrawingModeButtonClick(Button button)
    {
        drawingMode = !drawingMode;
        if (drawingMode)
        {
            if (!App.showDebugView)
            {
                dirJoystickGroup.GetComponent<CanvasGroup>().alpha = 0;
            }
            dirJoystickGroup.GetComponent<CanvasGroup>().blocksRaycasts = false;
            uiLineRenderer.gameObject.SetActive(true);
            littleDrone.gameObject.SetActive(true);
            button.GetComponent<Image>().sprite = openDrawingSprite;
        }
        else
        {
            if (!App.showDebugView)
            {
                dirJoystickGroup.GetComponent<CanvasGroup>().alpha = 1;
            }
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

    /// <summary>
    /// The first update after a start only records the point. Later ones point the right stick
    /// along the normalized step: from (10,10) to (13,14) the step (3,4) becomes (0.6,0.8) and,
    /// with scale 0.4, the stick reads (0.24,0.32).
    /// </summary>
    private void OnPathMoveUpdated(Vector2 point)
    {
        if (prePoint == Vector2.zero)
        {
            prePoint = point;
            return;
        }
        Vector2 diff = point - prePoint;
        diff = diff.normalized;
        rightJoystick.InputVector = diff * drawModeDirectionScale;
        prePoint = point;
    }

    /// <summary>
    /// Recenters the right stick so Update maps it back to 128 plus trim.
    /// </summary>
    private void OnPathMoveEnded()
    {
        rightJoystick.InputVector = new Vector2(0, 0);
    }

    /// <summary>
    /// Toggles recognition; starting also shows the speech text for four seconds through RunAction.
    /// </summary>
    public override void OnVoiceButtonClick(Button button)
    {
        if (pocketSphinx.isRecognizing)
        {
            pocketSphinx.Stop();
            button.GetComponent<Image>().sprite = openSpeechSprite;
        } else
        {
            pocketSphinx.StartListening();
            button.GetComponent<Image>().sprite = closeSpeechSprite;
            RunAction(delegate () {
                speechText.gameObject.SetActive(true);
            }, delegate () {
                speechText.gameObject.SetActive(false);
            }, 4);
        }
    }

    public override void OnReturnBackButtonClick(Button button)
    {
        oneKeyReturn = !oneKeyReturn;
    }

    /// <summary>
    /// Restores the static-height throttle spring when controls reappear, since the
    /// StaticHeightMode setter skips joystick changes while they are hidden.
    /// </summary>
    public override void OnControlWrapperHide(bool isHide)
    {
        base.OnControlWrapperHide(isHide);
        if (!isHide && StaticHeightMode)
        {
            leftJoystick.bounceVertical = true;
            leftJoystick.InputVector = new Vector2(0, 0);
        }
    }

	/// <summary>
	/// Shows a toast and reloads the FYDControl scene.
	/// </summary>
	public void ReConnectRealteck()
	{
	    ShowToast("重连111111111！");
	    Application.LoadLevel("FYDControl");
    }
}
