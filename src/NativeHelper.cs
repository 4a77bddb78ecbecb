/*
 * Bridges Unity to an Android Java helper class for Wi-Fi control and status, the storage
 * directory, dialogs, media export, video thumbnails and CPU info. Each public instance method
 * forwards to a private static Native_ method, which makes a static call on one shared
 * AndroidJavaClass. Calls from Java come back as JSON in OnReceiveNativeNotification, which
 * OnEnable registers under this GameObject's name, and the notification name picks which
 * UnityEvent is raised. JLRemoteDevice's media and preview path methods get their base directory
 * from a NativeHelper on the same GameObject.
 */
using UnityEngine;
using UnityEngine.Events;
public class NativeHelper : MonoBehaviour
{
	#region 通知
	/// <summary>
	/// 当当前系统网络连接发送变化时发送一次
	/// </summary>
	public static string NETWORK_STATE_CHANGED = "network_state_changed";
	/// <summary>
	/// 当前弹框点击的按钮index
	/// </summary>
	public static string DIALOG_CLICK_INDEX = "dialog_click_index";
	/// <summary>
	/// Mov转换完成
	/// </summary>
	public static string MOV_CONVERT_FINISHED = "mov_convert_finsihed";


	#endregion
	/// <summary>
	/// A UnityEvent callback to be invoked when network state changed.
	/// </summary>
	[System.Serializable]
	public class NetWorkStateChangedEvent : UnityEvent { }
	/// <summary>
	/// A UnityEvent callback to be invoked when dialog item clicked.
	/// </summary>
	[System.Serializable]
	public class DialogClickIndexEvent : UnityEvent<int> { }
	/// <summary>
	/// A UnityEvent callback to be invoked when mov file convert to mp4.
	/// </summary>
	[System.Serializable]
	public class MovConvertFinishedEvent : UnityEvent { }

	public static string editorWifiName = "wifi_camera_";
	/// <summary>
	/// Fully qualified Java class name that GetJavaClass loads; it must match the class in the
	/// Android plugin that defines every static method called below.
	/// </summary>
	private static string NativeHelperClass = "com.ralsaro.unity.nativehelper.NativeHelper";
	//中间转换类
	private static AndroidJavaClass cls = null;



	public NetWorkStateChangedEvent onNetWorkStateChanged;
	public DialogClickIndexEvent onClickIndex;
	public MovConvertFinishedEvent onMovConvertFinished;

	/// <summary>
	/// 得到一个中间转换类
	/// </summary>
	/// <returns>The java class.</returns>
	private static AndroidJavaClass GetJavaClass()
	{
		// Created on first use and then reused by every NativeHelper, because the field is static.
		if (cls == null)
		{
			cls = new AndroidJavaClass(NativeHelperClass);
		}
		return cls;
	}
	/// <summary>
	/// 注册回调通知
	/// </summary>
	/// <param name="objName">Object name.</param>
	/// <param name="methodName">Method name.</param>
	static void Native_RegisterCallback(string objName, string methodName)
	{
		// Hands Java the receiving GameObject name and method name; OnEnable supplies
		// OnReceiveNativeNotification, the single entry point for all notifications.
		GetJavaClass().CallStatic("registerCallback", new object[] { objName, methodName });
	}

	static void Native_UnregisterCallback(string objName)
	{
		GetJavaClass().CallStatic("unregisterCallback", new object[] { objName });
	}

	/// <summary>
	/// 得到当前连接的wifi名称
	/// </summary>
	/// <returns>The wifi SSI.</returns>
	static string Native_GetWifiSSID()
	{
		return GetJavaClass().CallStatic<string>("getWifiSSID", new object[] { });
	}

	static void Native_OpenWifiSetting()
	{
		GetJavaClass().CallStatic("openWifiSetting", new object[] { });
	}

	/// <summary>
	/// 得到存储文件夹路径
	/// </summary>
	/// <returns>The external storage directory.</returns>
	static string Native_GetStorageDirectory()
	{
		return GetJavaClass().CallStatic<string>("getExternalStorageDirectory", new object[] { });
	}

	/// <summary>
	/// 显示弹出框
	/// </summary>
	/// <param name="title">Title.</param>
	/// <param name="message">Message.</param>
	/// <param name="cancelTitle">Cancel title.</param>
	/// <param name="otherTitle">Other title.</param>
	static void Native_ShowDialog(string title, string message, string cancelTitle, string otherTitle)
	{
		GetJavaClass().CallStatic("showDialog", new object[] { title, message, cancelTitle, otherTitle });
	}


	static void Native_ExportImage(string filePath)
	{
		GetJavaClass().CallStatic("exportImage", new object[] { filePath });
	}

