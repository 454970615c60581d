// Stand-in for the Unity engine: blank asset types (textures, sprites, materials, shaders, fonts, scriptable objects)
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextureWrapMode { Repeat, Clamp }

	public enum FilterMode { Bilinear, Trilinear }

	public enum TextureFormat { ARGB32 }

	public class Texture : Object
	{
		public virtual int width { get; set; } = 2;
		public virtual int height { get; set; } = 2;
		public TextureWrapMode wrapMode { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		// Pixels are not kept, so the format does not matter.
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

		byte[] png;

		// Pixels are not decoded; a PNG's size is read from its header and its bytes are kept.
		public bool LoadImage(byte[] data)
		{
			// Any non-empty data gives true, even bytes that are not a PNG (the size then stays as
			// it was); Unity returns false for data it cannot decode.
			if (data == null || data.Length == 0) return false;
			png = null;
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
				png = (byte[])data.Clone();
			}
			return true;
		}

		// The PNG loaded, else a transparent PNG of this size.
		public byte[] EncodeToPNG() { return png != null ? (byte[])png.Clone() : BlankPng.Encode(width, height); }
	}

	public class Sprite : Object
	{
		float pixelsPerUnit = 100f;

		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Rect textureRect { get { return rect; } }

		public Bounds bounds
		{
			get
			{
				return new Bounds { size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0.2f) };
			}
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }

		/// <summary>
		/// The pivot is ignored, so bounds are always centred on the origin; in Unity the pivot
		/// moves the bounds' center.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			return new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
		}
	}

	public class Shader : Object
	{
		/// <summary>
		/// This always returns a new shader; Unity's Shader.Find returns null for a name it does
		/// not know.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> properties = new Dictionary<string, object>();

		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }
		public Color color { get; set; } = Color.white;
		public Vector2 mainTextureOffset { get; set; }

		// Without shaders, a material has the properties that were set on it.
		public bool HasProperty(string name) { return properties.ContainsKey(name); }

		public void SetFloat(string name, float value) { properties[name] = value; }

		public void SetTexture(string name, Texture value) { properties[name] = value; }

		public void SetColor(string name, Color value) { properties[name] = value; }

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : "";
		}

		public Material(Material source)
		{
			shader = source.shader;
			mainTexture = source.mainTexture;
			color = source.color;
			mainTextureOffset = source.mainTextureOffset;
			foreach (KeyValuePair<string, object> p in source.properties) properties[p.Key] = p.Value;
			name = source.name;
		}
	}

	public class Font : Object { }

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			Lifecycle.Message(type, "Awake")?.Invoke(so, null);
			Lifecycle.Message(type, "OnEnable")?.Invoke(so, null);
			return so;
		}
	}
}
