/*
 * Drives live RTSP preview through an IjkPlayer and mirrors its frames onto on-screen RawImages.
 * Start schedules SetCanPlay, which points the player at the device's RTSP URL and loads it.
 * Update then starts playback once the player reports READY. While the player is PLAYING, Update
 * copies the texture to the main image or the two VR images and restarts the stream when video
 * packets pile up. Stream end raises a disconnect toast, and takePhoto saves a JPEG screenshot
 * into the device's media folder.
 */
using System.Collections;
using UnityEngine;
using System;
using System.IO;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;

public class RealtekRTPlayControl : MonoBehaviour
{
    [System.Serializable]
    public class OnCachedLargeEvent : UnityEvent { }

    public OnCachedLargeEvent cachedLargeEvent;         // 有数据但是数据较大需要清理数据


    public IjkPlayer ijkPlayer;
    public RealtekRemoteDevice remoteDevice;

    public UnityEngine.UI.Text fpsText;
    public UnityEngine.UI.Text delayText;

    public GameObject toastPrefab;

    public Text statisticFps;
    public Text statisticVcache;
    public Text statisticAcache;
    public GameObject statisticObj;

    /// <summary>
    /// Set only by SetCanPlay; Update will not start a READY player until this is true.
    /// </summary>
    public bool canPlay = false;
    public bool reverse = false;    // 旋转180度


    /// <summary>
    /// Backing field; assigning it directly skips the image activation done by the VRMode setter.
    /// </summary>
    public bool vrMode = false;
    public bool VRMode
    {
        get
        {
            return vrMode;
        }
        set
        {
            vrMode = value;
            if (vrMode)
            {
                leftImage.gameObject.SetActive(true); // bool value
                rightImage.gameObject.SetActive(true);
                mainImage.gameObject.SetActive(false); // bool value
            }
            else
            {

                leftImage.gameObject.SetActive(false); // bool value
                rightImage.gameObject.SetActive(false);
                mainImage.gameObject.SetActive(true); // bool value

            }
        }
    }

    public bool IsRTStreamOpened
    {
        get
        {
            return ijkPlayer.IsPlaying();
        }

    }

    public RawImage leftImage;
    public RawImage rightImage;
    public RawImage mainImage;

    void Awake()
    {
        // Needs the device object's Awake to have registered its singleton already; otherwise
        // remoteDevice stays null and SetCanPlay fails when it reads rtspAddress.
        remoteDevice = RealtekRemoteDevice.GetInstance();
    }




    private void RefreshHUD()
    {
        // All five HUD texts end up hidden whatever the player state.
        fpsText.gameObject.SetActive(false);
        statisticAcache.gameObject.SetActive(false);
        statisticVcache.gameObject.SetActive(false);
        statisticFps.gameObject.SetActive(false);
        delayText.gameObject.SetActive(false);
        if (ijkPlayer.state == IjkPlayer.STATE_PLAYING)
        {
            fpsText.gameObject.SetActive(false);
            statisticAcache.gameObject.SetActive(false);
            statisticVcache.gameObject.SetActive(false);
            statisticFps.gameObject.SetActive(false);
            delayText.gameObject.SetActive(false);
        }
    }

    void SetCanPlay()
    {
        canPlay = true;
        if (ijkPlayer.state != IjkPlayer.STATE_PLAYING)
        {
            // Loading only when not playing keeps a late Invoke from reloading a live stream;
            // Update starts playback once the player reaches READY.
            ijkPlayer.minFrames = 200;
            Debug.Log("加载RTSP 最大延迟 " + ijkPlayer.minFrames);
            ijkPlayer.videoPath = remoteDevice.rtspAddress;
            ijkPlayer.VideoLoad();
        }
    }

    void Start()
    {
        RefreshHUD();
        // Deferred by 0.1 s; the backlog restart and ResetIJKOption reuse the same SetCanPlay
        // path.
        Invoke("SetCanPlay", 0.1f);
    }


