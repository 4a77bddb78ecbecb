/*
 * Drives the video screen's buttons: it toggles the live stream through rtPlayControl, cycles
 * picture quality and resolution, sends one fixed custom command through the device client and
 * appends device replies to msgText. Start must run before OnCommandButtonTouched, since it
 * obtains remoteDevice and creates its client. Button labels are written both by the touch
 * handlers and by OnRTPlayOpen, OnRTPlayClose and OnSettingChanged, which read the current state
 * back from rtPlayControl.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class VideoHandler : MonoBehaviour
{

    private static byte[] emptyBytes = new byte[0];

    private JLRemoteDevice remoteDevice;
    public Button startButton;
    public Button qualityButton;
    public Button sizeButton;
    public RawImage preview;
    public JLRTPlayControl rtPlayControl;
    public Text msgText;
    private byte[] rtStreamBytes = emptyBytes;

    // Use this for initialization
    void Start()
    {
        remoteDevice = JLRemoteDevice.GetInstance();
        remoteDevice.CreateClient();

    }
    // Update is called once per frame
    void Update()
    {

    }

    public void OnReceiveRTVideoData()
    {
    }
    public void OnStartButtonTouched()
    {
        // Only toggles the stream; the start button's label is set by OnRTPlayOpen, OnRTPlayClose
        // or OnSettingChanged, not here.
        if (rtPlayControl.IsRTStreamOpened)
        {
            rtPlayControl.StopRTPlay();
        }
        else
        {
            rtPlayControl.StartRTPlay();
        }
    }
    public void OnRTPlayOpen()
    {
        startButton.GetComponentInChildren<Text>().text = "关闭";
    }

    public void OnRTPlayClose()
    {
        startButton.GetComponentInChildren<Text>().text = "打开";
    }

    public void OnSettingChanged()
    {
        if (rtPlayControl.IsRTStreamOpened)
        {
            startButton.GetComponentInChildren<Text>().text = "关闭";
        }
        else
        {
            startButton.GetComponentInChildren<Text>().text = "打开";
        }
        // These are separate ifs, but at most one can match; a quality value matching none of them
        // leaves the label as it was.
        if (rtPlayControl.VideoQuality.Equals(JLCommon.ARGS_RT_STREAM_OPEN_SD))
        {
            qualityButton.GetComponentInChildren<Text>().text = "普清";
        }
        if (rtPlayControl.VideoQuality.Equals(JLCommon.ARGS_RT_STREAM_OPEN_FLUENCY))
        {
            qualityButton.GetComponentInChildren<Text>().text = "流畅";
        }
        if (rtPlayControl.VideoQuality.Equals(JLCommon.ARGS_RT_STREAM_OPEN_HD))
        {
            qualityButton.GetComponentInChildren<Text>().text = "高清";
        }
        if (rtPlayControl.SizeMode.Equals(JLCommon.ARGS_RT_STREAM_VGA))
        {
            sizeButton.GetComponentInChildren<Text>().text = "VGA";
        }
        else
        {
            sizeButton.GetComponentInChildren<Text>().text = "720P";
        }
    }

    /// <summary>
    /// 切换画质
    /// </summary>
    public void OnQualityButtonTouched()
    {
        // Cycles quality SD to HD, HD to fluency, and fluency back to SD; an unrecognised value is
        // left unchanged, though UpdateChanged still runs.
        if (rtPlayControl.VideoQuality.Equals(JLCommon.ARGS_RT_STREAM_OPEN_SD))
        {
            qualityButton.GetComponentInChildren<Text>().text = "高清";
            rtPlayControl.VideoQuality = JLCommon.ARGS_RT_STREAM_OPEN_HD;
            Debug.Log("设置高清");
        }
        else if (rtPlayControl.VideoQuality.Equals(JLCommon.ARGS_RT_STREAM_OPEN_FLUENCY))
        {
            qualityButton.GetComponentInChildren<Text>().text = "普清";
            rtPlayControl.VideoQuality = JLCommon.ARGS_RT_STREAM_OPEN_SD;
        }
        else if (rtPlayControl.VideoQuality.Equals(JLCommon.ARGS_RT_STREAM_OPEN_HD))
        {
            qualityButton.GetComponentInChildren<Text>().text = "流畅";
            rtPlayControl.VideoQuality = JLCommon.ARGS_RT_STREAM_OPEN_FLUENCY;
        }

        rtPlayControl.UpdateChanged();


    }

    /// <summary>
    /// 切换分辨率
    /// </summary>
    public void OnSizeButtonTouched()
    {
        // Any size other than VGA, including an unrecognised one, switches back to VGA, so two
        // touches return to the starting size.
        if (rtPlayControl.SizeMode.Equals(JLCommon.ARGS_RT_STREAM_VGA))
        {

            sizeButton.GetComponentInChildren<Text>().text = "720P";

            rtPlayControl.SizeMode = JLCommon.ARGS_RT_STREAM_720P;
        }
        else
        {

            sizeButton.GetComponentInChildren<Text>().text = "VGA";

            rtPlayControl.SizeMode = JLCommon.ARGS_RT_STREAM_VGA;
        }

        rtPlayControl.UpdateChanged();
    }


    public void OnCommandButtonTouched()
    {
        Debug.Log("OnCommandButtonTouched");
        // Each byte value is passed as its decimal text, so 0x80 becomes "128"; the eight values
        // are sent in the order written.
        String[] args = { 0x66.ToString(), 0x80.ToString(), 0x80.ToString(), 0xFF.ToString(), 0x80.ToString(), 0x01.ToString(), 0x00.ToString(), 0x99.ToString() };
        remoteDevice.SendCommand(JLCommon.CMD_ID_CUSTOM, JLCommon.CMD_CUSTOM_FLY, args);
    }



    /// <summary>
    /// 接收AP回复的指令
    /// 如果是遥控控制指令，建议不要打印，会输出太多内容
    /// </summary>
    public void OnReceive(JLMessage msg)
    {
        // Keeps every earlier reply and adds the new one on its own line.
        msgText.text = msgText.text + "\n" + msg.ToString();
    }

}
