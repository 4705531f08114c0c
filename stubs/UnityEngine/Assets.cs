// Stand-in for Unity's engine (UnityEngine): textures, audio, movies, materials, GL, cameras, GUI elements,
// renderers and animations. They keep their state and draw nothing; Texture2D holds real pixels and encodes PNG.
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
	public enum AudioVelocityUpdateMode { Auto, Fixed, Dynamic }

	public class Texture : Object
	{
		internal int w = 128, h = 128;

		public virtual int width { get { return w; } }
		public virtual int height { get { return h; } }
	}

	public class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			w = Math.Max(0, width);
			h = Math.Max(0, height);
			pixels = new Color[w * h];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < w && y < h)
				pixels[y * w + x] = color;
		}

		/// <summary>
		/// Coordinates outside the texture are clamped to the nearest edge pixel whatever the wrap
		/// mode, while Unity clamps or repeats them according to the texture's wrap mode.
		/// </summary>
		public Color GetPixel(int x, int y)
		{
			if (w == 0 || h == 0)
				return Color.clear;
			return pixels[Math.Min(Math.Max(y, 0), h - 1) * w + Math.Min(Math.Max(x, 0), w - 1)];
		}

		public Color[] GetPixels() { return (Color[])pixels.Clone(); }
		public void SetPixels(Color[] colors) { SetPixels(0, 0, w, h, colors); }
		/// <summary>
		/// The mip level is ignored and level 0 is written, unlike Unity, which writes the given
		/// mip level.
		/// </summary>
		public void SetPixels(Color[] colors, int miplevel) { SetPixels(colors); }

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					if (j * blockWidth + i < colors.Length)
						SetPixel(x + i, y + j, colors[j * blockWidth + i]);
		}

		public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
		{
			w = width;
			h = height;
			pixels = new Color[w * h];
			return true;
		}

		/// <summary>
		/// Apply does nothing here; in Unity pixel changes reach the GPU only after Apply, but here
		/// GetPixel and EncodeToPNG see them at once.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }

		// The stand-in's screen is blank (black).
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int j = 0; j < (int)source.height; j++)
				for (int i = 0; i < (int)source.width; i++)
					SetPixel(destX + i, destY + j, Color.black);
		}

		public byte[] EncodeToPNG()
		{
			MemoryStream raw = new MemoryStream();
			for (int y = h - 1; y >= 0; y--)	// PNG rows run top-down, Unity's bottom-up
			{
				raw.WriteByte(0);
				for (int x = 0; x < w; x++)
				{
					Color c = pixels[y * w + x];
					raw.WriteByte((byte)Mathf.RoundToInt(Mathf.Clamp01(c.r) * 255f));
					raw.WriteByte((byte)Mathf.RoundToInt(Mathf.Clamp01(c.g) * 255f));
					raw.WriteByte((byte)Mathf.RoundToInt(Mathf.Clamp01(c.b) * 255f));
					raw.WriteByte((byte)Mathf.RoundToInt(Mathf.Clamp01(c.a) * 255f));
				}
			}
			MemoryStream z = new MemoryStream();
			using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true))
				raw.WriteTo(zs);
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] ihdr = new byte[13];
			BE(ihdr, 0, (uint)w);
			BE(ihdr, 4, (uint)h);
			ihdr[8] = 8;
			ihdr[9] = 6;
			Chunk(png, "IHDR", ihdr);
			Chunk(png, "IDAT", z.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void BE(byte[] b, int at, uint v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] head = new byte[8];
			BE(head, 0, (uint)data.Length);
			for (int i = 0; i < 4; i++)
				head[4 + i] = (byte)type[i];
			s.Write(head, 0, 8);
			s.Write(data, 0, data.Length);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < 8 + data.Length; i++)
			{
				crc ^= i < 8 ? head[i] : data[i - 8];
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			byte[] c = new byte[4];
			BE(c, 0, ~crc);
			s.Write(c, 0, 4);
		}
	}

	public sealed class AudioClip : Object
	{
		public float length { get; internal set; }
		public bool isReadyToPlay { get { return true; } }
	}

	// The play position of a clip or movie: started, paused at a time, or stopped.
	internal sealed class PlayClock
	{
		float startTime, pausedAt;
		internal bool playing, paused;

		internal float Elapsed { get { return paused ? pausedAt : Time.time - startTime; } }

		internal void Seek(float t) { startTime = Time.time - t; pausedAt = t; }

		internal void Play()
		{
			startTime = Time.time - (paused ? pausedAt : 0f);
			playing = true;
			paused = false;
		}

		internal void Pause()
		{
			if (!playing)
				return;
			pausedAt = Time.time - startTime;
			playing = false;
			paused = true;
		}

		internal void Stop() { playing = paused = false; }
	}

	public sealed class AudioSource : Behaviour
	{
		readonly PlayClock clock = new PlayClock();

		public AudioClip clip { get; set; }
		public float volume { get; set; }
		public float pitch { get; set; }
		public bool loop { get; set; }
		public bool playOnAwake { get; set; }
		public AudioVelocityUpdateMode velocityUpdateMode { get; set; }

		public AudioSource()
		{
			volume = 1f;
			pitch = 1f;
			playOnAwake = true;
		}

		/// <summary>
		/// Pitch is ignored, so time advances at one second per second of Time.time, while in Unity
		/// a pitch other than 1 changes the playback rate.
		/// </summary>
		public float time
		{
			get
			{
				if (!clock.playing && !clock.paused)
					return 0f;
				float t = clock.Elapsed;
				return loop && clip != null && clip.length > 0f ? t % clip.length : t;
			}
			set { clock.Seek(value); }
		}

		public bool isPlaying { get { return clock.playing && clip != null && (loop || clock.Elapsed < clip.length); } }

		public void Play() { clock.Play(); }

		public void Pause() { clock.Pause(); }

		public void Stop() { clock.Stop(); }
	}

	public sealed class MovieTexture : Texture
	{
		readonly PlayClock clock = new PlayClock();

		public AudioClip audioClip { get; internal set; }
		public float duration { get; internal set; }
		public bool loop { get; set; }
		public bool isReadyToPlay { get { return true; } }
		public bool isPlaying { get { return clock.playing && (loop || clock.Elapsed < duration); } }

		public void Play() { clock.Play(); }

		public void Pause() { clock.Pause(); }

		public void Stop() { clock.Stop(); }
	}

	public sealed class TextAsset : Object
	{
		public string text { get; internal set; }
		public byte[] bytes { get; internal set; }
	}

	public sealed class Shader : Object
	{
	}

	public class Material : Object
	{
		public Color color { get; set; }
		public Shader shader { get; set; }

		/// <summary>
		/// The shader source in contents is ignored and an empty Shader is made, while Unity builds
		/// the material's shader from that source.
		/// </summary>
		public Material(string contents)
		{
			color = Color.white;
			shader = new Shader();
		}

		/// <summary>
		/// Always true here, while Unity returns false when the pass should not be rendered.
		/// </summary>
		public bool SetPass(int pass) { return true; }
	}

	public sealed class GL
	{
		public const int TRIANGLES = 4;
		public const int TRIANGLE_STRIP = 5;
		public const int QUADS = 7;
		public const int LINES = 1;

		static Matrix4x4 m_modelview = Matrix4x4.identity;
		public static Matrix4x4 modelview { get { return m_modelview; } set { m_modelview = value; } }

		public static void Begin(int mode) { }
		public static void End() { }
		public static void Color(Color c) { }
		public static void Vertex(Vector3 v) { }
		public static void Vertex3(float x, float y, float z) { }
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadPixelMatrix() { }
		public static void Viewport(Rect pixelRect) { }
	}

	public sealed class Camera : Behaviour
	{
		public CameraClearFlags clearFlags { get; set; }
		public int cullingMask { get; set; }
		public float depth { get; set; }

		// The first enabled camera tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (GameObject g in Engine.objects)
					if (!g.destroyed && g.activeInHierarchy && g.tag == "MainCamera")
					{
						Camera c = g.GetComponent(typeof(Camera)) as Camera;
						if (c != null && c.enabled)
							return c;
					}
				return null;
			}
		}

		// An orthographic pixel camera: screen points are world points.
		public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
	}

	public class GUIElement : Behaviour
	{
		public virtual Rect GetScreenRect() { return new Rect(0f, 0f, 0f, 0f); }
	}

	public sealed class GUITexture : GUIElement
	{
		public Texture texture { get; set; }
		public Rect pixelInset { get; set; }

		public override Rect GetScreenRect() { return pixelInset; }
	}

	public sealed class GUIText : GUIElement
	{
		public string text { get; set; }
		public Font font { get; set; }
		public Material material { get; set; }
		public Vector2 pixelOffset { get; set; }
		public TextAnchor anchor { get; set; }
		public TextAlignment alignment { get; set; }

		public GUIText()
		{
			material = new Material("");
		}

		public override Rect GetScreenRect()
		{
			GUIStyle st = new GUIStyle();
			st.font = font;
			Vector2 size = st.CalcSize(new GUIContent(text));
			return new Rect(pixelOffset.x, pixelOffset.y, size.x, size.y);
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		Material m_material;

		public Material material { get { if (m_material == null) m_material = new Material(""); return m_material; } set { m_material = value; } }
	}

	// A box of `size` scaled by its object's scale; when two boxes, one a trigger, begin to overlap, both objects get
	// OnTriggerEnter (the whole of the physics the scripts use).
	public class Collider : Component
	{
		public bool isTrigger;
		public Vector3 size = Vector3.one;

		internal bool Overlaps(Collider other)
		{
			Vector3 d = transform.position - other.transform.position;
			Vector3 e = (Vector3.Scale(transform.lossyScale, size) + Vector3.Scale(other.transform.lossyScale, other.size)) * 0.5f;
			return Mathf.Abs(d.x) < Mathf.Abs(e.x) && Mathf.Abs(d.y) < Mathf.Abs(e.y) && Mathf.Abs(d.z) < Mathf.Abs(e.z);
		}
	}

	public sealed class LineRenderer : Renderer
	{
		Vector3[] positions = new Vector3[0];

		public void SetVertexCount(int count) { Array.Resize(ref positions, count); }
		public void SetPosition(int index, Vector3 position) { positions[index] = position; }
	}

	// A clip asset: here only its length, which the scene that holds it gives.
	public sealed class AnimationClip : Object
	{
		public float length { get; set; }
	}

	public sealed class AnimationState
	{
		public string name { get; set; }
		public float speed { get; set; }
		public float time { get; set; }
		public float length { get; internal set; }
	}

	// Plays its clips once, each at its state's speed; the time played is counted from Time.time when asked.
	public sealed class Animation : Behaviour, IEnumerable
	{
		readonly System.Collections.Generic.List<AnimationState> states = new System.Collections.Generic.List<AnimationState>();
		bool playing;
		float last;

		public void AddClip(AnimationClip clip, string newName) { states.Add(new AnimationState { name = newName, speed = 1f, length = clip.length }); }
		public bool isPlaying { get { Advance(); return playing; } }
		/// <summary>
		/// Every added clip's state advances together here, while Unity's Play() with no arguments
		/// starts only the default animation.
		/// </summary>
		public bool Play() { Advance(); playing = true; return true; }
		public void Stop() { Advance(); playing = false; }
		public void Rewind() { foreach (AnimationState s in states) s.time = 0f; }
		public IEnumerator GetEnumerator() { Advance(); return states.ToArray().GetEnumerator(); }

		void Advance()
		{
			if (playing && states.Count > 0)
			{
				bool done = true;
				foreach (AnimationState s in states)
				{
					s.time += (Time.time - last) * s.speed;
					done &= s.time >= s.length;
				}
				playing = !done;
			}
			last = Time.time;
		}
	}
}
