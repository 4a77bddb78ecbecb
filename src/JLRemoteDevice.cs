using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.IO;
using System;

public class JLRemoteDevice : MonoBehaviour
{
	private static JLRemoteDevice instance = null;

	/// <summary>
	/// A UnityEvent callback to be invoked when data has been received.
	/// </summary>
	[System.Serializable]
	public class OnReceiveEvent : UnityEvent<JLMessage> { }

	/// <summary>
	/// A UnityEvent callback to be invoked when connect to device.
	/// </summary>
	[System.Serializable]
	public class OnConnectEvent : UnityEvent { }

	/// <summary>
	/// A UnityEvent callback to be invoked when occurred errors.
	/// </summary>
	[System.Serializable]
	public class OnErrorEvent : UnityEvent<string> { }

	/// <summary>
	/// A UnityEvent callback to be invoked when result of took photo returned.
	/// </summary>
	[System.Serializable]
	public class TakePhotoEvent : UnityEvent { }

	/// <summary>
	/// A UnityEvent callback to be invoked when start recorded.
	/// </summary>
	[System.Serializable]
	public class OnRecordStartEvent : UnityEvent<string> { }

	/// <summary>
	/// A UnityEvent callback to be invoked when video recorded.
	/// </summary>
	[System.Serializable]
	public class OnRecordCompletionEvent : UnityEvent<string, bool, bool> { }
    [System.Serializable]
    public class OnRecordError : UnityEvent<int, string> { }

    [System.Serializable]
    public class OnVerifyDevice : UnityEvent<bool> { }
    [System.Serializable]
    public class OnConnectionBroken : UnityEvent { }

    public delegate void Finished(JLMessage msg);
	public Dictionary<string, Finished> callbacks = new Dictionary<string, Finished>();

	/// <summary>
	/// The name of the folder which contains media files that recorded.
	/// </summary>
	public string saveFolder = "Record";
    
	public int frameRate = 20;
	public int videoWidth = 640;
	public int videoHeight = 480;
	public int intervalTime = 86400;

	public int hearttime = 5;
	public int hearttimeTimeout = 60;
	public int iOSHeartTimeTimeout = 3;
	public int deviceRate = 20;

	/// <summary>
	/// Occurred when data has been received.
	/// </summary>
	public OnReceiveEvent onReceive;

	/// <summary>
	/// Occurred when connect to device. 
	/// </summary>
	public OnConnectEvent onConnect;

	/// <summary>
	/// Occurred when errors.
	/// </summary>
	public OnErrorEvent onError;

	/// <summary>
	/// Occurred when result of took photo returned.
	/// </summary>
	public TakePhotoEvent onTakePhoto;

	/// <summary>
	/// Occurred when video recorded in device SD card.
	/// </summary>
	public OnRecordCompletionEvent onRecordCompletion;

	/// <summary>
	/// Occurred when start recorded.
	/// </summary>
	public OnRecordStartEvent onRecordStart;

    /// <summary>
    /// Occured when had recorded in device SD card.
    /// </summary>
    public OnRecordError onRecordError;

    public OnVerifyDevice onVerifyDevcie;

    public OnConnectionBroken onConnectionBroken;

	/// <summary>
	/// SD card error, offline or online.
	/// </summary>
	public string sdCardState = JLCommon.ARGS_SDCARD_ERROR;

	/// <summary>
	/// Usually ARGS_NULL, set ARGS_IN_RECORDING when SD card is recording.
	/// </summary>
	public string sdCardRecordState = JLCommon.ARGS_NULL;

	/// <summary>
	/// Device work mode, Record or take photo.
	/// </summary>
	public string deviceMode = JLCommon.ARGS_DEVICE_MODE_FAILURE;

	public bool isConnected = false;

	public bool allowVerifyDevice = false;

	public bool sdCardTakingPhoto = false;

	static byte[] verifyData = new byte[10];
	private int[] randomNum = new int[10];
	static byte key1 = (byte)19;
	static byte key2 = (byte)81;
	private bool wantToTakePhotoInSDCard = false;
	private bool wantToRecordInSDCard = false;

	public static bool isVerified = false;

	private Coroutine waitForVerifyCoroutine;


