/*
 * Edits a PresetCollection in a dialog with the preset list on the left and a grid of fields on
 * the right. Init keeps the caller's collection. ShowModal fills the format, codec and extension
 * choices from the provider, clones the collection into edited, and shows the counterpart of the
 * selected preset, so edits touch only the copy. GetPresetCollection returns that copy. current is
 * the preset shown in the fields. Commit writes the fields back into it and must succeed before
 * the selection moves, a preset is added, or OK closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DVDVideoSoft.AppFxApi;
using DVDVideoSoft.Resources;

namespace DVDVideoSoft.PresetEditor
{
	/// <summary>
	/// The preset editor code object: lists the presets, edits the selected one, adds and deletes.
	/// It works on a copy, so Cancel leaves the collection as it was.
	/// </summary>
	public class PresetEditorForm : Form, IPresetEditor, ILocalizable
	{
		readonly ListBox list = new ListBox { Dock = DockStyle.Left, Width = 220, IntegralHeight = false, Name = @"list" };
		readonly TextBox name = new TextBox { Name = @"name" }, description = new TextBox(), audioCodec = new TextBox(),
			width = new TextBox { Name = @"width" }, height = new TextBox { Name = @"height" }, videoBitrate = new TextBox { Name = @"videoBitrate" }, audioBitrate = new TextBox { Name = @"audioBitrate" };
		readonly ComboBox category = new ComboBox(), format = new ComboBox(), extension = new ComboBox(), videoCodec = new ComboBox();
		readonly List<Label> labels = new List<Label>();
		readonly Button addButton = new Button { Name = @"addButton" }, deleteButton = new Button { Name = @"deleteButton" },
			okButton = new Button { Name = @"okButton" }, cancelButton = new Button { DialogResult = DialogResult.Cancel };
		/// <summary>
		/// original is the caller's collection and is never changed here; edited is the clone built
		/// in ShowModal.
		/// </summary>
		PresetCollection original, edited;
		Preset current;

		public PresetEditorForm()
		{
			ClientSize = new Size(620, 380);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Padding = new Padding(8);
			var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8, 0, 0, 0) };
			table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			// This order sets the label indices. Commit names the numeric fields by labels 7 to 10
			// (width, height, video bitrate, audio bitrate), and PresetFields is split into labels
			// in the same order.
			foreach (var field in new Control[] { name, description, category, format, extension, videoCodec, audioCodec, width, height, videoBitrate, audioBitrate })
			{
				var label = new Label { AutoSize = true, Anchor = AnchorStyles.Left };
				field.Anchor = AnchorStyles.Left | AnchorStyles.Right;
				labels.Add(label);
				table.Controls.Add(label);
				table.Controls.Add(field);
			}
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
			// The flow runs right to left, so Cancel sits at the right edge, followed by OK,
			// Delete and Add.
			buttons.Controls.AddRange(new Control[] { cancelButton, okButton, deleteButton, addButton });
			// Docking is laid out from the last-added control. The button strip takes the full
			// bottom edge first, the list takes the left side above it, and the table fills the
			// rest.
			Controls.Add(table);
			Controls.Add(list);
			Controls.Add(buttons);
			CancelButton = cancelButton;

			list.SelectedIndexChanged += (s, e) =>
			{
				var next = list.SelectedItem as Preset;
				if (next == current)
					return;
				if (!Commit())
				{
					// When Commit refuses, the old selection is restored. That raises this handler
					// again, which returns at once because the item equals current.
					list.SelectedItem = current;
					return;
				}
				Show(next);
			};
			addButton.Click += (s, e) =>
			{
				if (!Commit())
					return;
				// After committing, the new preset copies the shown one, or starts empty in the
				// default category when nothing is shown. Its name gains " 2": "MP4" gives "MP4
				// 2", and copying that again gives "MP4 2 2".
				var preset = current != null ? current.Clone() : new Preset { Category = edited.DefaultCategory ?? "" };
				preset.Name = preset.Name + @" 2";
				edited.Presets.Add(preset);
				RefillList(preset);
			};
			deleteButton.Click += (s, e) =>
			{
				if (current == null)
					return;
				// The shown fields are dropped without a Commit. Categories is not pruned here; a
				// category left without presets goes away at the next Commit.
				edited.Presets.Remove(current);
				current = null;
				RefillList(edited.Presets.FirstOrDefault());
			};
			okButton.Click += (s, e) =>
			{
				// OK closes only after a successful Commit. Cancel closes through its own
				// DialogResult without storing the fields.
				if (Commit())
					DialogResult = DialogResult.OK;
			};
			SetCulture(null);
		}

		public string FormatList_PN { get { return @"FormatList"; } }
		public string CodecList_PN { get { return @"CodecList"; } }
		public string AppExtender_PN { get { return @"AppExtender"; } }
		public string VideoExtensioList_PN { get { return @"VideoExtensionList"; } }

		public void SetIcon(Icon icon)
		{
			Icon = icon;
		}

		public void Init(PresetCollection presets)
		{
			original = presets;
		}

		public bool ShowModal(IWin32Window owner, PropsProvider props, Preset selected, out Preset selectedPreset)
		{
			Fill(format, props.Get(FormatList_PN) as string[]);
			// A blank first entry allows choosing no video codec; with no codec list, only the
			// blank is offered.
			Fill(videoCodec, new[] { "" }.Concat((props.Get(CodecList_PN) as string[]) ?? new string[0]).ToArray());
			Fill(extension, props.Get(VideoExtensioList_PN) as string[]);
			edited = original.Clone();
			current = null;
			// selected is found in original by reference. The same index picks its copy in edited,
			// because Clone keeps the order. When it is not found, the first preset is shown, or
			// none for an empty collection.
			var index = original.Presets.IndexOf(selected);
			RefillList(index >= 0 ? edited.Presets[index] : edited.Presets.FirstOrDefault());

			var ok = ShowDialog(owner) == DialogResult.OK;
			// The returned preset belongs to edited, not to the caller's collection.
			selectedPreset = ok ? current : null;
			return ok;
		}

		public PresetCollection GetPresetCollection()
		{
			return edited;
		}

		static void Fill(ComboBox combo, string[] items)
		{
			combo.Items.Clear();
			combo.Items.AddRange((items ?? new string[0]).ToArray<object>());
		}

		void RefillList(Preset select)
		{
			// current is cleared first so that the selection changes raised while the list is
			// cleared and refilled don't commit the fields, which still hold the old values, into
			// any preset.
			current = null;
			list.Items.Clear();
			list.Items.AddRange(edited.Presets.ToArray<object>());
			// Categories added by Commit reach the combo only here, on the next refill.
			Fill(category, edited.Categories.ToArray());
			list.SelectedItem = select;
			Show(select);
		}

		void Show(Preset preset)
		{
			current = preset;
			// Delete is enabled only when a preset is shown and at least two exist, so it can
			// never empty the list.
			deleteButton.Enabled = preset != null && edited.Presets.Count > 1;
			// With no preset, the fields keep whatever text they had.
			if (preset == null)
				return;
			name.Text = preset.Name;
			description.Text = preset.Description;
			category.Text = preset.Category;
			format.Text = preset.Format;
			extension.Text = preset.Extension;
			videoCodec.Text = preset.VideoCodec;
			audioCodec.Text = preset.AudioCodec;
			width.Text = preset.VideoWidth.ToString();
			height.Text = preset.VideoHeight.ToString();
			videoBitrate.Text = preset.VideoBitrate.ToString();
			audioBitrate.Text = preset.AudioBitrate.ToString();
		}

		/// <summary>
		/// Stores the fields into the shown preset; a size or bitrate that is not a whole number
		/// is refused with a message and nothing is stored.
		/// </summary>
		bool Commit()
		{
			if (current == null)
				return true;
			var numbers = new[] { width, height, videoBitrate, audioBitrate };
			var values = new int[numbers.Length];
			for (var i = 0; i < numbers.Length; i++)
			{
				// The text is trimmed and must be a whole number of zero or more: " 720 " passes,
				// while "720p" and "-1" are refused. The message names the field by its label
				// without the trailing colon, turning "Width:" into "Width".
				if (!int.TryParse(numbers[i].Text.Trim(), out values[i]) || values[i] < 0)
				{
					MessageBox.Show(this, string.Format(CommonData.NotANumber, labels[7 + i].Text.TrimEnd(':')), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					numbers[i].Focus();
					return false;
				}
			}
			current.Name = name.Text.Trim();
			current.Description = description.Text.Trim();
			current.Category = category.Text.Trim();
			current.Format = format.Text.Trim();
			current.Extension = extension.Text.Trim();
			current.VideoCodec = videoCodec.Text.Trim();
			current.AudioCodec = audioCodec.Text.Trim();
			current.VideoWidth = values[0];
			current.VideoHeight = values[1];
			current.VideoBitrate = values[2];
			current.AudioBitrate = values[3];
			// A new category goes last; a category left without presets goes away.
			if (!edited.Categories.Contains(current.Category))
				edited.Categories.Add(current.Category);
			edited.Categories.RemoveAll(c => !edited.Presets.Any(p => p.Category == c));
			// Reassigning the item makes the list redraw its text from ToString, so a changed name
			// shows at once.
			list.Items[list.Items.IndexOf(current)] = current;
			return true;
		}

		public void BeforeSetCulture()
		{
		}

		public void SetCulture(string culture)
		{
			Text = CommonData.PresetEditor;
			var names = CommonData.PresetFields.Split('|');
			for (var i = 0; i < labels.Count && i < names.Length; i++)
				labels[i].Text = names[i];
			addButton.Text = CommonData.Add;
			deleteButton.Text = CommonData.Delete;
			okButton.Text = CommonData.OK;
			cancelButton.Text = CommonData.Cancel;
		}

		public void AfterSetCulture()
		{
		}

		public void OnSystemThemeChanged(bool visualStylesEnabled)
		{
		}
	}
}
