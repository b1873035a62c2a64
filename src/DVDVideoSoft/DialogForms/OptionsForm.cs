/*
 * Shows the options dialog and reports the user's choices back through a property provider and
 * events. OptionsFormBase builds the language, theme, update-check and version rows, then calls
 * the virtual AddOwnRows, where a derived form adds rows before the OK and Cancel buttons;
 * OptionsForm adds two check boxes that way. ShowModal fills the controls from the provider and
 * shows the dialog. On OK it raises CultureChanged for a new language, and stores and raises a new
 * theme. The derived ShowModal wraps it to read and write its own flags as 0 or 1.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DVDVideoSoft.AppFx;
using DVDVideoSoft.AppFxApi;
using DVDVideoSoft.Resources;

namespace DVDVideoSoft.DialogForms
{
	/// <summary>
	/// The options every program has: language, theme, the version and the update check.
	/// </summary>
	public class OptionsFormBase : Form, ILocalizable
	{
		public const string CurrentTheme_PN = @"CurrentTheme";
		public const string AvailableThemes_PN = @"AvailableThemes";
		public const string CurrentCulture_PN = @"CurrentCulture";
		public const string VersionStr_PN = @"VersionStr";

		public event Action<string> CultureChanged;
		public event Action<string> AppThemeChanged;
		public event EventHandler CheckUpdatesClicked;

		readonly Form owner;
		protected readonly TableLayoutPanel table;
		readonly ComboBox languageCombo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Name = @"languageCombo" };
		readonly ComboBox themeCombo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Name = @"themeCombo" };
		readonly Button checkUpdatesButton = new Button { AutoSize = true, Name = @"checkUpdatesButton" };
		readonly Label versionLabel = new Label { AutoSize = true };
		readonly Label languageLabel, themeLabel;
		readonly Button[] buttons;
		/// <summary>
		/// Delegates added by derived forms to retext their own controls; SetCulture runs them
		/// after the base texts.
		/// </summary>
		protected readonly List<Action> localizers = new List<Action>();

		public OptionsFormBase(Form owner)
		{
			this.owner = owner;
			table = DialogLayout.Begin(this, "", 360);
			languageLabel = DialogLayout.AddRow(table, "", languageCombo);
			themeLabel = DialogLayout.AddRow(table, "", themeCombo);
			DialogLayout.AddRow(table, "", checkUpdatesButton);
			DialogLayout.AddRow(table, "", versionLabel);
			// The sender is this form. With no handler attached, the click does nothing.
			checkUpdatesButton.Click += (s, e) => { if (CheckUpdatesClicked != null) CheckUpdatesClicked(this, e); };
			// This virtual call runs a derived override while the base constructor is still
			// running, before the derived constructor body. The override therefore must not rely
			// on anything that body sets, and OptionsForm creates its check boxes inside the
			// override.
			buttons = AddOwnRows();
		}

		/// <summary>
		/// A derived form adds its rows here; the OK and Cancel buttons come after them.
		/// </summary>
		protected virtual Button[] AddOwnRows()
		{
			return DialogLayout.AddButtons(this, table);
		}

		public virtual DialogResult ShowModal(PropsProvider props)
		{
			// The constructor never calls SetCulture, so the labels stay empty until this call,
			// which also runs the registered localizers.
			SetCulture(null);
			var culture = props.GetString(CurrentCulture_PN);
			var cultures = LocalizationManager.AvailableCultures;
			languageCombo.Items.Clear();
			// The combo items follow the order of cultures, so after OK the selected index maps
			// straight back to a culture name.
			languageCombo.Items.AddRange(cultures.Select(c => (object)new CultureInfo(c).NativeName).ToArray());
			// IndexOf gives -1 when the stored culture is null or not available, and Math.Max then
			// selects the first language.
			languageCombo.SelectedIndex = Math.Max(0, Array.IndexOf(cultures, culture));
			var theme = props.GetString(CurrentTheme_PN);
			// A missing or non-list AvailableThemes value leaves the theme combo empty.
			var themes = (props.Get(AvailableThemes_PN) as List<string>) ?? new List<string>();
			themeCombo.Items.Clear();
			themeCombo.Items.AddRange(themes.ToArray<object>());
			themeCombo.SelectedItem = theme;
			versionLabel.Text = props.GetString(VersionStr_PN);

			var result = ShowDialog(owner);
			if (result != DialogResult.OK)
				return result;

			var newCulture = cultures[languageCombo.SelectedIndex];
			// The new language is only reported through the event; unlike the theme, it is not
			// written into the provider here.
			if (newCulture != culture && CultureChanged != null)
				CultureChanged(newCulture);
			// The "as" cast yields null when no theme is selected, and then nothing is stored or
			// raised.
			var newTheme = themeCombo.SelectedItem as string;
			if (newTheme != null && newTheme != theme)
			{
				props.Set(CurrentTheme_PN, newTheme);
				if (AppThemeChanged != null)
					AppThemeChanged(newTheme);
			}
			return result;
		}

		public void BeforeSetCulture()
		{
		}

		public void SetCulture(string culture)
		{
			Text = CommonData.Options;
			languageLabel.Text = CommonData.Language;
			themeLabel.Text = CommonData.Theme;
			checkUpdatesButton.Text = CommonData.CheckForUpdates;
			buttons[0].Text = CommonData.OK;
			buttons[1].Text = CommonData.Cancel;
			localizers.ForEach(a => a());
		}

		public void AfterSetCulture()
		{
		}

		public void OnSystemThemeChanged(bool visualStylesEnabled)
		{
		}
	}

	/// <summary>
	/// This program's options: the iTunes playlist and shutting down after converting.
	/// </summary>
	public class OptionsForm : OptionsFormBase
	{
		public const string SaveiTunesPlaylist_PN = @"SaveiTunesPlaylist";
		public const string ConvertShutdown_PN = @"ConvertShutdown";
		public const string ITunesInstalled_PN = @"ITunesInstalled";

		CheckBox iTunesCheck, shutdownCheck;

		public OptionsForm(Form owner) : base(owner)
		{
		}

		protected override Button[] AddOwnRows()
		{
			iTunesCheck = new CheckBox { AutoSize = true, Name = @"iTunesCheck" };
			shutdownCheck = new CheckBox { AutoSize = true, Name = @"shutdownCheck" };
			// Each check box spans both table columns. They are added before base.AddOwnRows, so
			// the OK and Cancel buttons end up below them.
			table.Controls.Add(iTunesCheck);
			table.SetColumnSpan(iTunesCheck, 2);
			table.Controls.Add(shutdownCheck);
			table.SetColumnSpan(shutdownCheck, 2);
			localizers.Add(() =>
			{
				iTunesCheck.Text = CommonData.SaveiTunesPlaylist;
				shutdownCheck.Text = CommonData.ShutdownAfterConverting;
			});
			return base.AddOwnRows();
		}

		public override DialogResult ShowModal(PropsProvider props)
		{
			// The check box is enabled only when ITunesInstalled holds a boolean true; a missing
			// value, or one of another type, disables it.
			iTunesCheck.Enabled = props.Get(ITunesInstalled_PN) is bool && (bool)props.Get(ITunesInstalled_PN);
			// Only a stored 1 checks the box; any other value, including the fallback 0, leaves it
			// unchecked.
			iTunesCheck.Checked = props.Get(SaveiTunesPlaylist_PN, 0) == 1;
			shutdownCheck.Checked = props.Get(ConvertShutdown_PN, 0) == 1;
			// The base call fills and shows the dialog. Both flags are written back only when it
			// returns OK.
			var result = base.ShowModal(props);
			if (result == DialogResult.OK)
			{
				props.Set(SaveiTunesPlaylist_PN, iTunesCheck.Checked ? 1 : 0);
				props.Set(ConvertShutdown_PN, shutdownCheck.Checked ? 1 : 0);
			}
			return result;
		}
	}
}
