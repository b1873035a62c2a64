using System.Text;

namespace DVDVideoSoft.Utils
{
	public static class Programs
	{
		public enum ID
		{
			FreeVideoToApp,
			FreeAudioConverter
		}

		/// <summary>
		/// "FreeVideoToApp" gives "Free Video To App".
		/// </summary>
		public static string GetHumanName(string appName)
		{
			var sb = new StringBuilder();
			foreach (var c in appName)
			{
				if (char.IsUpper(c) && sb.Length > 0)
					sb.Append(' ');
				sb.Append(c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// "FreeVideoToApp" gives "free-video-to-app".
		/// </summary>
		public static string GetProgramPageUrlSubstring(string appName)
		{
			return GetHumanName(appName).ToLowerInvariant().Replace(' ', '-');
		}
	}
}
