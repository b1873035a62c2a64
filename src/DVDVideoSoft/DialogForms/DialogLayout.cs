/*
 * Builds simple dialogs in code. Begin styles the form and adds a two-column table, AddRow fills
 * it one row at a time, and AddButtons ends it with an OK and Cancel pair; the calls go in that
 * order.
 */
using System.Drawing;
using System.Windows.Forms;
using DVDVideoSoft.Resources;

namespace DVDVideoSoft.DialogForms
{
	/// <summary>
	/// Lays a dialog out as rows of a label and a field, with OK and Cancel below.
	/// </summary>
	static class DialogLayout
	{
		public static TableLayoutPanel Begin(Form form, string title, int width)
		{
			form.Text = title;
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.MaximizeBox = form.MinimizeBox = false;
			form.ShowInTaskbar = false;
			form.StartPosition = FormStartPosition.CenterParent;
			form.AutoSize = true;
			form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			form.Padding = new Padding(8);
			var table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, MinimumSize = new Size(width, 0) };
			// Labels take their own width; the field column takes the rest.
			table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			form.Controls.Add(table);
			return table;
		}

		public static Label AddRow(TableLayoutPanel table, string label, Control field)
		{
			var caption = new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left };
			field.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			// The table fills cells left to right, so each call adds the label and the field as
			// one row.
			table.Controls.Add(caption);
			table.Controls.Add(field);
			return caption;
		}

		public static Button[] AddButtons(Form form, TableLayoutPanel table)
		{
			var ok = new Button { Text = CommonData.OK, DialogResult = DialogResult.OK };
			var cancel = new Button { Text = CommonData.Cancel, DialogResult = DialogResult.Cancel };
			var panel = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Anchor = AnchorStyles.Right };
			// Right-to-left flow puts Cancel, added first, at the right edge and OK to its left.
			panel.Controls.Add(cancel);
			panel.Controls.Add(ok);
			table.Controls.Add(panel);
			table.SetColumnSpan(panel, 2);
			// Enter and Escape then press OK and Cancel.
			form.AcceptButton = ok;
			form.CancelButton = cancel;
			return new[] { ok, cancel };
		}
	}
}
