/*
 * The recording indicator: while recording it shows recordingTime, which the control screen keeps
 * up to date, as mm:ss. isCardRecord tells a recording on the camera's SD card from one on the phone.
 */
using UnityEngine;
using UnityEngine.UI;

public class RecordGroup : MonoBehaviour
{
	public Text timeText;
	public float recordingTime;
	public bool isCardRecord;

	private bool recording;

	public void StartRecord()
	{
		recording = true;
		ShowTime();
	}

	public void StopRecord()
	{
		recording = false;
	}

	void Update()
	{
		if (recording)
		{
			ShowTime();
		}
	}

	private void ShowTime()
	{
		int seconds = (int)recordingTime;
		timeText.text = string.Format("{0:00}:{1:00}", seconds / 60, seconds % 60);
	}
}
