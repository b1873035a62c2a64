using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace FreeVideoToApp.Tests
{
	/// <summary>
	/// Runs a test on a UI thread against a main window built as the start-up builds it, from a
	/// clean state: no settings, no user preset file, no log.
	/// </summary>
	static class AppHarness
	{
		public const string RegKey = @"Software\DVDVideoSoft\FreeVideoToApp";
		public static readonly string DataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DVDVideoSoft", "FreeVideoToApp");

		public static void Reset()
		{
			Registry.CurrentUser.DeleteSubKeyTree(RegKey, false);
			if (Directory.Exists(DataDir))
				Directory.Delete(DataDir, true);
		}

		static readonly System.Collections.Concurrent.BlockingCollection<Action> work = new System.Collections.Concurrent.BlockingCollection<Action>();

		/// <summary>
		/// Runs the body on the one UI thread of the test run: Mono's WinForms synchronization
		/// context belongs to the first thread that made one.
		/// </summary>
		public static void OnUiThread(Action body)
		{
			if (uiThread == null)
			{
				uiThread = new Thread(() =>
				{
					// as Application.Run does, so that background work reports back to this thread
					SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
					foreach (var action in work.GetConsumingEnumerable())
						action();
				}) { IsBackground = true };
				uiThread.SetApartmentState(ApartmentState.STA);
				uiThread.Start();
			}
			Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				work.Add(() =>
				{
					// a fresh start: the language a test chose stays with this thread otherwise
					Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
					try { body(); }
					catch (Exception e) { error = e; }
					finally
					{
						foreach (var form in Application.OpenForms.Cast<Form>().ToArray())
							form.Dispose();
						done.Set();
					}
				});
				done.Wait();
			}
			if (error != null)
				throw new Exception("UI thread failed", error);
		}

		static Thread uiThread;

		/// <summary>Builds the main window as Bootstrapper does, shows it and lets it load.</summary>
		public static Main Start()
		{
			var main = new Main();
			// the test host's own arguments are no files for the program
			typeof(Main).GetField("firstActivation", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(main, false);
			main.Show();
			Pump(300);
			return main;
		}

		public static void Pump(int milliseconds)
		{
			var end = DateTime.Now.AddMilliseconds(milliseconds);
			while (DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		public static bool PumpUntil(Func<bool> done, int seconds)
		{
			var end = DateTime.Now.AddSeconds(seconds);
			while (!done() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
			return done();
		}

		public static T Field<T>(object o, string name)
		{
			for (var t = o.GetType(); t != null; t = t.BaseType)
			{
				var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (f != null)
					return (T)f.GetValue(o);
			}
			throw new MissingFieldException(name);
		}

		public static object Call(object o, string name, params object[] args)
		{
			return o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
		}

		public static void Click(Main main, string handler)
		{
			Call(main, handler, null, EventArgs.Empty);
		}

		/// <summary>Acts on the first open form of the given type once it shows, e.g. inside a modal loop.</summary>
		public static void WhenShown(Func<Form, bool> match, Action<Form> act)
		{
			var timer = new System.Windows.Forms.Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
				if (form == null)
					return;
				timer.Stop();
				act(form);
			};
			timer.Start();
		}

		public static bool IsMessageBox(Form f)
		{
			return f.GetType().Name.Contains("MessageBox");
		}

		/// <summary>The texts a message box shows, read from its fields.</summary>
		public static string MessageText(Form box)
		{
			return string.Join("\n", box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
				.Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(box) as string));
		}

		/// <summary>Answers the next file dialog with the given files.</summary>
		public static void ChooseFiles(params string[] paths)
		{
			WhenShown(f => f.GetType().Name == "DialogForm" && f.AcceptButton != null, f =>
			{
				f.Controls.OfType<ComboBox>().Where(c => c.GetType() == typeof(ComboBox)).ElementAt(1).Text =
					paths.Length == 1 ? paths[0] : string.Join(" ", paths.Select(p => "\"" + p + "\""));
				((Button)f.AcceptButton).PerformClick();
			});
		}

		/// <summary>Closes the next message box and hands back its texts.</summary>
		public static Func<string> DismissMessage()
		{
			string text = null;
			WhenShown(IsMessageBox, f => { text = MessageText(f); f.Close(); });
			return () => text;
		}

		static string media;

		/// <summary>Short files made by ffmpeg: a video with two audio tracks, a second video, an MP3, and a file that is no media.</summary>
		public static string Media(string name)
		{
			if (media == null)
			{
				media = Path.Combine(Path.GetTempPath(), "fvta-media");
				Directory.CreateDirectory(media);
				Ffmpeg("-f lavfi -i testsrc=duration=2:size=320x240:rate=25 -f lavfi -i sine=frequency=440:duration=2 -f lavfi -i sine=frequency=880:duration=1 -map 0 -map 1 -map 2 -c:v mpeg4 -c:a aac -metadata:s:a:1 title=Second " + Path.Combine(media, "two-tracks.mkv"));
				Ffmpeg("-f lavfi -i testsrc=duration=3:size=160x120:rate=25 -f lavfi -i sine=duration=3 -c:v mpeg4 -c:a aac " + Path.Combine(media, "clip.mp4"));
				Ffmpeg("-f lavfi -i sine=duration=1 -c:a libmp3lame -metadata title=Song -metadata artist=Someone " + Path.Combine(media, "song.mp3"));
				File.WriteAllText(Path.Combine(media, "broken.mp4"), "no media here");
			}
			return Path.Combine(media, name);
		}

		public static readonly string Output = Path.Combine(Path.GetTempPath(), "fvta-out");

		public static void ClearOutput()
		{
			if (Directory.Exists(Output))
				Directory.Delete(Output, true);
		}

		/// <summary>Types the folder into the output box and leaves it.</summary>
		public static void SetOutputFolder(Main main, string folder)
		{
			var box = Field<TextBox>(main, "textBoxOutputFolder");
			box.Text = folder;
			box.Tag = true;
			Call(main, "textBoxOutputFolder_Leave", box, EventArgs.Empty);
		}

		/// <summary>Starts converting and waits for the end; returns the progress form.</summary>
		public static DVDVideoSoft.DialogForms.FormProgress Convert(Main main)
		{
			Click(main, "buttonStart_Click");
			var progress = Field<DVDVideoSoft.DialogForms.FormProgress>(main, "convertingProgressForm");
			Xunit.Assert.True(PumpUntil(() => progress.DisplayMode == DVDVideoSoft.DialogForms.ProgressDisplayMode.Completed, 120));
			return progress;
		}

		public static string Probe(string file, string entries)
		{
			return Run("ffprobe", "-v error -show_entries " + entries + " -of csv=p=0 \"" + file + "\"").Trim();
		}

		public static string Ffmpeg(string args)
		{
			return Run("ffmpeg", "-y -v error " + args);
		}

		public static string Run(string program, string args)
		{
			var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(program, args) { UseShellExecute = false, RedirectStandardOutput = true });
			var output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			return output;
		}
	}
}
