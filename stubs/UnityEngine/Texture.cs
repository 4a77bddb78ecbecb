// Part of the Unity engine's stand-in: textures (pixels and JPEG encoding through SkiaSharp) and sprites.
using SkiaSharp;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3 }

	public class Texture : Object
	{
		public int width { get; internal set; }
		public int height { get; internal set; }
	}

	public class Texture2D : Texture
	{
		[System.NonSerialized] SKBitmap bitmap;

		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

		// A texture drawn by a native plug-in: only its size is known here.
		public static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, bool mipChain, bool linear, System.IntPtr nativeTex) =>
			new Texture2D(width, height);

		SKBitmap Bitmap
		{
			get
			{
				if (bitmap == null) { bitmap = new SKBitmap(width, height); bitmap.Erase(SKColors.Black); }
				return bitmap;
			}
		}

		// There is no rendered screen here: the area read is black.
		public void ReadPixels(Rect source, int destX, int destY) =>
			Bitmap.Erase(SKColors.Black, SKRectI.Create(destX, destY, (int)source.width, (int)source.height));

		public void Apply() { }

		public byte[] EncodeToJPG()
		{
			using (var image = SKImage.FromBitmap(Bitmap))
			using (var jpeg = image.Encode(SKEncodedImageFormat.Jpeg, 75))
				return jpeg.ToArray();
		}

		internal void Load(byte[] data)
		{
			var decoded = SKBitmap.Decode(data);
			if (decoded == null) return;
			bitmap = decoded;
			width = decoded.Width;
			height = decoded.Height;
		}

		internal static Texture2D Bounds(byte[] data)
		{
			var info = SKBitmap.DecodeBounds(data);
			return info.Width > 0 ? new Texture2D(info.Width, info.Height) : new Texture2D(8, 8);
		}
	}

	public sealed class Sprite : Object { }
}
