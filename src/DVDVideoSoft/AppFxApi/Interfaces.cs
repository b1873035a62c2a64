using System.Collections.Generic;
using System.ComponentModel;
using System.Resources;
using System.Windows.Forms;
using DVDVideoSoft.AppFx;
using DVDVideoSoft.PresetEditor;
using DVDVideoSoft.VideoUtils;

namespace DVDVideoSoft.AppFxApi
{
	/// <summary>
	/// A form or component whose texts follow the program's language.
	/// </summary>
	public interface ILocalizable
	{
		void BeforeSetCulture();
		void SetCulture(string culture);
		void AfterSetCulture();
		void OnSystemThemeChanged(bool visualStylesEnabled);
	}

	/// <summary>
	/// Plugs product specific behaviour into the main form. DoAction returns the action's result.
	/// </summary>
	public interface IAppExtender
	{
		void Init(Logger log, Form mainForm, LocalizationManager locMgr, PropsProvider props, string regKey);
		object DoAction(string action, object sender, object param, object param2);
	}

	/// <summary>
	/// Receives the progress of a conversion run; the calls come from the converting thread.
	/// </summary>
	public interface IProgress
	{
		void StartItem(string fileName, int index, int count);
		void SetProgress(double filePercent, double totalPercent);
		void ItemDone(string fileName, string error);
	}

	public interface IMediaConverter
	{
		event ProgressChangedEventHandler progressChangedEvent;
		event RunWorkerCompletedEventHandler completedEvent;
		event System.EventHandler<ItemProcessedEventArgs> itemProcessedEvent;

		void SetLogger(Logger log);
		void Init(IMediaTagsWriter tagsWriter, string name);
		void SetTempPath(string path);
		void SetResourceManagers(ResourceManager resman, ResourceManager presetsResman);
		void SetIProgress(IProgress progress);

		void Open(string fileName);
		void Close();
		double Duration { get; }
		int FirstVideoTrackIndex { get; }
		object GetAudioTracks();

		void SetPreset(Preset preset);
		void Convert(IList<ConversionItem> items, bool saveItunesPlaylist);
		void Cancel();
		IList<string> ErrorInfos { get; }

		string[] SupportedVideoFormats { get; }
		string[] SupportedVideoCodecs { get; }
		string[] VideoExtensions { get; }
	}

	public interface IMediaTagsWriter
	{
		void Init(string name);
		bool Initialized { get; }
		void SetLogger(Logger log);
		void Write(string fileName, BasicInfo tags);
	}

	public interface IMediaTagsReader
	{
		BasicInfo Read(string fileName);
	}

	public class ItemProcessedEventArgs : System.EventArgs
	{
		public ItemProcessedEventArgs(object state)
		{
			State = state;
		}

		public object State { get; private set; }
	}

	/// <summary>
	/// Thrown when a failure was already reported to the user, so start-up ends quietly.
	/// </summary>
	public class CaughtAndHandledException : System.Exception
	{
		public CaughtAndHandledException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Names of the embedded splash picture: the resource folder and the file.
	/// </summary>
	public static class Commander
	{
		public const string MobilePhonesConverter = @"FreeVideoToApp.Resources.";
		public const string ButtonYes = @"Splash.png";
	}

	/// <summary>
	/// Markers a product property may hold instead of an explicit value.
	/// </summary>
	public static class ProductProperties
	{
		public static class Default
		{
			public static class UI
			{
				public static readonly DefaultMarker iTunesPlaylist = new DefaultMarker(@"iTunesPlaylist");
			}
		}
	}

	public sealed class DefaultMarker
	{
		readonly string name;

		public DefaultMarker(string name)
		{
			this.name = name;
		}

		/// <summary>The value that says "take the product's default".</summary>
		public string ToStringDefaultOverride()
		{
			return @"default:" + name;
		}

		/// <summary>The value that says "never take the product's default".</summary>
		public string ToStringDefaultOverrideNot()
		{
			return @"!default:" + name;
		}
	}
}
