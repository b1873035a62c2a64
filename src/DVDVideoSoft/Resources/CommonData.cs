/*
 * Gives the program's user-visible strings by resource key, each read in the language set in
 * Culture. Every property passes its own name to Get through CallerMemberName, so the property
 * name is the key: reading CommonData.OK looks up the string named "OK". A null Culture lets
 * ResourceManager use the thread's current UI culture.
 */
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace DVDVideoSoft.Resources
{
	/// <summary>
	/// The program's messages in the current language (CommonData.resx and its translations).
	/// </summary>
	public static class CommonData
	{
		/// <summary>
		/// A ResourceManager built from a type uses the type's full name,
		/// DVDVideoSoft.Resources.CommonData, as the base name. It looks in that type's assembly
		/// and in satellite assemblies for the translations.
		/// </summary>
		public static readonly ResourceManager ResourceManager = new ResourceManager(typeof(CommonData));

		/// <summary>
		/// Every property reads Culture on each call, so a change takes effect on the next read,
		/// which is what lets the dialogs' SetCulture methods retext.
		/// </summary>
		public static CultureInfo Culture { get; set; }

		/// <summary>
		/// A key found in no resource set, including the neutral fallback, yields null.
		/// </summary>
		static string Get([CallerMemberName] string name = null)
		{
			return ResourceManager.GetString(name, Culture);
		}

		public static string FileIsFailed { get { return Get(); } }
		public static string ConversionCompleteSuccessful { get { return Get(); } }
		public static string SomeFilesWereNotProcessed { get { return Get(); } }
		public static string ConversionFailed { get { return Get(); } }
		public static string ConversionProgress { get { return Get(); } }
		public static string FilesNotOpened { get { return Get(); } }
		public static string Play { get { return Get(); } }
		public static string Stop { get { return Get(); } }
		public static string CannotCheckForUpdates { get { return Get(); } }
		public static string NewVersionAvailable { get { return Get(); } }
		public static string NoUpdatesAvailable { get { return Get(); } }
		public static string Abort { get { return Get(); } }
		public static string Close { get { return Get(); } }
		public static string OpenFolder { get { return Get(); } }
		public static string FileOfFiles { get { return Get(); } }
		public static string OK { get { return Get(); } }
		public static string Cancel { get { return Get(); } }
		public static string Options { get { return Get(); } }
		public static string Language { get { return Get(); } }
		public static string Theme { get { return Get(); } }
		public static string CheckForUpdates { get { return Get(); } }
		public static string SaveiTunesPlaylist { get { return Get(); } }
		public static string ShutdownAfterConverting { get { return Get(); } }
		public static string OutputNameFormat { get { return Get(); } }
		public static string Pattern { get { return Get(); } }
		public static string Preview { get { return Get(); } }
		public static string Tags { get { return Get(); } }
		/// <summary>
		/// Holds the seven tag labels, separated by '|', in the order of TagsForm's boxes.
		/// </summary>
		public static string TagNames { get { return Get(); } }
		public static string CodecsMissingQuestion { get { return Get(); } }
		public static string CodecPackNotAvailable { get { return Get(); } }
		public static string PresetEditor { get { return Get(); } }
		/// <summary>
		/// Holds the eleven preset field labels, separated by '|', in the order of the preset
		/// editor's fields.
		/// </summary>
		public static string PresetFields { get { return Get(); } }
		public static string Add { get { return Get(); } }
		public static string Delete { get { return Get(); } }
		/// <summary>
		/// A format string whose {0} receives the label of the field that failed to parse.
		/// </summary>
		public static string NotANumber { get { return Get(); } }
	}
}
