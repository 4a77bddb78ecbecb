// Part of the video stand-ins (camera recordings, IjkPlayer): writes and reads small MJPEG AVI files.
using System;
using System.IO;
using System.Text;
using UnityEngine;

public static class Avi
{
	/// <summary>Writes a RIFF AVI of that size, frame rate and frame count; every frame is the same blank JPEG (empty when the size is 0).</summary>
	public static void Write(string path, int width, int height, int fps, int frames)
	{
		byte[] frame = width > 0 && height > 0 ? new Texture2D(width, height).EncodeToJPG() : new byte[0];
		int pad = frame.Length & 1, chunk = 8 + frame.Length + pad, hdrl = 192, movi = 4 + chunk * frames;
		Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
		using (BinaryWriter w = new BinaryWriter(File.Create(path)))
		{
			Action<string> tag = s => w.Write(Encoding.ASCII.GetBytes(s));
			Action<int[]> ints = v => { foreach (int i in v) w.Write(i); };
			tag("RIFF"); ints(new[] { 4 + 8 + hdrl + 8 + movi + 8 + 16 * frames }); tag("AVI ");
			tag("LIST"); ints(new[] { hdrl }); tag("hdrl");
			tag("avih"); ints(new[] { 56, 1000000 / fps, chunk * fps, 0, 0x10, frames, 0, 1, chunk, width, height, 0, 0, 0, 0 });
			tag("LIST"); ints(new[] { 116 }); tag("strl");
			tag("strh"); ints(new[] { 56 }); tag("vidsMJPG"); ints(new[] { 0, 0, 0, 1, fps, 0, frames, chunk, -1, 0, 0, width | height << 16 });
			tag("strf"); ints(new[] { 40, 40, width, height, 1 | 24 << 16 }); tag("MJPG"); ints(new[] { width * height * 3, 0, 0, 0, 0 });
			tag("LIST"); ints(new[] { movi }); tag("movi");
			for (int i = 0; i < frames; i++)
			{
				tag("00dc"); ints(new[] { frame.Length }); w.Write(frame); w.Write(new byte[pad]);
			}
			tag("idx1"); ints(new[] { 16 * frames });
			for (int i = 0; i < frames; i++)
			{
				tag("00dc"); ints(new[] { 0x10, 4 + i * chunk, frame.Length });
			}
		}
	}

	/// <summary>The main header of an AVI file, or null when the file is missing or no AVI.</summary>
	public static (int microSecPerFrame, int frames, int width, int height)? Read(string path)
	{
		if (!File.Exists(path))
			return null;
		byte[] head = new byte[256];
		int n;
		using (FileStream f = File.OpenRead(path))
			n = f.Read(head, 0, head.Length);
		int i = head.AsSpan(0, n).IndexOf("avih"u8);
		if (n < 12 || Encoding.ASCII.GetString(head, 8, 4) != "AVI " || i < 0 || i + 48 > n)
			return null;
		return (BitConverter.ToInt32(head, i + 8), BitConverter.ToInt32(head, i + 24), BitConverter.ToInt32(head, i + 40), BitConverter.ToInt32(head, i + 44));
	}
}