    public int showDisaply = 0;
    void Update()
    {
        // Warm-up gate: nothing runs for the first 79 frames. From the 80th frame on, the counter
        // is pinned at 82 each frame, so it keeps passing the check and never grows.
        showDisaply++;
        if (showDisaply < 80)
            return;
        showDisaply = 82;

        if (ijkPlayer.state == IjkPlayer.STATE_READY && canPlay)
        {
            Debug.Log("播放RTSP");
            ijkPlayer.SetMute(1); ;
            ijkPlayer.VideoStart();

            // This object's own RawImage is the texture source read in the PLAYING branch; its
            // rotation is reset to zero here.
            RawImage rawImage = gameObject.GetComponent<RawImage>();
            if (rawImage)
            {
                rawImage.gameObject.transform.rotation = Quaternion.Euler(0, 0, 0);
            }
        }


        if (ijkPlayer.state == IjkPlayer.STATE_PLAYING)
        {

            fpsText.text = ijkPlayer.fps + " fps";

            long vcachedPackets = ijkPlayer.ijkmp_get_property_int64(IjkPlayer.FFP_PROP_INT64_VIDEO_CACHED_PACKETS);
            long acachedPackets = ijkPlayer.ijkmp_get_property_int64(IjkPlayer.FFP_PROP_INT64_AUDIO_CACHED_PACKETS);
            // Only the video count can trigger a restart. Example: 12 cached video packets stops
            // the player and reloads after 0.1 s to drop the backlog; 5 video packets, or audio
            // packets alone, leave it running.
            if (acachedPackets >= 1 || vcachedPackets >= 1)
            {
                if (vcachedPackets >= 10)
                {
                    ijkPlayer.VideoStop();
                    Invoke("SetCanPlay", 0.1f);
                }
            }

            RawImage rimage = gameObject.GetComponent<RawImage>();
            Texture texture = rimage.texture;


            // Stays 0, so only the z rotation changes: 180 when reverse is set, 0 otherwise.
            int angle = 0;
            if (vrMode)
            {
                // Both eyes receive the same texture, giving two identical side-by-side views.
                leftImage.texture = texture;
                leftImage.color = Color.white;
                if (reverse)
                {
                    leftImage.gameObject.transform.rotation = Quaternion.Euler(angle, 0, 180);
                }
                else
                {
                    leftImage.gameObject.transform.rotation = Quaternion.Euler(angle, 0, 0);
                }

                rightImage.texture = texture;
                rightImage.color = Color.white;
                if (reverse)
                {
                    rightImage.gameObject.transform.rotation = Quaternion.Euler(angle, 0, 180);
                }
                else
                {
                    rightImage.gameObject.transform.rotation = Quaternion.Euler(angle, 0, 0);
                }
            }
            else
            {
                mainImage.texture = texture;
                mainImage.color = Color.white;

                if (reverse)
                {
                    mainImage.gameObject.transform.rotation = Quaternion.Euler(angle, 0, 180);
                }
                else
                {
                    mainImage.gameObject.transform.rotation = Quaternion.Euler(angle, 0, 0);
                }
            }

        }
    }






    /// <summary>
    /// Paired with OnEnable so Complete is registered once while the component is enabled.
    /// </summary>
    private void OnDisable()
    {
        ijkPlayer.onEnd.RemoveListener(Complete);
    }

    private void OnEnable()
    {
        Debug.Log("RealtekRTPlayControl OnEnable");
        ijkPlayer.onEnd.AddListener(Complete);
    }

    public void StopRTPlay()
    {
        ijkPlayer.VideoPause();
    }

    /// <summary>
    /// Acts as a toggle: pauses a playing stream, otherwise starts it.
    /// </summary>
    public void StartRTPlay()
    {
        if (ijkPlayer.IsPlaying())
        {
            ijkPlayer.VideoPause();
        }
        else
        {
            ijkPlayer.VideoStart();
        }
    }

    public void Complete()
    {
        // End events are ignored unless the detected hardware is HardwardType.Realtek.
        if (App.hardware != HardwardType.Realtek)
        {
            return;
        }

        Debug.Log("Complete");
        GameObject toastParent = GameObject.Instantiate(toastPrefab);

        Text text = toastParent.GetComponentInChildren<Text>();
        text.text = "RTSP断开，请靠近飞行器";

        //Start a toast with a duration of 5 seconds
        Toast toast = toastParent.GetComponent<Toast>();
        toast.Show(5);

    }


    /// <summary>
    /// Same stop-and-reload as the backlog restart, but the caller picks the delay.
    /// </summary>
    public void ResetIJKOption(float dealyTime)
    {
        ijkPlayer.VideoStop();
        Invoke("SetCanPlay", dealyTime);

    }

    public void takePhoto()
    {
        StartCoroutine(SaveScreenshot());
    }


    IEnumerator SaveScreenshot()
    {
        // Waiting for end of frame lets ReadPixels copy the fully rendered screen, UI included.
        yield return new WaitForEndOfFrame();
        int width = Screen.width;
        int height = Screen.height;

        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        // Read screen contents into the texture
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();
        byte[] bytes = tex.EncodeToJPG();
        Destroy(tex);

        DateTime dateTime = DateTime.Now;//2014-11-12 9:20:50.123 
        // Hyphens replace colons in the time. Two shots within the same second get the same name,
        // and WriteAllBytes overwrites the earlier file.
        string fileName = dateTime.ToString("yyyy-MM-dd HH-mm-ss") + ".jpg";
        string path = remoteDevice.GetMediaPath() + "/" + fileName;
        File.WriteAllBytes(path, bytes);

    }


}
