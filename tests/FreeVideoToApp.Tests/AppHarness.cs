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

		public static void OnUiThread(Action body)
		{
			Exception error = null;
			var thread = new Thread(() =>
			{
				try { body(); }
				catch (Exception e) { error = e; }
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();
			if (error != null)
				throw new Exception("UI thread failed", error);
		}

		/// <summary>Builds the main window as Bootstrapper does, shows it and lets it load.</summary>
		public static Main Start()
		{
			var main = new Main();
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
	}
}
