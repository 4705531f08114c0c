// Stand-in for the measurement server: the users it keeps in its data folder (one folder a user).
// <data>/Users/<name>/User.xml holds the user's settings, flags, bonuses, questionnaires and watched videos;
// <data>/Users/<name>/Sessions holds the recorded sessions (see Sessions.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SVServer
{
	sealed class User
	{
		public readonly string Name;
		public readonly string Folder;
		public readonly Dictionary<string, string> Settings = new Dictionary<string, string>();
		public readonly Dictionary<string, int> Flags = new Dictionary<string, int>();
		public readonly List<XElement> Bonuses = new List<XElement>();
		public readonly List<XElement> Tests = new List<XElement>();
		public readonly List<XElement> Videos = new List<XElement>();

		public User(string name, string folder)
		{
			Name = name;
			Folder = folder;
		}

		public string SessionsFolder { get { return Path.Combine(Folder, "Sessions"); } }

		public string Get(string key, string fallback = "")
		{
			string value;
			return Settings.TryGetValue(key, out value) ? value : fallback;
		}

		public float GetFloat(string key, float fallback)
		{
			float value;
			return float.TryParse(Get(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : fallback;
		}

		public int GetInt(string key, int fallback)
		{
			int value;
			return int.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
		}

		public void Set(string key, object value)
		{
			Settings[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public XElement ToXml()
		{
			XElement root = new XElement("User", new XAttribute("Name", Name));
			foreach (KeyValuePair<string, string> kv in Settings)
			{
				root.Add(new XElement("Setting", new XAttribute("Name", kv.Key), new XAttribute("Value", kv.Value)));
			}
			foreach (KeyValuePair<string, int> kv in Flags)
			{
				root.Add(new XElement("Flag", new XAttribute("Name", kv.Key), new XAttribute("Value", kv.Value)));
			}
			root.Add(Bonuses, Tests, Videos);
			return root;
		}

		public void Save()
		{
			Directory.CreateDirectory(Folder);
			ToXml().Save(Path.Combine(Folder, "User.xml"));
		}

		public static User Load(string folder)
		{
			return FromXml(XElement.Load(Path.Combine(folder, "User.xml")), folder);
		}

		public static User FromXml(XElement root, string folder)
		{
			User user = new User((string)root.Attribute("Name") ?? Path.GetFileName(folder), folder);
			foreach (XElement e in root.Elements("Setting"))
			{
				user.Settings[(string)e.Attribute("Name")] = (string)e.Attribute("Value");
			}
			foreach (XElement e in root.Elements("Flag"))
			{
				user.Flags[(string)e.Attribute("Name")] = (int)e.Attribute("Value");
			}
			user.Bonuses.AddRange(root.Elements("Bonus"));
			user.Tests.AddRange(root.Elements("Test"));
			user.Videos.AddRange(root.Elements("Video"));
			return user;
		}
	}

	sealed class UserStore
	{
		readonly string dataDir;
		readonly object gate = new object();
		readonly Dictionary<string, User> users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);

		public UserStore(string dataDir)
		{
			this.dataDir = dataDir;
			Directory.CreateDirectory(UsersFolder);
			foreach (string folder in Directory.GetDirectories(UsersFolder))
			{
				if (File.Exists(Path.Combine(folder, "User.xml")))
				{
					User user = User.Load(folder);
					users[user.Name] = user;
				}
			}
		}

		public string UsersFolder { get { return Path.Combine(dataDir, "Users"); } }
		public string ExportsFolder { get { return Path.Combine(dataDir, "Exports"); } }

		// The user who was set last, kept across restarts of the server.
		public string CurrentName
		{
			get
			{
				string file = Path.Combine(dataDir, "CurrentUser.txt");
				string name = File.Exists(file) ? File.ReadAllText(file).Trim() : string.Empty;
				return Find(name) != null ? name : string.Empty;
			}
			set
			{
				File.WriteAllText(Path.Combine(dataDir, "CurrentUser.txt"), value ?? string.Empty);
			}
		}

		public List<string> Names
		{
			get { lock (gate) { return users.Values.Select(u => u.Name).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList(); } }
		}

		public User Find(string name)
		{
			lock (gate)
			{
				User user;
				return !string.IsNullOrEmpty(name) && users.TryGetValue(name, out user) ? user : null;
			}
		}

		static string FolderName(string name)
		{
			char[] invalid = Path.GetInvalidFileNameChars();
			string folder = new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray()).Trim();
			return folder == string.Empty || folder == "." || folder == ".." ? "_" : folder;
		}

		public User Add(string name, string icon)
		{
			name = (name ?? string.Empty).Trim();
			if (name == string.Empty)
			{
				return null;
			}
			lock (gate)
			{
				User user;
				if (users.TryGetValue(name, out user))
				{
					return user;
				}
				string folder = Path.Combine(UsersFolder, FolderName(name));
				for (int i = 2; Directory.Exists(folder); i++)
				{
					folder = Path.Combine(UsersFolder, FolderName(name) + "_" + i);
				}
				user = new User(name, folder);
				user.Set("Icon", icon ?? string.Empty);
				user.Set("Created", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
				user.Save();
				users[name] = user;
				return user;
			}
		}

		public bool Remove(string name)
		{
			lock (gate)
			{
				User user = Find(name);
				if (user == null)
				{
					return false;
				}
				users.Remove(user.Name);
				if (Directory.Exists(user.Folder))
				{
					Directory.Delete(user.Folder, true);
				}
				return true;
			}
		}

		// Export: the user (settings and sessions) written into one file in <data>/Exports.
		public string Export(User user)
		{
			Directory.CreateDirectory(ExportsFolder);
			XElement root = new XElement("UserExport", user.ToXml());
			if (Directory.Exists(user.SessionsFolder))
			{
				foreach (string file in Directory.GetFiles(user.SessionsFolder, "*.xml"))
				{
					root.Add(new XElement("SessionFile", new XAttribute("Name", Path.GetFileName(file)), XElement.Load(file)));
				}
			}
			string path = Path.Combine(ExportsFolder, FolderName(user.Name) + ".xml");
			root.Save(path);
			return path;
		}

		public List<string> ImportNames()
		{
			List<string> names = new List<string>();
			if (Directory.Exists(ExportsFolder))
			{
				foreach (string file in Directory.GetFiles(ExportsFolder, "*.xml").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
				{
					try
					{
						names.Add((string)XElement.Load(file).Element("User").Attribute("Name"));
					}
					catch (Exception)
					{
					}
				}
			}
			return names;
		}

		// Import: an exported user back into the users (replacing a user of that name).
		public User Import(string name)
		{
			if (!Directory.Exists(ExportsFolder))
			{
				return null;
			}
			foreach (string file in Directory.GetFiles(ExportsFolder, "*.xml"))
			{
				XElement root;
				try
				{
					root = XElement.Load(file);
				}
				catch (Exception)
				{
					continue;
				}
				XElement userXml = root.Element("User");
				if (userXml == null || (string)userXml.Attribute("Name") != name)
				{
					continue;
				}
				lock (gate)
				{
					Remove(name);
					User user = Add(name, string.Empty);
					User imported = User.FromXml(userXml, user.Folder);
					foreach (KeyValuePair<string, string> kv in imported.Settings) user.Settings[kv.Key] = kv.Value;
					foreach (KeyValuePair<string, int> kv in imported.Flags) user.Flags[kv.Key] = kv.Value;
					user.Bonuses.AddRange(imported.Bonuses);
					user.Tests.AddRange(imported.Tests);
					user.Videos.AddRange(imported.Videos);
					user.Save();
					Directory.CreateDirectory(user.SessionsFolder);
					foreach (XElement session in root.Elements("SessionFile"))
					{
						session.Elements().First().Save(Path.Combine(user.SessionsFolder, Path.GetFileName((string)session.Attribute("Name"))));
					}
					return user;
				}
			}
			return null;
		}
	}
}
