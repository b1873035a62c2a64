// Asks whether to download the codec pack when ffmpeg is missing. The download server is a
// stand-in: it tells the user that the download is not available here.
using System.Windows.Forms;
using DVDVideoSoft.Resources;

namespace DVDVideoSoft.VideoUtils
{
	public static class PrestartChecker
	{
		public static bool ShowCodecsDownloadQuestionDialog()
		{
			return MessageBox.Show(CommonData.CodecsMissingQuestion, "", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
		}

		public static void DownloadCodecPack(string folder)
		{
			MessageBox.Show(CommonData.CodecPackNotAvailable, "", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
	}
}
