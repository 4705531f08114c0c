// Stand-in for Unity's engine (UnityEngine): Resources, WWW and AssetBundle.
// Resources reads the app's Resources folders copied to the output; WWW reads file:// URLs;
// AssetBundle reads the stand-in's own plain format (line 1 the bundle's name, then one asset path a line,
// optionally a TAB and "WxH" for textures or seconds for audio/video; the type from the extension, else from
// the folder: audio/ and video/ hold clips).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class Resources
	{
		static Dictionary<string, string> index;
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		static void BuildIndex()
		{
			index = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string dir in Directory.GetDirectories(AppContext.BaseDirectory, "*", SearchOption.AllDirectories))
			{
				if (!string.Equals(Path.GetFileName(dir), "Resources", StringComparison.OrdinalIgnoreCase))
					continue;
				foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
				{
					string ext = Path.GetExtension(f).ToLowerInvariant();
					if (ext == ".cs" || ext == ".meta")
						continue;
					string rel = Path.GetRelativePath(dir, f).Replace('\\', '/');
					rel = rel.Substring(0, rel.Length - ext.Length);
					if (!index.ContainsKey(rel))
						index[rel] = f;
				}
			}
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			lock (loaded)
			{
				if (index == null)
					BuildIndex();
				string file;
				if (path == null || !index.TryGetValue(path, out file))
					return null;
				Object o;
				if (!loaded.TryGetValue(file, out o))
				{
					o = Placeholder(file);
					loaded[file] = o;
				}
				return o != null && systemTypeInstance.IsInstanceOfType(o) ? o : null;
			}
		}

		static Object Placeholder(string file)
		{
			string name = Path.GetFileNameWithoutExtension(file);
			switch (Path.GetExtension(file).ToLowerInvariant())
			{
			case ".ttf":
			case ".otf":
			case ".fontsettings":
				return new Font(name);
			case ".png":
			case ".jpg":
			case ".jpeg":
			case ".tga":
			case ".psd":
			case ".bmp":
			case ".gif":
			case ".tif":
			case ".tiff":
				// Every image loads as a blank 128x128 texture and every sound as a 10-second
				// clip, whatever the file holds. Unity decodes the real asset.
				return new Texture2D(128, 128) { name = name };
			case ".wav":
			case ".ogg":
			case ".mp3":
				return new AudioClip { name = name, length = 10f };
			case ".txt":
			case ".xml":
			case ".bytes":
				return new TextAsset { name = name, text = File.ReadAllText(file), bytes = File.ReadAllBytes(file) };
			}
			// Any other file type, such as a prefab, gives null here, though Unity's
			// Resources.Load returns it.
			return null;
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public float progress { get { return isDone ? 1f : 0f; } }
	}

	public sealed class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public sealed class AssetBundle : Object
	{
		readonly string[] entries;
		readonly string[] attrs;
		readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		internal AssetBundle(string text)
		{
			string[] lines = text.Replace("\r", "").TrimEnd('\n').Split('\n');
			entries = new string[lines.Length];
			attrs = new string[lines.Length];
			for (int i = 0; i < lines.Length; i++)
			{
				int tab = lines[i].IndexOf('\t');
				entries[i] = tab < 0 ? lines[i] : lines[i].Substring(0, tab);
				attrs[i] = tab < 0 ? "" : lines[i].Substring(tab + 1).Trim();
			}
			name = entries[0];
		}

		public Object Load(string name)
		{
			return Load(name, typeof(Object));
		}

		public Object Load(string name, Type type)
		{
			Object o;
			if (!assets.TryGetValue(name, out o))
			{
				o = Make(name);
				if (o != null)
					assets[name] = o;
			}
			return o != null && type.IsInstanceOfType(o) ? o : null;
		}

		public AssetBundleRequest LoadAsync(string name, Type type)
		{
			// This finishes before returning, so the request is already done, unlike Unity's
			// background load.
			return new AssetBundleRequest { asset = Load(name, type), isDone = true };
		}

		Object Make(string assetName)
		{
			if (assetName == "Manifest")
			{
				GameObject go = new GameObject("Manifest", false);
				Component m = go.AddComponent("AssetBundleManifest");
				if (m != null)
					m.GetType().GetField("entries").SetValue(m, entries.Clone());
				return go;
			}
			int i;
			if (!assetName.StartsWith("asset") || !int.TryParse(assetName.Substring(5), out i) || i < 0 || i >= entries.Length)
				return null;
			string path = entries[i], attr = attrs[i];
			float seconds;
			if (!float.TryParse(attr, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))
				seconds = 10f;
			string ext = Path.GetExtension(path).ToLowerInvariant();
			if (ext == "")
				ext = path.StartsWith("video/") ? ".ogv" : path.StartsWith("audio/") ? ".wav" : ext;
			switch (ext)
			{
			case ".wav":
			case ".ogg":
			case ".mp3":
				return new AudioClip { name = path, length = seconds };
			case ".ogv":
			case ".mov":
			case ".mp4":
			case ".avi":
				return new MovieTexture { name = path, duration = seconds, audioClip = new AudioClip { name = path, length = seconds } };
			}
			Texture2D tex = null;
			string[] wh = attr.Split('x');
			int w, h;
			if (wh.Length == 2 && int.TryParse(wh[0], out w) && int.TryParse(wh[1], out h))
				tex = new Texture2D(w, h);
			if (tex == null)
				tex = new Texture2D(128, 128);
			tex.name = path;
			return tex;
		}
	}

	public sealed class WWW
	{
		public string url { get; private set; }
		public bool isDone { get; private set; }
		public string error { get; private set; }
		public byte[] bytes { get; private set; }

		public WWW(string url)
		{
			this.url = url;
			bytes = new byte[0];
			try
			{
				Uri uri = new Uri(url);
				// Only file URLs are read, and synchronously, so isDone is true once the
				// constructor returns. Unity's WWW also fetches http and https in the background.
				if (uri.Scheme != "file")
					error = "Unsupported URL: " + url;
				else
					bytes = File.ReadAllBytes(uri.LocalPath);
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			isDone = true;
		}

		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public float progress { get { return isDone ? 1f : 0f; } }

		AssetBundle bundle;

		public AssetBundle assetBundle
		{
			get
			{
				if (bundle == null && error == null && bytes.Length > 0)
					bundle = new AssetBundle(text);
				return bundle;
			}
		}
	}
}
