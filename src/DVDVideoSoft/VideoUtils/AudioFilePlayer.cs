/*
 * Plays one audio file through ffplay with no window: Open records the name and whether the file
 * exists, Play starts ffplay on that name and keeps its process, and Close kills that process if
 * still running and clears all state.
 */
using System.Diagnostics;
using System.IO;
using DVDVideoSoft.Utils;

namespace DVDVideoSoft.VideoUtils
{
	/// <summary>
	/// Plays an audio file with ffplay, without a window.
	/// </summary>
	public class AudioFilePlayer
	{
		Process process;

		public string FileName { get; private set; }
		public bool IsOpen { get; private set; }

		public void Open(string fileName)
		{
			FileName = fileName;
			IsOpen = File.Exists(fileName);
		}

		public void Play(bool loop)
		{
			// For ffplay, -loop 0 repeats the file endlessly, while 1 plays it once.
			var info = VideoFunctions.StartInfo(@"ffplay", @"-nodisp", @"-autoexit", @"-loglevel", @"quiet", @"-loop", loop ? @"0" : @"1", FileUtils.ToNativePath(FileName));
			info.RedirectStandardOutput = info.RedirectStandardError = false;
			// Without a sound device ffplay plays to SDL's dummy driver.
			if (Path.DirectorySeparatorChar == '/' && !Directory.Exists(@"/dev/snd") && !info.EnvironmentVariables.ContainsKey(@"SDL_AUDIODRIVER"))
				info.EnvironmentVariables[@"SDL_AUDIODRIVER"] = @"dummy";
			process = Process.Start(info);
		}

		public void Close()
		{
			// A process that already exited is only dropped, not killed.
			if (process != null && !process.HasExited)
				process.Kill();
			process = null;
			FileName = null;
			IsOpen = false;
		}
	}
}
