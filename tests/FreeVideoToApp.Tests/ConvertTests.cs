/*
 * End-to-end tests that drive the main window through the harness and check the files ffmpeg
 * writes with ffprobe. Each test starts from a deleted settings key, data folder and output
 * folder, adds media files, runs a conversion and waits for the progress form to complete. They
 * cover colliding output names, the chosen audio track, repeated runs, abort, and a file that
 * fails among good ones.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DVDVideoSoft.AppFxApi;
using DVDVideoSoft.DialogForms;
using Microsoft.Win32;
using Xunit;
using static FreeVideoToApp.Tests.AppHarness;

namespace FreeVideoToApp.Tests
{
	public class ConvertTests
	{
		public ConvertTests()
		{
			Reset();
			ClearOutput();
		}

		/// <summary>
		/// The tests below pick 2 for an MP3 result and 3 for an .m4r result.
		/// </summary>
		static void SelectCategory(Main main, int index)
		{
			Field<ComboBox>(main, "comboBoxPresetCategories").SelectedIndex = index;
		}

		static string[] Lines(FormProgress progress)
		{
			return progress.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
		}

		[Fact]
		public void VideoPresetConvertsEachFileIntoTheOutputFolderAsThePresetSays()
		{
			// A second file named clip in another folder, so both outputs meet in Output and the
			// second becomes clip (1).mp4.
			var sameName = Path.Combine(Path.GetDirectoryName(Media("clip.mp4")), "other", "clip.mkv");
			Directory.CreateDirectory(Path.GetDirectoryName(sameName));
			File.Copy(Media("two-tracks.mkv"), sameName, true);
			OnUiThread(() =>
			{
				var main = Start();
				var stored = Field<TextBox>(main, "textBoxOutputFolder").Text;
				// A relative folder is refused, and the box keeps the folder it had.
				SetOutputFolder(main, @"relative\folder");
				Assert.Equal(stored, Field<TextBox>(main, "textBoxOutputFolder").Text);
				SetOutputFolder(main, Output);
				Assert.True(Directory.Exists(Output));

				main.AddFileToList(Media("clip.mp4"));
				main.AddFileToList(sameName);
				var progress = Convert(main);
				// Both items succeeded, so the converter holds one null per item.
				Assert.Equal(new string[] { null, null }, Field<IMediaConverter>(main, "mediaConverter").ErrorInfos);
				Assert.Contains("Conversion completed successfully.", Lines(progress));
				main.Close();
			});
			// Read after the window is closed; the folder chosen must be stored under
			// LastOutputFolder.
			Assert.Equal(Output, Registry.GetValue(@"HKEY_CURRENT_USER\" + RegKey, "LastOutputFolder", null));
			foreach (var file in new[] { "clip.mp4", "clip (1).mp4" })
			{
				var path = Path.Combine(Output, file);
				Assert.Contains("mp4", Probe(path, "format=format_name"));
				Assert.Equal("h264,640,360", Probe(path, "stream=codec_name,width,height -select_streams v"));
				Assert.Equal("aac", Probe(path, "stream=codec_name -select_streams a"));
			}
		}

		[Fact]
		public void AudioPresetWritesAudioOnlyFromTheChosenTrack()
		{
			OnUiThread(() =>
			{
				var main = Start();
				SetOutputFolder(main, Output);
				SelectCategory(main, 2);
				main.AddFileToList(Media("two-tracks.mkv"));
				var item = (DVDVideoSoft.VideoUtils.ConversionItem)Field<ListView>(main, "listView").Items[0].Tag;
				((DVDVideoSoft.VideoUtils.ConversionInfo)item.Info).SelectedAudioTrackIds[0] = 1;
				Convert(main);
				main.Close();
			});
			var mp3 = Path.Combine(Output, "two-tracks.mp3");
			Assert.Equal("mp3,audio", Probe(mp3, "stream=codec_name,codec_type"));
			// the second track is the one that lasts one second
			Assert.InRange(double.Parse(Probe(mp3, "format=duration"), System.Globalization.CultureInfo.InvariantCulture), 0.9, 1.3);
		}

		[Fact]
		public void RingtonesAfterAPresetChangeAreWrittenBesideEachOther()
		{
			OnUiThread(() =>
			{
				var main = Start();
				SetOutputFolder(main, Output);
				main.AddFileToList(Media("clip.mp4"));
				SelectCategory(main, 3);
				Convert(main);
				// A second run must not overwrite the first, so clip (1).m4r appears beside
				// clip.m4r.
				Convert(main);
				main.Close();
			});
			foreach (var file in new[] { "clip.m4r", "clip (1).m4r" })
				Assert.Equal("aac", Probe(Path.Combine(Output, file), "stream=codec_name"));
		}

		[Fact]
		public void AbortStopsTheRunAndRemovesThePartialOutput()
		{
			var longClip = Path.Combine(Path.GetDirectoryName(Media("clip.mp4")), "long.mp4");
			// A 120 s clip keeps the run going until Abort is pressed; it is made once and kept
			// for later runs.
			if (!File.Exists(longClip))
				Ffmpeg("-f lavfi -i testsrc=duration=120:size=640x480:rate=25 -f lavfi -i sine=duration=120 -c:v mpeg4 -c:a aac " + longClip);
			OnUiThread(() =>
			{
				var main = Start();
				SetOutputFolder(main, Output);
				main.AddFileToList(longClip);
				Click(main, "buttonStart_Click");
				var progress = Field<FormProgress>(main, "convertingProgressForm");
				// The window title shows a percent only while progress is being reported, so
				// ffmpeg is running by then.
				Assert.True(PumpUntil(() => main.Text.Contains("%"), 60));
				Assert.True(progress.Visible);
				progress.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().First(b => b.Text == "Abort").PerformClick();
				Assert.True(PumpUntil(() => !progress.Visible, 30));
				Assert.DoesNotContain("%", main.Text);
				Assert.True(main.Enabled);
				main.Close();
			});
			// The converter deletes the partly written output after the kill.
			Assert.False(File.Exists(Path.Combine(Output, "long.mp4")));
		}

		[Fact]
		public void AFileThatFailsAmongGoodOnesIsCountedAndReported()
		{
			var vanishing = Path.Combine(Path.GetTempPath(), "fvta-vanishing.mp3");
			File.Copy(Media("song.mp3"), vanishing, true);
			OnUiThread(() =>
			{
				var main = Start();
				SetOutputFolder(main, Output);
				main.AddFileToList(Media("clip.mp4"));
				main.AddFileToList(vanishing);
				// Deleted after it was added, so its conversion fails while the clip still
				// converts.
				File.Delete(vanishing);
				var progress = Convert(main);
				var errors = Field<IMediaConverter>(main, "mediaConverter").ErrorInfos;
				Assert.Null(errors[0]);
				Assert.NotNull(errors[1]);
				Assert.Contains("Some files were not processed.", Lines(progress));
				main.Close();
			});
			Assert.True(File.Exists(Path.Combine(Output, "clip.mp4")));
			// Its output, named with the default preset's .mp4, must not be left behind.
			Assert.False(File.Exists(Path.Combine(Output, "fvta-vanishing.mp4")));
			// The log must record the count of failed files.
			Assert.Contains("1 files failed", File.ReadAllText(Path.Combine(DataDir, "FreeVideoToApp.log")));
		}
	}
}
