/*
 * Lists the photos and videos saved on the phone, shows their counts, and, when a JieLi camera
 * reports its memory card online, pulls card files over FTP into the same local folder. Start
 * resolves the local media folder and counts its files. Each Show method records the browser mode
 * and media type, slides the list container in and hands it a list of paths. Card listings run on
 * a worker thread and return to the main thread through Looper before touching any UI. The card
 * state listener added in Start is removed in OnDisable.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using UnityEngine.UI;

public class MediaBrowserController : MonoBehaviour 
{
	public GameObject itemPrefab;
	public ListView listView;
	public GameObject imagePreviewPrefab;
	public GameObject listContainer;
	public Text imageNumberText;
	public Text videoNumberText;
	public GameObject TFCardImageWrapper;
	public GameObject TFCardVideoWrapper;
	public RectTransform contentRect;
	public GameObject toastPrefab;
	public GameObject hudPrefab;
	public GameObject hudWithActionPrefab;
	
	/// <summary>
	/// Local folder holding saved media, set by GetMediaPath. Both the file counts and the card
	/// downloads use it, so it must be set before any list is shown.
	/// </summary>
	public string mediaPath;
	public string previewPath;
	public string saveFolder = "Record";
	/// <summary>
	/// Set by each Show method: Phone for local listings, SDCard for card listings.
	/// </summary>
	public BrowserMode browserMode;
	public MediaType mediaType = MediaType.Photo;

	public enum BrowserMode{
		Phone,
		SDCard
	}

	public enum MediaType{
		None,
		Photo,
		Video
	}
	// Use this for initialization
	void Start () 
	{
		Umeng.GA.StartLevel("媒体库");
		// Must run before GetMediaPath, which names the media folder after saveFolder. For a
		// product named "Cam" the folder becomes <storage>/Cam/CamRecord.
		saveFolder = Application.productName + "Record";
		// The card entries stay visible only on an VALLATRO device whose card is online. Later card
		// state messages toggle them through JieLiOnReceive.
		if (!App.isVALLATRODevice) {
			TFCardImageWrapper.SetActive (false);
			TFCardVideoWrapper.SetActive (false);
		} else {
			if (!JLRemoteDevice.GetInstance().sdCardState.Equals(JLCommon.ARGS_SDCARD_ONLINE)){
				TFCardImageWrapper.SetActive (false);
				TFCardVideoWrapper.SetActive (false);
			}

			JLRemoteDevice.GetInstance().onReceive.AddListener (JieLiOnReceive);
		}


		if (App.hardware == HardwardType.JieLi) {
			mediaPath = JLRemoteDevice.GetInstance ().GetMediaPath ();

		} else if (App.hardware == HardwardType.Realtek) {
			mediaPath = RealtekRemoteDevice.GetInstance ().GetMediaPath ();
		} 

		mediaPath = GetMediaPath ();

		previewPath = mediaPath + "/preview";

		imageNumberText.text = "" + GetImagePaths ().Count;
		videoNumberText.text = "" + GetVideoPaths ().Count;

	}


	/// <summary>
	/// Builds &lt;storage&gt;/&lt;productName&gt;/&lt;saveFolder&gt;/preview, creating each missing
	/// level, and returns the saveFolder path. The preview folder is where card video thumbnails
	/// are written.
	/// </summary>
	public string GetMediaPath(){
		string storageDirectory = GetComponent<NativeHelper> ().GetStorageDirectory();
		string productDirectory = Path.Combine (storageDirectory, Application.productName);
		if (!Directory.Exists (productDirectory)) {
			Directory.CreateDirectory (productDirectory);
		}
		string mediaPath = Path.Combine (productDirectory, saveFolder);
		if (!Directory.Exists (mediaPath)) {
			Directory.CreateDirectory (mediaPath);
		}

		string previewPath = Path.Combine (mediaPath, "preview");
		if (!Directory.Exists (previewPath)) {
			Directory.CreateDirectory (previewPath);
		}

		return mediaPath;
	}

	void OnDisable(){
		if (App.isVALLATRODevice) {
			JLRemoteDevice.GetInstance().onReceive.RemoveListener (JieLiOnReceive);
		}
	}

	/// <summary>
	/// Only card state messages matter here; the first argument decides whether both card entries
	/// are shown or hidden.
	/// </summary>
	void JieLiOnReceive(JLMessage msg){
		if (msg.name.Equals (JLCommon.CMD_SDCARD_STATE)) {
			if (msg.args [0].Equals (JLCommon.ARGS_SDCARD_ONLINE)) {
				TFCardImageWrapper.SetActive (true);
				TFCardVideoWrapper.SetActive (true);
			} else {
				TFCardImageWrapper.SetActive (false);
				TFCardVideoWrapper.SetActive (false);
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	IEnumerator ShowListContainer(float duration){
		RectTransform rectTransform = listContainer.GetComponent<RectTransform> ();
		Vector2 offsetMin = rectTransform.offsetMin;
		Vector2 offsetMax = rectTransform.offsetMax;
		float minX = offsetMin.x;
		float maxX = offsetMax.x;
		float used = 0;
		while (offsetMin.x > 0) {
			used+= Time.deltaTime;
			offsetMin.x = Mathf.Lerp(minX, 0, 1);
			offsetMax.x = Mathf.Lerp(maxX, 0, 1);
			Debug.Log ("minx " + offsetMin.x);
			rectTransform.offsetMax = offsetMax;
			rectTransform.offsetMin = offsetMin;
			yield return null;
		}
	}

	/// <summary>
	/// Leaves edit mode before sliding the container away and empties the list view, so the
	/// container does not come back in edit mode or with old entries.
	/// </summary>
	IEnumerator HideListContainer(float duration){
		if (listContainer.GetComponent<ListContainerController> ().editedMode) {
			listContainer.GetComponent<ListContainerController> ().ToggleActionButton ();
		}

		listContainer.GetComponent<ListContainerController> ().listView.Clear ();
		RectTransform rectTransform = listContainer.GetComponent<RectTransform> ();
		Vector2 offsetMin = rectTransform.offsetMin;
		Vector2 offsetMax = rectTransform.offsetMax;
		float minX = offsetMin.x;
		float maxX = offsetMax.x;
		float used = 0;
		while (offsetMin.x < 1280) {
			used+= Time.deltaTime;
			offsetMin.x = Mathf.Lerp(minX, 1280, 1);
			offsetMax.x = Mathf.Lerp(maxX, 1280, 1);
			Debug.Log ("minx " + offsetMin.x);
			rectTransform.offsetMax = offsetMax;
			rectTransform.offsetMin = offsetMin;
			yield return null;
		}
	}

	public List<string> GetImagePaths(){
		// GetFiles is not recursive, so thumbnails in the preview subfolder are never listed. The
		// match is on the lowercased name ending, so "IMG.JPG" counts as a photo.
		string[] fileEntries = Directory.GetFiles (mediaPath);
		List<string> imagePaths = new List<string> ();
		foreach (string fileName in fileEntries) {
			if (fileName.ToLower().EndsWith ("jpg")) {
				imagePaths.Add (fileName);
				
			}
		}
		return imagePaths;
	}

	public List<string> GetVideoPaths(){
		string[] fileEntries = Directory.GetFiles (mediaPath);
		List<string> videoPaths = new List<string> ();
		foreach (string fileName in fileEntries) {
			if (fileName.ToLower().EndsWith ("avi") || fileName.ToLower().EndsWith("mp4")) {
				videoPaths.Add (fileName);
				// Every call asks the native helper to scan each video, including the recounts
				// from Start and OnDeleteFile.
				GetComponent<NativeHelper>().ScanMediaFile(fileName);
			}
		}
		return videoPaths;
	}
	
	public void ShowImageList(){
		browserMode = BrowserMode.Phone;
		mediaType = MediaType.Photo;
		StartCoroutine (ShowListContainer(0.2f));

		listContainer.GetComponent<ListContainerController> ().SetPaths (GetImagePaths());
	
	}

	public void HideImageList(){
		StartCoroutine (HideListContainer(0.2f));
	}

	public void ShowVideoList(){
		browserMode = BrowserMode.Phone;
		mediaType = MediaType.Video;
		StartCoroutine (ShowListContainer(0.2f));
		
		listContainer.GetComponent<ListContainerController> ().SetPaths(GetVideoPaths());
	}


	/// <summary>
	/// Recounts both kinds from disk after a deletion.
	/// </summary>
	public void OnDeleteFile(){
		imageNumberText.text = "" + GetImagePaths ().Count;
		videoNumberText.text = "" + GetVideoPaths ().Count;
	}

	/// <summary>
	/// Only JieLi hardware is handled; for any other hardware the mode and type are set and nothing
	/// else happens. A mediaType of None marks a card listing.
	/// </summary>
	public void ShowTFCardImageList(){
		browserMode = BrowserMode.SDCard;
		mediaType = MediaType.None;
		if (App.hardware == HardwardType.JieLi) {
			Debug.Log ("Show TF Card Image List");
			if (!JLCommon.ARGS_SDCARD_ONLINE.Equals (JLRemoteDevice.GetInstance ().sdCardState)) {
				ShowToast ("SD卡不在线");
			} else {
				GameObject HUDObj = Instantiate (hudPrefab);
				HUDObj.GetComponent<HUD> ().message = I18n.Instance.s ("FetchingSDCardFiles");
				HUDObj.GetComponent<HUD> ().Show ();
				// The FTP listing and downloads run off the main thread. HUDObj is captured so the
				// main-thread callback hides the same HUD.
				Looper.RunInNewThread (() => {
					{
						CustomFtp ftp = new CustomFtp (App.JL_FTP_ADDRESS, App.JL_FTP_USER, App.JL_FTP_PASS);
						FtpFile[] files = ftp.list ("DCIMA/");

						List<string> localFiles = new List<string> ();
						foreach (FtpFile file in files) {
							if (file.name.ToLower ().EndsWith ("jpg")) {
								string localPath = mediaPath + "/" + file.name;
								// Skips any remote name that would resolve outside mediaPath, so
								// that file is neither downloaded nor listed.
								if (!IsInsideFolder (mediaPath, localPath)) {
									continue;
								}
								// A photo already saved locally under the same name is not fetched
								// again.
								if (!File.Exists (localPath)) {
									ftp.download (file, localPath, null);
								}

								// The list receives remote card paths, not the local copies.
								localFiles.Add (file.path);
							}

						}

						Looper.RunInMainThread (() =>
						{
							HUDObj.GetComponent<HUD> ().Hide ();
							StartCoroutine (ShowListContainer (0.2f));

							listContainer.GetComponent<ListContainerController> ().SetPaths (localFiles);
							// The full listing, including non-photo entries, is passed alongside
							// the filtered paths.
							listContainer.GetComponent<ListContainerController> ().ftpFiles = files;
							listContainer.GetComponent<ListContainerController> ().exportButton.gameObject.SetActive (false);
						});
					}
				});
			}
		}
	}

	public void ShowTFCardVideoList(){
		browserMode = BrowserMode.SDCard;
		mediaType = MediaType.None;
		if (App.hardware == HardwardType.JieLi) {
			if (!JLCommon.ARGS_SDCARD_ONLINE.Equals (JLRemoteDevice.GetInstance ().sdCardState)) {
				ShowToast ("SD卡不在线");
			} else {
				
				GameObject HUDObj = Instantiate(hudPrefab);
				HUDObj.GetComponent<HUD> ().message = I18n.Instance.s ("FetchingSDCardFiles");
				HUDObj.GetComponent<HUD>().Show();
				Looper.RunInNewThread (() => {
					{
						CustomFtp ftp = new CustomFtp (App.JL_FTP_ADDRESS, App.JL_FTP_USER, App.JL_FTP_PASS);
						FtpFile[] files = ftp.list ("DCIMA/");

						List<string> localFiles = new List<string>();
						foreach (FtpFile file in files) {
							if (file.name.ToLower().EndsWith ("avi")) {
								// The thumbnail path is the video name plus ".jpg" inside
								// previewPath, so "VID1.avi" becomes preview/VID1.avi.jpg.
								string localPath = previewPath + "/" + file.name + ".jpg";
								if (IsInsideFolder (previewPath, localPath)) {
									ftp.tryToDownloadThumbnail(file, localPath);
								}
								// Unlike the photo list, a video is listed even when its thumbnail
								// path fails the folder check.
								localFiles.Add (file.path);
							}

						}

						Looper.RunInMainThread (() => {
							HUDObj.GetComponent<HUD> ().Hide ();
							StartCoroutine (ShowListContainer (0.2f));

							listContainer.GetComponent<ListContainerController> ().SetPaths (localFiles);
							listContainer.GetComponent<ListContainerController> ().ftpFiles = files;
							listContainer.GetComponent<ListContainerController> ().exportButton.gameObject.SetActive (false);
						});
					}
				});
			}
		}
	}

	/// <summary>
	/// Resolves both paths and checks that the full path starts with the folder plus one trailing
	/// separator. With folder "/a/Record", "/a/Record/x.jpg" passes. "/a/Record/../y.jpg" resolves
	/// to "/a/y.jpg" and fails. "/a/RecordX/z.jpg" fails because of the separator.
	/// </summary>
	private static bool IsInsideFolder(string folder, string path){
		string baseFull = Path.GetFullPath (folder).TrimEnd (Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
		string full = Path.GetFullPath (path);
		return full.StartsWith (baseFull, System.StringComparison.Ordinal);
	}

	public void ShowToast(string text){
		GameObject toastObj = Instantiate (toastPrefab);
		Toast toast = toastObj.GetComponent<Toast>();
		toastObj.GetComponentInChildren<Text> ().text = text;
		toast.Show (1);
	}

	public HUD ShowHUD(){
		GameObject hudObj = Instantiate (hudPrefab);
		hudObj.GetComponent<HUD> ().Show ();
		return hudObj.GetComponent <HUD>();
	}

}
