// Stand-in for the BepInEx mod loader: the plug-in attribute and base class, its logger and its settings file.
namespace BepInEx {
	using System;
	using System.IO;
	using System.Reflection;
	using BepInEx.Configuration;
	using BepInEx.Logging;
	using UnityEngine;

	public sealed class BepInPlugin : Attribute {
		public readonly string GUID, Name;
		/// <summary>
		/// The version argument is dropped, whereas BepInEx's BepInPlugin keeps it as Version.
		/// </summary>
		public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; }
	}
	public abstract class BaseUnityPlugin : MonoBehaviour {
		protected ConfigFile Config { get; }
		protected ManualLogSource Logger { get; }
		protected BaseUnityPlugin() {
			BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
			Logger = new ManualLogSource(info.Name);
			Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
		}
	}
}

namespace BepInEx.Logging {
	using System;

	public sealed class ManualLogSource {
		private readonly string source;
		public ManualLogSource(string source) { this.source = source; }
		/// <summary>
		/// Writes straight to the console, whereas a BepInEx ManualLogSource raises a log event
		/// that its registered listeners write out.
		/// </summary>
		public void LogInfo(object data) { Console.WriteLine("[Info: " + source + "] " + data); }
		public void LogError(object data) { Console.WriteLine("[Error: " + source + "] " + data); }
	}
}

namespace BepInEx.Configuration {
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;

	public abstract class AcceptableValueBase { public abstract object Clamp(object value); }
	public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable {
		private readonly T min, max;
		public AcceptableValueRange(T min, T max) { this.min = min; this.max = max; }
		public override object Clamp(object value) { T v = (T)value; return v.CompareTo(min) < 0 ? min : v.CompareTo(max) > 0 ? max : v; }
	}
	public sealed class ConfigDescription {
		public readonly string Description; public readonly AcceptableValueBase AcceptableValues;
		public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) { Description = description; AcceptableValues = acceptableValues; }
	}
	public sealed class ConfigEntry<T> {
		internal AcceptableValueBase range; private T value;
		public T Value { get { return value; } set { this.value = range == null ? value : (T)range.Clamp(value); } }
	}
	/// <summary>A file of "[Section]" and "Key = value" lines, read when the plug-in is created, written on Bind and Save.</summary>
	public sealed class ConfigFile {
		private readonly string path;
		private readonly Dictionary<string, string> read = new Dictionary<string, string>();
		private readonly List<(string section, Func<string[]> lines)> entries = new List<(string, Func<string[]>)>();
		public ConfigFile(string path) {
			this.path = path; string section = "";
			if (!File.Exists(path)) return;
			foreach (string line in File.ReadAllLines(path).Select(l => l.Trim())) {
				int equals = line.IndexOf('=');
				if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
				else if (!line.StartsWith("#") && equals > 0) read[section + "." + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
			}
		}
		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) { return Bind(section, key, defaultValue, new ConfigDescription(description)); }
		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description) {
			ConfigEntry<T> entry = new ConfigEntry<T> { range = description.AcceptableValues };
			string text;
			entry.Value = read.TryGetValue(section + "." + key, out text) ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
			entries.Add((section, () => new[] { "# " + description.Description, key + " = " + Convert.ToString(entry.Value, CultureInfo.InvariantCulture) })); Save();
			return entry;
		}
		public void Save() {
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllLines(path, entries.GroupBy(e => e.section).SelectMany(s => new[] { "[" + s.Key + "]" }.Concat(s.SelectMany(e => e.lines())).Concat(new[] { "" })));
		}
	}
}
