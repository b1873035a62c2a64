/*
 * Runs the main window of a batch media converter: users fill a list with input files, pick a
 * category and a preset, choose an output folder and start converting. Init expects presets to be
 * loaded once base.Init returns. It then obtains the converter and the registry-backed property
 * providers. Main_Load applies culture, theme and layout and fills the preset combos, and the
 * first Activated event adds files given on the command line. Each list row's Tag holds a
 * ConversionItem; GetConversionParameters gives every item an output name, RunConverter passes
 * them to the converter, and the converter's completed event reports results and may schedule
 * closing through closeTimer. A nested LayoutAdjuster moves and resizes controls for borderless
 * themes, DPI and list scrolling.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using DVDVideoSoft.AppFx;
using DVDVideoSoft.AppFxApi;
using DVDVideoSoft.Controls;
using DVDVideoSoft.DialogForms;
using DVDVideoSoft.PresetEditor;
using DVDVideoSoft.Resources;
using DVDVideoSoft.Utils;
using DVDVideoSoft.VideoUtils;
using FreeVideoToApp.Properties;

namespace FreeVideoToApp
{
	public sealed class Main : DvsMain
	{
		/// <summary>
		/// Key passed to propman.GetCodeObject to obtain the tags writer; InitTitleDependentUi also
		/// uses it to hide the tag button and menu items when no such object is registered.
		/// </summary>
		readonly string tagsWriter_PN;

		/// <summary>
		/// Passed to both mediaConverter.Init and mediaTagsWriter.Init, so it must be set before
		/// the first access to MediaConverter or TagsWriter.
		/// </summary>
		string mediaConverterAssemblyName;

		/// <summary>
		/// Resources of this form; handed to the converter together with presetsResman.
		/// </summary>
		ResourceManager resman;
		/// <summary>
		/// Maps preset category keys to display names; wherever it returns null or empty, the raw
		/// key is shown instead.
		/// </summary>
		ResourceManager presetsResman;

		/// <summary>
		/// Makes the command-line handling in Main_Activated run on the first activation only.
		/// </summary>
		bool firstActivation;
		/// <summary>
		/// True when the command line held at least one argument; conversion then starts by itself
		/// and the window closes as soon as it completes.
		/// </summary>
		bool launchedWithFiles;
		/// <summary>
		/// Set when a conversion completes without being cancelled and cleared on cancel;
		/// Main_FormClosing reads it to decide whether to call Functions.LaunchToolbarOffer.
		/// </summary>
		bool toolBarExecuted;
		/// <summary>
		/// Boxed cache for ITunesInstalled: null means not checked yet, otherwise it holds the bool
		/// found on the first check.
		/// </summary>
		object isItunesInstalled;

		/// <summary>
		/// Current preset collection; replaced by LoadPresets and by the collection returned from
		/// the preset editor.
		/// </summary>
		PresetCollection presets;

		/// <summary>
		/// Backing field for the lazily created MediaConverter property.
		/// </summary>
		IMediaConverter mediaConverter;
		IMediaTagsWriter mediaTagsWriter;
		/// <summary>
		/// Never null once InitFormatConstrainsDependentUi has run, because an EmptyExtender takes
		/// its place when propman supplies none.
		/// </summary>
		IAppExtender appExtender;

		/// <summary>
		/// The progress form and the dialogs below start null and are created on first use by their
		/// getters, then reused for the life of the window.
		/// </summary>
		FormProgress convertingProgressForm = null;

		OptionsForm optionsForm = null;
		NameFormatForm nameFormatForm = null;
		TagsForm tagsForm = null;
		IPresetEditor presetEditor = null;

		/// <summary>
		/// Preview player driven by menuItemPlay_Click; menuItemRemove_Click stops it when the row
		/// it plays is removed.
		/// </summary>
		AudioFilePlayer player = new AudioFilePlayer();

		/// <summary>
		/// General holds output folder and last indexes, saved on closing; options is saved when
		/// the options dialog returns OK; the presets cache feeds the preset editor and is created
		/// in GetPresetEditor; the tags one is created in GetTagsForm.
		/// </summary>
		PropsProvider generalPropsProvider, optionsPropsProvider, presetsCachePropsProvider, tagsFormPropsProvider;

		LayoutAdjuster layoutAdjuster = new LayoutAdjuster();
		ToolTip presetToolTip;

		/// <summary>
		/// Milliseconds to wait before closing, set by sendCloseSignal.
		/// </summary>
		int closeDelay;
		/// <summary>
		/// Milliseconds counted by closeTimer_Tick since the last sendCloseSignal.
		/// </summary>
		int closeTimeElapsed;
		/// <summary>
		/// Limits LoadPresets to one rename of a broken preset file per run.
		/// </summary>
		bool brokenPresetFileMoved;
		bool visualStylesDisabled;
		/// <summary>
		/// Row index of the single selected file, or -1 when none or several are selected.
		/// </summary>
		int currentFileIndex;

		#region constructor

		/// <summary>
		/// Sets the fields Init depends on before calling it: InitFormatConstrainsDependentUi
		/// touches MediaConverter, whose getter reads mediaConverterAssemblyName and both resource
		/// managers.
		/// </summary>
		public Main()
		{
			firstActivation = true;
			tagsWriter_PN = FileUtils.DirAssemblyConfiguration;
			mediaConverterAssemblyName = FileUtils.DirAssemblyConfiguration;
			resman = new ComponentResourceManager(typeof(Main));
			presetsResman = new ResourceManager(FileUtils.DirAssemblyConfiguration, typeof(CommonData).Assembly);
			// Default close delay in milliseconds; sendCloseSignal overwrites it.
			closeDelay = 1000;
			// No file selected yet.
			currentFileIndex = -1;

			log.Trace(@"Entering [Main] constructor");
			suppressWndProc = true;
			InitializeComponent();
			doubleCombo.AdjustFont();
			// Must follow InitializeComponent, since Init reaches controls such as
			// textBoxOutputFolder and the buttons whose images it sets.
			Init(true);
			log.Trace(@"Leaving [Main] constructor");
		}
		#endregion constructor

		/// <summary>
		/// Called from Init once logging exists. Touching MediaConverter first forces the converter
		/// to be created and throws ModuleMissingException when propman cannot supply it. The
		/// extender, UI tweaks and property providers follow in this order because appExtender.Init
		/// receives generalPropsProvider.
		/// </summary>
		void InitFormatConstrainsDependentUi()
		{
			if (MediaConverter == null)
			{
				throw new ModuleMissingException(MediaConverter_PN);
			}

			appExtender = propman.GetCodeObject("FormsAppExtender") as IAppExtender;

			if (appExtender == null)
				appExtender = new EmptyExtender();

			InitTitleDependentUi();

			// Registers the last preset and category indexes with default 0; Main_FormClosing sets
			// them and writes the provider through SaveTo.
			generalPropsProvider = new PropsProvider(new RegistryPropsReader(appRegKey));
			((IPropsSaveToHelper)generalPropsProvider).AddStorableValue(LastPresetIndex_PN, 0);
			((IPropsSaveToHelper)generalPropsProvider).AddStorableValue(LastCategoryIndex_PN, 0);

			// appExtender is guaranteed non-null here, either the supplied object or the
			// EmptyExtender fallback.
			appExtender.Init(log, this, locMgr, generalPropsProvider, appRegKey);

			// common options
			textBoxOutputFolder.Tag = true;
			// Falls back to the personal profile folder when nothing is stored.
			string path = registry.GetValue(LastOutputFolder_PN, appPersonalProfileDir);
			// A stored "C:\Out" becomes "C:\Out\" so later concatenations produce valid paths.
			if (!path.EndsWith(@"\"))
				path += @"\";
			// On a first run the profile folder is seeded into the provider so GetCurrentOutFolder
			// has a value.
			if (!registry.IsValueExists(LastOutputFolder_PN))
				generalPropsProvider.Set(LastOutputFolder_PN, appPersonalProfileDir);
			textBoxOutputFolder.Text = path;
			// Running the Leave handler validates the path and stores it before
			// GetCurrentOutFolder is read on the next line.
			textBoxOutputFolder_Leave(textBoxOutputFolder, new EventArgs());
			((IPropsSaveToHelper)generalPropsProvider).AddStorableValue(LastOutputFolder_PN, GetCurrentOutFolder());

			// Option defaults: playlist saving on (1), shutdown after converting off (0), and the
			// default theme.
			optionsPropsProvider = new PropsProvider(new RegistryPropsReader(appRegKey));
			((IPropsSaveToHelper)optionsPropsProvider).AddStorableValue(OptionsForm.SaveiTunesPlaylist_PN, 1);
			((IPropsSaveToHelper)optionsPropsProvider).AddStorableValue(OptionsForm.ConvertShutdown_PN, 0);
			((IPropsSaveToHelper)optionsPropsProvider).AddStorableValue(OptionsFormBase.CurrentTheme_PN, DefaultThemeId);
		}

		#region form events

		/// <summary>
		/// Applies culture, lets the extender act on the form, sizes the list columns, initializes
		/// the layout adjuster once, loads the stored theme and finally fills the preset combos.
		/// </summary>
		void Main_Load(object sender, EventArgs e)
		{
			log.Debug(@"form load");

			if(log == null)
			{
				MessageBox.Show(Resources.LogInitNull);
				return;
			}

			locMgr.ApplyCultureForAll(null);
			log.Info(@"Start of Init of app layout: positions of buttons, caption, textboxes");

			// The last argument tells the extender whether a visual theme is active, which
			// IsThemeActive reports as nonzero.
			appExtender.DoAction(appExtender_ActionComplete, this, null, NativeMethods.IsThemeActive() != 0);

			// The duration column gets 1.3 times the measured width of "0:00:00", truncated to
			// whole pixels; a 50-pixel measurement gives 65.
			listView.Columns[1].Width = (int)((int)listView.CreateGraphics().MeasureString(@"0:00:00", listView.Font).Width * 1.3);
			// The file name column takes the remaining width less 4 pixels.
			listView.Columns[0].Width = listView.Width - listView.Columns[1].Width - 4;

			// Init may leave the adjuster uninitialized, so Adjust runs only when it succeeded.
			if (!layoutAdjuster.Initialized)
			{
				layoutAdjuster.Init(this);

				if (layoutAdjuster.Initialized)
				{
					layoutAdjuster.Adjust(themeLoader.IsBorderless, true);
				}
			}

			// Tries the stored theme, then DefaultThemeId; when neither is available or loads,
			// SetTheme is not called at all.
			currentTheme = registry.GetValue(CurrentTheme_RN, DefaultThemeId);
			if (availableThemes.Contains(currentTheme) && themeLoader.Load(currentTheme))
			{
				SetTheme(true);
			}
			else if (availableThemes.Contains(DefaultThemeId) && themeLoader.Load(DefaultThemeId))
			{
				SetTheme(true);
			}

			// Runs last, after theme and layout are in place.
			InitPresetListDependentUi();

			log.Debug(@"form load completed");
		}

		/// <summary>
		/// Replaces the contents of files with the process arguments. Element 0 of
		/// GetCommandLineArgs is the program path, so copying starts at index 1: ["app.exe",
		/// "a.avi"] yields ["a.avi"].
		/// </summary>
		void GetCommandLineFiles(IList<string> files)
		{
			var arguments = new List<string>();
			arguments.InsertRange(0, Environment.GetCommandLineArgs());
			files.Clear();
			for (int i = 1; i < arguments.Count; i++)
			{
				files.Add(arguments[i]);
			}
		}

		/// <summary>
		/// Only on the first activation: adds each command-line file that exists, logging failures
		/// per file, selects the last row and, when arguments were present, starts converting by
		/// calling buttonStart_Click with null arguments.
		/// </summary>
		void Main_Activated(object sender, EventArgs e)
		{
			if (firstActivation)
			{
				firstActivation = false;

				var arguments = new List<string>();
				GetCommandLineFiles(arguments);
				// Counts arguments rather than files added, so a launch naming only missing files
				// still triggers the automatic start and close.
				launchedWithFiles = arguments.Count > 0;
				foreach (string file in arguments)
				{
					try
					{
						if (System.IO.File.Exists(file))
						{
							AddFileToList(file);
						}
					}
					catch (Exception ex)
					{
						log.Error(@"File: """ + file + @""" " + ex.Message);
					}
				}

				if (listView.Items.Count > 0)
				{
					listView.Items[listView.Items.Count - 1].Selected = true;
				}
				layoutAdjuster.UpdateColumnWidth();

				if (launchedWithFiles)
				{
					buttonStart_Click(null, null);
				}
			}
		}

		/// <summary>
		/// Notifies the extender, may show the toolbar offer, commits the output folder through the
		/// Leave handler and then persists the current category and preset indexes before writing
		/// the culture.
		/// </summary>
		void Main_FormClosing(object sender, FormClosingEventArgs e)
		{
			log.Info(@"form closing");

			appExtender.DoAction(appExtender_CloseStarting, null, null, null);

			if (toolBarExecuted)
			{
				Functions.LaunchToolbarOffer();
			}

			// Commits any path still being edited in the text box before the provider is saved.
			textBoxOutputFolder_Leave(textBoxOutputFolder, new EventArgs());

			//save output directory and preset selection in registry
			if (generalPropsProvider != null)
			{
				// Both indexes are read from the combos at closing time, overriding the values
				// stored during the session.
				generalPropsProvider.Set(LastCategoryIndex_PN, comboBoxPresetCategories.SelectedIndex);
				generalPropsProvider.Set(LastPresetIndex_PN, doubleCombo.SelectedIndex);
				((IPropsSaveToHelper)generalPropsProvider).SaveTo(new RegistryPropsWriter(appRegKey));
			}

			locMgr.WriteCurrentCulture();
		}

		#endregion form events

		/// <summary>
		/// Created on first access: after propman supplies the object it receives the logger, tags
		/// writer (which may be null), temp path, resource managers, event handlers and progress
		/// sink. While propman returns null, every access tries again.
		/// </summary>
		IMediaConverter MediaConverter
		{
			get
			{
				if (mediaConverter == null)
				{
					mediaConverter = propman.GetCodeObject(MediaConverter_PN) as IMediaConverter;

					if (mediaConverter != null)
					{
						mediaConverter.SetLogger(log);
						mediaConverter.Init(TagsWriter, mediaConverterAssemblyName);
						// On the first access from InitFormatConstrainsDependentUi
						// generalPropsProvider is still null, so the temp path becomes
						// appPersonalProfileDir.
						mediaConverter.SetTempPath(GetCurrentOutFolder());
						mediaConverter.SetResourceManagers(resman, presetsResman);
						mediaConverter.progressChangedEvent += mediaConverter_ProgressChanged;
						mediaConverter.completedEvent += mediaConverter_RunWorkerCompleted;
						mediaConverter.itemProcessedEvent += mediaConverter_ItemProcessed;
						mediaConverter.SetIProgress(ProgressForm);
					}

				}

				return mediaConverter;
			}
		}

		/// <summary>
		/// Created on first access with AbortProcessing as its cancel callback and registered with
		/// locMgr so it follows culture changes.
		/// </summary>
		FormProgress ProgressForm
		{
			get
			{
				if (convertingProgressForm == null)
				{
					convertingProgressForm = new FormProgress(AbortProcessing, this) { ShowProgressInCaption = false, Icon = Icon };
					locMgr.Add(convertingProgressForm);
				}

				return convertingProgressForm;
			}
		}

		#region IMediaTagsWriter

		/// <summary>
		/// Returns the writer only when it exists and reports Initialized, otherwise null. The
		/// object is fetched once; if its Init fails, the cached instance stays and every later
		/// access returns null without fetching again.
		/// </summary>
		IMediaTagsWriter TagsWriter
		{
			get
			{
				if (mediaTagsWriter == null)
				{
					mediaTagsWriter = propman.GetCodeObject(tagsWriter_PN) as IMediaTagsWriter;

					if (mediaTagsWriter != null)
					{
						mediaTagsWriter.Init(mediaConverterAssemblyName);

						// The logger is set only after a successful Init.
						if (mediaTagsWriter.Initialized)
							mediaTagsWriter.SetLogger(log);
					}
				}

				return (mediaTagsWriter != null && mediaTagsWriter.Initialized) ? mediaTagsWriter : null;
			}
		}
		#endregion IMediaTagsWriter

		#region IPresetEditor

		/// <summary>
		/// Returns the cached editor. When propman supplies none, null is returned and the next
		/// call tries again, creating a new presetsCachePropsProvider and tooltip each time.
		/// </summary>
		IPresetEditor GetPresetEditor()
		{
			if (presetEditor != null)
			{
				return presetEditor;
			}

			presetEditor = propman.GetCodeObject(PresetEditor_PN) as IPresetEditor;
			if (presetEditor != null)
			{
				// The editor is cast to ILocalizable so it follows system theme and culture
				// changes like the main form.
				systemThemeChangedEvent += (presetEditor as ILocalizable).OnSystemThemeChanged;
				locMgr.Add(presetEditor as ILocalizable);
				presetEditor.SetIcon(Icon);
			}

			presetsCachePropsProvider = new PropsProvider(new RegistryPropsReader(appRegKey));

			presetToolTip = new ToolTip(_components);

			return presetEditor;
		}

		#endregion IPresetEditor

		#region OptionsForm

		/// <summary>
		/// Builds the options dialog once, subscribes to its culture, theme and update events and
		/// lets the extender act on it before the first display.
		/// </summary>
		OptionsForm GetSettingsForm()
		{
			if (optionsForm == null)
			{
				optionsForm = new OptionsForm(this)
				{
					Icon = Icon
				};
				optionsForm.CultureChanged += OnSettingsForm_CultureChanged;
				optionsForm.AppThemeChanged += OnSettingsForm_AppThemeChanged;
				optionsForm.CheckUpdatesClicked += optionsForm_CheckUpdatesClicked;

				log.Info(@"app options start");
				appExtender.DoAction(appExtender_ActionComplete, optionsForm, null, null);
				locMgr.Add(optionsForm);
			}
			return optionsForm;
		}
		#endregion OptionsForm

		#region NameFormat & Tags

		/// <summary>
		/// Builds the tags dialog once and creates its property provider at the same time.
		/// </summary>
		TagsForm GetTagsForm()
		{
			if (tagsForm == null)
			{
				tagsForm = new TagsForm(log)
				{
					Icon = Icon
				};
				locMgr.Add(tagsForm);

				tagsFormPropsProvider = new PropsProvider(new RegistryPropsReader(appRegKey));
			}

			return tagsForm;
		}

		/// <summary>
		/// Builds the output name dialog once from the macro list in Resources and the application
		/// registry key.
		/// </summary>
		NameFormatForm GetOutputFilenameForm()
		{
			if (nameFormatForm == null)
			{
				nameFormatForm = new NameFormatForm(Resources.OutputFileNameMacros, appRegKey, false) { Icon = Icon };
				locMgr.Add(nameFormatForm);
			}

			return nameFormatForm;
		}

		#endregion NameFormat & Tags

		#region custom graphics functions

		/// <summary>
		/// Lets the base react first, then refreshes the preset combo and labels, records the new
		/// state and reapplies the theme without recreating backgrounds.
		/// </summary>
		public override void OnSystemThemeChanged(bool visualStylesEnabled)
		{
			base.OnSystemThemeChanged(visualStylesEnabled);

			doubleCombo.AdjustTheme();
			SetLabelPositions(true);

			visualStylesDisabled = !visualStylesEnabled;

			SetTheme(false);
		}

		#endregion custom graphics functions

		#region workers

		/// <summary>
		/// UserState carries the percent of the current file as a double; 42.5 shows as " 42.50% "
		/// followed by the title in cultures using two number decimals.
		/// </summary>
		void mediaConverter_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			//percent of 1 file
			Text = string.Format(" {0:f}% {1}", (double)e.UserState, GetAppTitleWithVersion());
		}

		/// <summary>
		/// Hands each item's state object to the extender.
		/// </summary>
		void mediaConverter_ItemProcessed(object sender, ItemProcessedEventArgs e)
		{
			log.Info(@"item processed starting. item state object: ");
			appExtender.DoAction(appExtender_ItemProcessed, null, e.State, null);
			log.Debug(@"item processed ended");
		}

		/// <summary>
		/// Restores the title, then handles cancel, counts failures, plays a sound, informs the
		/// extender, and either shuts down or shows a summary in the progress form. When the run
		/// was started from the command line, the window closes right away.
		/// </summary>
		void mediaConverter_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			log.Debug(@"processing worker complete");
			Text = GetAppTitleWithVersion();

			// Cancelled runs only hide and clear the progress form and suppress the toolbar offer
			// on closing.
			if (e.Cancelled)
			{
				ProgressForm.HideAndClear();
				toolBarExecuted = false;
				return;
			}

			toolBarExecuted = true;

			// Each non-null entry in ErrorInfos counts as one failed file.
			int failedCount = 0;
			foreach (var info in MediaConverter.ErrorInfos)
			{
				if (info != null)
					failedCount++;
			}

			FinishSound soundID;
			var resultText = new StringBuilder();
			if (failedCount > 0)
			{
				// error
				soundID = FinishSound.Stopped;
				resultText.AppendFormat(@"{0} {1}", failedCount, CommonData.FileIsFailed);
				log.Error(resultText.ToString());
			}
			else
			{
				// all is ok! :)
				soundID = FinishSound.Success;
				resultText.Append(CommonData.ConversionCompleteSuccessful);
				log.Info(resultText.ToString());
			}

			Functions.PlayFinishSound(soundID);
			log.Info(@"job complete");

			// output video width and height
			log.Info(@"completed: request video width and height");
			// Reports the selected preset's frame size to the extender as a Point.
			appExtender.DoAction(appExtender_Completed, null, new Point(SelectedPreset.VideoWidth, SelectedPreset.VideoHeight), null);

			// opening folder with target
			log.Info(@"completed: complete handling left");
			appExtender.DoAction(appExtender_completeHandling, this, GetCurrentOutFolder(), null);


			// Shutdown Computer after Converting
			if (optionsPropsProvider.Get(OptionsForm.ConvertShutdown_PN, 0) == 1)
			{
				ProgressForm.HideAndClear();
				log.Info(@"completed: shutdown");
				Functions.Shoot(false, true);
				sendCloseSignal(50);
			}
			else
			{
				// With 3 rows, 0 failures shows success, 1 or 2 failures shows the partial info
				// line, and 3 shows the error line; the comparison uses the row count because a
				// conversion takes every row.
				if (failedCount == 0)
				{
					ProgressForm.AddProcessString(new ProcessingString(ProcessingString.StringKind.Success));
				}
				else if (failedCount < listView.Items.Count)
				{
					ProgressForm.AddProcessString(CommonData.SomeFilesWereNotProcessed, FormProgress.CommonIcons.Info,
													   ProgressForm.GetColor(ProgressColorKind.Current));
				}
				else
				{
					ProgressForm.AddProcessString(CommonData.ConversionFailed, FormProgress.CommonIcons.Error,
													   ProgressForm.GetColor(ProgressColorKind.Error));
				}

				ProgressForm.DisplayMode = ProgressDisplayMode.Completed;

				// A command-line run closes at once with no delay.
				if (launchedWithFiles)
				{
					ProgressForm.HideAndClear();
					sendCloseSignal(0);
				}
			}
		}
		#endregion workers

		/// <summary>
		/// Timer to close app with delay - helps closing app when output displayed
		/// </summary>
		/// <param name="delay"></param>
		void sendCloseSignal(int delay)
		{
			// When called from a thread other than the form's, Invoke reruns this method on the
			// form's thread before any timer field is touched.
			if (InvokeRequired)
			{
				Invoke(new ScheduleCloseHandler(sendCloseSignal), delay);
			}
			else
			{
				// The delay is in milliseconds. The elapsed time is reset so each request waits its
				// full delay.
				closeTimeElapsed = 0;
				closeDelay = delay;
				closeTimer.Enabled = true;
			}
		}

		/// <summary>
		/// Rebuilds the category combo with display names and restores a selection: the previous
		/// index if valid, else the stored LastCategoryIndex, else the collection's default
		/// category. Setting SelectedIndex fires the category handler when it is attached.
		/// </summary>
		void InitConfigDependentUi()
		{
			// Read before Clear, which resets the selection.
			int previousValue = comboBoxPresetCategories.SelectedIndex;
			comboBoxPresetCategories.Items.Clear();
			foreach (string key in presets.Categories)
			{
				string name= presetsResman.GetString(key);
				comboBoxPresetCategories.Items.Add(string.IsNullOrEmpty(name) ? key : name);
			}

			if (previousValue == -1)
			{
				// The default passed here is the cleared combo's index, -1, so with nothing stored
				// the default category is chosen.
				previousValue = generalPropsProvider.Get(LastCategoryIndex_PN, comboBoxPresetCategories.SelectedIndex);
			}

			// A stored 5 with only 3 categories is out of range and falls through to the default
			// category.
			if (previousValue < comboBoxPresetCategories.Items.Count && previousValue != -1)
			{
				comboBoxPresetCategories.SelectedIndex = previousValue;
			}
			else
			{
				comboBoxPresetCategories.SelectedIndex = GetIndexByCategoryKey(presets.DefaultCategory);
			}
		}

		/// <summary>
		/// Fills the preset combo with presets whose Category equals the chosen category key. It
		/// keeps the previous preset index if it still fits, else uses the stored LastPresetIndex,
		/// else 0. An index past the last category is treated as 0, and -1 does nothing.
		/// </summary>
		void InitCategorySelection(int selectedCategoryIndex)
		{
			if(selectedCategoryIndex >= presets.Categories.Count)
				selectedCategoryIndex = 0;

			if(selectedCategoryIndex == -1)
				return;

			var previousIndex = doubleCombo.SelectedIndex;

			var items = presets.Presets;
			var addedItems = new List<Preset>();
			var name = presets.Categories[selectedCategoryIndex];
			foreach (var item in items)
			{
				if (item.Category == name)
					addedItems.Add(item);
			}
			doubleCombo.SetItems(GuiLib.CreateCustomItemsList(addedItems));

			// With previous index 4 and 3 presets in the new category, the stored index is used
			// when below 3, otherwise the first preset.
			if (previousIndex < doubleCombo.Items.Count && previousIndex != -1)
			{
				doubleCombo.SelectedIndex = previousIndex;
			}
			else if (doubleCombo.Items.Count > 0)
			{
				var index = generalPropsProvider.Get(LastPresetIndex_PN, 0);
				if (index != -1 && doubleCombo.Items.Count > index)
				{
					doubleCombo.SelectedIndex = index;
				}
				else
				{
					doubleCombo.SelectedIndex = 0;
				}
			}

			doubleCombo.Refresh();
		}


		/// <summary>
		/// The combo holds display names, so the key is translated through presetsResman first;
		/// returns -1 when the name is not in the combo.
		/// </summary>
		int GetIndexByCategoryKey(string key)
		{
			var name = presetsResman.GetString(key);
			if (!string.IsNullOrEmpty(name))
				key = name;
			return comboBoxPresetCategories.Items.IndexOf(key);
		}

		/// <summary>
		/// Loads button images from embedded resources whose names start with versionStr, then
		/// hides tag controls when no tags writer is registered, sets the open-file filter and
		/// decides the play item's visibility.
		/// </summary>
		void InitTitleDependentUi()
		{
			try
			{
				// Any failure loading these images is swallowed by the empty catch, keeping
				// whatever images the buttons already had.
				buttonMoveUp.Image = new Bitmap(typeof(Main).Assembly.GetManifestResourceStream(versionStr + @".Resources.Icons.Listbox-SelectAll.png"));
				buttonMoveDown.Image = new Bitmap(typeof(Main).Assembly.GetManifestResourceStream(versionStr + @".Resources.Icons.Listbox-DelSelected.png"));
				buttonCustomPresetEdit.Image = new Bitmap(typeof(Main).Assembly.GetManifestResourceStream(versionStr + @".Resources.Icons.Listbox-RemoveAll.png"));
				buttonOpenFolder.Image = new Bitmap(typeof(Main).Assembly.GetManifestResourceStream(versionStr + @".Resources.Icons.Preset_Category_edit.png"));
			}
			catch
			{
			}

			if (!propman.ContainsCodeObject(tagsWriter_PN))
			{
				buttonTags.Visible = false;
				menuItemTags.Visible = tagsSeparator.Visible = false;
			}

			// Falls back to the generic video filter when GetInputFileFilter yields nothing.
			openVideoFileDlg.Filter = GetInputFileFilter();
			if (string.IsNullOrEmpty(openVideoFileDlg.Filter))
			{
				openVideoFileDlg.Filter = VideoDefs.AllVideoFormatsFileDialogFilter;
			}

			// The play item shows only when the product property exists and holds a true value;
			// its separator follows.
			menuItemPlay.Visible = propman.ContainsKey(appPlayFiles_EN) && FormattingFunctions.IsTrueValue(propman[appPlayFiles_EN]);
			toolStripSeparator4.Visible = menuItemPlay.Visible;
			if (appAsmName != Programs.ID.FreeAudioConverter.ToString())
			{
				toolStripSeparator5.Visible = menuItemPlay.Visible;
			}
		}

		#region main combo boxes functions

		/// <summary>
		/// Called from Main_Load. The handler is attached before InitConfigDependentUi, so the
		/// selection made there fills the preset combo and stores LastCategoryIndex.
		/// </summary>
		void InitPresetListDependentUi()
		{
			visualStylesDisabled = NativeMethods.IsThemeActive() == 0;

			comboBoxPresetCategories.Items.Clear();
			foreach (var key in presets.Categories)
			{
				var name = presetsResman.GetString(key);
				comboBoxPresetCategories.Items.Add(string.IsNullOrEmpty(name) ? key : name);
			}
			comboBoxPresetCategories.SelectedIndexChanged += comboBoxPresetCategories_SelectedIndexChanged;

			InitConfigDependentUi();
		}

		/// <summary>
		/// With first set, the layout is adjusted and column widths refreshed around the label
		/// update. Both encoding labels stay visible unless the loaded theme sets
		/// "FileTypes.Visible" to a false value; a missing or empty property keeps them visible.
		/// </summary>
		void SetLabelPositions(bool first)
		{
			if (first)
			{
				layoutAdjuster.Adjust(themeLoader.IsBorderless, first);
			}

			string property = null;

			if (themeLoader.Loaded)
			{
				property = themeLoader.GetProperty("FileTypes.Visible");
			}

			labelEncoding.Visible = string.IsNullOrEmpty(property) || (!FormattingFunctions.IsFalseValue(property));
			labelEnc.Visible = labelEncoding.Visible;

			if (first)
			{
				layoutAdjuster.UpdateColumnWidth();
			}
		}
		#endregion main combo boxes functions

		#region options event handler functions

		void optionsForm_CheckUpdatesClicked(object sender, EventArgs e)
		{
			CheckForUpdates(false);
		}

		#endregion options event handler functions

		/// <summary>
		/// Makes sure a preset file exists in the roaming folder, copying it from the install
		/// resources when missing, and loads it. Returns false when the copy fails or loading fails
		/// after the single allowed retry.
		/// </summary>
		protected override bool LoadPresets()
		{
			presets = new PresetCollection();

			string presetFile = GetProfileXmlFileName();

			// With appRoamingDir "C:\Data" and file "a.xml" this gives "C:\Data\a.xml".
			string path = appRoamingDir + @"\" + presetFile;

			// The resource directory property is joined without a separator, so its value has to
			// end with one.
			string installPath = propman[appResDirProp] + presetFile;
			if (!File.Exists(path))
			{
				try
				{
					File.Copy(installPath, path);
				}
				catch
				{
					log.Error(@"Failed to copy from " + installPath + " to " + path);
					return false;
				}
			}
			try
			{
				presets.Load(path);
			}
			catch (Exception)
			{
				// A preset file that fails to load is renamed to "<name>_old<ext>" with the first free
				// index appended. The next call then copies a fresh file from the
				// install folder. The flag allows only one rename per run, so a broken install
				// copy cannot cause endless retries.
				if (!brokenPresetFileMoved)
				{
					brokenPresetFileMoved = true;
					var oldPath = Path.GetDirectoryName(path) + @"\"
				   + Path.GetFileNameWithoutExtension(path)
				   + @"_old"
				   + Path.GetExtension(path);
					oldPath = FileUtils.AppendIndexToFileName(oldPath);
					File.Move(path, oldPath);
					// The retry recurses once; a second load failure returns false because
					// brokenPresetFileMoved is already set.
					return LoadPresets();
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Sets the enabled state of the list buttons from the rows and the selection. Start needs
		/// at least one row. Move Down ends up enabled only with a selection, at least two rows and
		/// the last row unselected; Move Up likewise with the first row unselected. With 3 rows and
		/// row 2 selected, Down is disabled and Up enabled.
		/// </summary>
		void UpdateButtons()
		{
			buttonDelSelected.Enabled = listView.SelectedIndices.Count > 0;

			// With a real extender the tags button is left to the extender; otherwise it follows
			// the delete button.
			if (!(appExtender is EmptyExtender))
			{
				log.Info(@"app remove all tracks start");
				appExtender.DoAction(appExtender_RemoveAllTracksComplete, null, null, null);
			}
			else
			{
				buttonTags.Enabled = buttonDelSelected.Enabled;
			}

			buttonStart.Enabled = listView.Items.Count > 0;
			buttonMoveDown.Enabled = listView.Items.Count > 1 && listView.SelectedItems.Count == 1;
			buttonMoveUp.Enabled = buttonMoveDown.Enabled;

			buttonMoveDown.Enabled =
				listView.SelectedIndices.Count != 0 && listView.Items.Count > 1;

			foreach (int index in listView.SelectedIndices)
			{
				if (index == listView.Items.Count - 1)
					buttonMoveDown.Enabled = false;
			}

			buttonMoveUp.Enabled =
				listView.SelectedIndices.Count != 0 && listView.Items.Count > 1;


			foreach (int index in listView.SelectedIndices)
			{
				if (index == 0)
					buttonMoveUp.Enabled = false;
			}
		}

		/// <summary>
		/// Returns appPersonalProfileDir when no provider or stored folder exists, else the stored
		/// folder with a trailing backslash added when the text box text lacks one: stored "C:\Out"
		/// with that same text gives "C:\Out\".
		/// </summary>
		string GetCurrentOutFolder()
		{
			if (generalPropsProvider == null || string.IsNullOrEmpty(generalPropsProvider.GetString(LastOutputFolder_PN)))
			{
				return appPersonalProfileDir;
			}
			return generalPropsProvider.GetString(LastOutputFolder_PN) + (textBoxOutputFolder.Text.EndsWith(@"\") ? "" : @"\");
		}

		/// <summary>
		/// Cancel callback of the progress form: stops the converter, then tells the extender.
		/// </summary>
		void AbortProcessing()
		{
			MediaConverter.Cancel();
			log.Info(@"aborting processing");
			appExtender.DoAction(appExtender_ProcessingAborted, this, null, null);
		}

		/// <summary>
		/// Applies the chosen culture to every form registered with locMgr and persists it before
		/// the extender reacts.
		/// </summary>
		void OnSettingsForm_CultureChanged(string name)
		{
			log.Trace(@"Culture is chanding to " + name);
			locMgr.ApplyCultureForAll(name);
			locMgr.WriteCurrentCulture();
			log.Info(@"options culture changed");
			appExtender.DoAction(appExtender_CultureChanged, this, null, null);
		}

		/// <summary>
		/// The load result is not checked; SetTheme returns early when no theme is loaded.
		/// </summary>
		void OnSettingsForm_AppThemeChanged(string id)
		{
			log.Trace(@"Theme changing to " + id);
			themeLoader.Load(id);
			SetTheme(true);
		}

		/// <summary>
		/// base.Init runs first and must leave presets set, otherwise InitException is thrown; the
		/// converter and providers are set up only when logging exists.
		/// </summary>
		public override void Init(bool configurationRequired)
		{
			log.Debug(@"function main_Init " + configurationRequired);
			base.Init(configurationRequired);

			Icon = Resources.FormIcon;
			Text = controller.PropMan[appTitle_PN];

			if (presets == null)
			{
				throw new InitException(Resources.PresetCollectionNull);
			}

			if (log != null)
			{
				InitFormatConstrainsDependentUi();
			}
			log.Debug(@"function main_Init end");
		}

		/// <summary>
		/// Returns whether the converter prerequisite was found. When it is missing and the user
		/// agrees, the codec pack is downloaded, but the result is still false.
		/// </summary>
		protected override bool CheckForPrerequisites()
		{
			var videoConverterFound = VideoFunctions.CheckForAVConverter();
			if (!videoConverterFound && PrestartChecker.ShowCodecsDownloadQuestionDialog())
			{
				PrestartChecker.DownloadCodecPack(FileUtils.GetDvsFolder(FileUtils.DvsFolderType.AppData, ""));
			}
			return videoConverterFound;
		}

		#region localization events

		/// <summary>
		/// Hides the output folder label and box with layout suspended; AfterSetCulture shows them
		/// again and resumes layout.
		/// </summary>
		public override void BeforeSetCulture()
		{
			SuspendLayout();
			labelOutFolder.Visible = false;
			textBoxOutputFolder.Visible = false;
		}

		public override void AfterSetCulture()
		{
			textBoxOutputFolder.Visible = true;
			labelOutFolder.Visible = true;
			ResumeLayout();
		}

		/// <summary>
		/// Updates texts for a new culture and rebuilds the category names. The handler is detached
		/// during the rebuild so InitConfigDependentUi does not refill presets or rewrite
		/// LastCategoryIndex. Categories are hidden when the only category equals
		/// Resources.Preset_Type_Static_Name.
		/// </summary>
		public override void SetCulture(string culture)
		{
			log.Trace(@"Culture is changing to " + culture);
			Text = GetAppTitleWithVersion();

			if (layoutAdjuster.Initialized)
			{
				layoutAdjuster.ApplyPresetComboLayout(presets.Categories.Count == 1 && presets.Categories[0] == Resources.Preset_Type_Static_Name);
			}

			ProgressForm.SetCaptionBase(CommonData.ConversionProgress, true);

			// categories changed
			comboBoxPresetCategories.SelectedIndexChanged -= comboBoxPresetCategories_SelectedIndexChanged;
			InitConfigDependentUi();
			comboBoxPresetCategories.SelectedIndexChanged += comboBoxPresetCategories_SelectedIndexChanged;

			if (layoutAdjuster.Initialized)
				layoutAdjuster.ApplyBorderlessLayout(themeLoader.IsBorderless);

			log.Info(@"app culture changed completed");
			appExtender.DoAction(appExtender_CultureChanged_Completed, this, null, null);

			if (listView.Items.Count > 0)
			{
				// Restarts the selection timer so selection-dependent buttons refresh after the
				// rebuild.
				listView_SelectedIndexChanged(listView, new EventArgs());
			}
		}

		#endregion localization events

		/// <summary>
		/// Does nothing without a loaded theme. Borderless themes remove the borders of the list
		/// and the folder box; the layout is adjusted before base.SetTheme, and the labels after
		/// it.
		/// </summary>
		public override void SetTheme(bool createBackgrounds)
		{
			if (!themeLoader.Loaded)
			{
				return;
			}

			listView.BorderStyle = themeLoader.IsBorderless ? BorderStyle.None : BorderStyle.FixedSingle;
			textBoxOutputFolder.BorderStyle = themeLoader.IsBorderless ? BorderStyle.None : BorderStyle.FixedSingle;
			if (layoutAdjuster.Initialized)
			{
				layoutAdjuster.Adjust(themeLoader.IsBorderless, true);
			}

			base.SetTheme(createBackgrounds);
			SetLabelPositions(true);
		}


		#region override common functions

		/// <summary>
		/// Sets the selected preset on the converter, which must happen before Convert, and decides
		/// whether to save a playlist. That needs the ITunesInstalled check, the stored option
		/// equal to 1, the product property true, and output in MP3 or ".m4r". An exception reading
		/// the option or the property leaves the flag false.
		/// </summary>
		void RunConverter(IList<ConversionItem> items)
		{
			log.Debug(@"Starting conversion");

			Preset preset = SelectedPreset;
			log.Info(string.Format(@"preset:[ID={0} Description={1}]", preset.Name, preset.Description));

			// don't forget to set preset to convert to
			MediaConverter.SetPreset(preset);

			// tags are applicable only for some output formats
			var addingTags =
				SelectedPreset.Extension.ToLower() == AudioFormat.GetFormatExt(AudioFormat.ID.MP3);

			var saveItunesPlaylist = false; // iTunes

			// We should check:
			// - is it possible to save it (installed iTunes at all)
			// - if checkbox is checked
			// - was it requested by Product Model
			try
			{
				saveItunesPlaylist = ITunesInstalled && optionsPropsProvider.GetInt(OptionsForm.SaveiTunesPlaylist_PN) == 1;
			}
			catch
			{
			}

			var iTunesSupported = false; // from ProductModel
			try
			{
				iTunesSupported = FormattingFunctions.IsTrueValue(propman[iTunesPlaylistEnabled_PN]);
			}
			catch
			{
			}

			saveItunesPlaylist &= iTunesSupported;
			// An ".m4r" preset with the other checks passing saves a playlist, while a ".wav"
			// preset never does.
			saveItunesPlaylist &= (addingTags || SelectedPreset.Extension.ToLower() == @".m4r"); // ringtone for iOS

			MediaConverter.Convert(items, saveItunesPlaylist);

			log.Debug(@"Conversion ended");
		}

		/// <summary>
		/// Unwraps the Preset from the CustomListItem selected in the preset combo; null when
		/// nothing is selected.
		/// </summary>
		Preset SelectedPreset
		{
			get
			{
				return doubleCombo.SelectedItem == null ? null : (doubleCombo.SelectedItem as CustomListItem<CustomListItemRow>).Object as Preset;
			}
		}

		/// <summary>
		/// Builds the output path: the name dialog turns the input's base name into an output name,
		/// MakeSafeName cleans it and the current output folder is prepended. The item is modified
		/// in place and returned.
		/// </summary>
		ConversionItem BuildOutputName(ConversionItem item)
		{
			item.OutFileName = Path.Combine(GetCurrentOutFolder(), FileUtils.MakeSafeName(GetOutputFilenameForm().MakeName(Path.GetFileNameWithoutExtension(item.FileName), true)));
			return item;
		}

		/// <summary>
		/// Takes the row's ConversionItem, the same object held in its Tag, and gives it a unique
		/// output path. A name that already exists on disk gets an index, a base name already used
		/// in this batch gets an index, and the extension is forced to the preset's.
		/// </summary>
		ConversionItem BuildOutputName(int index, string extension, bool selectedItems, List<string> addedNames)
		{
			var item = selectedItems
				? listView.SelectedItems[index].Tag as ConversionItem
				: listView.Items[index].Tag as ConversionItem;

			BuildOutputName(item);

			if (File.Exists(item.OutFileName))
			{
				item.OutFileName = FileUtils.AppendIndexToFileName(item.OutFileName);
			}

			var fileName = Path.GetFileNameWithoutExtension(item.OutFileName);
			// Two inputs named "clip.avi" in different folders both map to "clip"; the second has
			// an index appended so they do not overwrite each other.
			if (addedNames.Contains(fileName))
			{

				item.OutFileName = Path.GetDirectoryName(item.OutFileName) + @"\" +
					FileUtils.AppendIndexToFileName(fileName) +
					Path.GetExtension(item.OutFileName);
			}

			// Compared case-insensitively, so "a.MP3" against ".mp3" keeps its name.
			if (Path.GetExtension(item.OutFileName).ToLower() != extension.ToLower())
			{
				item.OutFileName = Path.ChangeExtension(item.OutFileName, extension);
			}

			return item;
		}

		/// <summary>
		/// Writes items back to the selected rows by position, so the list must be in selection
		/// order, as GetConversionParameters(true) produces it.
		/// </summary>
		void UpdateTags(IList<ConversionItem> items)
		{
			for (var index = 0; index < listView.SelectedItems.Count; index++)
			{
				listView.SelectedItems[index].Tag = items[index];
			}
		}

		/// <summary>
		/// Builds one ConversionItem per selected row or per row, in list order. Each base name is
		/// remembered in addedNames so later rows in the same batch avoid it. A preset must be
		/// selected, since its extension is read directly.
		/// </summary>
		IList<ConversionItem> GetConversionParameters(bool selectedItems)
		{
			var result = new List<ConversionItem>();

			var preset = SelectedPreset;
			GetOutputFilenameForm().Extension = preset.Extension;

			var addedNames = new List<string>();

			if (selectedItems)
			{
				for (int i = 0; i < listView.SelectedItems.Count; i++)
				{
					result.Add(BuildOutputName(i, preset.Extension, selectedItems, addedNames));

					addedNames.Add(Path.GetFileNameWithoutExtension(result[i].OutFileName));
				}
			}
			else
			{
				for (var i = 0; i < listView.Items.Count; i++)
				{
					result.Add(BuildOutputName(i, preset.Extension, selectedItems, addedNames));

					addedNames.Add(Path.GetFileNameWithoutExtension(result[i].OutFileName));
				}
			}

			return result;
		}
		#endregion override common functions

		#region file handling functions

		/// <summary>
		/// Adds a file as a new row. A path already listed, compared case-insensitively, throws
		/// FileAdditionException with AlreadyExist. Otherwise the converter opens the file to read
		/// duration, first video track and audio tracks and closes it; tags are copied when
		/// readable; the ConversionItem is stored in the row's Tag.
		/// </summary>
		public void AddFileToList(string fileName)
		{
			// is this file already in list?
			foreach (ListViewItem i in listView.Items)
			{
				if (string.Compare(i.Text, fileName, true) == 0)
				{
					// A "file already exists" error must be detected here
					throw new FileAdditionException(@"", FileAdditionException.ErrorTypeEnum.AlreadyExist);
				}
			}

			MediaConverter.Open(fileName);

			// The field is safe to read directly here because the MediaConverter call above
			// created it.
			var fileDuration = mediaConverter.Duration;

			var info = new ConversionInfo();
			try
			{
				info.SelectedVideoTrackId = MediaConverter.FirstVideoTrackIndex;
			}
			catch (Exception e)
			{
				log.Error(@"Exception was thrown while adding video track: " + e.Message);
			}

			// 1 - duration field
			var len = fileDuration == -1 ? "--:--:--" : new TimeSpan((long) (fileDuration * TimeSpan.TicksPerSecond)).ToString().Substring(0, 8);

			// 2 - filename field
			var item = listView.Items.Add(fileName);

			// add subitems
			item.SubItems.Add(len);

			GetOutputFilenameForm().Extension = GetPresetExtension();

			var tracks = MediaConverter.GetAudioTracks() as TrackSet;
			MediaConverter.Close();

			// The first audio track is selected by default; with no audio tracks the selection
			// list is emptied.
			if (tracks.Tracks.Count > 0)
			{
				info.SelectedAudioTrackIds[0] = 0;
			}
			else
			{
				info.SelectedAudioTrackIds.Clear();
			}

			try
			{
				// Tags are read only when a working tags writer exists and the file's format is
				// taggable; any failure is logged and the file is still added.
				if ((TagsWriter != null) && VideoDefs.IsTaggableFormat(fileName))
				{
					BasicInfo tags = (TagsWriter as IMediaTagsReader).Read(fileName);
					if (tags != null)
					{
						info.TagAlbum = tags.TagAlbum;
						info.TagArtist = tags.TagArtist;
						info.TagArtWork = tags.TagArtWork;
						info.TagComment = tags.TagComment;
						info.TagGenreName = tags.TagGenreName;
						info.TagTitle = tags.TagTitle;
						info.TagTrack = tags.TagTrack;
						info.TagYear = tags.TagYear;
					}
				}
			}
			catch (Exception e)
			{
				log.Error("Exception was thrown while TagsWriter.Read: " + e.Message);
			}

			item.Tag = new ConversionItem(fileName, Path.GetFileNameWithoutExtension(fileName), info, fileDuration, tracks);
			// The new row becomes the current file.
			currentFileIndex = item.Index;
		}

		/// <summary>
		/// Checks once and caches the result; an exception during the check counts as not
		/// installed.
		/// </summary>
		bool ITunesInstalled
		{
			get
			{
				if (isItunesInstalled == null)
				{
				    isItunesInstalled = false;
				    try
				    {
				        isItunesInstalled = iTunesHelper.IsITtunesInstalled;
				    }
				    catch
				    {
				    }
				}

				return (bool)isItunesInstalled;
			}
		}

		/// <summary>
		/// Returns an empty string when no preset is selected.
		/// </summary>
		string GetPresetExtension()
		{
			var preset = SelectedPreset;

			return preset != null ? preset.Extension : @"";
		}

		/// <summary>
		/// Null unless exactly one row is selected.
		/// </summary>
		ConversionItem SelectedConversionItem
		{
			get
			{
				return listView.SelectedItems.Count == 1 ? listView.SelectedItems[0].Tag as ConversionItem : null;
			}
		}

		/// <summary>
		/// Selects a preset in the combo, switching category first when the preset is not in the
		/// current list. Setting the category index fires the category handler, which refills the
		/// preset combo before the second lookup. A preset missing from the collection is ignored.
		/// </summary>
		void SelectCustomPreset(Preset preset)
		{
			var newIndex = doubleCombo.IndexOf(preset);
			if (newIndex == -1)
			{
				newIndex = presets.Presets.IndexOf(preset);
				if (newIndex == -1)
				{
					return;
				}
				comboBoxPresetCategories.SelectedIndex = GetIndexByCategoryKey(preset.Category);
				newIndex = doubleCombo.IndexOf(preset);
			}
			doubleCombo.SelectedIndex = newIndex;
			doubleCombo.Refresh();
		}
		#endregion file handling functions


		#region main UI handlers

		/// <summary>
		/// A true Tag and the focus mean that leaving the box later validates, creates and stores
		/// the chosen folder.
		/// </summary>
		void buttonBrowse_Click(object sender, EventArgs e)
		{
			if (folderBrowserDlg.ShowDialog() == DialogResult.OK)
			{
				textBoxOutputFolder.Text = folderBrowserDlg.SelectedPath;
				textBoxOutputFolder.Tag = true;
				textBoxOutputFolder.Focus();
			}
		}

		/// <summary>
		/// The folder is created first so that opening it works even when it does not exist yet.
		/// </summary>
		void buttonOpenFolder_Click(object sender, EventArgs e)
		{
			var folderPath = GetCurrentOutFolder();
			Directory.CreateDirectory(folderPath);
			FileUtils.OpenDirectory(folderPath);
		}

		/// <summary>
		/// Lets the extender take over first, then creates the output folder, logs each item's
		/// destination, runs the conversion and shows the progress form. A true result from the
		/// extender cancels the normal start.
		/// </summary>
		void buttonStart_Click(object sender, EventArgs e)
		{
			log.Debug(@"button start is pressed");

			log.Info(@"app mainform button convert to pressed starting");
			object obj = appExtender.DoAction(appExtender_MB_ConvertClickedStarting, this, null, null);
			// A non-null result has to be a bool, since it is unboxed directly.
			var processingStarted = obj != null && (bool)obj;
			if (processingStarted)
			{
				log.Info(@"app mainform button convert to pressed cancel");
				return;
			}

			Directory.CreateDirectory(GetCurrentOutFolder());

			if (listView.SelectedItems.Count > 1)
				ProgressForm.DisplayMode = ProgressDisplayMode.ProgressDetailed;
			else
				ProgressForm.DisplayMode = ProgressDisplayMode.ProgressSimple;

			// convert
			var parameters = GetConversionParameters(false);
			var stringBuilder = new StringBuilder();
			log.Debug(@"passing conversion parameters to service:");
			foreach (var item in parameters)
			{
				stringBuilder.Remove(0, stringBuilder.Length);
				stringBuilder.AppendFormat(@"destination file: ""{0}""", item.OutFileName);
				var trackSet = item.TrackSet as TrackSet;
				if (trackSet != null)
				{
					// Track counts are logged only when a file has no audio track or several.
					if (trackSet.Tracks.Count > 1 || trackSet.Tracks.Count == 0)
					{
						stringBuilder.AppendFormat(@", audio tracks count: {0}", trackSet.Tracks.Count);
					}
				}
				log.Debug(stringBuilder.ToString());
			}

			// The display mode follows the number of items: detailed for several files, simple for
			// one.
			ProgressForm.DisplayMode = parameters.Count > 1 ? ProgressDisplayMode.ProgressDetailed : ProgressDisplayMode.ProgressSimple;

			RunConverter(parameters);

			ProgressForm.ShowProgressForm(GetCurrentOutFolder());
		}

		/// <summary>
		/// Adds the files chosen in the dialog, collecting a short error text per failed file. A
		/// wait cursor shows meanwhile, and the list is hidden while adding when the batch or the
		/// resulting list exceeds 10 entries. Afterwards the last row is selected, focused and
		/// scrolled into view.
		/// </summary>
		void menuItemAddFiles_Click(object sender, EventArgs e)
		{
			openVideoFileDlg.RestoreDirectory = true;
			openVideoFileDlg.Multiselect = true;

			var errors = new StringBuilder();
			if (openVideoFileDlg.ShowDialog() == DialogResult.OK)
			{
				UseWaitCursor = true;
				Refresh();
				Cursor.Current = Cursors.WaitCursor;

				if (openVideoFileDlg.FileNames.Length > 10 || (openVideoFileDlg.FileNames.Length + listView.Items.Count > 10))
				{
					listView.Visible = false;
				}

				foreach (var file in openVideoFileDlg.FileNames)
				{
					try
					{
						AddFileToList(file);
					}
					catch (FileAdditionException ex)
					{
						errors.AppendFormat(" > {0}", Path.GetFileName(file));
						switch (ex.ErrorType)
						{
							case FileAdditionException.ErrorTypeEnum.AlreadyExist:
								// Duplicates add " (already" to the message; other addition errors
								// are only logged.
								errors.Append(" (already");
								break;
							default:
								log.Error(@"Message: " + ex.Message);
								break;
						}
					}
					catch (Exception ex)
					{
						errors.AppendFormat(" > {0}", Path.GetFileName(file));
						log.Error(@"File: """ + file + ex.Message);
					}
				}
			}

			// The list is always made visible again, whether or not the dialog was confirmed.
			listView.Visible = true;
			if (listView.Items.Count > 0)
			{
				listView.SelectedItems.Clear();
				listView.Items[listView.Items.Count - 1].Selected = true;
				listView.Select();
				listView.Items[listView.Items.Count - 1].Focused = true;
				listView.EnsureVisible(listView.Items.Count - 1);
				layoutAdjuster.UpdateColumnWidth();
			}

			Cursor.Current = Cursors.Default;
			UseWaitCursor = false;

			if (errors.Length > 0)
			{
				MessageBox.Show(this, CommonData.FilesNotOpened + @":" + errors.ToString(), "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
		}

		/// <summary>
		/// Sets currentFileIndex to the single selected row or -1, then refreshes the buttons.
		/// </summary>
		void UpdateCurrentFileIndex()
		{
			currentFileIndex = -1; // no selected item
			int filesCount = listView.Items.Count;
			if (filesCount == 0 || listView.SelectedItems.Count != 1)
			{
				// nothing is here - out of here
			}
			else
			{
				currentFileIndex = listView.SelectedItems[0].Index;
			}
			UpdateButtons();
		}

		/// <summary>
		/// Removes the selected rows and selects a neighbour. The first selected row is removed
		/// count times, since each removal moves the next selected row into position 0 of
		/// SelectedItems. Removing rows 3 and 4 of 5 leaves firstIndex 3, which is clamped to the
		/// new last row, 2.
		/// </summary>
		void menuItemRemove_Click(object sender, EventArgs e)
		{
			listView.BeginUpdate();
			var selectedItemscount = listView.SelectedItems.Count;
			if (selectedItemscount < 1)
			{
				return;
			}

			var firstIndex = listView.SelectedItems[0].Index;
			for (int i = 0; i < selectedItemscount; i++)
			{
				// When the row being removed is the one playing, menuItemPlay_Click stops the
				// player first.
				if (player.FileName == listView.SelectedItems[0].Text)
				{
					menuItemPlay_Click(menuItemPlay, new EventArgs());
				}

				listView.SelectedItems[0].Remove();
			}

			// is something remaining?
			if (listView.Focused && listView.FocusedItem != null)
			{
				listView.FocusedItem.Selected = true;
				listView.FocusedItem.EnsureVisible();
			}
			else if (listView.Items.Count != 0)
			{
				if (firstIndex >= listView.Items.Count)
					firstIndex = listView.Items.Count - 1;
				listView.Items[firstIndex].Focused = true;
				listView.Items[firstIndex].Selected = true;
			}
			listView.Select();

			listView.EndUpdate();

			layoutAdjuster.UpdateColumnWidth();

			UpdateCurrentFileIndex();
		}

		/// <summary>
		/// Restarting the timer debounces selection changes: UpdateCurrentFileIndex runs once, from
		/// timerUpdateListview_Tick, after changes stop.
		/// </summary>
		void listView_SelectedIndexChanged(object sender, EventArgs e)
		{
			timerUpdateListview.Stop();
			timerUpdateListview.Start();
			listView.Refresh(false); // just for refreshing background image in listview
		}

		/// <summary>
		/// Makes the clicked audio track the single checked entry and stores its menu position as
		/// the selected track id, the same position contextMenuLists_Opening uses to check it.
		/// </summary>
		void menuItemAudioTrack_Click(object sender, EventArgs e)
		{
			var ci = SelectedConversionItem;

			if (!ReferenceEquals(ci, null))
			{
				var targetIndex = 0;
				int i;
				for (i = 0; i < menuItemAudioTracks.DropDownItems.Count; i++)
				{
					if (menuItemAudioTracks.DropDownItems[i] == sender)
						targetIndex = i;
				}

				var info = (ConversionInfo) ci.Info;

				// this is list index
				for (i = 0; i < menuItemAudioTracks.DropDownItems.Count; i++)
				{
					(menuItemAudioTracks.DropDownItems[i] as ToolStripMenuItem).Checked = false;
				}

				// this is tag
				info.SelectedAudioTrackIds[0] = targetIndex;

				// check selected item
				(sender as ToolStripMenuItem).Checked = true;
			}
		}

		/// <summary>
		/// Clears every row and refreshes the column width and button state.
		/// </summary>
		void menuItemRemoveAll_Click(object sender, EventArgs e)
		{
			listView.Items.Clear();
			layoutAdjuster.UpdateColumnWidth();
			UpdateCurrentFileIndex();
		}

		/// <summary>
		/// Moves each selected row up one place by swapping it with the row above, then selects and
		/// focuses the moved row. Nothing moves when the first selected row is already at the top.
		/// Copies are assigned because the same item object cannot sit in two rows.
		/// </summary>
		void buttonMoveUp_Click(object sender, EventArgs e)
		{
			listView.BeginUpdate();
			if (listView.SelectedIndices.Count != 0 && listView.SelectedIndices[0] < 1)
			{
				listView.Focus();
				return;
			}
			foreach (int index in listView.SelectedIndices)
			{
				var keepItem = listView.Items[index].Clone() as ListViewItem;

				listView.Items[index] = listView.Items[index - 1].Clone() as ListViewItem;
				listView.Items[index - 1] = keepItem;

				listView.Focus();
				listView.Items[index].Selected = false;
				listView.Items[index - 1].Focused = true;
				listView.Items[index - 1].Selected = true;
				listView.Items[index - 1].EnsureVisible();
			}
			listView.EndUpdate();
		}

		/// <summary>
		/// Moves the selected rows down one place, starting from the last selected so the lower
		/// rows move first. Nothing moves when the last selected row is already at the bottom.
		/// </summary>
		void buttonMoveDown_Click(object sender, EventArgs e)
		{
			listView.BeginUpdate();
			var selectedIndicescount = listView.SelectedIndices.Count;
			if (listView.SelectedIndices.Count != 0 && listView.SelectedIndices[selectedIndicescount - 1] > (listView.Items.Count - 2))
			{
				listView.Focus();
				return;
			}
			for (var i = selectedIndicescount - 1; i >= 0; i--)
			{
				var index = listView.SelectedIndices[i];
				var keepItem = listView.Items[index].Clone() as ListViewItem;

				listView.Items[index] = listView.Items[index + 1].Clone() as ListViewItem;
				listView.Items[index + 1] = keepItem;

				listView.Focus();
				listView.Items[index].Selected = false;
				listView.Items[index + 1].Focused = true;
				listView.Items[index + 1].Selected = true;
				listView.Items[index + 1].EnsureVisible();
			}
			listView.EndUpdate();
		}

		/// <summary>
		/// Writes one row path per line to the chosen text file.
		/// </summary>
		void menuItemSaveJobList_Click(object sender, EventArgs e)
		{
			if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
			{
				int i, il = listView.Items.Count;
				var sb = new StringBuilder();
				for (i = 0; i < il; i++)
				{
					sb.AppendFormat(@"{0}" + Environment.NewLine, listView.Items[i].Text);
				}
				StreamWriter sw = new StreamWriter(saveFileDialog.FileName);
				sw.Write(sb.ToString());
				sw.Close();
			}
		}

		/// <summary>
		/// Replaces the list with the paths read from a text file, one per line. Reading stops at
		/// the end of the file or at the first empty line, so paths after a blank line are ignored.
		/// The reader is closed even when an addition throws.
		/// </summary>
		void menuItemLoadJobList_Click(object sender, EventArgs e)
		{
			if (openFileDialog.ShowDialog(this) == DialogResult.OK)
			{
				menuItemRemoveAll_Click(sender, e);
				var sb = new StringBuilder();
				TextReader tr = new StreamReader(openFileDialog.FileName);
				try
				{
					while (true)
					{
						var s = tr.ReadLine();
						if (string.IsNullOrEmpty(s))
						{
							break;
						}
						try
						{
							AddFileToList(s);
						}
						catch (FileAdditionException ex)
						{
							sb.AppendFormat(" > {0}", Path.GetFileName(s));
							switch (ex.ErrorType)
							{
								case FileAdditionException.ErrorTypeEnum.AlreadyExist:
									sb.Append(" (already");
									break;
								default:
									log.Error(@"Message: " + ex.Message);
									break;
							}
						}
					}
				}
				finally
				{
					tr.Close();
				}
				UpdateButtons();

				if (sb.Length > 0)
				{
					MessageBox.Show(CommonData.FilesNotOpened + @":" + sb.ToString(), @"Error");
				}
			}
		}

		/// <summary>
		/// Validates the output folder when the box loses focus. Invalid characters (the
		/// ArgumentException from IsPathRooted), an empty text or a relative path such as
		/// "Out\Video" revert the text to the stored folder. A user-edited folder is created,
		/// falling back to the profile folder, and stored in registry and provider.
		/// </summary>
		void textBoxOutputFolder_Leave(object sender, EventArgs e)
		{
			var defaultFolderName = generalPropsProvider.GetString(LastOutputFolder_PN);

			try
			{
				// The result is discarded; the call only serves to raise ArgumentException for
				// invalid characters.
				Path.IsPathRooted(textBoxOutputFolder.Text);
			}
			catch (ArgumentException exc)
			{
				log.Error(@"Exception was thrown in MediaConverter_Leave: " + exc.Message + @"\r\nSet textBoxOutputFolder to LastOutputFolder_PN property. Exit from function.");
				textBoxOutputFolder.Text = defaultFolderName;
				textBoxOutputFolder.Tag = false;
				return;
			}

			if (textBoxOutputFolder.Text == "" || Path.IsPathRooted(textBoxOutputFolder.Text) == false)
			{
				textBoxOutputFolder.Text = defaultFolderName;
				textBoxOutputFolder.Tag = false;
			}

			// Only text marked as edited is created and stored; reverted text has its Tag reset
			// above.
			if ((textBoxOutputFolder.Tag != null) && (bool)textBoxOutputFolder.Tag)
			{
				if (FileUtils.CreateDirectoryWithAlternate(textBoxOutputFolder.Text, appPersonalProfileDir))
				{
					textBoxOutputFolder.Tag = false;
					registry.SetValueSafe(LastOutputFolder_PN, textBoxOutputFolder.Text);
					generalPropsProvider.Set(LastOutputFolder_PN, textBoxOutputFolder.Text);
				}
				else
				{
					// If the folder cannot be created, the profile folder is used when it exists
					// and focus returns to the box.
					if (Directory.Exists(appPersonalProfileDir))
					{
						generalPropsProvider.Set(LastOutputFolder_PN, appPersonalProfileDir);
						textBoxOutputFolder.Text = appPersonalProfileDir;
					}
					textBoxOutputFolder.Focus();
				}
			}
		}

		/// <summary>
		/// Any key other than Tab marks the text as edited, so Tab alone does not trigger a store.
		/// </summary>
		void textBoxOutputFolder_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode != Keys.Tab)
			{
				textBoxOutputFolder.Tag = true;
			}
		}

		/// <summary>
		/// Refills the preset combo for the new category and stores its index.
		/// </summary>
		void comboBoxPresetCategories_SelectedIndexChanged(object sender, EventArgs e)
		{
			InitCategorySelection((sender as ComboBox).SelectedIndex);
			generalPropsProvider.Set(LastCategoryIndex_PN, (sender as ComboBox).SelectedIndex);
		}

		/// <summary>
		/// Wired to the category combo's SelectionChangeCommitted, so it fires only on
		/// user-committed category changes.
		/// </summary>
		void appExtender_PlayClick(object sender, EventArgs e)
		{
			log.Info(@"app mainform play clicked starting");
			appExtender.DoAction(appExtender_PlayClicked, null, null, null);
		}

		/// <summary>
		/// Adds each dropped file whose lower-case extension occurs in the open dialog's filter
		/// text, so ".avi" is accepted when the filter contains "*.avi". Duplicates are skipped
		/// silently.
		/// </summary>
		void Main_DragDrop(object sender, DragEventArgs e)
		{
			var files = (string[]) e.Data.GetData(DataFormats.FileDrop);
			foreach (var file in files)
			{
				if (openVideoFileDlg.Filter.Contains(Path.GetExtension(file).ToLower())) //support all types of file for open
				{
					try
					{
						AddFileToList(file);
					}
					catch (FileAdditionException)
					{
					}
				}
			}

			if (listView.Items.Count > 0)
			{
				listView.EnsureVisible(listView.Items.Count - 1);
			}

			layoutAdjuster.UpdateColumnWidth();
			UpdateButtons();
		}

		void Main_DragEnter(object sender, DragEventArgs e)
		{
			// Always accepts the drag as a copy; filtering happens on drop.
			e.Effect = DragDropEffects.Copy;
		}

		/// <summary>
		/// Opens the preset editor with format, codec and extension lists and the extender, the
		/// extender added only once. On OK the edited collection is saved and both combos are
		/// rebuilt, restoring the category and, when above 0 and in range, the preset index. A
		/// preset returned by the editor is then selected, even after cancel.
		/// </summary>
		void openCustomPresetEdit_Click(object sender, EventArgs e)
		{
			IPresetEditor form = GetPresetEditor();
			if (form == null)
			{
				return;
			}

			var selectedCategory = comboBoxPresetCategories.SelectedIndex;
			var selectedConvert = doubleCombo.SelectedIndex;

			presetsCachePropsProvider.Set(form.FormatList_PN, MediaConverter.SupportedVideoFormats);
			presetsCachePropsProvider.Set(form.CodecList_PN, MediaConverter.SupportedVideoCodecs);
			if (!(appExtender is EmptyExtender) && !presetsCachePropsProvider.ContainsKey(form.AppExtender_PN))
				presetsCachePropsProvider.Set(form.AppExtender_PN, appExtender);
			presetsCachePropsProvider.Set(form.VideoExtensioList_PN, MediaConverter.VideoExtensions);

			form.Init(presets);

			Preset selectedPreset;
			var newSelectedItem = doubleCombo.SelectedItem != null ? (doubleCombo.SelectedItem as CustomListItem<CustomListItemRow>).Object as Preset : new Preset();
			if (form.ShowModal(this, presetsCachePropsProvider, newSelectedItem, out selectedPreset))
			{
				presets = form.GetPresetCollection();
				presets.Save();
				InitCategorySelection(comboBoxPresetCategories.SelectedIndex);
				// Raw keys are added first; InitConfigDependentUi then replaces them with display
				// names.
				comboBoxPresetCategories.Items.Clear();
				foreach (var key in presets.Categories)
				{
					comboBoxPresetCategories.Items.Add(key);
				}

				if (selectedCategory >= comboBoxPresetCategories.Items.Count)
				{
					selectedCategory = 0;
				}
				InitConfigDependentUi();
				comboBoxPresetCategories.SelectedIndex = selectedCategory;

				if (selectedConvert < doubleCombo.Items.Count
					&& selectedConvert > 0)
				{
					doubleCombo.SelectedIndex = selectedConvert;
				}
				else
				{
					doubleCombo.SelectedIndex = doubleCombo.Items.Count > 0 ? 0 : -1;
				}
				doubleCombo.Refresh();
				comboBoxPresetCategories.Refresh();
			}

			if (selectedPreset != null)
			{
				SelectCustomPreset(selectedPreset);
			}
		}

		#endregion main UI handlers

		#region protected functions inherited from base class

		/// <summary>
		/// Adds the timer interval on each tick and closes once the total passes closeDelay. With
		/// the default 100 ms interval and a 50 ms delay, the first tick closes; with delay 0 it
		/// closes on the first tick too.
		/// </summary>
		void closeTimer_Tick(object sender, EventArgs e)
		{
			closeTimeElapsed += (sender as Timer).Interval;
			if (closeTimeElapsed > closeDelay)
			{
				Close();
			}
		}

		/// <summary>
		/// Fills the options provider with playlist availability, themes, culture and version,
		/// shows the options dialog, and on OK saves the options and notifies the extender.
		/// </summary>
		void buttonOptions_Click(object sender, EventArgs e)
		{
			log.Debug(@"Entering [iTunesToolStripItem_DropDownOpening()]");
			var iTunesEnabled = propman[iTunesPlaylistEnabled_PN];

			// Playlist support is reported only when the product property is set and differs from
			// both default override strings; otherwise false is passed.
			if (!string.IsNullOrEmpty(iTunesEnabled) && iTunesEnabled != ProductProperties.Default.UI.iTunesPlaylist.ToStringDefaultOverride()  && iTunesEnabled != ProductProperties.Default.UI.iTunesPlaylist.ToStringDefaultOverrideNot())
			{
				optionsPropsProvider.Set(OptionsForm.ITunesInstalled_PN, ITunesInstalled);
			}
			else
			{
				optionsPropsProvider.Set(OptionsForm.ITunesInstalled_PN, false);
			}

			optionsPropsProvider.Set(OptionsFormBase.AvailableThemes_PN, availableThemes);
			optionsPropsProvider.Set(OptionsFormBase.CurrentTheme_PN, themeLoader != null ? themeLoader.Name : "");
			optionsPropsProvider.Set(OptionsFormBase.CurrentCulture_PN, locMgr.CurrentCulture);
			optionsPropsProvider.Set(OptionsFormBase.VersionStr_PN, versionStr);

			if (GetSettingsForm().ShowModal(optionsPropsProvider) == DialogResult.OK)
			{
				((IPropsSaveToHelper)optionsPropsProvider).SaveTo(new RegistryPropsWriter(appRegKey));

				log.Info(@"app options closed with OK");
				appExtender.DoAction(appExtender_OptionsClosedWithOK, this, generalPropsProvider, null);
			}
			log.Debug(@"Leaving [iTunesToolStripItem_DropDownOpening()]");
		}



		/// <summary>
		/// The extension is set first so the name dialog previews names with the selected preset's
		/// extension.
		/// </summary>
		void buttonNameFormat_Click(object sender, EventArgs e)
		{
			NameFormatForm form = GetOutputFilenameForm();
			form.Extension = GetPresetExtension();
			form.ShowDialog(this);
		}

		/// <summary>
		/// Builds items for the selected rows, edits their tags in the tags dialog and writes them
		/// back only on confirmation.
		/// </summary>
		void menuItemTags_Click(object sender, EventArgs e)
		{
			var newInfo = GetConversionParameters(true);
			if (GetTagsForm().ShowModal(this, newInfo))
			{
				UpdateTags(newInfo);
			}
		}

		/// <summary>
		/// Sets the menu items' enabled state for the current selection and rebuilds the audio
		/// track submenu for a single selected row, checking the entry at the stored track
		/// position.
		/// </summary>
		void contextMenuLists_Opening(object sender, CancelEventArgs e)
		{
			menuItemRemove.Enabled = listView.SelectedItems.Count == 1;
			// Tags need exactly one selected row and an enabled tags button.
			menuItemTags.Enabled = menuItemRemove.Enabled && buttonTags.Enabled;
			menuItemSaveJobList.Enabled = listView.Items.Count > 0;
			menuItemEmpty.Enabled = menuItemSaveJobList.Enabled;

			var fileSelected = listView.SelectedItems.Count == 1;
			menuItemPlay.Enabled =
				fileSelected && AudioFormat.IsPlayable(listView.SelectedItems[0].Text);
			toolStripSeparator4.Enabled = menuItemPlay.Enabled;

			menuItemAudioTracks.DropDownItems.Clear();
			if (fileSelected)
			{
				var ci = (ConversionItem) listView.SelectedItems[0].Tag;
				var tracks = ci.TrackSet as TrackSet;
				foreach (var track in tracks.Tracks)
				{
					var trackItem = menuItemAudioTracks.DropDownItems.Add(track.Name, null, menuItemAudioTrack_Click);
					trackItem.Tag = track.InternalIndex;
				}

				var info = (ConversionInfo) ci.Info;
				if (info.SelectedAudioTrackIds.Count > 0)
				{
					(menuItemAudioTracks.DropDownItems[info.SelectedAudioTrackIds[0]] as ToolStripMenuItem).Checked = true;
				}
			}
		}

		void menuItemSelectAll_Click(object sender, EventArgs e)
		{
			foreach (ListViewItem item in listView.Items)
			{
				item.Selected = true;
			}
		}

		/// <summary>
		/// One-shot: the timer stops itself, so each burst of selection changes yields one update.
		/// </summary>
		void timerUpdateListview_Tick(object sender, EventArgs e)
		{
			timerUpdateListview.Stop();
			UpdateCurrentFileIndex();
		}

		/// <summary>
		/// A click that leaves nothing selected in a non-empty list selects the last row.
		/// </summary>
		void listView_MouseUp(object sender, MouseEventArgs e)
		{
			if ((listView.SelectedIndices.Count == 0) && (listView.Items.Count > 0))
			{
				listView.SelectedIndices.Add(listView.Items.Count - 1);
			}
		}

		/// <summary>
		/// Toggles preview playback: closes the player when open, otherwise opens the first
		/// selected row and plays it when it opened, switching the menu text accordingly.
		/// </summary>
		void menuItemPlay_Click(object sender, EventArgs e)
		{
			if (player.IsOpen)
			{
				player.Close();

				menuItemPlay.Text = CommonData.Play;
			}
			else
			{
				var fileName = listView.Items[listView.SelectedIndices[0]].Text;
				player.Open(fileName);
				if (player.IsOpen)
				{
					player.Play(false);
					menuItemPlay.Text = CommonData.Stop;
				}
			}
		}

		void menuItemClearLogAndRestart_Click(object sender, EventArgs e)
		{
			ClearLogAndRestart();
		}

		void enablelogToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}

		#endregion protected functions inherited from base class

		#region core version functions

		/// <summary>
		/// Disposing the designer container also disposes the timers, tooltips and context menu
		/// created with it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (_components != null))
			{
				_components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region InitializeComponent

		// MAIN GUI BUILDER
		private void InitializeComponent()
		{
			this._components = new System.ComponentModel.Container();
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(Main));
			this.folderBrowserDlg = new System.Windows.Forms.FolderBrowserDialog();
			this.openVideoFileDlg = new System.Windows.Forms.OpenFileDialog();
			this.contextMenuLists = new System.Windows.Forms.ContextMenuStrip(this._components);
			this.menuItemAddFiles = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.menuItemSelectAll = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemRemove = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemEmpty = new System.Windows.Forms.ToolStripMenuItem();
			this.tagsSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.menuItemTags = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.menuItemSaveJobList = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemLoadJobList = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			this.menuItemPlay = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
			this.menuItemAudioTracks = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemClearLogAndRestart = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemEnableLog = new System.Windows.Forms.ToolStripMenuItem();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.closeTimer = new System.Windows.Forms.Timer(this._components);
			this.tooltip = new System.Windows.Forms.ToolTip(this._components);
			this.buttonCustomPresetEdit = new System.Windows.Forms.Button();
			this.buttonMoveUp = new System.Windows.Forms.Button();
			this.buttonMoveDown = new System.Windows.Forms.Button();
			this.buttonBrowse = new System.Windows.Forms.Button();
			this.buttonOpenFolder = new System.Windows.Forms.Button();
			this.timerUpdateListview = new System.Windows.Forms.Timer(this._components);
			this.labelEnc = new System.Windows.Forms.Label();
			this.comboBoxPresetCategories = new System.Windows.Forms.ComboBox();
			this.labelCategory = new System.Windows.Forms.Label();
			this.labelEncoding = new System.Windows.Forms.Label();
			this.buttonOptions = new System.Windows.Forms.Button();
			this.buttonDelSelected = new System.Windows.Forms.Button();
			this.buttonAddFiles = new System.Windows.Forms.Button();
			this.buttonStart = new System.Windows.Forms.Button();
			this.textBoxOutputFolder = new System.Windows.Forms.TextBox();
			this.buttonTags = new System.Windows.Forms.Button();
			this.buttonNameFormat = new System.Windows.Forms.Button();
			this.labelOutFolder = new System.Windows.Forms.Label();
			this.doubleCombo = new DVDVideoSoft.Controls.DoubleCombo();
			this.listView = new DVDVideoSoft.Controls.SkinListView();
			this.colFileName = new System.Windows.Forms.ColumnHeader();
			this.colDuration = new System.Windows.Forms.ColumnHeader();
			this.contextMenuLists.SuspendLayout();
			this.SuspendLayout();
			// 
			// openVideoFileDlg
			// 
			this.openVideoFileDlg.Multiselect = true;
			// 
			// contextMenuLists
			// 
			this.contextMenuLists.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemAddFiles,
            this.toolStripSeparator,
            this.menuItemSelectAll,
            this.menuItemRemove,
            this.menuItemEmpty,
            this.tagsSeparator,
            this.menuItemTags,
            this.toolStripSeparator1,
            this.menuItemSaveJobList,
            this.menuItemLoadJobList,
            this.toolStripSeparator4,
            this.toolStripSeparator5,
            this.menuItemPlay,
            this.toolStripSeparator7,
            this.menuItemAudioTracks,
            this.menuItemClearLogAndRestart,
            this.menuItemEnableLog});
			this.contextMenuLists.Name = "contextMenu";
			resources.ApplyResources(this.contextMenuLists, "contextMenuLists");
			this.contextMenuLists.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuLists_Opening);
			// 
			// menuItemAddFiles
			// 
			this.menuItemAddFiles.Name = "menuItemAddFiles";
			resources.ApplyResources(this.menuItemAddFiles, "menuItemAddFiles");
			this.menuItemAddFiles.Click += new System.EventHandler(this.menuItemAddFiles_Click);
			// 
			// toolStripSeparator
			// 
			this.toolStripSeparator.Name = "toolStripSeparator";
			resources.ApplyResources(this.toolStripSeparator, "toolStripSeparator");
			// 
			// menuItemSelectAll
			// 
			this.menuItemSelectAll.Name = "menuItemSelectAll";
			resources.ApplyResources(this.menuItemSelectAll, "menuItemSelectAll");
			this.menuItemSelectAll.Click += new System.EventHandler(this.menuItemSelectAll_Click);
			// 
			// menuItemRemove
			// 
			this.menuItemRemove.Name = "menuItemRemove";
			resources.ApplyResources(this.menuItemRemove, "menuItemRemove");
			this.menuItemRemove.Click += new System.EventHandler(this.menuItemRemove_Click);
			// 
			// menuItemEmpty
			// 
			this.menuItemEmpty.Name = "menuItemEmpty";
			resources.ApplyResources(this.menuItemEmpty, "menuItemEmpty");
			this.menuItemEmpty.Click += new System.EventHandler(this.menuItemRemoveAll_Click);
			// 
			// tagsSeparator
			// 
			this.tagsSeparator.Name = "tagsSeparator";
			resources.ApplyResources(this.tagsSeparator, "tagsSeparator");
			// 
			// menuItemTags
			// 
			this.menuItemTags.Name = "menuItemTags";
			resources.ApplyResources(this.menuItemTags, "menuItemTags");
			this.menuItemTags.Click += new System.EventHandler(this.menuItemTags_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			// 
			// menuItemSaveJobList
			// 
			this.menuItemSaveJobList.Name = "menuItemSaveJobList";
			resources.ApplyResources(this.menuItemSaveJobList, "menuItemSaveJobList");
			this.menuItemSaveJobList.Click += new System.EventHandler(this.menuItemSaveJobList_Click);
			// 
			// menuItemLoadJobList
			// 
			this.menuItemLoadJobList.Name = "menuItemLoadJobList";
			resources.ApplyResources(this.menuItemLoadJobList, "menuItemLoadJobList");
			this.menuItemLoadJobList.Click += new System.EventHandler(this.menuItemLoadJobList_Click);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
			// 
			// toolStripSeparator5
			// 
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			resources.ApplyResources(this.toolStripSeparator5, "toolStripSeparator5");
			// 
			// menuItemPlay
			// 
			this.menuItemPlay.Name = "menuItemPlay";
			resources.ApplyResources(this.menuItemPlay, "menuItemPlay");
			this.menuItemPlay.Click += new System.EventHandler(this.menuItemPlay_Click);
			// 
			// toolStripSeparator7
			// 
			this.toolStripSeparator7.Name = "toolStripSeparator7";
			resources.ApplyResources(this.toolStripSeparator7, "toolStripSeparator7");
			// 
			// menuItemAudioTracks
			// 
			this.menuItemAudioTracks.Name = "menuItemAudioTracks";
			resources.ApplyResources(this.menuItemAudioTracks, "menuItemAudioTracks");
			// 
			// menuItemClearLogAndRestart
			// 
			this.menuItemClearLogAndRestart.Name = "menuItemClearLogAndRestart";
			resources.ApplyResources(this.menuItemClearLogAndRestart, "menuItemClearLogAndRestart");
			this.menuItemClearLogAndRestart.Click += new System.EventHandler(this.menuItemClearLogAndRestart_Click);
			// 
			// menuItemEnableLog
			// 
			this.menuItemEnableLog.Name = "menuItemEnableLog";
			resources.ApplyResources(this.menuItemEnableLog, "menuItemEnableLog");
			this.menuItemEnableLog.Click += new System.EventHandler(this.enablelogToolStripMenuItem_Click);
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.DefaultExt = "txt";
			resources.ApplyResources(this.saveFileDialog, "saveFileDialog");
			// 
			// openFileDialog
			// 
			resources.ApplyResources(this.openFileDialog, "openFileDialog");
			// 
			// closeTimer
			// 
			this.closeTimer.Tick += new System.EventHandler(this.closeTimer_Tick);
			// 
			// buttonCustomPresetEdit
			// 
			resources.ApplyResources(this.buttonCustomPresetEdit, "buttonCustomPresetEdit");
			this.buttonCustomPresetEdit.Name = "buttonCustomPresetEdit";
			this.tooltip.SetToolTip(this.buttonCustomPresetEdit, resources.GetString("buttonCustomPresetEdit.ToolTip"));
			this.buttonCustomPresetEdit.UseVisualStyleBackColor = true;
			this.buttonCustomPresetEdit.Click += new System.EventHandler(this.openCustomPresetEdit_Click);
			// 
			// buttonMoveUp
			// 
			resources.ApplyResources(this.buttonMoveUp, "buttonMoveUp");
			this.buttonMoveUp.Name = "buttonMoveUp";
			this.tooltip.SetToolTip(this.buttonMoveUp, resources.GetString("buttonMoveUp.ToolTip"));
			this.buttonMoveUp.UseVisualStyleBackColor = true;
			this.buttonMoveUp.Click += new System.EventHandler(this.buttonMoveUp_Click);
			// 
			// buttonMoveDown
			// 
			resources.ApplyResources(this.buttonMoveDown, "buttonMoveDown");
			this.buttonMoveDown.Name = "buttonMoveDown";
			this.tooltip.SetToolTip(this.buttonMoveDown, resources.GetString("buttonMoveDown.ToolTip"));
			this.buttonMoveDown.UseVisualStyleBackColor = true;
			this.buttonMoveDown.Click += new System.EventHandler(this.buttonMoveDown_Click);
			// 
			// buttonBrowse
			// 
			resources.ApplyResources(this.buttonBrowse, "buttonBrowse");
			this.buttonBrowse.Name = "buttonBrowse";
			this.tooltip.SetToolTip(this.buttonBrowse, resources.GetString("buttonBrowse.ToolTip"));
			this.buttonBrowse.UseVisualStyleBackColor = true;
			this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
			// 
			// buttonOpenFolder
			// 
			resources.ApplyResources(this.buttonOpenFolder, "buttonOpenFolder");
			this.buttonOpenFolder.Name = "buttonOpenFolder";
			this.tooltip.SetToolTip(this.buttonOpenFolder, resources.GetString("buttonOpenFolder.ToolTip"));
			this.buttonOpenFolder.UseVisualStyleBackColor = true;
			this.buttonOpenFolder.Click += new System.EventHandler(this.buttonOpenFolder_Click);
			// 
			// timerUpdateListview
			// 
			this.timerUpdateListview.Tick += new System.EventHandler(this.timerUpdateListview_Tick);
			// 
			// labelEnc
			// 
			this.labelEnc.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			resources.ApplyResources(this.labelEnc, "labelEnc");
			this.labelEnc.Name = "labelEnc";
			// 
			// comboBoxPresetCategories
			// 
			this.comboBoxPresetCategories.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.comboBoxPresetCategories, "comboBoxPresetCategories");
			this.comboBoxPresetCategories.FormattingEnabled = true;
			this.comboBoxPresetCategories.Name = "comboBoxPresetCategories";
			this.comboBoxPresetCategories.Tag = "";
			this.comboBoxPresetCategories.SelectionChangeCommitted += new System.EventHandler(this.appExtender_PlayClick);
			// 
			// labelCategory
			// 
			resources.ApplyResources(this.labelCategory, "labelCategory");
			this.labelCategory.BackColor = System.Drawing.Color.Transparent;
			this.labelCategory.Name = "labelCategory";
			// 
			// labelEncoding
			// 
			this.labelEncoding.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			resources.ApplyResources(this.labelEncoding, "labelEncoding");
			this.labelEncoding.Name = "labelEncoding";
			// 
			// buttonOptions
			// 
			resources.ApplyResources(this.buttonOptions, "buttonOptions");
			this.buttonOptions.Name = "buttonOptions";
			this.buttonOptions.UseVisualStyleBackColor = true;
			this.buttonOptions.Click += new System.EventHandler(this.buttonOptions_Click);
			// 
			// buttonDelSelected
			// 
			resources.ApplyResources(this.buttonDelSelected, "buttonDelSelected");
			this.buttonDelSelected.Name = "buttonDelSelected";
			this.buttonDelSelected.UseVisualStyleBackColor = true;
			this.buttonDelSelected.Click += new System.EventHandler(this.menuItemRemove_Click);
			// 
			// buttonAddFiles
			// 
			this.buttonAddFiles.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.buttonAddFiles, "buttonAddFiles");
			this.buttonAddFiles.Name = "buttonAddFiles";
			this.buttonAddFiles.UseVisualStyleBackColor = true;
			this.buttonAddFiles.Click += new System.EventHandler(this.menuItemAddFiles_Click);
			// 
			// buttonStart
			// 
			resources.ApplyResources(this.buttonStart, "buttonStart");
			this.buttonStart.Name = "buttonStart";
			this.buttonStart.UseVisualStyleBackColor = true;
			this.buttonStart.Click += new System.EventHandler(this.buttonStart_Click);
			// 
			// textBoxOutputFolder
			// 
			this.textBoxOutputFolder.BackColor = System.Drawing.SystemColors.Window;
			resources.ApplyResources(this.textBoxOutputFolder, "textBoxOutputFolder");
			this.textBoxOutputFolder.Name = "textBoxOutputFolder";
			this.textBoxOutputFolder.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBoxOutputFolder_KeyUp);
			this.textBoxOutputFolder.Leave += new System.EventHandler(this.textBoxOutputFolder_Leave);
			// 
			// buttonTags
			// 
			resources.ApplyResources(this.buttonTags, "buttonTags");
			this.buttonTags.Name = "buttonTags";
			this.buttonTags.UseVisualStyleBackColor = true;
			this.buttonTags.Click += new System.EventHandler(this.menuItemTags_Click);
			// 
			// buttonNameFormat
			// 
			resources.ApplyResources(this.buttonNameFormat, "buttonNameFormat");
			this.buttonNameFormat.Name = "buttonNameFormat";
			this.buttonNameFormat.UseVisualStyleBackColor = true;
			this.buttonNameFormat.Click += new System.EventHandler(this.buttonNameFormat_Click);
			// 
			// labelOutFolder
			// 
			resources.ApplyResources(this.labelOutFolder, "labelOutFolder");
			this.labelOutFolder.BackColor = System.Drawing.Color.Transparent;
			this.labelOutFolder.Name = "labelOutFolder";
            // 
            // doubleCombo
            // 
            this.doubleCombo.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.doubleCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.doubleCombo.DynamicItemHeight = true;
            resources.ApplyResources(this.doubleCombo, "doubleCombo");
            this.doubleCombo.FormattingEnabled = true;
            this.doubleCombo.Line1Font = new System.Drawing.Font("Arial", 8.1F);
            this.doubleCombo.Line2Font = new System.Drawing.Font("Arial", 7.9F);
            this.doubleCombo.MinimumSize = new System.Drawing.Size(560, 0);
            this.doubleCombo.Name = "doubleCombo";
            this.doubleCombo.PreciseHeight = 30;
            // 
            // listView
            // 
            this.listView.AllowDrop = true;
            this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colFileName,
            this.colDuration});
            this.listView.ContextMenuStrip = this.contextMenuLists;
            this.listView.DrawBackgroundImage = true;
            this.listView.FullRowSelect = true;
            this.listView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listView.HideSelection = false;
            resources.ApplyResources(this.listView, "listView");
            this.listView.Name = "listView";
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = System.Windows.Forms.View.Details;
            this.listView.SelectedIndexChanged += new System.EventHandler(this.listView_SelectedIndexChanged);
            this.listView.DragDrop += new System.Windows.Forms.DragEventHandler(this.Main_DragDrop);
            this.listView.DragEnter += new System.Windows.Forms.DragEventHandler(this.Main_DragEnter);
            this.listView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listView_MouseUp);
            // 
            // colFileName
            // 
            resources.ApplyResources(this.colFileName, "colFileName");
            // 
            // Main
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.labelEnc);
            this.Controls.Add(this.buttonCustomPresetEdit);
            this.Controls.Add(this.doubleCombo);
            this.Controls.Add(this.buttonMoveUp);
            this.Controls.Add(this.buttonMoveDown);
            this.Controls.Add(this.comboBoxPresetCategories);
            this.Controls.Add(this.labelCategory);
            this.Controls.Add(this.labelEncoding);
            this.Controls.Add(this.buttonOptions);
            this.Controls.Add(this.listView);
            this.Controls.Add(this.buttonDelSelected);
            this.Controls.Add(this.buttonAddFiles);
            this.Controls.Add(this.buttonStart);
            this.Controls.Add(this.textBoxOutputFolder);
            this.Controls.Add(this.buttonTags);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.buttonOpenFolder);
            this.Controls.Add(this.buttonNameFormat);
            this.Controls.Add(this.labelOutFolder);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "Main";
            this.Activated += new System.EventHandler(this.Main_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Main_FormClosing);
            this.Load += new System.EventHandler(this.Main_Load);
            this.contextMenuLists.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

		#region constants

		/// <summary>
		/// Property key built from the Controller UI prefix; read from propman to see whether
		/// playlist saving is offered.
		/// </summary>
		public static readonly string iTunesPlaylistEnabled_PN = Controller.ui_EN + @".iTunesPlaylistEnabled";
		/// <summary>
		/// Key of the stored output folder in both the registry and generalPropsProvider.
		/// </summary>
		public static readonly string LastOutputFolder_PN = @"LastOutputFolder";
		/// <summary>
		/// Keys for the last preset and category indexes, written on closing and on category
		/// changes.
		/// </summary>
		public static readonly string LastPresetIndex_PN = @"LastPresetIndex";
		public static readonly string LastCategoryIndex_PN = @"LastCategoryIndex";

		#endregion constants

	    /// <summary>
	    /// Designer container owning the components created with it; disposed in Dispose.
	    /// </summary>
	    System.ComponentModel.IContainer _components;

		TextBox textBoxOutputFolder;
		Button buttonStart;
		Button buttonBrowse;
		FolderBrowserDialog folderBrowserDlg;
		Button buttonAddFiles;
		OpenFileDialog openVideoFileDlg;
		/// <summary>
		/// Each row's text is the input path, its subitem the duration, and its Tag the
		/// ConversionItem.
		/// </summary>
		SkinListView listView;
		ColumnHeader colFileName;
		ColumnHeader colDuration;
		Button buttonDelSelected;
		Button buttonOptions;
		Button buttonNameFormat;
		Button buttonTags;
		Label labelEncoding;
		Label labelOutFolder;
		ContextMenuStrip contextMenuLists;
		ToolStripMenuItem menuItemAddFiles;
		ToolStripMenuItem menuItemRemove;
		ToolStripMenuItem menuItemEmpty;
		ToolStripMenuItem menuItemTags;
		ToolStripSeparator toolStripSeparator;
		ToolStripSeparator tagsSeparator;
		ToolStripMenuItem menuItemSaveJobList;
		SaveFileDialog saveFileDialog;
		ToolStripMenuItem menuItemLoadJobList;
		OpenFileDialog openFileDialog;
		ToolStripSeparator toolStripSeparator1;
		/// <summary>
		/// Its drop-down entries are rebuilt every time the context menu opens.
		/// </summary>
		ToolStripMenuItem menuItemAudioTracks;
		ComboBox comboBoxPresetCategories;
		/// <summary>
		/// Items are CustomListItem objects wrapping a Preset, unwrapped by SelectedPreset.
		/// </summary>
		DoubleCombo doubleCombo;
		Button buttonCustomPresetEdit;
		Button buttonMoveUp;
		Button buttonMoveDown;
		System.Windows.Forms.Timer closeTimer;
		Button buttonOpenFolder;
		Label labelCategory;
		Label labelEnc;
		ToolStripMenuItem menuItemSelectAll;
		ToolTip tooltip;
		/// <summary>
		/// Debounce timer restarted by listView_SelectedIndexChanged.
		/// </summary>
		System.Windows.Forms.Timer timerUpdateListview;
		ToolStripMenuItem menuItemPlay;
		ToolStripSeparator toolStripSeparator7;
		ToolStripSeparator toolStripSeparator4;
		ToolStripSeparator toolStripSeparator5;
		ToolStripMenuItem menuItemClearLogAndRestart;
		ToolStripMenuItem menuItemEnableLog;

		#endregion InitializeComponent

		#endregion core version functions

		/// <summary>
		/// Records the designer sizes and positions of the output folder box, first list column and
		/// preset combo, and computes every layout change from them so repeated calls do not
		/// accumulate offsets.
		/// </summary>
		class LayoutAdjuster : LayoutAdjusterBase
		{
			Main main;
			/// <summary>
			/// Zero means not recorded yet; ApplyPresetComboLayout records it on first use.
			/// </summary>
			int presetComboInitialX;
			bool borderless;

			public override void Init(Form mainForm)
			{
				base.Init(mainForm);
				main = form as Main;
				initialDimensions[main.textBoxOutputFolder.Name] = main.textBoxOutputFolder.Width;
				initialDimensions[main.listView.Columns[0].ToString()] = main.listView.Columns[0].Width;
				initialLocations[main.textBoxOutputFolder.Name] = main.textBoxOutputFolder.Location;
				initialDimensions[main.doubleCombo.Name] = main.doubleCombo.Width;
			}

			/// <summary>
			/// Places the folder box from its initial values: with initial X 100 and width 300,
			/// borderless gives X 105 and width 295, bordered gives Y 4 pixels higher and width
			/// 304.
			/// </summary>
			public void ApplyBorderlessLayout(bool isBorderless)
			{
				var name = main.textBoxOutputFolder.Name;
				if (isBorderless)
				{
					main.textBoxOutputFolder.Location = new Point(initialLocations[name].X + 5, initialLocations[name].Y);
					main.textBoxOutputFolder.Width = initialDimensions[name] - 5;
				}
				else
				{
					main.textBoxOutputFolder.Location = new Point(initialLocations[name].X, initialLocations[name].Y - 4);
					main.textBoxOutputFolder.Width = initialDimensions[name] + 4;
				}
				AdjustForDpi(main.dpiX);
			}

			void UpdateListBackground(bool isBorderless)
			{
				if (isBorderless == borderless)
				{
					if (isBorderless)
					{
						main.listView.SetBackground(GraphicsUtils.GetBitmapClip((Bitmap)main.BackgroundImage, main.listView.Location.X, main.listView.Location.Y, main.listView.Width, main.listView.Height));
					}
					else
					{
						// For bordered lists the clip is taken 2 pixels further left.
						main.listView.SetBackground(GraphicsUtils.GetBitmapClip((Bitmap)main.BackgroundImage, main.listView.Location.X - 2, main.listView.Location.Y, main.listView.Width, main.listView.Height));
						if (main.BackgroundImage == null)
						{
							main.listView.Refresh();
						}
					}
				}
				borderless = isBorderless;
			}

			/// <summary>
			/// Above 96 DPI the edit button is stretched to end 1 pixel below the category combo
			/// and the preset combo height rises from 30 to 34.
			/// </summary>
			void AdjustForDpi(float dpi)
			{
				if (dpi > 96f)
				{
					main.buttonCustomPresetEdit.Height = main.comboBoxPresetCategories.Top + main.comboBoxPresetCategories.Height - main.buttonCustomPresetEdit.Top + 1;
					main.doubleCombo.PreciseHeight = 34;
				}
			}

			/// <summary>
			/// A full adjust also refreshes the preset combo's theme and the list background. DPI
			/// is read from a short-lived Graphics and stored in main.dpiX, which
			/// ApplyBorderlessLayout reads.
			/// </summary>
			public override void Adjust(bool isBorderless, bool full)
			{
				if (full)
				{
					main.doubleCombo.OnSystemThemeChanged(main.visualStylesEnabled);
				}
				float dpi;
				using (var graphics = main.CreateGraphics())
				{
					dpi = graphics.DpiX;
				}
				AdjustForDpi(dpi);
				main.dpiX = dpi;
				if (full)
				{
					UpdateListBackground(isBorderless);
				}
				ApplyBorderlessLayout(isBorderless);
			}

			/// <summary>
			/// When the rows' total height exceeds the list height, the background image is turned
			/// off and the first column narrowed by 22 pixels; 12 rows of 17 pixels (204) in a
			/// 200-pixel list trigger this.
			/// </summary>
			public void UpdateColumnWidth()
			{
				var columnKey = main.listView.Columns[0].ToString();
				if (main.listView.Items.Count > 0)
				{
					if (main.listView.Items[0].Bounds.Height * main.listView.Items.Count > main.listView.Height)
					{
						main.listView.DrawBackgroundImage = false;
						main.listView.Columns[0].Width = initialDimensions[columnKey] - 22;
						return;
					}
				}
				main.listView.DrawBackgroundImage = true;
				main.listView.Columns[0].Width = initialDimensions[columnKey];
			}

			/// <summary>
			/// Puts the preset combo back at its first X, changing its width by the same shift, and
			/// when hideCategories is set hides the category controls and stretches the combo over
			/// their place. With first X 200, width 400 and category X 20 it becomes X 20, width
			/// 580; the next call restores X 200, width 400.
			/// </summary>
			public void ApplyPresetComboLayout(bool hideCategories)
			{
				if (presetComboInitialX == 0)
				{
					presetComboInitialX = main.doubleCombo.Location.X;
				}
				int shift = presetComboInitialX - main.doubleCombo.Location.X;
				main.doubleCombo.Location = new Point(presetComboInitialX, main.doubleCombo.Location.Y);
				main.doubleCombo.Size = new Size(main.doubleCombo.Size.Width - shift, main.doubleCombo.Size.Height);
				if (initialDimensions[main.doubleCombo.Name] == 0)
				{
					initialDimensions[main.doubleCombo.Name] = main.doubleCombo.Width;
				}
				if (hideCategories)
				{
					main.comboBoxPresetCategories.Visible = main.labelCategory.Visible = false;
					main.doubleCombo.Width = initialDimensions[main.doubleCombo.Name] + (main.doubleCombo.Location.X - main.comboBoxPresetCategories.Location.X);
					main.doubleCombo.Location = new Point(main.comboBoxPresetCategories.Location.X, main.doubleCombo.Location.Y);
				}
			}
		}

		/// <summary>
		/// Matches sendCloseSignal so the call can be marshalled with Invoke.
		/// </summary>
		delegate void ScheduleCloseHandler(int delay);
	}
}
