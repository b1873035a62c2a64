using System;
using System.IO;

namespace DVDVideoSoft.AppFx
{
	/// <summary>
	/// Appends timestamped lines to the program's log file in its data folder.
	/// </summary>
	public class Logger
	{
		readonly object sync = new object();

		public Logger(string fileName)
		{
			FileName = fileName;
			Directory.CreateDirectory(Path.GetDirectoryName(fileName));
		}

		public string FileName { get; private set; }

		/// <summary>
		/// The log of the named program, in its data folder.
		/// </summary>
		public static Logger ForProgram(string appName)
		{
			return new Logger(Path.Combine(Utils.FileUtils.GetDvsFolder(Utils.FileUtils.DvsFolderType.AppData, appName), appName + @".log"));
		}

		public void Trace(string message) { Write(@"TRACE", message); }
		public void Debug(string message) { Write(@"DEBUG", message); }
		public void Info(string message) { Write(@"INFO", message); }
		public void Error(string message) { Write(@"ERROR", message); }

		public void Clear()
		{
			lock (sync)
				File.WriteAllText(FileName, "");
		}

		void Write(string level, string message)
		{
			lock (sync)
			{
				try
				{
					File.AppendAllText(FileName, string.Format(@"{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, level, message, Environment.NewLine));
				}
				catch (IOException)
				{
				}
			}
		}
	}
}