	static string Native_GetMaxCpuFreq()
	{
		return GetJavaClass().CallStatic<string>("getMaxCpuFreq", new object[] { });
	}

	static string Native_GetVideoThumbnail(string videoPath)
	{
		return GetJavaClass().CallStatic<string>("getVideoThumbnail", new object[] { videoPath });
	}

	static void Native_ScanMediaFile(string filePath)
	{
		GetJavaClass().CallStatic("scanMediaFile", new object[] { filePath });
	}

	static void Native_ConnectSSID(string ssid, string password, bool isWep)
	{
		GetJavaClass().CallStatic("connectSSID", new object[] { ssid, password, isWep });
	}

	static void Native_disConnectWifi()
	{
		GetJavaClass().CallStatic("disConnectWifi", new object[] { });
	}

	static int Native_GetWifiRssi()
	{
		return GetJavaClass().CallStatic<int>("getWifiRssi", new object[] { });
	}

	static int Native_GetWifiSpeed()
	{
		return GetJavaClass().CallStatic<int>("getWifiSpeed", new object[] { });
	}




	static void Native_ExportVideo(string filePath)
	{
		GetJavaClass().CallStatic("exportVideo", new object[] { filePath });
	}



	/// <summary>
	/// 通知类定义
	/// </summary>
	[System.Serializable]
	class NativeNotification
	{
		public string name;

		public string[] args;

		/// <summary>
		/// Declared without override, so it hides rather than replaces object.ToString and runs
		/// only through a NativeNotification-typed reference, as in OnReceiveNativeNotification;
		/// for example name "dialog_click_index" with args ["1"] gives "name: dialog_click_index
		/// args: 1 ".
		/// </summary>
		public string ToString()
		{
			string str = "name: " + name;
			str += " args: ";
			foreach (string arg in args)
			{
				str += arg + " ";
			}
			return str;
		}
	}


	void OnEnable()
	{
		// Registration and unregistration both read the current GameObject name, so the name must
		// stay the same while the component is enabled, or OnDisable will pass a different name
		// than was registered.
		Native_RegisterCallback(this.gameObject.name, "OnReceiveNativeNotification");
	}

	void OnDisable()
	{
		Native_UnregisterCallback(this.gameObject.name);
	}
	/// <summary>
	/// 当原生插件通知Unity时回调
	/// </summary>
	/// <param name="json">Notification json.</param>
	public void OnReceiveNativeNotification(string json)
	{
		NativeNotification notif = JsonUtility.FromJson<NativeNotification>(json);
		Debug.Log(notif.ToString());
		// Names matching none of the three constants are only logged and otherwise ignored.
		if (notif.name.Equals(NETWORK_STATE_CHANGED))
		{
			onNetWorkStateChanged.Invoke();
		}
		else if (notif.name.Equals(DIALOG_CLICK_INDEX))
		{
			// The first argument must be an integer string, since int.Parse throws on anything
			// else, and args must hold at least one element.
			onClickIndex.Invoke(int.Parse(notif.args[0]));
		}
		else if (notif.name.Equals(MOV_CONVERT_FINISHED))
		{
			onMovConvertFinished.Invoke();
		}
	}




	public string GetWifiSSID()
	{
		return Native_GetWifiSSID();
	}

	public void OpenWifiSetting()
	{
		Native_OpenWifiSetting();
	}

	public string GetStorageDirectory()
	{
		// JLRemoteDevice creates its product, record and preview folders under the path returned
		// here.
		return Native_GetStorageDirectory();
	}

	public void ShowDialog(string title, string message, string cancelTitle, string otherTitle)
	{
		Native_ShowDialog(title, message, cancelTitle, otherTitle);
	}

	public void ExportImage(string filePath)
	{
		Native_ExportImage(filePath);
	}

	public void ExportVideo(string filePath)
	{
		Native_ExportVideo(filePath);
	}

	public string GetVideoThumbnail(string path)
	{
		return Native_GetVideoThumbnail(path);
	}

	public int GetWifiRssi()
	{
		return Native_GetWifiRssi();
	}

	public string GetMaxCpuFreq()
	{
		return Native_GetMaxCpuFreq();
	}

	public void ScanMediaFile(string filePath)
	{
		Native_ScanMediaFile(filePath);
	}

	public void ConnectSSID(string ssid, string password, bool isWep)
	{
		Native_ConnectSSID(ssid, password, isWep);
	}

	public void DisConnectWifi()
	{
		Native_disConnectWifi();
	}

	public int GetWifiSpeed()
	{
		return Native_GetWifiSpeed();
	}
}
