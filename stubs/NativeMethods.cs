// Stand-in for Windows' theme API (uxtheme.dll IsThemeActive), which Mono does not have: it
// answers from WinForms' visual-style state.
using System.Windows.Forms;

namespace DVDVideoSoft.AppFx
{
	public static class NativeMethods
	{
		public static int IsThemeActive()
		{
			return Application.RenderWithVisualStyles ? 1 : 0;
		}
	}
}
