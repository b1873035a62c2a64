/*
 * Supplies each program's main form with what it needs before its own work. The constructor sets
 * the UI language from the stored choice. Init, which a derived form must call, reads the product
 * properties, prepares folders, registers the form for language changes, lists themes, and then
 * runs the prerequisite and preset hooks that a derived form overrides. Theme and language changes
 * come back through virtual methods, so a derived form reacts by overriding them. System theme
 * messages are handled only after the form is first shown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DVDVideoSoft.AppFxApi;
using DVDVideoSoft.Resources;
using DVDVideoSoft.Utils;

namespace DVDVideoSoft.AppFx
{
	/// <summary>
	/// The base of the program's main form: product properties, settings, language, themes.
	/// </summary>
	public class DvsMain : Form, ILocalizable
	{
		public const string MediaConverter_PN = @"MediaConverter";
		public const string PresetEditor_PN = @"PresetEditor";
		/// <summary>
		/// Property keys built on Controller.ui_EN, so appTitle_PN is "UI.Title" and
		/// appInputFilter_PN is "UI.InputFilter".
		/// </summary>
		protected static readonly string appTitle_PN = Controller.ui_EN + @".Title";
		protected static readonly string appPlayFiles_EN = Controller.ui_EN + @".PlayFiles";
		protected static readonly string appInputFilter_PN = Controller.ui_EN + @".InputFilter";
		protected const string appResDirProp = PropertyManager.ResourceDir_PN;
		protected const string CurrentTheme_RN = DialogForms.OptionsFormBase.CurrentTheme_PN;
		protected const string DefaultThemeId = @"Classic";

		// actions handed to the extender
		protected const string appExtender_ActionComplete = @"ActionComplete";
		protected const string appExtender_CloseStarting = @"CloseStarting";
		protected const string appExtender_ItemProcessed = @"ItemProcessed";
		protected const string appExtender_Completed = @"Completed";
		protected const string appExtender_completeHandling = @"CompleteHandling";
		protected const string appExtender_ProcessingAborted = @"ProcessingAborted";
		protected const string appExtender_CultureChanged = @"CultureChanged";
		protected const string appExtender_CultureChanged_Completed = @"CultureChangedCompleted";
		protected const string appExtender_RemoveAllTracksComplete = @"RemoveAllTracksComplete";
		protected const string appExtender_MB_ConvertClickedStarting = @"ConvertClickedStarting";
		protected const string appExtender_PlayClicked = @"PlayClicked";
		protected const string appExtender_OptionsClosedWithOK = @"OptionsClosedWithOK";

		protected Logger log;
		protected Controller controller;
		protected PropertyManager propman;
		protected LocalizationManager locMgr;
		protected ThemeLoader themeLoader;
		protected RegistryHelper registry;
		protected List<string> availableThemes;
		protected string currentTheme;
		protected string appAsmName, versionStr, appRegKey, appPersonalProfileDir, appRoamingDir;
		/// <summary>
		/// While true, WndProc skips theme-change handling; OnShown sets it false.
		/// </summary>
		protected bool suppressWndProc;
		protected bool visualStylesEnabled;
		protected float dpiX;
		protected event Action<bool> systemThemeChangedEvent;

		Splash splash;

		public DvsMain()
		{
			// The name of the derived program's assembly, not this one's; it names the log, the
			// registry key, the properties file and the data folders.
			appAsmName = GetType().Assembly.GetName().Name;
			log = Logger.ForProgram(appAsmName);
			appRegKey = @"Software\DVDVideoSoft\" + appAsmName;
			registry = new RegistryHelper(appRegKey);
			// No item is registered yet, so the culture call below only sets the thread's and
			// CommonData's culture; the form itself is added in Init.
			locMgr = new LocalizationManager(registry);
			// the stored language is the UI culture before the derived form's InitializeComponent
			locMgr.ApplyCultureForAll(null);
		}

		static string AppDir
		{
			// The folder of the assembly that declares DvsMain; the properties file and the Themes
			// folder are looked for here, while their names come from the derived program's
			// assembly.
			get { return Path.GetDirectoryName(typeof(DvsMain).Assembly.Location); }
		}

		public virtual void Init(bool configurationRequired)
		{
			var propertiesFile = Path.Combine(AppDir, appAsmName + @".properties");
			// When the file is not required and is absent, start-up goes on with an empty property
			// set, as Controller then starts from an empty dictionary.
			if (configurationRequired && !File.Exists(propertiesFile))
				throw new InitException(@"Product properties not found: " + propertiesFile);
			controller = new Controller(propertiesFile, AppDir);
			propman = controller.PropMan;

			versionStr = GetType().Assembly.GetName().Version.ToString(3);
			appPersonalProfileDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), @"DVDVideoSoft", appAsmName);
			appRoamingDir = FileUtils.GetDvsFolder(FileUtils.DvsFolderType.AppData, appAsmName);
			// Created here so that later writes into the roaming folder find it.
			Directory.CreateDirectory(appRoamingDir);

			// Registration only; the form's texts are not refreshed until the next
			// ApplyCultureForAll.
			locMgr.Add(this);
			themeLoader = new ThemeLoader(Path.Combine(AppDir, @"Themes"));
			availableThemes = themeLoader.FindThemes();
			visualStylesEnabled = Application.RenderWithVisualStyles;

			// The prerequisite check runs first; a false result ends start-up with
			// CaughtAndHandledException, while a failed preset load raises InitException.
			if (!CheckForPrerequisites())
				throw new CaughtAndHandledException(@"Prerequisites are missing");
			if (!LoadPresets())
				throw new InitException(@"The presets could not be loaded.");
		}

		protected virtual bool CheckForPrerequisites()
		{
			return true;
		}

		protected virtual bool LoadPresets()
		{
			return true;
		}

		public string GetProfileXmlFileName()
		{
			return appAsmName + @".xml";
		}

		public string GetInputFileFilter()
		{
			return propman[appInputFilter_PN];
		}

		/// <summary>
		/// The title is looked up in the localized strings; a title with no translation shows as it is.
		/// </summary>
		public string GetAppTitleWithVersion()
		{
			// Falls back to the assembly name; with no "UI.Title" property and version "1.2.3",
			// the result is the assembly name followed by " 1.2.3".
			var title = propman[appTitle_PN] ?? appAsmName;
			return (CommonData.ResourceManager.GetString(title, CommonData.Culture) ?? title) + @" " + versionStr;
		}

		public virtual void SetTheme(bool createBackgrounds)
		{
			var color = themeLoader.GetProperty(@"BackColor");
			// The theme colour is in HTML notation; a theme with no BackColor, or no loaded theme,
			// falls back to the system control colour.
			BackColor = string.IsNullOrEmpty(color) ? SystemColors.Control : ColorTranslator.FromHtml(color);
			if (createBackgrounds)
			{
				// At least 1 by 1 pixel, as Bitmap rejects a zero width or height, which a
				// minimized form's client area can have.
				var background = new Bitmap(Math.Max(1, ClientSize.Width), Math.Max(1, ClientSize.Height));
				using (var g = Graphics.FromImage(background))
					g.Clear(BackColor);
				BackgroundImage = background;
			}
		}

		public void SetSplash(Splash splash)
		{
			this.splash = splash;
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			// Without a window manager (Xvfb) no activation arrives, so the first showing counts as one.
			if (ActiveForm != this)
				OnActivated(EventArgs.Empty);
			// From here on theme-change messages are handled, whatever a derived form set before.
			suppressWndProc = false;
			if (splash != null)
			{
				// The splash stays up until the main form is first shown, then it is closed once
				// and dropped.
				splash.Close();
				splash = null;
			}
		}

		protected override void WndProc(ref Message m)
		{
			const int WM_THEMECHANGED = 0x031A;
			// Reads the rendering state at the moment of the message and passes it on; the message
			// still goes to the base handler.
			if (!suppressWndProc && m.Msg == WM_THEMECHANGED)
				OnSystemThemeChanged(Application.RenderWithVisualStyles);
			base.WndProc(ref m);
		}

		public virtual void OnSystemThemeChanged(bool visualStylesEnabled)
		{
			// Stored before the event fires, so handlers that read the field see the new state.
			this.visualStylesEnabled = visualStylesEnabled;
			if (systemThemeChangedEvent != null)
				systemThemeChangedEvent(visualStylesEnabled);
		}

		public virtual void BeforeSetCulture()
		{
		}

		public virtual void SetCulture(string culture)
		{
		}

		public virtual void AfterSetCulture()
		{
		}

		/// <summary>
		/// Asks the update server for the newest version and tells the user; silent tells only of
		/// a newer one.
		/// </summary>
		protected void CheckForUpdates(bool silent)
		{
			var latest = UpdateServer.GetLatestVersion(appAsmName);
			Version version;
			string answer;
			// An unreachable server, or a reply that is not a version, counts as a failed check.
			if (latest == null || !Version.TryParse(latest, out version))
				answer = silent ? null : CommonData.CannotCheckForUpdates;
			else if (version > new Version(versionStr))
				answer = string.Format(CommonData.NewVersionAvailable, version);
			else
				answer = silent ? null : CommonData.NoUpdatesAvailable;
			// Silent checks end here unless a newer version was found: latest "1.2.4" against
			// "1.2.3" shows the message, "1.2.3" shows nothing.
			if (answer == null)
				return;
			log.Info(@"check for updates: " + answer);
			MessageBox.Show(this, answer, GetAppTitleWithVersion(), MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// Empties the log and starts the program anew; this instance closes.
		/// </summary>
		protected void ClearLogAndRestart()
		{
			log.Clear();
			var exe = GetType().Assembly.Location;
			// Skips element 0, the program path, and quotes each argument; with no arguments the
			// count is 0 and args is empty.
			var args = string.Join(@" ", Array.ConvertAll(Environment.GetCommandLineArgs(), a => "\"" + a + "\""), 1, Environment.GetCommandLineArgs().Length - 1);
			// Under Mono the new process is started through the mono launcher, with the assembly
			// path as its first argument.
			if (Type.GetType(@"Mono.Runtime") != null)
				Process.Start(@"mono", "\"" + exe + "\" " + args);
			else
				Process.Start(exe, args);
			// The new process is already started before this form closes.
			Close();
		}
	}
}
