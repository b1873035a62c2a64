// Stand-in for the update server that CheckForUpdates asks. It answers the newest version from
// the file "latest-version.txt" in the program's data folder, which a tester writes; without that
// file it answers nothing, as a server that cannot be reached.
using System.IO;

namespace DVDVideoSoft.Utils
{
	public static class UpdateServer
	{
		public static string GetLatestVersion(string appName)
		{
			var file = Path.Combine(FileUtils.GetDvsFolder(FileUtils.DvsFolderType.AppData, appName), @"latest-version.txt");
			return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
		}
	}
}
