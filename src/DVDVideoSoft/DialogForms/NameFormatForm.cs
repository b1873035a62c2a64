/*
 * Lets the user edit an output-name pattern kept under the OutputNameFormat registry value, and
 * turns file names into output names with it. The pattern box takes free text, and each macro
 * button inserts its own text at the caret. The preview shows the pattern applied to the sample
 * name "video", followed by Extension. The stored pattern is read when the dialog is shown and
 * whenever MakeName runs. It is written when the dialog closes with OK, or at construction when a
 * reset is asked for.
 */
using System;
using System.Windows.Forms;
using DVDVideoSoft.AppFx;
using DVDVideoSoft.AppFxApi;
using DVDVideoSoft.Resources;

namespace DVDVideoSoft.DialogForms
{
	/// <summary>
	/// Edits the output-name pattern: free text and the macros, kept in the registry.
	/// </summary>
	public class NameFormatForm : Form, ILocalizable
	{
		const string NameFormat_RN = @"OutputNameFormat";
		const string NameMacro = @"<name>";
		const string SampleName = @"video";

		readonly RegistryHelper registry;
		readonly TextBox patternBox = new TextBox { Width = 260, Name = @"patternBox" };
		readonly Label previewLabel = new Label { AutoSize = true, Name = @"previewLabel" };
		readonly Label patternLabel, previewCaption;
		readonly Button[] buttons;

		/// <param name="macros">the macros, separated by '|'; the first stands for the file's name</param>
		/// <param name="resetPattern">start from the plain file name instead of the stored pattern</param>
		public NameFormatForm(string macros, string regKey, bool resetPattern)
		{
			registry = new RegistryHelper(regKey);
			var table = DialogLayout.Begin(this, "", 360);
			patternLabel = DialogLayout.AddRow(table, "", patternBox);
			var macroButtons = new FlowLayoutPanel { AutoSize = true };
			foreach (var macro in macros.Split('|'))
			{
				var button = new Button { Text = macro, AutoSize = true };
				// Setting SelectedText replaces any selection, or inserts at the caret. Focus goes
				// back to the box so typing can continue after the inserted macro.
				button.Click += (s, e) =>
				{
					patternBox.SelectedText = button.Text;
					patternBox.Focus();
				};
				macroButtons.Controls.Add(button);
			}
			DialogLayout.AddRow(table, "", macroButtons);
			previewCaption = DialogLayout.AddRow(table, "", previewLabel);
			buttons = DialogLayout.AddButtons(this, table);
			// The preview follows each edit. For example, typing "<name>-<time>" shows "video-"
			// and the current time as HH-mm-ss, then the extension.
			patternBox.TextChanged += (s, e) => previewLabel.Text = Apply(patternBox.Text, SampleName) + Extension;
			// The reset is written at construction, before the dialog is shown, so it stays in the
			// registry even if the dialog is then cancelled.
			if (resetPattern)
				registry.SetValueSafe(NameFormat_RN, NameMacro);
			SetCulture(null);
		}

		public string Extension { get; set; }

		string Pattern
		{
			get { return registry.GetValue(NameFormat_RN, NameMacro); }
		}

		/// <summary>
		/// Only the three fixed macros are replaced, each at every occurrence, in this order; date
		/// and time come from the local clock at the moment of the call.
		/// </summary>
		static string Apply(string pattern, string name)
		{
			var now = DateTime.Now;
			return pattern.Replace(NameMacro, name).Replace(@"<date>", now.ToString(@"yyyy-MM-dd")).Replace(@"<time>", now.ToString(@"HH-mm-ss"));
		}

		/// <summary>
		/// The stored pattern applied to the name; with the extension when asked.
		/// </summary>
		public string MakeName(string name, bool addExtension)
		{
			var result = Apply(Pattern, name);
			// A pattern that comes out blank falls back to the plain name: an empty or all-space
			// pattern returns "clip" for "clip". A null Extension adds nothing, because string
			// concatenation treats null as empty.
			return (result.Trim().Length == 0 ? name : result) + (addExtension ? Extension : "");
		}

		protected override void OnShown(EventArgs e)
		{
			patternBox.Text = Pattern;
			// TextChanged does not fire when the stored pattern equals the box's current text,
			// such as an empty pattern on first show, so the preview is set here as well.
			previewLabel.Text = Apply(patternBox.Text, SampleName) + Extension;
			base.OnShown(e);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			if (DialogResult == DialogResult.OK)
				registry.SetValueSafe(NameFormat_RN, patternBox.Text);
			base.OnFormClosed(e);
		}

		public void BeforeSetCulture()
		{
		}

		public void SetCulture(string culture)
		{
			// The texts come from CommonData in its current Culture; the culture argument is not
			// read.
			Text = CommonData.OutputNameFormat;
			patternLabel.Text = CommonData.Pattern;
			previewCaption.Text = CommonData.Preview;
			buttons[0].Text = CommonData.OK;
			buttons[1].Text = CommonData.Cancel;
		}

		public void AfterSetCulture()
		{
		}

		public void OnSystemThemeChanged(bool visualStylesEnabled)
		{
		}
	}
}
