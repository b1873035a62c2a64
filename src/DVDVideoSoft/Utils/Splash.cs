using System.Drawing;
using System.Windows.Forms;

namespace DVDVideoSoft.Utils
{
	/// <summary>
	/// A borderless window with the start-up picture, shown while the main form is built.
	/// </summary>
	public class Splash : Form
	{
		Splash(string title, Bitmap picture)
		{
			Text = title;
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.CenterScreen;
			ShowInTaskbar = false;
			BackgroundImage = picture;
			ClientSize = picture.Size;
		}

		public static Splash ShowSplash(string title, Bitmap picture)
		{
			var splash = new Splash(title, picture);
			splash.Show();
			splash.Refresh();
			return splash;
		}
	}
}
