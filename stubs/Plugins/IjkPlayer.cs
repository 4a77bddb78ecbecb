// Stands in for the IjkPlayer video player plug-in: plays an AVI file (or an rtsp:// stream) on the simulated clock and records into AVI files.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Keeps only a clock and the AVI header: once Update finds videoPath, it reads the file's size,
/// frame rate and length, then advances position by simulated time while playing, decoding and
/// showing no picture, and a recording is written afterwards as blank frames lasting the recorded
/// time.
/// </summary>
public class IjkPlayer : MonoBehaviour
{
	public const int STATE_READY = 1, STATE_PLAYING = 2, STATE_PAUSEED = 3;
	const int Idle = 0, Completed = 4;
	public const int FFP_PROP_INT64_VIDEO_CACHED_PACKETS = 1, FFP_PROP_INT64_AUDIO_CACHED_PACKETS = 2;

	public string videoPath;
	public int minFrames;
	public int fps;
	public int state = Idle;
	public UnityEvent onReady = new UnityEvent();
	public UnityEvent onEnd = new UnityEvent();
	/// <summary>What the two cached-packet properties answer (the host sets them to mimic a lagging stream).</summary>
	public long videoCachedPackets, audioCachedPackets;
	public bool Muted { get; private set; }

	volatile bool loading;
	bool stream;
	int width, height;
	long duration;
	double position;
	string recordSavePath;
	bool recording;
	float recordedTime;

	public void VideoLoad()
	{
		state = Idle;
		position = 0;
		loading = true;
	}

	public void VideoStart()
	{
		if (state == STATE_READY || state == STATE_PAUSEED)
			state = STATE_PLAYING;
	}

	public void VideoPause()
	{
		if (state == STATE_PLAYING)
			state = STATE_PAUSEED;
	}

	public void VideoStop()
	{
		loading = false;
		state = Idle;
		position = 0;
	}

	public bool IsPlaying()
	{
		return state == STATE_PLAYING;
	}

	public void SetMute(int mute)
	{
		Muted = mute != 0;
	}

	public long GetCurrentPosition()
	{
		return (long)position;
	}

	public long GetDuration()
	{
		return duration;
	}

	public void SeekToPosition(long ms)
	{
		position = Math.Max(0, stream ? ms : Math.Min(ms, duration));
	}

	public int GetVideoWidth()
	{
		return width;
	}

	public int GetVideoHeight()
	{
		return height;
	}

	public long ijkmp_get_property_int64(int property)
	{
		return property == FFP_PROP_INT64_VIDEO_CACHED_PACKETS ? videoCachedPackets : property == FFP_PROP_INT64_AUDIO_CACHED_PACKETS ? audioCachedPackets : 0;
	}

	public void SetRecordSavePath(string path)
	{
		recordSavePath = path;
	}

	/// <summary>1 starts recording what plays; 0 writes it as REC_&lt;time&gt;.avi in the save path.</summary>
	public void Record(int on)
	{
		if (on == 1 && !recording)
		{
			recording = true;
			recordedTime = 0;
		}
		else if (on == 0 && recording)
		{
			recording = false;
			string file = Path.Combine(recordSavePath, "REC_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".avi");
			Avi.Write(file, width, height, fps, Math.Max(1, (int)Math.Round(recordedTime * fps)));
		}
	}

	public bool IsRecording()
	{
		return recording;
	}

	void Update()
	{
		if (loading && videoPath != null && (videoPath.StartsWith("rtsp://") || File.Exists(videoPath)))
		{
			loading = false;
			stream = videoPath.StartsWith("rtsp://");
			var header = stream ? null : Avi.Read(videoPath);
			width = header?.width ?? 0;
			height = header?.height ?? 0;
			fps = header != null ? 1000000 / Math.Max(1, header.Value.microSecPerFrame) : 30;
			duration = header != null ? (long)header.Value.frames * header.Value.microSecPerFrame / 1000 : 0;
			state = STATE_READY;
			onReady.Invoke();
		}
		if (state != STATE_PLAYING)
			return;
		position += Time.deltaTime * 1000.0;
		if (recording)
			recordedTime += Time.deltaTime;
		if (!stream && position >= duration)
		{
			position = duration;
			state = Completed;
			onEnd.Invoke();
		}
	}
}
