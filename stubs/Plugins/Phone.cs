// Stands in for the phone behind the Java plug-in com.ralsaro.unity.nativehelper.NativeHelper (Wi-Fi, storage, dialogs, gallery);
// Phone is the host's side of it.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Phone
{
	/// <summary>The dialog that showDialog put up: Buttons[i] answers dialog_click_index i (cancel first, then the other one if any).</summary>
	public class Dialog
	{
		public string Title, Message;
		public string[] Buttons;
	}

	static readonly Dictionary<string, string> callbacks = new Dictionary<string, string>();
	static string wifiSSID;

	public static int WifiSpeed;
	public static string StorageDirectory;
	public static Dialog PendingDialog;
	public static int WifiSettingsOpened;
	public static readonly List<string> ScannedFiles = new List<string>();

	static Phone()
	{
		Reset();
	}

	/// <summary>The joined Wi-Fi network; a change sends network_state_changed.</summary>
	public static string WifiSSID
	{
		get { return wifiSSID; }
		set
		{
			if (wifiSSID == value)
				return;
			wifiSSID = value;
			Notify("network_state_changed");
		}
	}

	/// <summary>The phone's gallery, where exportImage / exportVideo copy files.</summary>
	public static string GalleryFolder
	{
		get { return Path.Combine(StorageDirectory, "DCIM", "Camera"); }
	}

	/// <summary>Registers the phone's Java plug-ins (NativeHelper, PocketSphinxPlugin) with the engine.</summary>
	public static void Install()
	{
		EngineHost.RegisterJavaClass("com.ralsaro.unity.nativehelper.NativeHelper", new NativeHelperJava());
		EngineHost.RegisterJavaClass("com.ralsaro.unity.pocketsphinx_plugin.PocketSphinxPlugin", new SpeechRecognizer.PocketSphinxJava());
	}

	public static void Reset()
	{
		lock (callbacks)
			callbacks.Clear();
		wifiSSID = "";
		WifiSpeed = 0;
		StorageDirectory = Path.Combine(Path.GetTempPath(), "PhoneStorage");
		PendingDialog = null;
		WifiSettingsOpened = 0;
		ScannedFiles.Clear();
		SpeechRecognizer.Reset();
	}

	/// <summary>The user taps button index of the pending dialog.</summary>
	public static void TapDialogButton(int index)
	{
		PendingDialog = null;
		Notify("dialog_click_index", index.ToString());
	}

	// Delivered on the main thread during the next frame, as the plug-in's UnitySendMessage would.
	static void Notify(string name, params string[] args)
	{
		string json = MiniJSON.Json.Serialize(new Dictionary<string, object> { { "name", name }, { "args", args } });
		EngineHost.Post(() =>
		{
			List<KeyValuePair<string, string>> targets;
			lock (callbacks)
				targets = new List<KeyValuePair<string, string>>(callbacks);
			foreach (KeyValuePair<string, string> target in targets)
			{
				GameObject go = GameObject.Find(target.Key);
				if (go)
					go.SendMessage(target.Value, json);
			}
		});
	}

	static string CopyToGallery(string filePath)
	{
		Directory.CreateDirectory(GalleryFolder);
		string dest = Path.Combine(GalleryFolder, Path.GetFileName(filePath));
		File.Copy(filePath, dest, true);
		return dest;
	}

	class NativeHelperJava
	{
		public void registerCallback(string objName, string methodName) { lock (callbacks) callbacks[objName] = methodName; }
		public void unregisterCallback(string objName) { lock (callbacks) callbacks.Remove(objName); }
		public string getWifiSSID() { return wifiSSID; }
		public int getWifiSpeed() { return WifiSpeed; }
		public void openWifiSetting() { WifiSettingsOpened++; }
		public string getExternalStorageDirectory() { Directory.CreateDirectory(StorageDirectory); return StorageDirectory; }
		public void showDialog(string title, string message, string cancelTitle, string otherTitle)
		{
			PendingDialog = new Dialog { Title = title, Message = message, Buttons = otherTitle == null ? new[] { cancelTitle } : new[] { cancelTitle, otherTitle } };
		}
		public void scanMediaFile(string filePath) { lock (ScannedFiles) ScannedFiles.Add(filePath); }
		public void exportImage(string filePath) { scanMediaFile(CopyToGallery(filePath)); }
		// The app listens for this notification under the name it spells "mov_convert_finsihed".
		public void exportVideo(string filePath) { scanMediaFile(CopyToGallery(filePath)); Notify("mov_convert_finsihed"); }
	}
}
