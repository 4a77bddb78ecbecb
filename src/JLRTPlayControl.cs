/*
 * The JieLi camera's live view: opens the real-time stream through JLRemoteDevice with the size and
 * quality kept in PlayerPrefs, learns from the camera's answer whether it supports 720P, and shows
 * the frames in the main image or the two VR images, turned 180 degrees when reverse.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class JLRTPlayControl : MonoBehaviour
{
    [System.Serializable]
    public class OnRTStreamOpenedEvent : UnityEvent { }

    /// <summary>
    /// Raised from OnReceive once the camera answers the stream-open command, after the texture
    /// exists and IsRTStreamOpened is true.
    /// </summary>
    public OnRTStreamOpenedEvent onRTStreamOpened = new OnRTStreamOpenedEvent();

    [System.Serializable]
    public class OnRTStreamClosedEvent : UnityEvent { }

    /// <summary>
    /// Raised from StopRTPlay, after the flag is cleared and the device is told to stop.
    /// </summary>
    public OnRTStreamClosedEvent onRTStreamClosed = new OnRTStreamClosedEvent();

    public JLRemoteDevice remoteDevice;

    public UnityEngine.UI.Text fpsText;

    public bool reverse = false;    // 旋转180度

    public bool vrMode = false;
    /// <summary>
    /// Use the property rather than the field to switch modes, because only the setter swaps which
    /// images are visible. Update reads the field to choose which images get the texture.
    /// </summary>
    public bool VRMode
    {
        get
        {
            return vrMode;
        }
        set
        {
            vrMode = value;
            leftImage.gameObject.SetActive(vrMode);
            rightImage.gameObject.SetActive(vrMode);
            mainImage.gameObject.SetActive(!vrMode);
        }
    }

    private bool isRTStreamOpened = false;
    public bool IsRTStreamOpened
    {
        get
        {
            return isRTStreamOpened;
        }
    }

    public bool IsSupportHD
    {
        get
        {
            // Written by OnReceive from the camera's answer and kept in PlayerPrefs across
            // launches. It reads false until a first answer has been stored.
            return PlayerPrefs.GetInt("JL_SupportHD", 0) == 1;
        }
    }

    /// <summary>
    /// Falls back to VGA when nothing is stored. Setting it does not reopen the stream;
    /// UpdateChanged or the next StartRTPlay applies it.
    /// </summary>
    public string SizeMode
    {
        get
        {
            string sizeMode = PlayerPrefs.GetString("JL_SizeMode");
            return string.IsNullOrEmpty(sizeMode) ? JLCommon.ARGS_RT_STREAM_VGA : sizeMode;
        }
        set
        {
            PlayerPrefs.SetString("JL_SizeMode", value);
        }
    }

    public string VideoQuality
    {
        get
        {
            string videoQuality = PlayerPrefs.GetString("JL_VideoQuality");
            return string.IsNullOrEmpty(videoQuality) ? JLCommon.ARGS_RT_STREAM_OPEN_HD : videoQuality;
        }
        set
        {
            PlayerPrefs.SetString("JL_VideoQuality", value);
        }
    }

    public RawImage leftImage;
    public RawImage rightImage;
    public RawImage mainImage;

    private Texture2D texture;
    private int frames;
    private float times;

    /// <summary>
    /// Fetched in Awake because OnEnable, which Unity runs after Awake and before Start, already
    /// adds a listener on it.
    /// </summary>
    void Awake()
    {
        remoteDevice = JLRemoteDevice.GetInstance();
    }

    void Start()
    {
        // The listener covers a connection made later, and the direct call covers a device that
        // was already connected when this component started.
        remoteDevice.onConnect.AddListener(StartRTPlay);
        if (remoteDevice.isConnected)
        {
            StartRTPlay();
        }
    }

    private void OnEnable()
    {
        remoteDevice.onReceive.AddListener(OnReceive);
    }

    private void OnDisable()
    {
        remoteDevice.onConnect.RemoveListener(StartRTPlay);
        remoteDevice.onReceive.RemoveListener(OnReceive);
    }

    private void OnReceive(JLMessage msg)
    {
        if (!msg.name.Equals(JLCommon.CMD_RT_STREAM_OPEN))
        {
            return;
        }
        // args[1] is the size the camera chose and args[2] is "1" when it supports 720P. The
        // texture wraps the device's native video texture: 1280×720 for 720P, 640×480 otherwise.
        PlayerPrefs.SetInt("JL_SupportHD", msg.args[2].Equals("1") ? 1 : 0);
        bool hd = msg.args[1].Equals(JLCommon.ARGS_RT_STREAM_720P);
        texture = Texture2D.CreateExternalTexture(hd ? 1280 : 640, hd ? 720 : 480, TextureFormat.RGB24, false, false, (IntPtr)remoteDevice.GetRTVideoTexture());
        isRTStreamOpened = true;
        onRTStreamOpened.Invoke();
    }

    void Update()
    {
        if (!isRTStreamOpened)
        {
            return;
        }

        // Counts frame updates over at least one second. For example, 25 updates in 1.02 s shows
        // "25 fps"; the time counter restarts at zero, so the extra 0.02 s is dropped.
        times += Time.deltaTime;
        if (times >= 1f)
        {
            fpsText.text = frames + " fps";
            frames = 0;
            times = 0;
        }

        if (remoteDevice.HasFrameUpdated())
        {
            frames++;
            RawImage[] images = vrMode ? new RawImage[] { leftImage, rightImage } : new RawImage[] { mainImage };
            foreach (RawImage image in images)
            {
                image.texture = texture;
                image.color = Color.white;
                // The rotation is set absolutely on each new frame, so a change to reverse shows
                // on the next frame.
                image.gameObject.transform.rotation = Quaternion.Euler(0, 0, reverse ? 180 : 0);
            }
        }
    }

    public void StopRTPlay()
    {
        isRTStreamOpened = false;
        remoteDevice.SetRTPlayOn(false);
        onRTStreamClosed.Invoke();
    }

    public void StartRTPlay()
    {
        remoteDevice.SetRTPlayOn(true);
        // The reply comes back through OnReceive, which only then marks the stream open.
        remoteDevice.SendCommand(JLCommon.CTP_ID_DEFAULT, JLCommon.CMD_RT_STREAM_OPEN, VideoQuality, SizeMode);
    }

    /// <summary>
    /// Reopens the stream with the new quality and size.
    /// </summary>
    public void UpdateChanged()
    {
        if (isRTStreamOpened)
        {
            StopRTPlay();
            StartRTPlay();
        }
    }
}
