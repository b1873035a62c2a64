/*
 * Checks that a name pattern and MP3 tags set through dialogs reach the converted files. WhenShown
 * registers a callback before the click that opens the dialog. The callback fills fields and
 * presses the accept button. Files on disk are checked after the UI-thread block ends.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DVDVideoSoft.DialogForms;
using DVDVideoSoft.VideoUtils;
using Xunit;
using static FreeVideoToApp.Tests.AppHarness;

namespace FreeVideoToApp.Tests
{
	public class NameAndTagsTests
	{
		public NameAndTagsTests()
		{
			Reset();
			ClearOutput();
		}

		/// <summary>
		/// Points output at the harness Output folder and selects the given preset category index;
		/// 0 and 2 are the indexes used here.
		/// </summary>
		static Main StartWithOutput(int category)
		{
			var main = Start();
			SetOutputFolder(main, Output);
			Field<ComboBox>(main, "comboBoxPresetCategories").SelectedIndex = category;
			return main;
		}

		[Fact]
		public void TheStoredNamePatternNamesTheConvertedFiles()
		{
			OnUiThread(() =>
			{
				var main = StartWithOutput(0);
				string preview = null;
				WhenShown(f => f is NameFormatForm, f =>
				{
					f.Controls.Find("patternBox", true)[0].Text = "<name>-phone";
					preview = f.Controls.Find("previewLabel", true)[0].Text;
					((Button)f.AcceptButton).PerformClick();
				});
				Click(main, "buttonNameFormat_Click");
				// The preview rendered the pattern on a sample name before OK, and the converted
				// clip.mp4 must come out as clip-phone.mp4.
				Assert.Equal("video-phone.mp4", preview);
				main.AddFileToList(Media("clip.mp4"));
				Convert(main);
				main.Close();
			});
			Assert.True(File.Exists(Path.Combine(Output, "clip-phone.mp4")));
		}

		[Fact]
		public void TagsAreReadOnAddAndOnlyTheEditedFieldsAreWrittenIntoEachMp3()
		{
			var second = Path.Combine(Path.GetDirectoryName(Media("song.mp3")), "song2.mp3");
			// A second MP3 is made by stream copy with its title set to Two.
			Ffmpeg("-i " + Media("song.mp3") + " -c copy -metadata title=Two " + second);
			OnUiThread(() =>
			{
				var main = StartWithOutput(2);
				main.AddFileToList(Media("song.mp3"));
				main.AddFileToList(second);
				var list = Field<ListView>(main, "listView");
				Assert.Equal("Someone", ((ConversionInfo)((ConversionItem)list.Items[0].Tag).Info).TagArtist);
				list.Items[0].Selected = list.Items[1].Selected = true;
				string shownTitle = null;
				WhenShown(f => f is TagsForm, f =>
				{
					shownTitle = f.Controls.Find("title", true)[0].Text;
					// With both rows selected, the dialog shows the first file's title. Artist is
					// cleared, album and year are set and title is left alone, so each output
					// keeps its own title and loses its artist.
					f.Controls.Find("artist", true)[0].Text = "";
					f.Controls.Find("album", true)[0].Text = "First Album";
					f.Controls.Find("year", true)[0].Text = "2024";
					((Button)f.AcceptButton).PerformClick();
				});
				Click(main, "menuItemTags_Click");
				Assert.Equal("Song", shownTitle);
				Convert(main);
				main.Close();
			});
			string[] Tags(string mp3) => Probe(Path.Combine(Output, mp3), "format_tags=title,artist,album,date").Split(',').OrderBy(t => t).ToArray();
			Assert.Equal(new[] { "2024", "First Album", "Song" }, Tags("song.mp3"));
			Assert.Equal(new[] { "2024", "First Album", "Two" }, Tags("song2.mp3"));
		}
	}
}
