// Stand-in for the Unity engine (UnityEngine): Texture, Texture2D (real pixels in memory, PNG encoding through
// System.Drawing is not available: EncodeToPNG writes a real PNG by hand), RenderTexture and Sprite. Nothing is drawn.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
	}

	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2,
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public sealed class Texture2D : Texture
	{
		Color[] m_Pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		/// <summary>
		/// mipChain is ignored, and every format stores full Color values, unlike Unity, which
		/// builds mip levels when mipChain is true and keeps only alpha for an Alpha8 texture.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			base.width = width;
			base.height = height;
			format = textureFormat;
			m_Pixels = new Color[width * height];
		}

		public TextureFormat format { get; private set; }

		/// <summary>
		/// Coordinates out of range are always clamped here, while Unity clamps or repeats them
		/// according to the texture's wrap mode.
		/// </summary>
		public Color GetPixel(int x, int y) =>
			m_Pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < width && y < height)
				m_Pixels[y * width + x] = color;
		}

		public Color[] GetPixels() => (Color[])m_Pixels.Clone();

		public void SetPixels(Color[] colors)
		{
			if (colors.Length != m_Pixels.Length)
				throw new ArgumentException("Array size must be at least width*height");
			m_Pixels = (Color[])colors.Clone();
		}

		// Bilinear read at normalized coordinates (clamped).
		public Color GetPixelBilinear(float u, float v)
		{
			float x = u * width - 0.5f, y = v * height - 0.5f;
			int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
			float fx = x - x0, fy = y - y0;
			Color bottom = Color.LerpUnclamped(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
			Color top = Color.LerpUnclamped(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
			return Color.LerpUnclamped(bottom, top, fy);
		}

		// Copies from the active render texture, which holds no image here: the pixels read are black.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					SetPixel(destX + x, destY + y, Color.black);
		}

		/// <summary>
		/// Both do nothing in this stub, whereas in Unity Apply uploads the pixels to the GPU and
		/// Compress converts the texture to a compressed format.
		/// </summary>
		public void Apply() { }
		public void Compress(bool highQuality) { }

		// A real PNG (8-bit RGBA, rows from the top) of the pixels.
		public byte[] EncodeToPNG()
		{
			using (MemoryStream png = new MemoryStream())
			{
				png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
				byte[] header = new byte[13];
				WriteBigEndian(header, 0, (uint)width);
				WriteBigEndian(header, 4, (uint)height);
				header[8] = 8;
				header[9] = 6;
				WriteChunk(png, "IHDR", header);
				byte[] raw = new byte[height * (width * 4 + 1)];
				int i = 0;
				for (int y = height - 1; y >= 0; y--)
				{
					raw[i++] = 0;
					for (int x = 0; x < width; x++)
					{
						Color32 c = m_Pixels[y * width + x];
						raw[i++] = c.r;
						raw[i++] = c.g;
						raw[i++] = c.b;
						raw[i++] = c.a;
					}
				}
				WriteChunk(png, "IDAT", Zlib(raw));
				WriteChunk(png, "IEND", new byte[0]);
				return png.ToArray();
			}
		}

		static byte[] Zlib(byte[] data)
		{
			using (MemoryStream output = new MemoryStream())
			{
				output.WriteByte(0x78);
				output.WriteByte(0x9C);
				using (DeflateStream deflate = new DeflateStream(output, CompressionMode.Compress, true))
					deflate.Write(data, 0, data.Length);
				uint a = 1, b = 0;
				foreach (byte d in data)
				{
					a = (a + d) % 65521;
					b = (b + a) % 65521;
				}
				byte[] adler = new byte[4];
				WriteBigEndian(adler, 0, (b << 16) | a);
				output.Write(adler, 0, 4);
				return output.ToArray();
			}
		}

		static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] length = new byte[4];
			WriteBigEndian(length, 0, (uint)data.Length);
			s.Write(length, 0, 4);
			byte[] typeAndData = new byte[4 + data.Length];
			for (int i = 0; i < 4; i++)
				typeAndData[i] = (byte)type[i];
			Array.Copy(data, 0, typeAndData, 4, data.Length);
			s.Write(typeAndData, 0, typeAndData.Length);
			byte[] crc = new byte[4];
			WriteBigEndian(crc, 0, Crc32(typeAndData));
			s.Write(crc, 0, 4);
		}

		static uint Crc32(byte[] data)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte d in data)
			{
				crc ^= d;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			return ~crc;
		}

		static void WriteBigEndian(byte[] buffer, int offset, uint value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth)
		{
			base.width = width;
			base.height = height;
			this.depth = depth;
		}

		public int depth { get; set; }
		public int antiAliasing { get; set; } = 1;

		public void Release() { }

		public static RenderTexture active { get; set; }
	}

	public sealed class Sprite : Object
	{
		Sprite() { }

		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

		// pivot is given relative to the rect (0..1); the sprite's pivot is in pixels, as Unity's.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new Sprite
		{
			texture = texture,
			rect = rect,
			pivot = Vector2.Scale(pivot, rect.size),
			pixelsPerUnit = pixelsPerUnit,
		};
	}

	public static class Graphics
	{
		/// <summary>
		/// Both leave dest as it was in this stub, while Unity draws source into it.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}
}
