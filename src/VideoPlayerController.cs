/*
 * Drives an IjkPlayer video screen: it loads a path, shows elapsed and total time, keeps the seek
 * slider in step with playback, toggles play, pause and reload, switches between two sizing modes,
 * and fades the on-screen controls on touch. The shared controlShow flag decides which fade runs,
 * and each fade loop stops as soon as the other one flips it. The named canvas is raised while a
 * video is loaded and lowered again in Back.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class VideoPlayerController : MonoBehaviour
{
		public enum SCALE_RESOLUTION{
			FIXED_HEIGHT,
			FIXED_WIDTH,
			ALL_SHOW
		}
	
		public RectTransform videoRect;
		public IjkPlayer ijkPlayer;
		public Text timePlayedText;
		public Text totalTimeText;
		public Slider slider;
		public Button playButton;
		public Sprite playSprite;
		public Sprite pauseSprite;
		public Text videoNameText;
		public Image topPanel;
		public Image bottomPanel;
		public Button deleteButton;
		public Button exportButton;

		public string videoPath;

		/// <summary>
		/// True while the controls are shown or fading in; both fade loops check it every frame.
		/// </summary>
		bool controlShow;

		Coroutine showProcess;
		Coroutine hideProcess;

		public Canvas canvas;
		public Sprite maxSprite;
		public Sprite minSprite;
		public Button scaleButton;
		public SCALE_RESOLUTION scaleResolution = SCALE_RESOLUTION.FIXED_HEIGHT;
		void Start ()
		{
				controlShow = true;
				// Controls start visible and begin fading one second after the screen opens.
				hideProcess = StartCoroutine (ScheduleHide (1));

				GameObject canvasObj = GameObject.Find ("VideoPlayCanvas");
				canvas = canvasObj.GetComponent<Canvas> ();
			
		}

		public void SetVideoPath (string videoPath)
		{
				this.videoPath = videoPath;
				// Shows only the text after the last '/'. A path with no '/' is shown whole, since
				// LastIndexOf returns -1.
				videoNameText.text = videoPath.Substring (videoPath.LastIndexOf ('/') + 1);
				ijkPlayer.videoPath = videoPath;
				ijkPlayer.VideoLoad ();

				GameObject playCanvasObj = GameObject.Find ("VideoPlayCanvas");
				// Raises the play canvas to sorting order 10 so it draws above other canvases;
				// Back sets it back to 0.
				playCanvasObj.GetComponent<Canvas>().sortingOrder = 10;
		}
	
		void OnDisable ()
		{
				ijkPlayer.VideoPause ();
		}
	
		// Update is called once per frame
		void Update ()
		{
				if (ijkPlayer != null) {
						if (ijkPlayer.IsPlaying ()) {
								float timePlayed = ijkPlayer.GetCurrentPosition ();
								float totalTime = ijkPlayer.GetDuration ();
								// While the user holds the slider, playback does not move it, so a
								// drag is not overwritten. The slider value is the played fraction
								// of the duration.
								if (slider.GetComponent<SliderExt> () != null && !slider.GetComponent<SliderExt> ().pointerDown) {
										slider.value = timePlayed / totalTime;
								}
						
								UpdateText (timePlayedText, FormatTime ((long)(timePlayed)));
						}
				}
		}

		void UpdateText (Text textCom, string text)
		{
				textCom.text = text;
		}

		/// <summary>
		/// Splits milliseconds into hours, minutes and seconds and zero-pads the last two. 3725000
		/// ms gives 3725 s, which is 1 hour, 2 minutes and 5 seconds, shown as "1:02:05".
		/// </summary>
		string FormatTime (long ms)
		{
				long second = ms / 1000;
				long hour = second / (60 * 60);
				long minute = (second - hour * 60 * 60) / 60;
				second = (second - hour * 60 * 60 - minute * 60);
				return hour + ":" + (minute < 10 ? "0" : "") + minute + ":" + (second < 10 ? "0" : "") + second;
		}

		public void OnVideoReady ()
		{
				ChangeSizeDelta ();

				long time = ijkPlayer.GetDuration ();
				Debug.Log ("duration " + time);
				slider.value = 0;
				UpdateText (totalTimeText, FormatTime (time));
				UpdateText (timePlayedText, FormatTime (0));
				ijkPlayer.VideoStart ();
				playButton.GetComponent<Image> ().sprite = pauseSprite;
		}

		void ChangeSizeDelta ()
		{
				int videoWidth = ijkPlayer.GetVideoWidth ();
				int videoHeight = ijkPlayer.GetVideoHeight ();

				RectTransform rectTransform = canvas.GetComponent<RectTransform>();
				float maxWidth = rectTransform.rect.width;
				float maxHeight = rectTransform.rect.height;

				// Fixed height keeps a height of 640 and scales the width by the aspect ratio,
				// capped at 1136. A 4:3 video gives 853.3 by 640; 16:9 would need 1137.8, so it is
				// clamped to 1136 by 640. All-show fills the whole canvas rect.
				if (scaleResolution == SCALE_RESOLUTION.FIXED_HEIGHT) {
					float scale = videoWidth * 1.0f / videoHeight;
					Debug.Log ("view scale " + scale);
					if (640 * scale <= 1136) {
						videoRect.sizeDelta = new Vector2 (640 * scale, 640);
					} else {
						videoRect.sizeDelta = new Vector2 (1136, 640);
					}
				} else if (scaleResolution == SCALE_RESOLUTION.ALL_SHOW) {
					videoRect.sizeDelta = new Vector2 (maxWidth, maxHeight);
				}
		}

		public void OnVideoEnd ()
		{
				Debug.Log ("OnVideoEnd");
				playButton.GetComponent<Image> ().sprite = playSprite;
		}

		public void OnSliderTouchedUp ()
		{
				float touchValue = slider.value;
				Debug.Log ("OnSliderTouchedUp " + touchValue);
				float totalTime = ijkPlayer.GetDuration ();
				// Maps the slider fraction back onto the duration; 0.25 of a 120000 duration seeks
				// to 30000.
				float currentTime = touchValue * totalTime;
				ijkPlayer.SeekToPosition ((long)(currentTime));
		}

		public void OnPlayButtonTouched ()
		{
				Debug.Log ("OnPlayButtonTouched");
				// Playing pauses, paused resumes, and any other state, such as after the end,
				// reloads the video.
				if (ijkPlayer.IsPlaying ()) {
						Debug.Log ("Pause");
						ijkPlayer.VideoPause ();
						playButton.GetComponent<Image> ().sprite = playSprite;
				} else if (ijkPlayer.state == IjkPlayer.STATE_PAUSEED) {
						Debug.Log ("Start");
						ijkPlayer.VideoStart ();
						playButton.GetComponent<Image> ().sprite = pauseSprite;
				} else {
						Debug.Log ("ReLoad");
						ijkPlayer.VideoLoad ();
						playButton.GetComponent<Image> ().sprite = pauseSprite;
				}
		
		}

		/// <summary>
		/// Toggles between fixed height and all-show and swaps the button icon; any other mode
		/// returns to fixed height. The new size is applied at once.
		/// </summary>
		public void OnScaleButtonToucher ()
		{
				if (scaleResolution == SCALE_RESOLUTION.FIXED_HEIGHT) {
						scaleResolution = SCALE_RESOLUTION.ALL_SHOW;
						scaleButton.GetComponent<Image> ().sprite = minSprite;
				} else {
						scaleResolution = SCALE_RESOLUTION.FIXED_HEIGHT;
						scaleButton.GetComponent<Image> ().sprite = maxSprite;
				}

				ChangeSizeDelta ();
				
		}
	

		/// <summary>
		/// Waits, then eases all three control groups toward transparent each frame. It stops when
		/// they reach zero or when a show sets controlShow back to true. Below 0.05 the alpha snaps
		/// to 0.
		/// </summary>
		IEnumerator ScheduleHide (int second)
		{
				yield return new WaitForSeconds (second);

				CanvasGroup topGroup = topPanel.GetComponent<CanvasGroup> ();
				CanvasGroup bottomGroup = bottomPanel.GetComponent<CanvasGroup> ();
				CanvasGroup btnGroup = playButton.GetComponent<CanvasGroup> ();

				if (!controlShow) {
						yield return null;
				}

				controlShow = false;
				while (topGroup.alpha > 0 && !controlShow) {
						if (topGroup.alpha < 0.05) {
								topGroup.alpha = 0;
								bottomGroup.alpha = 0;
								btnGroup.alpha = 0;
						}

						// Each frame closes 5 × deltaTime of the remaining gap, which is about 8
						// percent per frame at 60 frames per second.
						float alpha = Mathf.Lerp (topGroup.alpha, 0, Time.deltaTime * 5);
						topGroup.alpha = alpha;
						bottomGroup.alpha = alpha;
						btnGroup.alpha = alpha;
						yield return null;
				}
		}

		IEnumerator ScheduleShow (int second)
		{
				yield return new WaitForSeconds (second);
		
				CanvasGroup topGroup = topPanel.GetComponent<CanvasGroup> ();
				CanvasGroup bottomGroup = bottomPanel.GetComponent<CanvasGroup> ();
				CanvasGroup btnGroup = playButton.GetComponent<CanvasGroup> ();

				if (controlShow) {
						yield return null;
				}

				if (ijkPlayer.IsPlaying ()) {
						playButton.GetComponent<Image> ().sprite = pauseSprite;
				} else {
						playButton.GetComponent<Image> ().sprite = playSprite;
				}

				controlShow = true;
				while (topGroup.alpha < 1 && controlShow) {
				
						if (topGroup.alpha > 0.95) {
								topGroup.alpha = 1;
								bottomGroup.alpha = 1;
								btnGroup.alpha = 1;
						}

						float alpha = Mathf.Lerp (topGroup.alpha, 1, Time.deltaTime * 5);
						topGroup.alpha = alpha;
						bottomGroup.alpha = alpha;
						btnGroup.alpha = alpha;
						yield return null;
				}
		}
	
		/// <summary>
		/// A tap while the controls are shown fades them out now. A tap while they are hidden fades
		/// them in now and queues a fade out after five seconds.
		/// </summary>
		public void OnTouched ()
		{
				if (controlShow) {
						if (hideProcess != null) {
								StopCoroutine (hideProcess);
						}
						hideProcess = StartCoroutine (ScheduleHide (0));
				} else {
						if (showProcess != null) {
								StopCoroutine (showProcess);
						}
						showProcess = StartCoroutine (ScheduleShow (0));
						hideProcess = StartCoroutine (ScheduleHide (5));
				}
		}

		public void Back(){
		
				if (ijkPlayer.IsPlaying ()) {
						ijkPlayer.VideoStop ();
				}
				GameObject playCanvasObj = GameObject.Find ("VideoPlayCanvas");
				playCanvasObj.GetComponent<Canvas>().sortingOrder = 0;
		}

}
