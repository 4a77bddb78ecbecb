/*
 * Holds app-wide static state: the detected hardware type, current and previous Wi-Fi SSID, debug
 * and verification flags, and fixed device endpoints. Two helpers classify an SSID by substring
 * match against two name tables, and the two properties apply the checks to currentWifiName.
 */
using UnityEngine;

public class App
{
	public static string videoPath;
	public static string preWifiName;
	public static bool showDebugView = false;
	public static HardwardType hardware = HardwardType.Unknown;
	public static string currentWifiName = string.Empty;
	public static string VALLATRO_WIFI_NAME = "wifi_camera_VALLATRO5.8G";
	public static string VALLATRO_NO_CONTROL_WIFI_NAME = "wifi_camera_VALLATRO5.8G";

	public static bool isVerficationOK = false;
	public static string[] jlWifiNames = new string[] { "wifi_camera", "YD-", "YD-CAR", "YD-720P-UFO", "360 Flight", "Zendetec_UFO", "Propel Sky Rider", "QUARIVAN Drone", "PELRERO", "Norbevia", "360-L", "HW RC", "Daltanex", "Drareria", "WELRALIN", "CYLERO", "Neptune", "Raptor", "Odyssey", "OBDETO", "UAV", "HD", "SMART", "360-F" };
	public static string[] realtekWifiNames = new string[] { "IPCAM", "YD_R" };


	/// <summary>
	/// Returns true as soon as any jlWifiNames entry occurs anywhere in wifiName (case-sensitive),
	/// so short fragments match many SSIDs; a null name throws.
	/// </summary>
	public static bool isJLWifi(string wifiName)
	{
		foreach (var item in jlWifiNames)
		{
			if (wifiName.Contains(item))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Same substring test against realtekWifiNames; an SSID can match both tables at once.
	/// </summary>
	public static bool isRealtekWifi(string wifiName)
	{
		foreach (var item in realtekWifiNames)
		{
			if (wifiName.Contains(item))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// 杰理FYD 
	/// </summary>
	/// <value><c>true</c> if is VALLATRO device; otherwise, <c>false</c>.</value>
	public static bool isVALLATRODevice
	{

		get
		{
			// An unset or empty SSID gives false before the substring test runs.
			if (string.IsNullOrEmpty(currentWifiName))
			{
				return false;
			}

		
			return isJLWifi(currentWifiName);
		}
	}


	public static bool isVALLATRONoControlDevice
	{
		get
		{
			if (string.IsNullOrEmpty(currentWifiName))
			{
				return false;
			}


			// Unlike the property above, this needs an exact, case-sensitive match of the whole
			// SSID.
			return currentWifiName.Equals(VALLATRO_NO_CONTROL_WIFI_NAME);
		}
	}
	// FTP


	public static string JL_FTP_ADDRESS = "ftp://192.168.1.1/";
	public static string JL_DATA_ADDRESS = "192.168.1.1";
	public static int JL_DATA_PORT = 5013;
	public static string REALTEK_DATA_ADDRESS = "192.168.0.213";
	public static int REALTEK_DATA_PORT = 8888;
	public static string JL_FTP_USER = "FTPX";
	public static string JL_FTP_PASS = "<ftp-password>";
}
