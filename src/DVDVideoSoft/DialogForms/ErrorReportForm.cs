/*
 * Builds a fixed error dialog around the given message, with an optional line naming the program's
 * page and an OK button that closes it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DVDVideoSoft.DialogForms
{
	/// <summary>
	/// Tells the user that the program could not start, and names the program's page.
	/// </summary>
	public class ErrorReportForm : Form
	{
		readonly Label pageLabel = new Label { Dock = DockStyle.Top, Height = 24 };

		public ErrorReportForm(string programName, string message)
		{
			Text = programName;
			ClientSize = new Size(420, 160);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			Padding = new Padding(10);
			var ok = new Button { Text = @"OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
			// Added before the docked top label and bottom button, the fill label gets only the
			// space they leave.
			Controls.Add(new Label { Text = message, Dock = DockStyle.Fill, Name = @"message" });
			Controls.Add(pageLabel);
			Controls.Add(ok);
			AcceptButton = ok;
		}

		public string ProgramPageUrlSubstring
		{
			// The bare value sits in Tag, while the label shows it with a prefix.
			get { return pageLabel.Tag as string; }
			set
			{
				pageLabel.Tag = value;
				pageLabel.Text = @"Program page: " + value;
			}
		}

		public DialogResult ShowModal(IWin32Window owner)
		{
			return owner == null ? ShowDialog() : ShowDialog(owner);
		}
	}
}
