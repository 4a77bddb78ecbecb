/*
 * The app's texts in Chinese and English. CurrentLocale follows the language saved in FYDUIState,
 * and s(key) gives the text of a key in it (the key itself when it has none).
 */
using System.Collections.Generic;

public class I18n
{
	/// <summary>
	/// Public so that other code can compare CurrentLocale against it; the controller does this to
	/// pick the Chinese speech model.
	/// </summary>
	public const string ZH_CN = "zh_CN";
	private const string EN = "en";

	private static I18n instance;
	/// <summary>
	/// The instance is created on first access and kept from then on; nothing here replaces or
	/// resets it.
	/// </summary>
	public static I18n Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new I18n();
			}
			return instance;
		}
	}

	/// <summary>
	/// The outer key is the locale. Both tables hold the same 28 keys, so a key listed here
	/// resolves in either language. A key added to only one table makes s return the bare key in
	/// the other language.
	/// </summary>
	private Dictionary<string, Dictionary<string, string>> texts = new Dictionary<string, Dictionary<string, string>>()
	{
		{ ZH_CN, new Dictionary<string, string>()
			{
				{ "Cancel", "取消" },
				{ "Canceled", "已取消" },
				{ "Close", "关闭" },
				{ "Delete", "删除" },
				{ "DeleteMsg", "确定删除选中的文件吗？" },
				{ "Deleted", "已删除" },
				{ "Download", "下载" },
				{ "DownloadFinished", "下载完成" },
				{ "Edit", "编辑" },
				{ "Error", "错误" },
				{ "Exporting", "正在导出" },
				{ "FetchingSDCardFiles", "正在读取SD卡文件" },
				{ "Finished", "完成" },
				{ "OFF", "关" },
				{ "ON", "开" },
				{ "ResetSuc", "重置成功" },
				{ "SDCSuc", "SD卡拍照成功" },
				{ "SDCardDownloadMsg", "是否下载选中的SD卡文件？" },
				{ "SDCardError", "SD卡错误" },
				{ "SDCardOffline", "SD卡已拔出" },
				{ "SDCardOnline", "SD卡已插入" },
				{ "SDCardStartRecord", "SD卡开始录像" },
				{ "SDCardStopRecord", "SD卡停止录像" },
				{ "StartRecord", "开始录像" },
				{ "StopRecord", "停止录像" },
				{ "UnknownDevice", "未知设备" },
				{ "Waiting", "请稍候" },
				{ "takephotoSuccess", "拍照成功" },
			}
		},
		{ EN, new Dictionary<string, string>()
			{
				{ "Cancel", "Cancel" },
				{ "Canceled", "Canceled" },
				{ "Close", "Close" },
				{ "Delete", "Delete" },
				{ "DeleteMsg", "Delete the selected files?" },
				{ "Deleted", "Deleted" },
				{ "Download", "Download" },
				{ "DownloadFinished", "Download finished" },
				{ "Edit", "Edit" },
				{ "Error", "Error" },
				{ "Exporting", "Exporting" },
				{ "FetchingSDCardFiles", "Fetching SD card files" },
				{ "Finished", "Finished" },
				{ "OFF", "OFF" },
				{ "ON", "ON" },
				{ "ResetSuc", "Reset successfully" },
				{ "SDCSuc", "Photo saved to the SD card" },
				{ "SDCardDownloadMsg", "Download the selected SD card files?" },
				{ "SDCardError", "SD card error" },
				{ "SDCardOffline", "SD card removed" },
				{ "SDCardOnline", "SD card inserted" },
				{ "SDCardStartRecord", "SD card recording started" },
				{ "SDCardStopRecord", "SD card recording stopped" },
				{ "StartRecord", "Recording started" },
				{ "StopRecord", "Recording stopped" },
				{ "UnknownDevice", "Unknown device" },
				{ "Waiting", "Please wait" },
				{ "takephotoSuccess", "Photo taken" },
			}
		},
	};

	public string CurrentLocale
	{
		get
		{
			// Read on every s call, so a change to FYDUIState.iszh_cn applies to the next lookup
			// without rebuilding anything. It only yields the two locales that texts holds, so the
			// indexer in s always finds a table.
			return FYDUIState.Instance.iszh_cn ? ZH_CN : EN;
		}
	}

	public string s(string key)
	{
		string text;
		// Keys are case-sensitive: "takephotoSuccess" matches, but "TakePhotoSuccess" would come
		// back unchanged.
		if (texts[CurrentLocale].TryGetValue(key, out text))
		{
			return text;
		}
		// For example, s("NoSuchKey") returns "NoSuchKey" in both languages.
		return key;
	}
}
