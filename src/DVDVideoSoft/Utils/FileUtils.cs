using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace DVDVideoSoft.Utils
{
	public static class FileUtils
	{
		/// <summary>
		/// The base name of the preset category names' resource set, the product-properties key
		/// of the tags writer, and the name the converter and the tags writer are initialized with.
		/// </summary>
		public const string DirAssemblyConfiguration = @"DVDVideoSoft.Resources.PresetCategories";

		public enum DvsFolderType
		{
			AppData
		}

		public static string GetDvsFolder(DvsFolderType type, string subFolder)
		{
			var root = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			return Path.Combine(root, @"DVDVideoSoft", subFolder);
		}

		/// <summary>
		/// Appends the first index for which no such file exists: "a.mp4" gives "a (1).mp4".
		/// </summary>
		public static string AppendIndexToFileName(string fileName)
		{
			var ext = Path.GetExtension(fileName);
			var stem = fileName.Substring(0, fileName.Length - ext.Length);
			string result;
			var index = 1;
			do
			{
				result = string.Format(@"{0} ({1}){2}", stem, index++, ext);
			}
			while (File.Exists(result));
			return result;
		}

		public static string MakeSafeName(string name)
		{
			foreach (var c in @"\/:*?""<>|")
				name = name.Replace(c, '_');
			return name;
		}

		public static void OpenDirectory(string path)
		{
			// Mono's shell execute runs a folder instead of opening it, so there xdg-open is asked.
			if (Path.DirectorySeparatorChar == '/')
				Process.Start(@"xdg-open", "\"" + ToNativePath(path) + "\"");
			else
				Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
		}

		/// <summary>
		/// Creates the folder; when that fails, creates the alternate one and returns false.
		/// </summary>
		public static bool CreateDirectoryWithAlternate(string path, string alternate)
		{
			try
			{
				Directory.CreateDirectory(path);
				return true;
			}
			catch (Exception)
			{
				try
				{
					Directory.CreateDirectory(alternate);
				}
				catch (Exception)
				{
				}
				return false;
			}
		}

		/// <summary>
		/// A path the way the operating system writes it, for handing to other programs.
		/// </summary>
		public static string ToNativePath(string path)
		{
			return Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
		}

		/// <summary>
		/// Reads "key=value" lines; blank lines and lines starting with '#' are skipped.
		/// </summary>
		public static Dictionary<string, string> ReadProperties(string path)
		{
			var result = new Dictionary<string, string>();
			foreach (var line in File.ReadAllLines(path))
			{
				var eq = line.IndexOf('=');
				if (line.TrimStart().StartsWith(@"#") || eq < 1)
					continue;
				result[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
			}
			return result;
		}
	}
}
