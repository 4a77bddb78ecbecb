/*
 * The JieLi protocol controller of the HD control screen: JL_SYSAREN_Controller with the bottom
 * panel's On/Off switch (control frames go out only while it is on), SD card recording and
 * one-key return, and the voice image shown while listening.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class HD_SYSAREN_Controller : JL_SYSAREN_Controller
{
    public GameObject cardRecodingGroup;
    public CanvasGroup bottomWrapper;
    public Button bottomReturnButton;
    public Image voiceImg;

    private bool cardRecording;
    private bool sending;

    // The On/Off switch: On also ends a pause, Off stops the frames.
    public bool isSend
    {
        get { return sending; }
        set { sending = value; pause = !value; }
    }

    // Hiding, full screen and their return pause or resume the frames, which stay stopped while the switch is Off.
    public new bool pause
    {
        get { return base.pause; }
        set { base.pause = value || !sending; }
    }

    public void OnCardRecordClick(Button button)
    {
        AudioManager.Instance.PlayTurn();
        if (!remoteDevice.sdCardState.Equals(JLCommon.ARGS_SDCARD_ONLINE))
        {
            ShowToast(I18n.Instance.s("SDCardOffline"));
            return;
        }

        RecordGroup recordGroup = cardRecodingGroup.GetComponent<RecordGroup>();
        recordGroup.isCardRecord = true;
        if (!remoteDevice.sdCardRecordState.Equals(JLCommon.ARGS_IN_RECORDING))
        {
            remoteDevice.SDCardStartRecord(msg =>
            {
                if (msg.args[0].Equals(JLCommon.ARGS_START_RECORD_SUCCESS))
                {
                    ShowToast(I18n.Instance.s("SDCardStartRecord"));
                    cardRecording = true;
                    cardRecodingGroup.SetActive(true);
                    recordGroup.StartRecord();
                    StartCoroutine(CardRecordingCounter(recordGroup));
                }
                else
                {
                    ShowToast("错误: " + msg.args[1]);
                }
            });
        }
        else
        {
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
                cardRecording = false;
                recordGroup.recordingTime = 0;
                cardRecodingGroup.SetActive(false);
                recordGroup.StopRecord();
            });
        }
    }

    IEnumerator CardRecordingCounter(RecordGroup recordGroup)
    {
        while (cardRecording)
        {
            recordGroup.recordingTime += 0.5f;
            yield return new WaitForSeconds(0.5f);
        }
    }

    public void OnBottomReturnButtonClick(Button button)
    {
        OnReturnBackButtonClick(button);
        button.GetComponent<Image>().sprite = FYDUIState.Instance.oneKeyReturn ? openOneKeyReturnSprite : closeOneKeyReturnSprite;
    }

    public override void OnVoiceButtonClick(Button button)
    {
        base.OnVoiceButtonClick(button);
        voiceImg.gameObject.SetActive(PocketSphinx.Instance.isRecognizing);
    }
}
