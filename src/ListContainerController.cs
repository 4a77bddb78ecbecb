/*
 * Shows a list of photo or video files from either phone storage or an SD card reached over FTP.
 * SetPaths rebuilds the ListView rows from a path list, and textureForIndex supplies a row's
 * thumbnail whenever ListView asks for one. Tapping a row plays a video, opens an image preview,
 * or offers to download an SD-card video that has no copy under mediaPath; in edit mode a tap only
 * toggles the row's selection. Single, batch and download confirmations share one native dialog,
 * so dialogTag and deletePath, downloadPath or selections must be set before ShowDialog, because
 * OnDialogButtonClick reads them back. FTP work runs on Looper.RunInNewThread and posts UI changes
 * through Looper.RunInMainThread.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;
using UnityEngine.Events;
using System;

public class ListContainerController : MonoBehaviour {

    public IjkPlayer ijkPlayer;

	public GameObject itemPrefab;

	public ListView listView;

	public GameObject imagePreviewPrefab;

	public VideoPlayerController videoPlayerController;

	//当前目录下的文件
	List<string> paths;


    //图片和视频的浏览器控制
    public MediaBrowserController mediaBrowserController;

    public FtpFile[] ftpFiles;

	//点击编辑按钮
	public Button actionButton;
	//删除按钮
	public Button deleteButton;
    //导出按钮
    public Button exportButton;

	string deletePath;

    string downloadPath;

	/// <summary>
	/// Records which confirmation the shared dialog is showing. OnDialogButtonClick compares it
	/// with the three constants below.
	/// </summary>
	private int dialogTag;

	/// <summary>
	/// Row indexes that were selected when DeleteSelection or ExportSelection ran. They index into
	/// paths, which stays aligned with listView.itemList because SetPaths rebuilds every row.
	/// </summary>
	public List<int> selections;

	public bool editedMode ;

    Coroutine exportCoroutine;

    /// <summary>
    /// Seconds counted by ExportProgress. The finish listener jumps it to totalDuration.
    /// </summary>
    long curDuration;

    /// <summary>
    /// Starts at 1 for each export, and OnVideoReady adds each loaded video's duration to it.
    /// </summary>
    long totalDuration;

    private static int DELETE_DIALOG = 1;
	private static int DOWNLOAD_DIALOG = 2;

	private static int DELETE_SELECTION = 3;

	// Use this for initialization
	void Start () {
		// NativeHelper sends every dialog button press here, whichever dialog produced it.
		GetComponent<NativeHelper> ().onClickIndex.AddListener (OnDialogButtonClick);
        if (mediaBrowserController.mediaType == MediaBrowserController.MediaType.Photo) {
			exportButton.gameObject.SetActive (false);
		} else {
			exportButton.gameObject.SetActive (true);
		}
		// ListView calls this for a visible row whose texture is still null.
		listView.textureForIndex = textureForIndex;

        exportButton.gameObject.SetActive(false);


        if (mediaBrowserController.browserMode == MediaBrowserController.BrowserMode.SDCard)
        {
            exportButton.gameObject.SetActive(false);
        }
	}

	void test(){
		for (int i = 0; i < 10; i++) {
			GameObject item = Instantiate (itemPrefab);

			listView.AddItem (item);
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Keeps the caller's list itself, not a copy, and recreates every row in order, so row i
	/// always shows paths[i]. DeleteFile removes an entry from this same list and then calls back
	/// in here.
	/// </summary>
	public void SetPaths(List<string> paths){
		this.paths = paths;
		listView.Clear ();
		for (int i = 0; i < paths.Count; i++) {
			AddItem (paths [i]);
		}
	}

  
    /// <summary>
    /// Returns the text after the last '/', e.g. "/sd/DCIM/v.mp4" gives "v.mp4". If the only slash
    /// is at index 0, the check index &gt; 0 returns the path unchanged.
    /// </summary>
    string getFileName(string path){
		int index = path.LastIndexOf ("/");
		if (index > 0) {
			return path.Substring (index + 1, path.Length - index - 1);
		}
		return path;
	}

	/// <summary>
	/// Returns the text before the last '/', e.g. "/sd/DCIM/v.mp4" gives "/sd/DCIM". A path with no
	/// slash past index 0 comes back whole.
	/// </summary>
	string getFileFolder(string path){
		int index = path.LastIndexOf ("/");
		if (index > 0) {
			return path.Substring (0, index);
		}
		return path;
	}

	/// <summary>
	/// Matches on the lowercase suffix with no dot. Phone images load from their own path, while
	/// SD-card images load from mediaPath plus the file name. Other suffixes leave convertedPath
	/// empty.
	/// </summary>
	public void textureForIndex(int index, RawImage rawImage) {
		string path = paths [index];
		string convertedPath = string.Empty;
		if (path.ToLower ().EndsWith ("jpg") || path.ToLower ().EndsWith ("png")) {
			if (mediaBrowserController.browserMode == MediaBrowserController.BrowserMode.Phone) {
				convertedPath = path;
			} else {
				//sdcard
				string fileName = getFileName (path);
				convertedPath = mediaBrowserController.mediaPath + "/" + fileName;
			}
		} else if (path.ToLower ().EndsWith ("avi") || path.ToLower ().EndsWith ("mp4")) {
            // Video thumbnails are separate jpg files. On the phone, "/x/DCIM/v.mp4" maps to
            // "/x/DCIM/preview/v.mp4.jpg"; for the SD card it maps to previewPath + "/v.mp4.jpg".
            string videoFilename = getFileName(path);
            string folder = getFileFolder(path);
            if (mediaBrowserController.browserMode == MediaBrowserController.BrowserMode.Phone) {
				folder = folder + "/preview/" + videoFilename + ".jpg";
			} else {
				folder = mediaBrowserController.previewPath + "/" + videoFilename + ".jpg";
				string localPath = mediaBrowserController.mediaPath + "/" + videoFilename;
				// AddItem starts every row's topGroup at alpha 0. Here it becomes opaque while the
				// video has no local copy under mediaPath.
				if (!File.Exists (localPath)) {
                    GameObject item = listView.itemList[index];
                    item.GetComponent<ListItem>().topGroup.alpha = 1;
                }
			}
			convertedPath = folder;
		}
        StartCoroutine(SetPreview(rawImage, convertedPath));
    }


	/// <summary>
	/// Builds one row and wires its button. The click handler captures name and item, so each row
	/// acts on its own path.
	/// </summary>
	public void AddItem(string name){
		GameObject item = Instantiate (itemPrefab);
		// If name has no '/', LastIndexOf returns -1 and the substring starts at 0, so the whole
		// name is shown.
		item.GetComponent<ListItem> ().nameText.text = name.Substring (name.LastIndexOf ('/') + 1);
		item.GetComponent<ListItem> ().topGroup.alpha = 0;
		item.GetComponent<ListItem> ().checkbox.color = new Color(255,255,255,0);

		// The localized strings are read on every click so that the dialog texts are ready for
		// every branch below.
		item.GetComponentInChildren<Button> ().onClick.AddListener (delegate {
			string message = I18n.Instance.s("DeleteMsg");
			string cancelBtnText = I18n.Instance.s("Cancel");
			string deleteBtnText = I18n.Instance.s("Delete");
			string sdCardDlMsg = I18n.Instance.s("SDCardDownloadMsg");
			string downloadBtnText = I18n.Instance.s("Download");

			// In edit mode, a tap only flips the row's selection; DeleteSelection and
			// ExportSelection later read isSelected.
			if (editedMode) {
				item.GetComponent<ListItem> ().toggle ();
				return;
			}


			if (name.ToLower ().EndsWith ("avi") || name.ToLower().EndsWith("mp4")) {
				Debug.Log ("播放视频 " + name);

                // Phone videos play from their own path. The player's delete button is rebound so
                // that it stores this row's name in deletePath and opens the shared dialog as
                // DELETE_DIALOG.
                if (mediaBrowserController.browserMode == MediaBrowserController.BrowserMode.Phone) {
					//camera
					videoPlayerController.SetVideoPath (name);
                    //覆盖删除方法，删除后刷新列表
                    videoPlayerController.deleteButton.onClick.RemoveAllListeners();
                    videoPlayerController.deleteButton.onClick.AddListener(delegate {
						dialogTag = DELETE_DIALOG;
						deletePath = name;
						this.GetComponent<NativeHelper> ().ShowDialog ("", message, cancelBtnText, deleteBtnText);
					});
				} else {
					//sdcard
					//check if file exist first;
					string fileName = getFileName (name);

					string localPath = mediaBrowserController.mediaPath + "/" + fileName;
					// Only a local copy can be played. Without one, the FTP path is stored for the
					// download branch of OnDialogButtonClick.
					if (!File.Exists (localPath)) {
						//ask to download;
						dialogTag = DOWNLOAD_DIALOG;
						downloadPath = name;
						this.GetComponent<NativeHelper> ().ShowDialog ("", sdCardDlMsg, cancelBtnText, downloadBtnText);
						return;
					} else {
						videoPlayerController.SetVideoPath (localPath);
                        videoPlayerController.deleteButton.onClick.RemoveAllListeners();
                        videoPlayerController.deleteButton.onClick.AddListener(delegate {
							dialogTag = DELETE_DIALOG;
							deletePath = name;
							this.GetComponent<NativeHelper> ().ShowDialog ("", message, cancelBtnText, deleteBtnText);
						});
					}
				}
			} else if (name.ToLower ().EndsWith ("jpg") || name.ToLower().EndsWith("png")) {

				string fileName = getFileName (name);
				deletePath = name;
				// Both browser modes open the image from mediaPath plus the file name.
				StartCoroutine (ShowImage (mediaBrowserController.mediaPath + "/" + fileName));


			} else {
				Debug.Log ("没有匹配 " + name.ToLower ());
			}
		});

		listView.AddItem (item);
	}

    /// <summary>
    /// Loads a local file into an existing texture; errors are only logged. Dispose runs on both
    /// branches.
    /// </summary>
    public IEnumerator SetPreview(Texture2D texture, string filePath)
    {
        WWW www = new WWW("file://" + filePath);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            www.LoadImageIntoTexture(texture);
        }
        else
        {
            Debug.LogError("ShowImage error: " + www.error);
        }
        www.Dispose();
        www = null;
    }

    /// <summary>
    /// Replaces the 1×1 placeholder that ListView put on the row with the loaded image.
    /// </summary>
    public IEnumerator SetPreview(RawImage rawImage, string filePath) {

		WWW www = new WWW("file://" + filePath);
		yield return www;
		if (string.IsNullOrEmpty (www.error)) {
            Texture2D texture = new Texture2D(1, 1);
            rawImage.texture = www.textureNonReadable;
        } else {
			Debug.LogError ("ShowImage error: " + www.error);
		}
		www.Dispose();
		www = null;
	
	}


	/// <summary>
	/// Creates the preview object only after the file loads. On error, nothing is shown and the URL
	/// is logged.
	/// </summary>
	public IEnumerator ShowImage(string filePath){
		Debug.Log ("ShowImage");
		WWW www = new WWW("file://"+ filePath);
        yield return www;
        if (string.IsNullOrEmpty (www.error)) {
            Texture2D texture = new Texture2D(1, 1);
            Debug.Log ("texture width: " + texture.width + " height: " + texture.height);
            GameObject imagePreview = GameObject.Instantiate(imagePreviewPrefab);
			ImagePreview preview = imagePreview.GetComponent<ImagePreview> ();
			preview.texture = texture;
            // The SD-card preview offers no delete button.
            if (mediaBrowserController.browserMode == MediaBrowserController.BrowserMode.SDCard)
            {
                preview.delButton.gameObject.SetActive(false);
            }
			// Deleting from the preview removes the file, closes the preview and tells the parent
			// browser to refresh.
			preview.onDelete.AddListener (delegate {
				DeleteFile(filePath);
				//关闭当前预览窗口
                preview.Hide();
				//刷新上级页面
                mediaBrowserController.OnDeleteFile();
			});
            preview.onExport.AddListener (delegate {
                this.GetComponent<NativeHelper>().ExportImage(filePath);
            });
            // LoadImageIntoTexture resizes the 1×1 texture to the image, so the size logged above
            // is from before the load.
            www.LoadImageIntoTexture(texture);
            preview.Show();
        } else {
            Debug.LogError ("ShowImage error: " + www.error + " url: " + www.url);
        }
        www.Dispose();
		www = null;
    }

    
    /// <summary>
    /// 删除文件
    /// </summary>
    /// <param name="filePath"></param>
    public void DeleteFile(string filePath)
    {
        // Both branches first drop the path from paths, so the refreshed list no longer shows it.
        // A phone file is then deleted from disk at once.
        if (mediaBrowserController.browserMode == MediaBrowserController.BrowserMode.Phone)
        {
            //从cache删除
            foreach (string path in paths)
            {
                if (path.Equals(filePath))
                {
                    paths.Remove(path);
                    // The break is required, because removing from a list inside foreach makes the
                    // next iteration throw.
                    break;
                }
            }

            // A missing file is only logged, and the list is rebuilt anyway.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
                Debug.Log("删除文件: " + filePath);
            }
            else
            {
                Debug.Log("路径不存在 " + filePath);
            }

            //刷新界面
            SetPaths(paths);

        }
        else
        {
            //ftp 删除
            Debug.Log("删除sd卡里面的文件 " + filePath);
            //从cache删除
            foreach (string path in paths)
            {
                if (path.Equals(filePath))
                {
                    paths.Remove(path);
                    break;
                }
            }

            GameObject hudObj = GameObject.Instantiate(mediaBrowserController.hudPrefab);
            HUD hud = hudObj.GetComponent<HUD>();
            hud.message = I18n.Instance.s("Waiting");
            hud.Show();
            // The FTP delete runs off the main thread while the HUD shows. Its result decides the
            // HUD text and icon back on the main thread.
            Looper.RunInNewThread(delegate {
                CustomFtp ftp = new CustomFtp(App.JL_FTP_ADDRESS, App.JL_FTP_USER, App.JL_FTP_PASS);
                bool suc = ftp.delete(filePath);
                Looper.RunInMainThread(delegate {
                    hud.message = I18n.Instance.s(suc ? "Deleted" : "Error");
                    hud.type = suc ? HUD.Type.Success : HUD.Type.Error;
                    hud.Hide(2);

                    // The list is rebuilt on success and on failure; the entry was already removed
                    // from paths above.
                    SetPaths(paths);
                });
            });
        }
    }

	/// <summary>
	/// Only index 1 acts. ShowDialog always gets the cancel text first and the action text second,
	/// and any other index does nothing.
	/// </summary>
	public void OnDialogButtonClick(int index){
		if (dialogTag == DELETE_DIALOG && index == 1) {
            DeleteFile(deletePath);
            // The single-file delete also leaves the video player, which is where that dialog was
            // opened.
            videoPlayerController.Back();
            //刷新上级菜单
            mediaBrowserController.OnDeleteFile();
        }
		if (dialogTag == DELETE_SELECTION && index == 1) {
            // All paths are read before any delete. Each DeleteFile shrinks paths and rebuilds the
            // rows, so indexes read later would point at other files.
            List<string> deletePaths = new List<string>();
            for (int i = 0; i < selections.Count; i++)
            {
                deletePaths.Add(paths[selections[i]]);
            }
           
            for (int i = 0; i < deletePaths.Count; i++)
            {
                Debug.Log("Delete " + deletePaths[i]);
                DeleteFile(deletePaths[i]);
            }
            mediaBrowserController.OnDeleteFile();

            // Leaves edit mode; SetPaths has already replaced the rows with new, unselected ones.
            ToggleActionButton ();
		}


		if (dialogTag == DOWNLOAD_DIALOG && index == 1) {
			// There is no break, so every entry whose path equals downloadPath starts its own
			// download to mediaPath plus that entry's name.
			foreach (FtpFile file in ftpFiles) {
				if (file.path.Equals (downloadPath)) {
					//Download file;
					string videoPath = mediaBrowserController.mediaPath + "/" + file.name;
					Debug.Log ("videoPath: " + videoPath + " sdcard path: " + file.name);
					GameObject hudObj = GameObject.Instantiate(mediaBrowserController.hudWithActionPrefab);
					Button cancelButton = hudObj.GetComponentInChildren<Button> ();
					HUD hud = hudObj.GetComponent<HUD>();
					hud.message = "";
					hud.Show ();
					FtpFile downloadFile = file;
					CustomFtp ftp = new CustomFtp(App.JL_FTP_ADDRESS, App.JL_FTP_USER, App.JL_FTP_PASS);

					// Setting cancelDownload stops the transfer. The failure branch reads this
					// flag to show "Canceled" instead of "Error".
					cancelButton.onClick.AddListener (delegate {
						ftp.cancelDownload = true;
					});

					// The download blocks its worker thread. Progress and the result are posted to
					// the main thread, since the HUD can't be touched from the worker.
					Looper.RunInNewThread (delegate {
						bool suc = ftp.download (
							           downloadFile, 
							           videoPath, 
							           delegate(long downloaded, long total) {
								// For example, 512 of 2048 bytes gives 0.25 × 100 = 25%.
								int percent = (int)(downloaded * 1.0f / total * 100);
								Looper.RunInMainThread (delegate {
									hud.message = I18n.Instance.s ("Download") + ":" + percent + "%";
								});
							});

						if (suc) {

							Looper.RunInMainThread (delegate {
								cancelButton.gameObject.SetActive (false);
								hud.message = I18n.Instance.s ("DownloadFinished");
								hud.type = HUD.Type.Success;
								hud.Hide (2);

								// Rebuilding the rows makes textureForIndex check the file again,
								// so the row now loads its thumbnail with the overlay left at
								// alpha 0.
								SetPaths(paths);
							});
						} else {
							Looper.RunInMainThread (delegate {
								cancelButton.gameObject.SetActive (false);
								hud.message = I18n.Instance.s (ftp.cancelDownload ? "Canceled" : "Error");
								hud.type = HUD.Type.Error;
								hud.Hide (2);
							});

						}
					});
				}
			}
		}
	}

	/// <summary>
	/// Flips edit mode and updates every row. Each row shows its checkbox, and selectionMode
	/// follows editedMode.
	/// </summary>
	public void ToggleActionButton(){
		editedMode = !editedMode;
		if (editedMode) {
			actionButton.GetComponentInChildren<Text> ().text =  I18n.Instance.s("Cancel");
		} else {
			actionButton.GetComponentInChildren<Text> ().text = I18n.Instance.s("Edit");
		}
		for (int i = 0; i < listView.itemList.Count; i++) {
			GameObject item = listView.itemList [i];
			item.GetComponent<ListItem> ().selectionMode = editedMode;
			if (editedMode) {
				item.GetComponent<ListItem>().checkbox.color = new Color(255,255,255);
			} else {
				//hide;
				item.GetComponent<ListItem>().checkbox.color = new Color(255,255,255,0);
				// Leaving edit mode deselects every selected row by toggling it, which also resets
				// its sprite.
				if (item.GetComponent<ListItem> ().isSelected) {
					item.GetComponent<ListItem> ().toggle ();
				}
			}
		}
	}


	/// <summary>
	/// Rebuilds selections from the rows' isSelected flags. The dialog opens only if at least one
	/// row is selected.
	/// </summary>
	public void DeleteSelection(){
		selections = new List<int> ();
		for (int i = 0; i < listView.itemList.Count; i++) {
			GameObject item = listView.itemList [i];
			if (item.GetComponent<ListItem> ().isSelected) {
				selections.Add (i);
			}
		}

		if (selections.Count > 0) {
			string message = I18n.Instance.s("DeleteMsg");
			string cancelBtnText = I18n.Instance.s("Cancel");
			string deleteBtnText = I18n.Instance.s("Delete");
			//show dialog
			dialogTag = DELETE_SELECTION;
			this.GetComponent<NativeHelper> ().ShowDialog ("", message, cancelBtnText, deleteBtnText);
		}
	}

    /// <summary>
    /// 显示图片列表，隐藏导出
    /// </summary>
    public void ShowImageList()
    {
        // Image lists never offer export.
        exportButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// 显示视频列表
    /// </summary>
    public void ShowVideoList()
    {
        // Export stays hidden for video lists in either browser mode.
        exportButton.gameObject.SetActive(false);

        if (mediaBrowserController.browserMode == MediaBrowserController.BrowserMode.SDCard)
        {
            exportButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Starts one native export per selected row and shows an estimated progress until NativeHelper
    /// reports onMovConvertFinished.
    /// </summary>
    public void ExportSelection()
    {
        // Export is only started in phone mode.
        if (mediaBrowserController.browserMode == MediaBrowserController.BrowserMode.SDCard)
        {
            return;
        }
       

        selections = new List<int>();
        for (int i = 0; i < listView.itemList.Count; i++)
        {
            GameObject item = listView.itemList[i];
            if (item.GetComponent<ListItem>().isSelected)
            {
                selections.Add(i);
            }
        }

        //export
        if (selections.Count == 0)
        {
            return;
        }

        HUD hud = mediaBrowserController.ShowHUD();

        hud.message = I18n.Instance.s("Exporting") + ":" + 0 + "%";

        NativeHelper native = GetComponent<NativeHelper>();
        // Old listeners are dropped so that a finished export doesn't also fire handlers left from
        // an earlier export.
        native.onMovConvertFinished.RemoveAllListeners();
        native.onMovConvertFinished.AddListener(delegate
        {
            if (exportCoroutine != null)
            {
                StopCoroutine(exportCoroutine);
                exportCoroutine = null;
            }
            // The ticker is stopped before this, so the HUD keeps 100% until ExportSuc shows the
            // finished state.
            curDuration = totalDuration;

            
            hud.message = I18n.Instance.s("Exporting") + ":" + 100.ToString() + "%";

            StartCoroutine(ExportSuc(hud));

        });

        // The nonzero start keeps ExportProgress from dividing by zero when no avi duration has
        // arrived yet.
        totalDuration = 1;
        curDuration = 0;

        Looper.RunInNewThread(delegate {
            
            for (int i = 0; i < selections.Count; i++)
            {
                // Every selected path is exported. Only avi files are also loaded into ijkPlayer,
                // to add their duration to totalDuration.
                string path = paths[selections[i]];
                if (path.ToLower().EndsWith("avi"))
                {
                    native.ExportVideo(path);

                    //统计视频总时长
                    ijkPlayer.videoPath = path;
                    ijkPlayer.VideoLoad();
                    // Added once, so each ready event counts its duration once.
                    ijkPlayer.onReady.RemoveListener(OnVideoReady);
                    ijkPlayer.onReady.AddListener(OnVideoReady);
                }else
                {
                    native.ExportVideo(path);
                }
            }
        });

        // The ticker starts after one second. DelayExportProgress stores its handle so that the
        // finish listener can stop it.
        StartCoroutine(DelayExportProgress(hud));

    }

    /// <summary>
    /// 导出成功后隐藏进度，退出编辑模式
    /// </summary>
    /// <param name="hud"></param>
    /// <returns></returns>
    public IEnumerator ExportSuc( HUD hud)
    {
        //delay 1s
        yield return new WaitForSeconds(1);
        // Runs one second after the finish event. It shows success, hides the HUD after two more
        // seconds and leaves edit mode.
        hud.type = HUD.Type.Success;
        hud.message = I18n.Instance.s("Finished");
        hud.Hide(2);

        ToggleActionButton();

    }

    /// <summary>
    /// Runs each time ijkPlayer raises onReady during an export.
    /// </summary>
    public void OnVideoReady()
    {
        long duration = ijkPlayer.GetDuration();
        Debug.Log("ijkPlayer.GetDuration= "+ duration);
         // The integer division drops the remainder, e.g. a duration of 65432 adds 65.
         totalDuration = totalDuration + duration / 1000;
    }

    public IEnumerator ExportProgress(HUD hud)
    {
        while (true)
        {
            Debug.Log("totalDuration =  = " + totalDuration + "curDuration = " + curDuration);

            // Example with totalDuration 101: curDuration 50 gives 9000/101 ≈ 89.1, so 89% is
            // shown; 51 gives ≈ 90.9, which shows as 92.
            float progress = 100 * curDuration * 1.8f / totalDuration;
            if (progress >= 90 && progress <= 99)
            {
                progress = 92;
            }

            // The estimate never shows 100%; for example, 57 gives ≈ 101.6, which shows as 99.
            // Only the finish listener writes 100%.
            if (progress >= 100)
            {
                progress = 99;
            }

            
            hud.message = I18n.Instance.s("Exporting") + ":" + Math.Floor(progress).ToString() + "%";

            curDuration++;

            yield return new WaitForSeconds(1f);
        }
    }

    public IEnumerator DelayExportProgress(HUD hud)
    {
        //delay 1s
        yield return new WaitForSeconds(1f);
        // The handle is kept so that onMovConvertFinished can stop this otherwise endless loop.
        exportCoroutine = StartCoroutine(ExportProgress(hud));
    }
}