	public void Awake ()
	{
		if (instance != null) {
			DestroyImmediate (gameObject);
			return;
		}
        byte[] randomBytes = new byte[10];
        System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(randomBytes);
        for (int i = 0; i < 10; i++)
        {
            randomNum[i] = randomBytes[i];
        }
		Debug.Log("JLBridge Init");
		JLBridge.Init (gameObject.name);
		JLBridge.SetHeartTime (hearttime, hearttimeTimeout);
		saveFolder = Application.productName + "Record";

		instance = this;
		//切换场景不销毁对象
		DontDestroyOnLoad(gameObject);
		onReceive.AddListener (delegate(JLMessage msg) {

			if (msg.name.Equals (JLCommon.CMD_SDCARD_STATE)) {
				
				if (msg.args[0].Equals(JLCommon.ARGS_SDCARD_ERROR)) {
					Debug.Log("SD卡错误");
				} else if (msg.args[0].Equals(JLCommon.ARGS_SDCARD_OFFLINE)) {
					Debug.Log("SD卡不在线");
				} else if (msg.args[0].Equals(JLCommon.ARGS_SDCARD_ONLINE))
				{
					Debug.Log("SD卡在线");
				}
				sdCardState = msg.args[0];
			} else if (msg.name.Equals (JLCommon.CMD_GET_RECORDING_STATUS)) {
				sdCardRecordState = msg.args[0];
			}
            else if (msg.name.Equals (JLCommon.CMD_TAKE_PHOTO)) {
				sdCardTakingPhoto = false;
			} 
            else if (msg.name.Equals(JLCommon.CMD_START_RECORD)) {
				JLBridge.RequestStatus(JLCommon.CTP_ID_DEFAULT, JLCommon.CMD_GET_RECORDING_STATUS);
			} else if (msg.name.Equals(JLCommon.CMD_STOP_RECORD)) {
				JLBridge.RequestStatus(JLCommon.CTP_ID_DEFAULT, JLCommon.CMD_GET_RECORDING_STATUS);
			} else if (msg.name.Equals(JLCommon.CMD_DEVICE_MODE)) {
				deviceMode = msg.args[0];
				if (deviceMode.Equals(JLCommon.ARGS_PHOTO_MODE)) {
					if (wantToTakePhotoInSDCard) {
						wantToTakePhotoInSDCard = false;
						SDCardTakePhoto(callbacks[JLCommon.CMD_TAKE_PHOTO]);
					}
				} else if (deviceMode.Equals(JLCommon.ARGS_VIDEO_MODE)) {
					if (wantToRecordInSDCard) {
						wantToRecordInSDCard = false;
						Debug.Log("开始录像");
						SDCardStartRecord(callbacks[JLCommon.CMD_START_RECORD]);
					}
				}
			}
			else if (msg.name.Equals(JLCommon.CMD_CUSTOM_VERIFY))
			{
				Debug.Log("Receive Verify Cmd");
				StopCoroutine(waitForVerifyCoroutine);
				if (msg.args.Length != verifyData.Length)
				{
					if (onVerifyDevcie != null)
					{
                        onVerifyDevcie.Invoke(false);
					}
				}
				else
				{
					byte[] recdData = new byte[msg.args.Length];
					for (int i = 0; i < msg.args.Length; i++)
					{
						recdData[i] = byte.Parse(msg.args[i]);
					}
					isVerified = true;
					for (int i = 0; i < verifyData.Length; i++)
					{
						if (verifyData[i] != recdData[i])
						{
							isVerified = false;
							break;
						}
					}
					if (onVerifyDevcie != null)
					{
						onVerifyDevcie.Invoke(isVerified);
					}
						
				}
			}
			else if (msg.name.Equals(JLCommon.CMD_RT_STREAM_OPEN))
			{
			}
		});
			
		onConnect.AddListener(delegate() {

			JLBridge.RequestStatus(JLCommon.CTP_ID_DEFAULT, JLCommon.CMD_GET_RECORDING_STATUS);
			JLBridge.RequestStatus(JLCommon.CTP_ID_DEFAULT, JLCommon.CMD_DEVICE_MODE);//收到设备工作模式，是否是拍照模式。

			if (allowVerifyDevice)
			{
				Debug.Log ("正在验证");
				VerifyDevice ();
				waitForVerifyCoroutine = StartCoroutine(WaitForVerify());
			}
			else
			{
				isVerified = true;
				onVerifyDevcie.Invoke(true);
			}
		});

		onError.AddListener (delegate(string error) {
			Debug.LogError("收到错误: " + error);
			isConnected = false;		
		});
	}

	#region 外部调用接口

	/// <summary>
	/// Dependence on headHolder, obtain RemoteDevice singleton.
	/// </summary>
	/// <returns>The instance.</returns>
	public static JLRemoteDevice GetInstance() {
		return instance;
	}

	/// <summary>
	/// Destroy this instance in other scripts.
	/// </summary>

	public void Destroy() {
		GameObject.Destroy (this.gameObject);
	}


	/// <summary>
	/// Request device status, ex: SD card state, device work mode
	/// </summary>
	/// <param name="id">Identifier.</param>
	/// <param name="cmd">Cmd.</param>
	public void RequestStatus(string id, string cmd) {
		JLBridge.RequestStatus (id, cmd);   
	}
	

