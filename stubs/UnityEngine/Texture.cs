// Stand-in for UnityEngine.Texture, Texture2D, RenderTexture, Cubemap, Sprite and ImageConversion (Unity engine): sizes are kept and no pixels are drawn; LoadImage takes a PNG or JPEG image's size.
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FilterMode
	{
		Bilinear = 1
	}

	public enum TextureFormat
	{
		RGBA32 = 4
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0
	}

	public class Texture : Object
	{
		internal int m_width = 2;
		internal int m_height = 2;

		public int width
		{
			get { return m_width; }
		}

		public int height
		{
			get { return m_height; }
		}

		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public sealed class Texture2D : Texture
	{
		/// <summary>The encoded image that LoadImage was given.</summary>
		internal byte[] m_encoded;

		Texture2D()
		{
		}

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			m_width = width;
			m_height = height;
		}

		/// <summary>The image as PNG: the PNG it was loaded from, else a blank (transparent) PNG of its size.</summary>
		public byte[] EncodeToPNG()
		{
			if (m_encoded != null && ImageConversion.IsPng(m_encoded))
			{
				return m_encoded;
			}
			return ImageConversion.BlankPng(m_width, m_height);
		}
	}

	public static class ImageConversion
	{
		/// <summary>Takes the size of a PNG or JPEG image into the texture; answers false for other data. No pixels are decoded.</summary>
		public static bool LoadImage(this Texture2D tex, byte[] data)
		{
			if (data == null)
			{
				return false;
			}
			if (IsPng(data) && data.Length >= 24)
			{
				tex.m_width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				tex.m_height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
				tex.m_encoded = data;
				return true;
			}
			if (data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
			{
				for (int i = 2; i + 8 < data.Length;)
				{
					if (data[i] != 0xFF)
					{
						return false;
					}
					byte marker = data[i + 1];
					int length = (data[i + 2] << 8) | data[i + 3];
					if (marker >= 0xC0 && marker <= 0xC3)
					{
						tex.m_height = (data[i + 5] << 8) | data[i + 6];
						tex.m_width = (data[i + 7] << 8) | data[i + 8];
						tex.m_encoded = data;
						return true;
					}
					i += 2 + length;
				}
			}
			return false;
		}

		internal static bool IsPng(byte[] data)
		{
			return data.Length > 8 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G';
		}

		/// <summary>A PNG of the given size whose pixels are all transparent.</summary>
		internal static byte[] BlankPng(int width, int height)
		{
			byte[] raw = new byte[height * (1 + width * 4)];
			using (MemoryStream zipped = new MemoryStream())
			{
				using (ZLibStream z = new ZLibStream(zipped, CompressionLevel.Optimal, true))
				{
					z.Write(raw, 0, raw.Length);
				}
				using (MemoryStream png = new MemoryStream())
				{
					png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, 0, 8);
					byte[] header = new byte[13];
					WriteBigEndian(header, 0, (uint)width);
					WriteBigEndian(header, 4, (uint)height);
					header[8] = 8;
					header[9] = 6;
					WriteChunk(png, "IHDR", header);
					WriteChunk(png, "IDAT", zipped.ToArray());
					WriteChunk(png, "IEND", new byte[0]);
					return png.ToArray();
				}
			}
		}

		static void WriteChunk(Stream stream, string type, byte[] data)
		{
			byte[] chunk = new byte[data.Length + 12];
			WriteBigEndian(chunk, 0, (uint)data.Length);
			for (int i = 0; i < 4; ++i)
			{
				chunk[4 + i] = (byte)type[i];
			}
			Array.Copy(data, 0, chunk, 8, data.Length);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < data.Length + 8; ++i)
			{
				crc ^= chunk[i];
				for (int bit = 0; bit < 8; ++bit)
				{
					crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
				}
			}
			WriteBigEndian(chunk, data.Length + 8, ~crc);
			stream.Write(chunk, 0, chunk.Length);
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
		RenderTexture()
		{
		}

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.ARGB32)
		{
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_width = width;
			m_height = height;
			this.format = format;
		}

		public RenderTextureFormat format { get; set; }

		static readonly List<RenderTexture> s_released = new List<RenderTexture>();

		/// <summary>A render texture of that size and format: one released earlier, else a new one.</summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			RenderTexture found = s_released.Find(t => t.width == width && t.height == height && t.format == format);
			if (found != null)
			{
				s_released.Remove(found);
				return found;
			}
			return new RenderTexture(width, height, depthBuffer, format);
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp != null && !s_released.Contains(temp))
			{
				s_released.Add(temp);
			}
		}
	}

	public sealed class Cubemap : Texture
	{
	}

	/// <summary>A part of a texture; a blank sprite (missing art) covers the whole of a blank texture.</summary>
	public sealed class Sprite : Object
	{
		readonly Texture2D m_texture = new Texture2D(2, 2);

		Sprite()
		{
		}

		public Texture2D texture
		{
			get { return m_texture; }
		}

		public Rect textureRect
		{
			get { return new Rect(0f, 0f, m_texture.width, m_texture.height); }
		}
	}
}
