// Stand-in for Unity's engine: textures. A Texture2D keeps real pixels: it reads and writes PNG files (8-bit, non-interlaced),
// a RenderTexture only its size (nothing is rendered into it).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; }
	}

	public class Texture2D : Texture
	{
		private int m_Width;
		private int m_Height;
		// Row by row from the bottom row, as in Unity.
		private Color[] m_Pixels;

		public Texture2D() : this(2, 2)
		{
		}

		public Texture2D(int width, int height) : this(width, height, default(TextureFormat), true)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			m_Width = Math.Max(0, width);
			m_Height = Math.Max(0, height);
			m_Pixels = new Color[m_Width * m_Height];
		}

		public override int width { get { return m_Width; } set { } }

		public override int height { get { return m_Height; } set { } }

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
				return;
			m_Pixels[y * m_Width + x] = color;
		}

		public void SetPixels(Color[] colors)
		{
			if (colors == null || colors.Length < m_Pixels.Length)
				throw new ArgumentException("Array size must be at least width*height");
			Array.Copy(colors, m_Pixels, m_Pixels.Length);
		}

		// Nothing to upload: the pixels are already where they are read from.
		public void Apply()
		{
		}

		public bool Resize(int width, int height)
		{
			m_Width = Math.Max(0, width);
			m_Height = Math.Max(0, height);
			m_Pixels = new Color[m_Width * m_Height];
			return true;
		}

		// Reads from the active render target; nothing is rendered here, so the region reads as opaque black.
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			int w = (int)source.width, h = (int)source.height;
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
					SetPixel(destX + x, destY + y, new Color(0f, 0f, 0f, 1f));
		}

		// A real PNG of the pixels (8-bit RGBA).
		public byte[] EncodeToPNG()
		{
			byte[] raw = new byte[(m_Width * 4 + 1) * m_Height];
			int o = 0;
			for (int y = m_Height - 1; y >= 0; y--)
			{
				raw[o++] = 0;
				for (int x = 0; x < m_Width; x++)
				{
					Color c = m_Pixels[y * m_Width + x];
					raw[o++] = ToByte(c.r);
					raw[o++] = ToByte(c.g);
					raw[o++] = ToByte(c.b);
					raw[o++] = ToByte(c.a);
				}
			}
			byte[] compressed;
			using (MemoryStream zs = new MemoryStream())
			{
				using (ZLibStream z = new ZLibStream(zs, CompressionLevel.Optimal, true))
					z.Write(raw, 0, raw.Length);
				compressed = zs.ToArray();
			}
			using (MemoryStream png = new MemoryStream())
			{
				png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
				byte[] header = new byte[13];
				WriteBE(header, 0, (uint)m_Width);
				WriteBE(header, 4, (uint)m_Height);
				header[8] = 8;
				header[9] = 6;
				WriteChunk(png, "IHDR", header);
				WriteChunk(png, "IDAT", compressed);
				WriteChunk(png, "IEND", new byte[0]);
				return png.ToArray();
			}
		}

		// Takes the size and pixels of a PNG (8-bit, non-interlaced, any colour type); of another PNG only its size
		// from the header. False, and the texture unchanged, if the data is no PNG.
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 33 || data[0] != 0x89 || data[1] != 0x50 || data[2] != 0x4E || data[3] != 0x47)
				return false;
			int w = (int)ReadBE(data, 16), h = (int)ReadBE(data, 20);
			int bitDepth = data[24], colorType = data[25], interlace = data[28];
			if (w <= 0 || h <= 0)
				return false;
			Resize(w, h);
			if (bitDepth != 8 || interlace != 0)
				return true;
			try
			{
				DecodePixels(data, colorType);
			}
			catch (Exception)
			{
				// a damaged stream keeps the size only
			}
			return true;
		}

		private void DecodePixels(byte[] data, int colorType)
		{
			int channels;
			switch (colorType)
			{
				case 0: channels = 1; break;
				case 2: channels = 3; break;
				case 3: channels = 1; break;
				case 4: channels = 2; break;
				case 6: channels = 4; break;
				default: return;
			}
			byte[] palette = null;
			byte[] paletteAlpha = null;
			MemoryStream idat = new MemoryStream();
			int pos = 8;
			while (pos + 8 <= data.Length)
			{
				int length = (int)ReadBE(data, pos);
				string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
				if (length < 0 || pos + 12 + length > data.Length)
					break;
				if (type == "IDAT")
					idat.Write(data, pos + 8, length);
				else if (type == "PLTE")
				{
					palette = new byte[length];
					Array.Copy(data, pos + 8, palette, 0, length);
				}
				else if (type == "tRNS")
				{
					paletteAlpha = new byte[length];
					Array.Copy(data, pos + 8, paletteAlpha, 0, length);
				}
				else if (type == "IEND")
					break;
				pos += 12 + length;
			}
			int stride = m_Width * channels;
			byte[] raw = new byte[(stride + 1) * m_Height];
			idat.Position = 0;
			using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
			{
				int read = 0;
				while (read < raw.Length)
				{
					int n = z.Read(raw, read, raw.Length - read);
					if (n <= 0)
						throw new InvalidDataException("PNG data too short");
					read += n;
				}
			}
			byte[] prev = new byte[stride];
			byte[] line = new byte[stride];
			for (int row = 0; row < m_Height; row++)
			{
				int filter = raw[row * (stride + 1)];
				Array.Copy(raw, row * (stride + 1) + 1, line, 0, stride);
				for (int i = 0; i < stride; i++)
				{
					int a = i >= channels ? line[i - channels] : 0;
					int b = prev[i];
					int c = i >= channels ? prev[i - channels] : 0;
					int v = line[i];
					switch (filter)
					{
						case 1: v += a; break;
						case 2: v += b; break;
						case 3: v += (a + b) / 2; break;
						case 4: v += Paeth(a, b, c); break;
					}
					line[i] = (byte)v;
				}
				int y = m_Height - 1 - row;
				for (int x = 0; x < m_Width; x++)
				{
					int k = x * channels;
					Color col;
					switch (colorType)
					{
						case 0: col = new Color(line[k] / 255f, line[k] / 255f, line[k] / 255f, 1f); break;
						case 2: col = new Color(line[k] / 255f, line[k + 1] / 255f, line[k + 2] / 255f, 1f); break;
						case 3:
						{
							int idx = line[k];
							if (palette == null || idx * 3 + 2 >= palette.Length)
								col = new Color(0f, 0f, 0f, 1f);
							else
								col = new Color(palette[idx * 3] / 255f, palette[idx * 3 + 1] / 255f, palette[idx * 3 + 2] / 255f,
									paletteAlpha != null && idx < paletteAlpha.Length ? paletteAlpha[idx] / 255f : 1f);
							break;
						}
						case 4: col = new Color(line[k] / 255f, line[k] / 255f, line[k] / 255f, line[k + 1] / 255f); break;
						default: col = new Color(line[k] / 255f, line[k + 1] / 255f, line[k + 2] / 255f, line[k + 3] / 255f); break;
					}
					m_Pixels[y * m_Width + x] = col;
				}
				byte[] t = prev;
				prev = line;
				line = t;
			}
		}

		private static int Paeth(int a, int b, int c)
		{
			int p = a + b - c;
			int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
			if (pa <= pb && pa <= pc)
				return a;
			return pb <= pc ? b : c;
		}

		private static byte ToByte(float v)
		{
			if (v <= 0f) return 0;
			if (v >= 1f) return 255;
			return (byte)Math.Round(v * 255f);
		}

		private static uint ReadBE(byte[] data, int offset)
		{
			return ((uint)data[offset] << 24) | ((uint)data[offset + 1] << 16) | ((uint)data[offset + 2] << 8) | data[offset + 3];
		}

		private static void WriteBE(byte[] data, int offset, uint value)
		{
			data[offset] = (byte)(value >> 24);
			data[offset + 1] = (byte)(value >> 16);
			data[offset + 2] = (byte)(value >> 8);
			data[offset + 3] = (byte)value;
		}

		private static void WriteChunk(Stream s, string type, byte[] body)
		{
			byte[] len = new byte[4];
			WriteBE(len, 0, (uint)body.Length);
			s.Write(len, 0, 4);
			byte[] typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
			s.Write(typeBytes, 0, 4);
			s.Write(body, 0, body.Length);
			uint crc = Crc32(typeBytes, 0xFFFFFFFFu);
			crc = Crc32(body, crc) ^ 0xFFFFFFFFu;
			byte[] crcBytes = new byte[4];
			WriteBE(crcBytes, 0, crc);
			s.Write(crcBytes, 0, 4);
		}

		private static uint[] s_CrcTable;

		private static uint Crc32(byte[] bytes, uint crc)
		{
			if (s_CrcTable == null)
			{
				uint[] table = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					table[n] = c;
				}
				s_CrcTable = table;
			}
			foreach (byte b in bytes)
				crc = s_CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			return crc;
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }

		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public int antiAliasing { get; set; } = 1;

		public RenderTexture()
		{
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
			this.format = format;
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format)
		{
		}

		public bool Create()
		{
			return true;
		}

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
		{
			RenderTexture rt = new RenderTexture(width, height, depthBuffer, format, readWrite);
			rt.antiAliasing = Math.Max(1, antiAliasing);
			return rt;
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
		}
	}
}
