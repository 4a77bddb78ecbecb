// Stands in for the JieLi Wi-Fi camera itself (the device behind the JLBridge SDK): the state the host sets and reads.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class JLCamera
{
	static string sdCardState;

	/// <summary>The folder that is the SD card (an FTP server serves it in tests); photos and videos go to its DCIMA folder.</summary>
	public static string CardFolder;
	public static string DeviceMode;
	public static bool CardRecording;
	public static bool Connected;
	/// <summary>Another phone holds the camera: connecting answers APP_REQUEST_CONNECTION with ARGS_DEVICE_HAS_TAKEN.</summary>
	public static bool Taken;
	public static bool SupportsHD;
	/// <summary>The camera's keys for the custom verify command (19 and 81 on a genuine camera).</summary>
	public static byte VerifyKey1, VerifyKey2;
	public static int FrameRate;
	public static bool StreamOpen, RTPlayOn;
	public static string StreamQuality, StreamSize;
	public static string[] LastFlyFrame;
	public static int BufferSize, HeartTime, HeartTimeout;
	/// <summary>The phone-side AVI being recorded by StartNoCardRecord, or null.</summary>
	public static string NoCardRecordingFile;

	internal static string receiver;
	internal static float cardRecordStart, noCardStart;
	internal static int noCardFps, noCardWidth, noCardHeight, lastFrame;

	static JLCamera()
	{
		Reset();
	}

	/// <summary>SD card state (JLCommon.ARGS_SDCARD_ONLINE / OFFLINE / ERROR); a change is reported to a connected app.</summary>
	public static string SdCardState
	{
		get { return sdCardState; }
		set
		{
			bool changed = sdCardState != value;
			sdCardState = value;
			if (changed && Connected)
				Answer(JLCommon.CMD_SDCARD_STATE, value);
		}
	}

	public static string DcimFolder
	{
		get { return Path.Combine(CardFolder, "DCIMA"); }
	}

	public static void Reset()
	{
		sdCardState = JLCommon.ARGS_SDCARD_OFFLINE;
		CardFolder = Path.Combine(Path.GetTempPath(), "JLCard");
		DeviceMode = JLCommon.ARGS_VIDEO_MODE;
		CardRecording = Connected = Taken = StreamOpen = RTPlayOn = false;
		SupportsHD = true;
		VerifyKey1 = 19;
		VerifyKey2 = 81;
		FrameRate = 20;
		StreamQuality = null;
		StreamSize = JLCommon.ARGS_RT_STREAM_VGA;
		LastFlyFrame = null;
		BufferSize = 2;
		HeartTime = HeartTimeout = 0;
		NoCardRecordingFile = null;
		receiver = null;
		lastFrame = -1;
	}

	/// <summary>The link breaks: the app gets OnError with that text.</summary>
	public static void Drop(string error)
	{
		Connected = StreamOpen = false;
		Send("OnError", error);
	}

	// Answers reach the GameObject named in JLBridge.Init during the next frame, as the SDK's UnitySendMessage would.
	internal static void Send(string method, string arg)
	{
		EngineHost.Post(() =>
		{
			GameObject go = receiver == null ? null : GameObject.Find(receiver);
			if (go)
				go.SendMessage(method, arg);
		});
	}

	internal static void Answer(string name, params string[] args)
	{
		Send("OnReceive", MiniJSON.Json.Serialize(new Dictionary<string, object> { { "name", name }, { "args", args } }));
	}

	internal static int Width
	{
		get { return StreamSize == JLCommon.ARGS_RT_STREAM_720P ? 1280 : 640; }
	}

	internal static int Height
	{
		get { return StreamSize == JLCommon.ARGS_RT_STREAM_720P ? 720 : 480; }
	}

	internal static string NextCardFile(string prefix, string extension)
	{
		Directory.CreateDirectory(DcimFolder);
		int n = 1;
		while (File.Exists(Path.Combine(DcimFolder, prefix + n.ToString("D4") + extension)))
			n++;
		return Path.Combine(DcimFolder, prefix + n.ToString("D4") + extension);
	}

	internal static void WriteJpeg(string path)
	{
		File.WriteAllBytes(path, new Texture2D(Width, Height).EncodeToJPG());
	}
}