	/// <summary>
	/// Sends the command which need arguments
	/// </summary>
	/// <param name="id">Identifier.</param>
	/// <param name="cmd">Cmd.</param>
	/// <param name="args">Arguments.</param>
	public void SendCommand(string id, string cmd, params string[] args) {
		JLBridge.SendCommand (id, cmd, args);
	}

	/// <summary>
	/// Creates the client in native library (Android/iOS).
	/// </summary>
	public void CreateClient() {
		JLBridge.CreateClient ();
	}

	/// <summary>
	/// Closes the client.
	/// </summary>
	public void CloseClient() {
		isConnected = false;
		JLBridge.CloseClient ();
	}




	/// <summary>
	/// Create a video texture, used to render texture.
	/// </summary>
	/// <returns>The RT video texture.</returns>
	public int GetRTVideoTexture() {
		return JLBridge.CreateTexture ();
	}

	/// <summary>
	/// Set rtplay stream on, set OFF when app entering background.
	/// </summary>
	/// <param name="isON">turn real time play video stream on OR off.</param>
	public void SetRTPlayOn(bool isON) {
		JLBridge.SetRTPlayOn (isON);
	}

	/// <summary>
	/// Determine whether the frame have been updated.
	/// </summary>
	/// <returns><c>true</c>, if frame updated was hased, <c>false</c> otherwise.</returns>
	public bool HasFrameUpdated() {
		return JLBridge.HasFrameUpdated ();
	}

	/// <summary>
	/// Requst device to take photo, and return result by onTakePhoto listener, in JLRemoteDevice class.
	/// </summary>
	public void TakePhoto() {
		Debug.Log ("TakePhoto");

        DateTime now = System.DateTime.Now;        
		string fileName = now.ToString("yyyy-MM-dd HH-mm-ss") + ".jpg";
		string savePath = GetMediaPath();
		savePath = Path.Combine(savePath, fileName);
		JLBridge.TakePhoto (savePath);
	}

	/// <summary>
	/// When device is not support SD card, request stop record. 
	/// </summary>
	public void StopNoCardRecord() {
		JLBridge.StopNoCardRecord();
	}

	/// <summary>
	/// When device is not support SD card, request start record. 
	/// </summary>
	public void StartNoCardRecord() {
		
		string savePath = GetMediaPath();
		DateTime now = System.DateTime.Now;   
		string fileName = "REC_" + now.ToString("yyyy-MM-dd-HH-mm-ss") + ".avi";
		Debug.Log("asdsdsdasd收到的帧率是：" + deviceRate);
		if(deviceRate <= 16) {
			JLBridge.StartNoCardRecord(savePath, fileName, 12, videoWidth, videoHeight, 1000000 / 12);

		}else {
			JLBridge.StartNoCardRecord(savePath, fileName, 20, videoWidth, videoHeight, 86400);

		}
	}


	/// <summary>
	/// Determine whether the specified both connected and recording.
	/// </summary>
	/// <value><c>true</c> if this instance is recording; otherwise, <c>false</c>.</value>
	public bool IsRecording { get { return JLBridge.IsRecording(); } }
    #endregion

	#region 设备回调

	/// <summary>
	/// Called by the native library when the client has connected to device.
	/// </summary>
	public void OnConnect() {
		isConnected = true;
		onConnect.Invoke ();
	}

	/// <summary>
	/// Called by the native library with a JLMessage as json, first handed to the callback waiting for it.
	/// </summary>
	public void OnReceive(string json) {
		JLMessage msg = JsonUtility.FromJson<JLMessage> (json);
		Finished callback;
		if (callbacks.TryGetValue (msg.name, out callback)) {
			callbacks.Remove (msg.name);
			callback (msg);
		}
		onReceive.Invoke (msg);
	}

	public void OnError(string error) {
		onError.Invoke (error);
	}

	public void OnTakePhoto(string path) {
		Debug.Log ("OnTakePhoto " + path);
		onTakePhoto.Invoke ();
	}
	#endregion

    /// <summary>
    /// Obtains the media path if not exist create a new directory.
    /// </summary><returns>The media path.</returns>
    public string GetMediaPath() {
		NativeHelper helper = GetComponent<NativeHelper>();
		string savePath = helper.GetStorageDirectory();

		string appFolderPath = Path.Combine(savePath, Application.productName);
		if(!Directory.Exists(appFolderPath)) {
			Directory.CreateDirectory(appFolderPath);
		}
		
		string saveFolderPath = Path.Combine(appFolderPath, saveFolder);
		if(!Directory.Exists(saveFolderPath)) {
			Directory.CreateDirectory(saveFolderPath);
		}

		string previewFolderPath = Path.Combine(saveFolderPath, "preview");
		if(!Directory.Exists(previewFolderPath)) {
			Directory.CreateDirectory(previewFolderPath);
		}
			
		return saveFolderPath;
	}

