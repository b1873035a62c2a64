// Stand-in for iTunes: it counts as installed when the registry key that iTunes writes exists,
// and adding a converted file to its playlist appends the file to "iTunes playlist.m3u" in the
// program's data folder.
using System.IO;
using Microsoft.Win32;
using DVDVideoSoft.Utils;

namespace DVDVideoSoft.VideoUtils
{
	public static class iTunesHelper
	{
		public static bool IsITtunesInstalled
		{
			get
			{
				using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Apple Computer, Inc.\iTunes"))
					return key != null;
			}
		}

		public static void AddToPlaylist(string fileName)
		{
			var name = typeof(iTunesHelper).Assembly.GetName().Name;
			File.AppendAllText(Path.Combine(FileUtils.GetDvsFolder(FileUtils.DvsFolderType.AppData, name), @"iTunes playlist.m3u"), fileName + "\n");
		}
	}
}
