/*
 * A progress dialog fed by a converter through IProgress. Calls from the converting thread are
 * posted to the UI thread, where they update the file and batch bars and labels and add each
 * finished file as a coloured line. ShowProgressForm shows the dialog over a disabled owner, and
 * HideAndClear undoes that and resets it. DisplayMode decides which parts show and whether the one
 * button aborts or closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DVDVideoSoft.AppFxApi;
using DVDVideoSoft.Resources;
using DVDVideoSoft.Utils;

namespace DVDVideoSoft.DialogForms
{
	public enum ProgressDisplayMode
	{
		ProgressSimple,
		ProgressDetailed,
		Completed
	}

	public enum ProgressColorKind
	{
		Current,
		Success,
		Error
	}

	/// <summary>
	/// A line of the progress form's list: text, icon and colour.
	/// </summary>
	public class ProcessingString
	{
		public enum StringKind
		{
			Success
		}

		/// <summary>
		/// A success line: the completion text, the success icon and the success colour.
		/// </summary>
		public ProcessingString(StringKind kind)
			: this(CommonData.ConversionCompleteSuccessful, FormProgress.CommonIcons.Success, FormProgress.ColorOf(ProgressColorKind.Success))
		{
		}

		public ProcessingString(string text, FormProgress.CommonIcons icon, Color color)
		{
			Text = text;
			Icon = icon;
			Color = color;
		}

		public string Text { get; private set; }
		public FormProgress.CommonIcons Icon { get; private set; }
		public Color Color { get; private set; }
	}

	/// <summary>
	/// Shows the progress of the current file and of the batch, and what became of each file.
	/// Abort calls the delegate it was given; when done it offers the output folder.
	/// </summary>
	public class FormProgress : Form, IProgress, ILocalizable
	{
		public enum CommonIcons
		{
			Info,
			Error,
			Success
		}

		readonly Action abort;
		readonly Form owner;
		readonly Label fileLabel = new Label { Dock = DockStyle.Top, Height = 20, AutoEllipsis = true };
		readonly ProgressBar fileBar = new ProgressBar { Dock = DockStyle.Top, Height = 18 };
		readonly Label totalLabel = new Label { Dock = DockStyle.Top, Height = 20 };
		readonly ProgressBar totalBar = new ProgressBar { Dock = DockStyle.Top, Height = 18 };
		readonly ListView lines = new ListView { Dock = DockStyle.Fill, View = View.Details, HeaderStyle = ColumnHeaderStyle.None, FullRowSelect = true };
		readonly Button abortButton = new Button { Width = 100 };
		readonly Button openFolderButton = new Button { Width = 130 };
		ProgressDisplayMode displayMode;
		string captionBase = "";
		string folder;

		public FormProgress(Action abort, Form owner)
		{
			this.abort = abort;
			this.owner = owner;
			ClientSize = new Size(480, 300);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			lines.Columns.Add("", 450);
			lines.SmallImageList = new ImageList();
			lines.SmallImageList.Images.Add(SystemIcons.Information);
			lines.SmallImageList.Images.Add(SystemIcons.Error);
			// Image indexes match CommonIcons (0 Info, 1 Error, 2 Success), so the enum value is
			// passed as the index.
			lines.SmallImageList.Images.Add(SystemIcons.Information);
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
			buttons.Controls.Add(abortButton);
			buttons.Controls.Add(openFolderButton);
			Controls.Add(lines);
			Controls.Add(buttons);
			Controls.AddRange(new Control[] { totalBar, totalLabel, fileBar, fileLabel });
			Padding = new Padding(8);
			abortButton.Click += (s, e) =>
			{
				// One button with two jobs: after completion it hides and clears the form, and
				// before that it calls the abort delegate.
				if (displayMode == ProgressDisplayMode.Completed)
					HideAndClear();
				else
					abort();
			};
			openFolderButton.Click += (s, e) => FileUtils.OpenDirectory(folder);
			FormClosing += (s, e) =>
			{
				// A close by the user becomes the same button press, and the form stays alive for
				// reuse; other reasons, such as the application exiting, close it.
				if (e.CloseReason != CloseReason.UserClosing)
					return;
				e.Cancel = true;
				abortButton.PerformClick();
			};
			// Sets the button texts before DisplayMode picks which parts show.
			SetCulture(null);
			DisplayMode = ProgressDisplayMode.ProgressSimple;
		}

		public bool ShowProgressInCaption { get; set; }

		public ProgressDisplayMode DisplayMode
		{
			get { return displayMode; }
			set
			{
				displayMode = value;
				// The batch label and bar are hidden only in ProgressSimple.
				totalLabel.Visible = totalBar.Visible = value != ProgressDisplayMode.ProgressSimple;
				openFolderButton.Visible = value == ProgressDisplayMode.Completed;
				abortButton.Text = value == ProgressDisplayMode.Completed ? CommonData.Close : CommonData.Abort;
				if (value == ProgressDisplayMode.Completed)
				{
					// Both bars are filled, and the caption loses its percentage.
					fileBar.Value = totalBar.Value = 100;
					Text = captionBase;
				}
			}
		}

		public static Color ColorOf(ProgressColorKind kind)
		{
			// Dark red for errors, dark green for success, window text for the current file.
			return kind == ProgressColorKind.Error ? Color.DarkRed : kind == ProgressColorKind.Success ? Color.DarkGreen : SystemColors.WindowText;
		}

		public Color GetColor(ProgressColorKind kind)
		{
			return ColorOf(kind);
		}

		public void SetCaptionBase(string caption, bool apply)
		{
			captionBase = caption;
			// With apply false, the new caption shows only at the next caption update.
			if (apply)
				Text = caption;
		}

		public void AddProcessString(ProcessingString line)
		{
			AddProcessString(line.Text, line.Icon, line.Color);
		}

		public void AddProcessString(string text, CommonIcons icon, Color color)
		{
			// Scrolls so that the newest line is visible.
			OnUiThread(() => lines.Items.Add(new ListViewItem(text, (int)icon) { ForeColor = color }).EnsureVisible());
		}

		public void ShowProgressForm(string folder)
		{
			this.folder = folder;
			// Only the first call shows the form; later calls just replace the folder that Open
			// Folder opens.
			if (!Visible)
			{
				owner.Enabled = false;
				Show(owner);
			}
		}

		public void HideAndClear()
		{
			// Re-enables the owner that ShowProgressForm disabled.
			owner.Enabled = true;
			Hide();
			lines.Items.Clear();
			fileBar.Value = totalBar.Value = 0;
			fileLabel.Text = totalLabel.Text = "";
		}

		void IProgress.StartItem(string fileName, int index, int count)
		{
			OnUiThread(() =>
			{
				fileLabel.Text = fileName;
				// Index is zero-based: index 0 of count 3 shows as file 1 of 3.
				totalLabel.Text = string.Format(CommonData.FileOfFiles, index + 1, count);
			});
		}

		void IProgress.SetProgress(double filePercent, double totalPercent)
		{
			OnUiThread(() =>
			{
				// Truncated, so 45.7 sets a bar to 45, while the caption, formatted with f0, reads
				// "46%" followed by the base caption.
				fileBar.Value = (int)filePercent;
				totalBar.Value = (int)totalPercent;
				if (ShowProgressInCaption)
					Text = string.Format(@"{0:f0}% {1}", totalPercent, captionBase);
			});
		}

		void IProgress.ItemDone(string fileName, string error)
		{
			// A null error means success.
			if (error == null)
				AddProcessString(fileName, CommonIcons.Success, GetColor(ProgressColorKind.Success));
			else
				AddProcessString(fileName + @": " + error, CommonIcons.Error, GetColor(ProgressColorKind.Error));
		}

		void OnUiThread(Action action)
		{
			// BeginInvoke posts without waiting, so the UI does not hold up the converting thread.
			if (InvokeRequired)
				BeginInvoke(action);
			else
				action();
		}

		public void BeforeSetCulture()
		{
		}

		public void SetCulture(string culture)
		{
			openFolderButton.Text = CommonData.OpenFolder;
			// Reapplies the current mode so that the Close or Abort text follows the new language.
			DisplayMode = displayMode;
		}

		public void AfterSetCulture()
		{
		}

		public void OnSystemThemeChanged(bool visualStylesEnabled)
		{
		}
	}
}
