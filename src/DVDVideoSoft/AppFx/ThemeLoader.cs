/*
 * Lists the themes in one folder and loads one of them into a key-to-value table that GetProperty
 * reads, recording its name and the Borderless flag.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DVDVideoSoft.Utils;

namespace DVDVideoSoft.AppFx
{
	/// <summary>
	/// Reads a theme, a "&lt;id&gt;.theme" file of key=value lines in the themes folder.
	/// </summary>
	public class ThemeLoader
	{
		readonly string dir;
		Dictionary<string, string> props = new Dictionary<string, string>();

		public ThemeLoader(string dir)
		{
			this.dir = dir;
		}

		public bool Loaded { get; private set; }
		public bool IsBorderless { get; private set; }
		public string Name { get; private set; }

		public List<string> FindThemes()
		{
			// A missing folder gives an empty list, not an exception.
			return Directory.Exists(dir)
				? Directory.GetFiles(dir, @"*.theme").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToList()
				: new List<string>();
		}

		public bool Load(string id)
		{
			var path = Path.Combine(dir, id + @".theme");
			// A missing file leaves the previously loaded theme and its flags as they were.
			if (!File.Exists(path))
				return false;
			props = FileUtils.ReadProperties(path);
			Name = id;
			IsBorderless = FormattingFunctions.IsTrueValue(GetProperty(@"Borderless"));
			Loaded = true;
			return true;
		}

		public string GetProperty(string key)
		{
			string value;
			// Null for an absent key, and for every key before a successful Load.
			return props.TryGetValue(key, out value) ? value : null;
		}
	}
}
