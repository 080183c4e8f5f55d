// Stand-in for Unity's UnityEngine API (not Unity's code): only what the plug-in calls.
// Materials hold named properties; textures hold real RGBA pixels (PNG/JPG through StbImageSharp,
// PNG out through StbImageWriteSharp). Nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	/// <summary>Pixel formats (Unity's values).</summary>
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14 }

	/// <summary>How coordinates outside 0..1 are handled.</summary>
	public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

	/// <summary>Texture filtering.</summary>
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

	/// <summary>A shader known only by name.</summary>
	public sealed class Shader : Object
	{
		private static readonly Dictionary<string, Shader> ms_kShaders = new Dictionary<string, Shader>();

		private Shader() { }

		/// <summary>The shader of that name (one per name; any name exists here).</summary>
		public static Shader Find(string name)
		{
			if (name == null) return null;
			Shader kShader;
			if (!ms_kShaders.TryGetValue(name, out kShader) || kShader == null)
			{
				kShader = new Shader();
				kShader.name = name;
				ms_kShaders[name] = kShader;
			}
			return kShader;
		}

		/// <summary>Always true here.</summary>
		public bool isSupported { get { return true; } }
		/// <summary>Geometry queue (2000).</summary>
		public int renderQueue { get { return 2000; } }
	}

	/// <summary>A shader with named texture, float, color and vector values.</summary>
	public class Material : Object
	{
		private Shader m_kShader;
		private int m_nRenderQueue = -1;
		private Dictionary<string, Texture> m_kTextures = new Dictionary<string, Texture>();
		private Dictionary<string, float> m_kFloats = new Dictionary<string, float>();
		private Dictionary<string, Color> m_kColors = new Dictionary<string, Color>();
		private Dictionary<string, Vector4> m_kVectors = new Dictionary<string, Vector4>();

		/// <summary>New material using the shader.</summary>
		public Material(Shader shader) { m_kShader = shader; }

		/// <summary>Copy of the material: shader, name, queue and all property values.</summary>
		public Material(Material source)
		{
			m_kShader = source.m_kShader;
			name = source.name;
			m_nRenderQueue = source.m_nRenderQueue;
			m_kTextures = new Dictionary<string, Texture>(source.m_kTextures);
			m_kFloats = new Dictionary<string, float>(source.m_kFloats);
			m_kColors = new Dictionary<string, Color>(source.m_kColors);
			m_kVectors = new Dictionary<string, Vector4>(source.m_kVectors);
		}

		public Shader shader { get { return m_kShader; } set { m_kShader = value; } }

		/// <summary>Draw order; -1 (or below) means the shader's queue.</summary>
		public int renderQueue
		{
			get { return m_nRenderQueue < 0 && m_kShader != null ? m_kShader.renderQueue : m_nRenderQueue; }
			set { m_nRenderQueue = value; }
		}

		/// <summary>"_Color".</summary>
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		/// <summary>"_MainTex".</summary>
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		/// <summary>True when the property has been set on this material (the stand-in shader declares none).</summary>
		public bool HasProperty(string propertyName)
		{
			return m_kTextures.ContainsKey(propertyName) || m_kFloats.ContainsKey(propertyName) || m_kColors.ContainsKey(propertyName) || m_kVectors.ContainsKey(propertyName);
		}

		public void SetTexture(string propertyName, Texture value) { m_kTextures[propertyName] = value; }
		/// <summary>The texture, or null when unset.</summary>
		public Texture GetTexture(string propertyName) { Texture k; return m_kTextures.TryGetValue(propertyName, out k) ? k : null; }
		public void SetFloat(string propertyName, float value) { m_kFloats[propertyName] = value; }
		/// <summary>The value, or 0 when unset.</summary>
		public float GetFloat(string propertyName) { float f; return m_kFloats.TryGetValue(propertyName, out f) ? f : 0f; }
		/// <summary>Stored as a float, as Unity does.</summary>
		public void SetInt(string propertyName, int value) { SetFloat(propertyName, value); }
		public int GetInt(string propertyName) { return (int)GetFloat(propertyName); }
		public void SetColor(string propertyName, Color value) { m_kColors[propertyName] = value; }
		/// <summary>The colour, or white when unset (the usual shader default).</summary>
		public Color GetColor(string propertyName) { Color c; return m_kColors.TryGetValue(propertyName, out c) ? c : Color.white; }
		public void SetVector(string propertyName, Vector4 value) { m_kVectors[propertyName] = value; }
		public Vector4 GetVector(string propertyName) { Vector4 v; return m_kVectors.TryGetValue(propertyName, out v) ? v : Vector4.zero; }
	}

	/// <summary>Base of all textures.</summary>
	public class Texture : Object
	{
		internal int m_nWidth, m_nHeight;
		/// <summary>Width in pixels.</summary>
		public int width { get { return m_nWidth; } }
		/// <summary>Height in pixels.</summary>
		public int height { get { return m_nHeight; } }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
	}

	/// <summary>A readable RGBA texture. Pixel row 0 is the bottom row, as in Unity.</summary>
	public sealed class Texture2D : Texture
	{
		private Color[] m_aPixels;
		private TextureFormat m_eFormat;

		/// <summary>New RGBA32 texture with mipmaps, all pixels transparent black.</summary>
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		/// <summary>New texture, all pixels transparent black.</summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_nWidth = Math.Max(width, 0);
			m_nHeight = Math.Max(height, 0);
			m_eFormat = format;
			m_aPixels = new Color[m_nWidth * m_nHeight];
		}

		public TextureFormat format { get { return m_eFormat; } }

		private int Coord(int n, int nSize)
		{
			if (wrapMode == TextureWrapMode.Repeat) return ((n % nSize) + nSize) % nSize;
			return Math.Min(Math.Max(n, 0), nSize - 1);
		}

		/// <summary>Pixel at (x, y) from the bottom left; outside coordinates wrap or clamp by wrapMode.</summary>
		public Color GetPixel(int x, int y)
		{
			if (m_aPixels.Length == 0) return Color.clear;
			return m_aPixels[Coord(y, m_nHeight) * m_nWidth + Coord(x, m_nWidth)];
		}

		/// <summary>Sets one pixel; outside coordinates wrap or clamp by wrapMode.</summary>
		public void SetPixel(int x, int y, Color color)
		{
			if (m_aPixels.Length != 0) m_aPixels[Coord(y, m_nHeight) * m_nWidth + Coord(x, m_nWidth)] = color;
		}

		/// <summary>All pixels, row by row from the bottom (copy).</summary>
		public Color[] GetPixels() { return (Color[])m_aPixels.Clone(); }

		/// <summary>A block of pixels, row by row from its bottom.</summary>
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			Color[] a = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				Array.Copy(m_aPixels, (y + j) * m_nWidth + x, a, j * blockWidth, blockWidth);
			return a;
		}

		/// <summary>Sets all pixels (the array must hold width*height colours).</summary>
		public void SetPixels(Color[] colors)
		{
			if (colors == null || colors.Length != m_aPixels.Length) throw new ArgumentException("Array size must be at least width*height");
			m_aPixels = (Color[])colors.Clone();
		}

		/// <summary>Sets a block of pixels.</summary>
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int j = 0; j < blockHeight; j++)
				Array.Copy(colors, j * blockWidth, m_aPixels, (y + j) * m_nWidth + x, blockWidth);
		}

		/// <summary>All pixels as bytes.</summary>
		public Color32[] GetPixels32()
		{
			Color32[] a = new Color32[m_aPixels.Length];
			for (int i = 0; i < a.Length; i++) a[i] = ToColor32(m_aPixels[i]);
			return a;
		}

		/// <summary>Sets all pixels from bytes.</summary>
		public void SetPixels32(Color32[] colors)
		{
			if (colors == null || colors.Length != m_aPixels.Length) throw new ArgumentException("Array size must be at least width*height");
			for (int i = 0; i < colors.Length; i++)
				m_aPixels[i] = new Color(colors[i].r / 255f, colors[i].g / 255f, colors[i].b / 255f, colors[i].a / 255f);
		}

		/// <summary>No-op: there is no GPU copy.</summary>
		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

		/// <summary>Nothing is rendered here, so the pixels stay as they are.</summary>
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) { }

		/// <summary>Decodes PNG or JPG bytes; the texture takes the image's size. False when the data is not an image.</summary>
		public bool LoadImage(byte[] data)
		{
			StbImageSharp.ImageResult kImage;
			try
			{
				kImage = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
			}
			catch (Exception)
			{
				return false;
			}
			m_nWidth = kImage.Width;
			m_nHeight = kImage.Height;
			m_eFormat = TextureFormat.RGBA32;
			m_aPixels = new Color[m_nWidth * m_nHeight];
			for (int y = 0; y < m_nHeight; y++)
			{
				int nSrc = (m_nHeight - 1 - y) * m_nWidth * 4;
				for (int x = 0; x < m_nWidth; x++, nSrc += 4)
					m_aPixels[y * m_nWidth + x] = new Color(kImage.Data[nSrc] / 255f, kImage.Data[nSrc + 1] / 255f, kImage.Data[nSrc + 2] / 255f, kImage.Data[nSrc + 3] / 255f);
			}
			return true;
		}

		/// <summary>The pixels as an RGBA PNG file.</summary>
		public byte[] EncodeToPNG()
		{
			byte[] aData = new byte[m_nWidth * m_nHeight * 4];
			for (int y = 0; y < m_nHeight; y++)
			{
				int nDst = (m_nHeight - 1 - y) * m_nWidth * 4;
				for (int x = 0; x < m_nWidth; x++, nDst += 4)
				{
					Color32 c = ToColor32(m_aPixels[y * m_nWidth + x]);
					aData[nDst] = c.r; aData[nDst + 1] = c.g; aData[nDst + 2] = c.b; aData[nDst + 3] = c.a;
				}
			}
			using (MemoryStream kStream = new MemoryStream())
			{
				new StbImageWriteSharp.ImageWriter().WritePng(aData, m_nWidth, m_nHeight, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, kStream);
				return kStream.ToArray();
			}
		}

		private static byte ToByte(float f) { return (byte)Math.Round(Math.Min(Math.Max(f, 0f), 1f) * 255f); }
		private static Color32 ToColor32(Color c) { return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a)); }
	}

	/// <summary>A render target; nothing is rendered into it here.</summary>
	public class RenderTexture : Texture
	{
		/// <summary>The render target in use (null = the screen).</summary>
		public static RenderTexture active;
		public int depth;

		public RenderTexture(int width, int height, int depth)
		{
			m_nWidth = width;
			m_nHeight = height;
			this.depth = depth;
		}

		/// <summary>No-op: no GPU memory is held.</summary>
		public void Release() { }
	}
}
