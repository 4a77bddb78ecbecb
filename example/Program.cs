// The host's part for the app's first screen: the phone's Wi-Fi and storage, the NotRightWifiScene start screen, the player
// loop, and the user's taps read from standard input (a start screen handler's name, or "wifi NAME"). The screen is printed on
// standard output; the app's log goes to standard error.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

var screen = Console.Out;
Console.SetOut(Console.Error);
Phone.Install();
if (args.Length > 1)
	Phone.StorageDirectory = Path.GetFullPath(args[1]);
Phone.WifiSpeed = 72;
Phone.WifiSSID = args.Length > 0 ? args[0] : "";

NotRightWifiController start = null;
SceneManager.sceneLoaded += (scene, mode) =>
{
	screen.WriteLine("Scene loaded: " + scene.name);
	if (scene.name == "NotRightWifiScene")
		start = BuildStartScreen();
};
// The build's scene list: the start screen's scene and the scenes the app loads by name.
EngineHost.BuildScenes = new[] { "NotRightWifiScene", "Control", "FYDControl", "HDMediaBrowser", "Help", "MediaBrowser", "RealtekSettings", "Settings",
	"Simulator", "YTYLControl", "YTYLHelp" };
SceneManager.LoadScene("NotRightWifiScene");
EngineHost.Run(1.1f);
Show();
for (string line; !EngineHost.HasQuit && (line = Console.ReadLine()) != null;)
{
	line = line.Trim();
	int opened = Phone.WifiSettingsOpened;
	var handler = typeof(NotRightWifiController).GetMethod(line, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly, Type.EmptyTypes);
	if (line.StartsWith("wifi "))
		Phone.WifiSSID = line.Substring(5).Trim();
	else if (handler != null && start)
		handler.Invoke(start, null);
	else
	{
		screen.WriteLine(start ? "Unknown command: " + line : "The start screen is not shown");
		continue;
	}
	EngineHost.Run(1.1f);
	if (Phone.WifiSettingsOpened > opened)
		screen.WriteLine("Phone: Wi-Fi settings opened");
	Show();
}
screen.WriteLine(EngineHost.HasQuit ? "The app quit" : "End of input");

void Show()
{
	if (start)
	{
		screen.WriteLine(start.versionText.text);
		screen.WriteLine("Play button: " + (start.playButton.gameObject.activeSelf ? "shown" : "hidden"));
		screen.WriteLine("Fallback buttons: " + (start.buttonGroup.activeSelf ? "shown" : "hidden"));
		screen.WriteLine(start.mbpsText.text);
		screen.WriteLine("Camera: " + App.hardware + " (Wi-Fi \"" + App.currentWifiName + "\")");
	}
	screen.WriteLine("Scene: " + SceneManager.GetActiveScene().name);
}

// What the scene holds: a Canvas with the screen's UI, and the NativeHelper object whose network-change event refreshes the screen.
static NotRightWifiController BuildStartScreen()
{
	var canvas = new GameObject("Canvas");
	canvas.AddComponent<Canvas>();
	var go = new GameObject("NativeHelper");
	go.SetActive(false);
	var helper = go.AddComponent<NativeHelper>();
	var start = go.AddComponent<NotRightWifiController>();
	T Ui<T>(string name, Transform parent) where T : Component
	{
		var ui = new GameObject(name);
		ui.transform.SetParent(parent);
		return ui.AddComponent<T>();
	}
	start.buttonGroup = Ui<RectTransform>("ButtonGroup", canvas.transform).gameObject;
	start.wifiButton = Ui<Button>("WifiButton", start.buttonGroup.transform);
	start.playButton = Ui<Button>("PlayButton", canvas.transform);
	start.titleText = Ui<Text>("TitleText", canvas.transform);
	start.versionText = Ui<Text>("VersionText", canvas.transform);
	start.mbpsText = Ui<Text>("MbpsText", canvas.transform);
	helper.onNetWorkStateChanged = new NativeHelper.NetWorkStateChangedEvent();
	helper.onNetWorkStateChanged.AddListener(start.OnNetworkStatusChanged);
	go.SetActive(true);
	return start;
}
