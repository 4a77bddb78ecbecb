// Stands in for the JieLi camera module's SDK (JLBridge); it plays the camera (JLCamera) behind it.
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Answers from JLCamera's shared state, not from a camera over the network: each reply is queued
/// through JLCamera.Answer or Send for the next frame, recordings are written as blank-frame AVI
/// files whose length comes from simulated time, and the live stream carries no pictures, only a
/// per-frame tick from HasFrameUpdated.
/// </summary>
public static class JLBridge
{
	const string Failure = "FAILURE";
	static int textures;

	public static void Init(string objectName)
	{
		JLCamera.receiver = objectName;
	}

	public static void SetHeartTime(int time, int timeout)
	{
		JLCamera.HeartTime = time;
		JLCamera.HeartTimeout = timeout;
	}

	public static void CreateClient()
	{
		JLCamera.Connected = true;
		JLCamera.Send("OnConnect", "");
		if (JLCamera.Taken)
			JLCamera.Answer(JLCommon.CMD_APP_REQUEST_CONNECTION, JLCommon.ARGS_DEVICE_HAS_TAKEN);
	}

	public static void CloseClient()
	{
		JLCamera.Connected = JLCamera.StreamOpen = false;
	}

	public static void RequestStatus(string id, string cmd)
	{
		if (!JLCamera.Connected)
			return;
		if (cmd == JLCommon.CMD_SDCARD_STATE)
			JLCamera.Answer(cmd, JLCamera.SdCardState);
		else if (cmd == JLCommon.CMD_GET_RECORDING_STATUS)
			JLCamera.Answer(cmd, JLCamera.CardRecording ? JLCommon.ARGS_IN_RECORDING : JLCommon.ARGS_NULL);
		else if (cmd == JLCommon.CMD_DEVICE_MODE)
			JLCamera.Answer(cmd, JLCamera.DeviceMode);
	}

	public static void SendCommand(string id, string cmd, params string[] args)
	{
		if (!JLCamera.Connected)
			return;
		string fault;
		switch (cmd)
		{
			case JLCommon.CMD_DEVICE_MODE:
				if (!JLCamera.CardRecording)
					JLCamera.DeviceMode = args[0];
				JLCamera.Answer(cmd, JLCamera.DeviceMode);
				break;
			case JLCommon.CMD_TAKE_PHOTO:
				fault = CardFault(JLCommon.ARGS_PHOTO_MODE);
				if (fault == null)
					JLCamera.WriteJpeg(JLCamera.NextCardFile("IMG_", ".JPG"));
				Reply(cmd, fault, JLCommon.ARGS_TAKE_PHOTO_SUCCESS);
				break;
			case JLCommon.CMD_START_RECORD:
				fault = CardFault(JLCommon.ARGS_VIDEO_MODE) ?? (JLCamera.CardRecording ? "already recording" : null);
				if (fault == null)
				{
					JLCamera.CardRecording = true;
					JLCamera.cardRecordStart = Time.time;
				}
				Reply(cmd, fault, JLCommon.ARGS_START_RECORD_SUCCESS);
				break;
			case JLCommon.CMD_STOP_RECORD:
				fault = JLCamera.CardRecording ? null : "not recording";
				if (fault == null)
				{
					JLCamera.CardRecording = false;
					Avi.Write(JLCamera.NextCardFile("VID_", ".AVI"), JLCamera.Width, JLCamera.Height, JLCamera.FrameRate, Frames(JLCamera.cardRecordStart, JLCamera.FrameRate));
				}
				Reply(cmd, fault, JLCommon.ARGS_STOP_RECORD_SUCCESS);
				break;
			case JLCommon.CMD_CUSTOM_VERIFY:
				JLCamera.Answer(cmd, Array.ConvertAll(args, a => ((byte)((byte)(Convert.ToByte(a, 16) - JLCamera.VerifyKey2) ^ JLCamera.VerifyKey1)).ToString()));
				break;
			case JLCommon.CMD_RT_STREAM_OPEN:
				JLCamera.StreamQuality = args[0];
				JLCamera.StreamSize = args[1] == JLCommon.ARGS_RT_STREAM_720P && JLCamera.SupportsHD ? JLCommon.ARGS_RT_STREAM_720P : JLCommon.ARGS_RT_STREAM_VGA;
				JLCamera.StreamOpen = true;
				JLCamera.Answer(cmd, JLCamera.StreamQuality, JLCamera.StreamSize, JLCamera.SupportsHD ? "1" : "0");
				break;
			case JLCommon.CMD_CUSTOM_FLY:
				JLCamera.LastFlyFrame = args;
				JLCamera.Answer(cmd, args);
				break;
		}
	}

	static void Reply(string cmd, string fault, string success)
	{
		JLCamera.Answer(cmd, fault == null ? new[] { success } : new[] { Failure, fault });
	}

	static string CardFault(string mode)
	{
		if (JLCamera.SdCardState != JLCommon.ARGS_SDCARD_ONLINE)
			return "SD card " + JLCamera.SdCardState;
		return JLCamera.DeviceMode != mode ? "mode " + JLCamera.DeviceMode : null;
	}

	static int Frames(float start, int fps)
	{
		return Math.Max(1, (int)Math.Round((Time.time - start) * fps));
	}

	public static int CreateTexture()
	{
		return ++textures;
	}

	public static void SetRTPlayOn(bool on)
	{
		JLCamera.RTPlayOn = on;
	}

	/// <summary>True once for each new frame of the open, switched-on stream (FrameRate frames a simulated second).</summary>
	public static bool HasFrameUpdated()
	{
		int frame = (int)(Time.time * JLCamera.FrameRate);
		if (!JLCamera.Connected || !JLCamera.StreamOpen || !JLCamera.RTPlayOn || frame == JLCamera.lastFrame)
			return false;
		JLCamera.lastFrame = frame;
		return true;
	}

	/// <summary>Saves the current frame as a JPEG at path, then answers OnTakePhoto with the path.</summary>
	public static void TakePhoto(string path)
	{
		JLCamera.WriteJpeg(path);
		JLCamera.Send("OnTakePhoto", path);
	}

	public static void StartNoCardRecord(string path, string file, int fps, int width, int height, int interval)
	{
		JLCamera.NoCardRecordingFile = Path.Combine(path, file);
		JLCamera.noCardFps = fps;
		JLCamera.noCardWidth = width;
		JLCamera.noCardHeight = height;
		JLCamera.noCardStart = Time.time;
	}

	public static void StopNoCardRecord()
	{
		if (JLCamera.NoCardRecordingFile == null)
			return;
		Avi.Write(JLCamera.NoCardRecordingFile, JLCamera.noCardWidth, JLCamera.noCardHeight, JLCamera.noCardFps, Frames(JLCamera.noCardStart, JLCamera.noCardFps));
		JLCamera.NoCardRecordingFile = null;
	}

	public static bool IsRecording()
	{
		return JLCamera.NoCardRecordingFile != null;
	}

	public static float GetRecordingTime()
	{
		return IsRecording() ? Time.time - JLCamera.noCardStart : 0f;
	}

	public static int GetBufferSize()
	{
		return JLCamera.BufferSize;
	}

	public static void SetBufferSize(int size)
	{
		JLCamera.BufferSize = size;
	}
}