	/// <summary>
	/// Obtains the media path if not exist create a new directory.
	/// </summary>
	/// <returns>The media path.</returns>
	public string GetPreviewPath() {
		NativeHelper helper = GetComponent<NativeHelper>();
		string savePath = helper.GetStorageDirectory();

		string appFolderPath = Path.Combine(savePath, Application.productName);
		if(!Directory.Exists(appFolderPath)) {
			Directory.CreateDirectory(appFolderPath);
		}
		
		string saveFolderPath = Path.Combine(appFolderPath, saveFolder);
		if(!Directory.Exists(saveFolderPath)) {
			Directory.CreateDirectory(saveFolderPath);
		}

		string previewFolderPath = Path.Combine(saveFolderPath, "preview");
		if(!Directory.Exists(previewFolderPath)) {
			Directory.CreateDirectory(previewFolderPath);
		}

		Debug.Log ("previewPath " + previewFolderPath);
		return previewFolderPath;
	}


	public void GetSDCardState(Finished callback)
	{
		callbacks[JLCommon.CMD_SDCARD_STATE] = callback;
		JLBridge.RequestStatus(JLCommon.CTP_ID_DEFAULT, JLCommon.CMD_SDCARD_STATE);


	}

	public void SDCardTakePhoto(Finished callback)
	{
		
		if (sdCardTakingPhoto)
			return;
		//拍照和录像共用sdcard，所以录像时禁止拍照
		if (sdCardRecordState.Equals(JLCommon.ARGS_IN_RECORDING))
		{
			return;
		}
		callbacks[JLCommon.CMD_TAKE_PHOTO] = callback;
		if (deviceMode.Equals(JLCommon.ARGS_PHOTO_MODE))
		{
			Debug.Log("开始SD卡拍照");
			JLBridge.SendCommand(JLCommon.CTP_ID_DEFAULT, JLCommon.CMD_TAKE_PHOTO, JLCommon.ARGS_TAKE_PHOTO);
		
		}
		else
		{//如果设备不是拍照模式

			wantToTakePhotoInSDCard = true;
			Debug.Log("设备不是拍照模式");
			JLBridge.SendCommand(JLCommon.CTP_ID_DEFAULT, JLCommon.CMD_DEVICE_MODE, JLCommon.ARGS_PHOTO_MODE);
		}



	}
    
	public void SDCardStartRecord(Finished callback)
	{
		callbacks[JLCommon.CMD_START_RECORD] = callback;
		if (deviceMode.Equals(JLCommon.ARGS_VIDEO_MODE))
		{
			JLBridge.SendCommand(JLCommon.CTP_ID_DEFAULT, JLCommon.CMD_START_RECORD, JLCommon.ARGS_START_RECORD);
		}
		else
		{
			//如果功能不是录像功能
			wantToRecordInSDCard = true;
			Debug.Log("切换成录像模式");
			JLBridge.SendCommand(JLCommon.CTP_ID_DEFAULT, JLCommon.CMD_DEVICE_MODE, JLCommon.ARGS_VIDEO_MODE);
		}
		
	}
	public void SDCardStopRecord(Finished callback)
	{
		callbacks[JLCommon.CMD_STOP_RECORD] = callback;
		JLBridge.SendCommand(JLCommon.CTP_ID_DEFAULT, JLCommon.CMD_STOP_RECORD, JLCommon.ARGS_STOP_RECORD);

	}

	public void VerifyDevice()
	{
		if (!isVerified)
		{
			for (int i = 0; i < verifyData.Length; i++)
			{
				verifyData[i] = (byte)randomNum[i];
			}
			string rawVerifyStr = BitConverter.ToString(verifyData);
			NotificationCenter.Instance.Post("Message", "加密前：" + rawVerifyStr);
			Cipher cipher = new Cipher(key1, key2);
			byte[] encryptData = cipher.Encrypt(verifyData);
			Debug.Log("加密后：" + BitConverter.ToString(encryptData));
			NotificationCenter.Instance.Post("Message", "加密后发送：" + BitConverter.ToString(encryptData));
			string[] args = BitConverter.ToString(encryptData).Split('-');
			SendCommand(JLCommon.CMD_ID_CUSTOM, JLCommon.CMD_CUSTOM_VERIFY, args);
		}
		else
		{
			onVerifyDevcie.Invoke(isVerified); //添加验证了,那就是验证OK的。
		}

	}
	private IEnumerator WaitForVerify()
	{

		for (int i = 0; i < 5; i++)
		{
			yield return new WaitForSeconds(2);
			if (!isVerified)
			{
				VerifyDevice();
			}
		}
		if (!isVerified)
		{
			NotificationCenter.Instance.Post("Message", "验证超时");
			if (onVerifyDevcie != null)
			{
				onVerifyDevcie.Invoke(false);
			}

		}
	}

	public float GetRecordingTime() {
		return JLBridge.GetRecordingTime();
	}
}
