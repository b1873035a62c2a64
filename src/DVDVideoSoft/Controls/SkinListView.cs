using System.Drawing;
using System.Windows.Forms;

namespace DVDVideoSoft.Controls
{
	/// <summary>
	/// A list view that can show a part of the form's background behind its rows.
	/// </summary>
	public class SkinListView : ListView
	{
		Bitmap background;
		bool drawBackgroundImage;

		public bool DrawBackgroundImage
		{
			get { return drawBackgroundImage; }
			set
			{
				drawBackgroundImage = value;
				BackgroundImage = value ? background : null;
			}
		}

		public void SetBackground(Bitmap bitmap)
		{
			background = bitmap;
			DrawBackgroundImage = drawBackgroundImage;
		}

		public void Refresh(bool eraseBackground)
		{
			Invalidate(eraseBackground);
			Update();
		}
	}
}
