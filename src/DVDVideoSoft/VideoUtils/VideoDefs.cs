/*
 * Holds file-type lists and the helpers that run the ffmpeg tools. VideoFunctions starts a
 * windowless process with both pipes redirected, runs it to its end, and turns a non-zero exit
 * into an exception with its error text. Probe parses ffprobe's flat output into a
 * case-insensitive key map that the converter and the tags code read. The extension checks compare
 * the lower-cased extension, dot included, against fixed lists.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DVDVideoSoft.Utils;

namespace DVDVideoSoft.VideoUtils
{
	public static class VideoDefs
	{
		public const string AllVideoFormatsFileDialogFilter = @"Video files|*.avi;*.mp4;*.mkv;*.mov;*.wmv;*.flv;*.mpg;*.mpeg;*.3gp;*.webm|All files|*.*";

		static readonly string[] taggable = { @".mp3", @".m4a", @".m4r", @".ogg", @".flac" };

		public static bool IsTaggableFormat(string fileName)
		{
			// A name without an extension gives an empty string and matches nothing.
			return taggable.Contains(Path.GetExtension(fileName).ToLowerInvariant());
		}
	}

	public static class AudioFormat
	{
		public enum ID
		{
			MP3
		}

		static readonly string[] playable = { @".mp3", @".wav", @".ogg", @".m4a", @".aac", @".flac", @".wma" };

		public static string GetFormatExt(ID id)
		{
			// MP3 gives ".mp3".
			return @"." + id.ToString().ToLowerInvariant();
		}

		public static bool IsPlayable(string fileName)
		{
			return playable.Contains(Path.GetExtension(fileName).ToLowerInvariant());
		}
	}

	/// <summary>
	/// Runs the engine's programs: ffprobe reads, ffmpeg converts, ffplay plays.
	/// </summary>
	public static class VideoFunctions
	{
		public static bool CheckForAVConverter()
		{
			return FindOnPath(@"ffmpeg") && FindOnPath(@"ffprobe");
		}

		static bool FindOnPath(string program)
		{
			var path = Environment.GetEnvironmentVariable(@"PATH") ?? "";
			// Empty PATH entries are skipped; a program counts as found under its bare name or
			// with .exe in any listed folder.
			return path.Split(Path.PathSeparator).Any(dir => dir.Length > 0 &&
				(File.Exists(Path.Combine(dir, program)) || File.Exists(Path.Combine(dir, program + @".exe"))));
		}

		internal static ProcessStartInfo StartInfo(string program, params string[] args)
		{
			return new ProcessStartInfo(program, string.Join(@" ", args.Select(Quote)))
			{
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
		}

		static string Quote(string arg)
		{
			// Every argument is wrapped in double quotes, and inner quotes get a backslash, so a"b
			// becomes "a\"b".
			return "\"" + arg.Replace("\"", "\\\"") + "\"";
		}

		/// <summary>
		/// Runs a program to its end; returns its output, or throws with its error text.
		/// </summary>
		internal static string Run(string program, params string[] args)
		{
			using (var p = Process.Start(StartInfo(program, args)))
			{
				// Standard error is read in the background while standard output is read to its
				// end, so neither pipe blocks the program.
				var error = p.StandardError.ReadToEndAsync();
				var output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				if (p.ExitCode != 0)
					throw new InvalidOperationException(error.Result.Trim());
				return output;
			}
		}

		/// <summary>
		/// ffprobe's flat output of a file's format and streams, as key and value.
		/// </summary>
		internal static System.Collections.Generic.Dictionary<string, string> Probe(string fileName)
		{
			var result = new System.Collections.Generic.Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			var output = Run(@"ffprobe", @"-v", @"error", @"-show_format", @"-show_streams", @"-of", @"flat", FileUtils.ToNativePath(fileName));
			// A line such as streams.stream.0.codec_name="aac" gives that key and the value aac.
			// Trim drops a trailing carriage return before the quotes are stripped.
			foreach (var line in output.Split('\n'))
			{
				var eq = line.IndexOf('=');
				// Lines without '=', or starting with it, are skipped, and a repeated key keeps
				// its last value.
				if (eq > 0)
					result[line.Substring(0, eq)] = line.Substring(eq + 1).Trim().Trim('"');
			}
			return result;
		}
	}
}
