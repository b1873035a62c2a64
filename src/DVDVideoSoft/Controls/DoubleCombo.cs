using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DVDVideoSoft.Controls
{
	public class CustomListItemRow
	{
		public CustomListItemRow(string line1, string line2)
		{
			Line1 = line1;
			Line2 = line2;
		}

		public string Line1 { get; private set; }
		public string Line2 { get; private set; }
	}

	/// <summary>
	/// A list entry: what is shown, and the object it stands for.
	/// </summary>
	public class CustomListItem<T>
	{
		public CustomListItem(T value, object obj)
		{
			Value = value;
			Object = obj;
		}

		public T Value { get; private set; }
		public object Object { get; private set; }

		public override string ToString()
		{
			var row = Value as CustomListItemRow;
			return row != null ? row.Line1 : Convert.ToString(Value);
		}
	}

	public static class GuiLib
	{
		/// <summary>
		/// One entry a preset: its name on the first line, its description on the second.
		/// </summary>
		public static List<CustomListItem<CustomListItemRow>> CreateCustomItemsList(IEnumerable<PresetEditor.Preset> presets)
		{
			var result = new List<CustomListItem<CustomListItemRow>>();
			foreach (var preset in presets)
				result.Add(new CustomListItem<CustomListItemRow>(new CustomListItemRow(preset.Name, preset.Description), preset));
			return result;
		}
	}

	/// <summary>
	/// An owner-drawn combo box whose entries show two lines in two fonts.
	/// </summary>
	public class DoubleCombo : ComboBox
	{
		int preciseHeight = 30;

		public Font Line1Font { get; set; }
		public Font Line2Font { get; set; }
		public bool DynamicItemHeight { get; set; }

		public int PreciseHeight
		{
			get { return preciseHeight; }
			set
			{
				preciseHeight = value;
				ItemHeight = value;
			}
		}

		public void SetItems(IEnumerable<CustomListItem<CustomListItemRow>> items)
		{
			BeginUpdate();
			Items.Clear();
			foreach (var item in items)
				Items.Add(item);
			EndUpdate();
		}

		public int IndexOf(object obj)
		{
			for (var i = 0; i < Items.Count; i++)
			{
				if (((CustomListItem<CustomListItemRow>)Items[i]).Object == obj)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Fits the item height to the two lines' fonts.
		/// </summary>
		public void AdjustFont()
		{
			if (Line1Font == null)
				Line1Font = Font;
			if (Line2Font == null)
				Line2Font = Font;
			if (DynamicItemHeight)
				PreciseHeight = Math.Max(preciseHeight, Line1Font.Height + Line2Font.Height + 2);
		}

		public void AdjustTheme()
		{
			Invalidate();
		}

		public void OnSystemThemeChanged(bool visualStylesEnabled)
		{
			AdjustFont();
			AdjustTheme();
		}

		protected override void OnMeasureItem(MeasureItemEventArgs e)
		{
			e.ItemHeight = preciseHeight;
			base.OnMeasureItem(e);
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			e.DrawBackground();
			if (e.Index >= 0 && e.Index < Items.Count)
			{
				var row = ((CustomListItem<CustomListItemRow>)Items[e.Index]).Value;
				var color = (e.State & DrawItemState.Selected) != 0 ? SystemColors.HighlightText : ForeColor;
				var line1 = Line1Font ?? Font;
				var line2 = Line2Font ?? Font;
				// Where the box is lower than the two lines, as Mono draws the selected entry, they share one line.
				if (e.Bounds.Height < line1.Height + line2.Height)
				{
					TextRenderer.DrawText(e.Graphics, row.Line1 + @" - " + row.Line2, line1, e.Bounds, color, TextFormatFlags.VerticalCenter);
				}
				else
				{
					TextRenderer.DrawText(e.Graphics, row.Line1, line1, new Point(e.Bounds.X + 2, e.Bounds.Y + 1), color);
					TextRenderer.DrawText(e.Graphics, row.Line2, line2, new Point(e.Bounds.X + 2, e.Bounds.Y + 1 + line1.Height), color);
				}
			}
			e.DrawFocusRectangle();
			base.OnDrawItem(e);
		}
	}
}
