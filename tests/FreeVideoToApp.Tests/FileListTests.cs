/*
 * Exercises the main window's file list. Each test runs on the UI thread, starts a fresh Main,
 * drives handlers by name and reads the list back as rows. The constructor calls Reset before
 * every test. Where a message is expected, DismissMessage is armed before the click that raises
 * it, and its text is read only after the click returns.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DVDVideoSoft.VideoUtils;
using Xunit;
using static FreeVideoToApp.Tests.AppHarness;

namespace FreeVideoToApp.Tests
{
	public class FileListTests
	{
		public FileListTests()
		{
			Reset();
		}

		/// <summary>
		/// Flattens each item into its text, its second column and the file name of the
		/// ConversionItem in its Tag, so a row whose text and tag came apart fails the comparison.
		/// </summary>
		static string[][] Rows(Main main)
		{
			return Field<ListView>(main, "listView").Items.Cast<ListViewItem>()
				.Select(i => new[] { i.Text, i.SubItems[1].Text, ((ConversionItem)i.Tag).FileName }).ToArray();
		}

		[Fact]
		public void AddedFilesShowTheirDurationsAndDuplicatesOrUnreadableFilesAreNamed()
		{
			OnUiThread(() =>
			{
				var main = Start();
				ChooseFiles(Media("two-tracks.mkv"), Media("song.mp3"), Media("broken.mp4"));
				var message = DismissMessage();
				Click(main, "menuItemAddFiles_Click");
				// Each row pairs the file with its two-second or one-second duration. The broken
				// mp4 gets no row: the count stays at two later, and only the message names it.
				Assert.Equal(new[] { Media("two-tracks.mkv"), "00:00:02", Media("two-tracks.mkv") }, Rows(main)[0]);
				Assert.Equal(new[] { Media("song.mp3"), "00:00:01", Media("song.mp3") }, Rows(main)[1]);
				Assert.Contains("broken.mp4", message());

				ChooseFiles(Media("song.mp3"));
				message = DismissMessage();
				Click(main, "menuItemAddFiles_Click");
				Assert.Equal(2, Rows(main).Length);
				Assert.Contains("song.mp3 (already", message());
				main.Close();
			});
		}

		[Fact]
		public void JobListRoundTripReplacesTheListAndNamesMissingFiles()
		{
			// The job file sits at a fixed temp path and is deleted first, so a file left by an
			// earlier run cannot satisfy the save check.
			var jobs = Path.Combine(Path.GetTempPath(), "fvta-jobs.txt");
			File.Delete(jobs);
			OnUiThread(() =>
			{
				var main = Start();
				main.AddFileToList(Media("clip.mp4"));
				main.AddFileToList(Media("song.mp3"));
				var saved = Rows(main);
				ChooseFiles(jobs);
				Click(main, "menuItemSaveJobList_Click");
				Assert.Equal(new[] { Media("clip.mp4"), Media("song.mp3") }, File.ReadAllLines(jobs));

				main.AddFileToList(Media("two-tracks.mkv"));
				ChooseFiles(jobs);
				// Loading replaces the list, so the mkv added after saving is gone and the two
				// saved rows come back unchanged.
				Click(main, "menuItemLoadJobList_Click");
				Assert.Equal(saved, Rows(main));
				Assert.True(Field<Button>(main, "buttonStart").Enabled);

				File.AppendAllText(jobs, Media("gone.mp4") + "\n");
				ChooseFiles(jobs);
				var message = DismissMessage();
				Click(main, "menuItemLoadJobList_Click");
				Assert.Equal(2, Rows(main).Length);
				Assert.Contains("gone.mp4", message());
				main.Close();
			});
		}

		[Fact]
		public void MovingRowsKeepsEachFileWithItsDurationAndSettings()
		{
			OnUiThread(() =>
			{
				var main = Start();
				foreach (var name in new[] { "clip.mp4", "song.mp3", "two-tracks.mkv" })
					main.AddFileToList(Media(name));
				var list = Field<ListView>(main, "listView");
				var rows = Rows(main);
				list.Items[2].Selected = true;
				Click(main, "buttonMoveUp_Click");
				Assert.Equal(new[] { rows[0], rows[2], rows[1] }, Rows(main));
				Assert.Equal(new[] { 1 }, list.SelectedIndices.Cast<int>());
				// The first extra move lifts the row from index 1 to the top and the second leaves
				// it there, giving order 2,0,1. Three moves down then restore 0,1,2, the last one
				// doing nothing.
				Click(main, "buttonMoveUp_Click");
				Click(main, "buttonMoveUp_Click");
				Assert.Equal(new[] { rows[2], rows[0], rows[1] }, Rows(main));
				Click(main, "buttonMoveDown_Click");
				Click(main, "buttonMoveDown_Click");
				Click(main, "buttonMoveDown_Click");
				Assert.Equal(rows, Rows(main));
				main.Close();
			});
		}

		[Fact]
		public void AudioTrackMenuListsTheTracksAndStoresTheChoice()
		{
			OnUiThread(() =>
			{
				var main = Start();
				main.AddFileToList(Media("two-tracks.mkv"));
				var list = Field<ListView>(main, "listView");
				list.Items[0].Selected = true;
				// The Opening handler is called directly with a null sender to build the
				// audio-track submenu for the selected mkv row. Clicking the second entry stores 1
				// in SelectedAudioTrackIds, and reopening shows that entry checked.
				Call(main, "contextMenuLists_Opening", null, new CancelEventArgs());
				var tracks = Field<ToolStripMenuItem>(main, "menuItemAudioTracks").DropDownItems.Cast<ToolStripMenuItem>().ToArray();
				Assert.Equal(2, tracks.Length);
				Assert.StartsWith("Second", tracks[1].Text);
				Assert.True(tracks[0].Checked);

				tracks[1].PerformClick();
				Assert.Equal(1, ((ConversionInfo)((ConversionItem)list.Items[0].Tag).Info).SelectedAudioTrackIds[0]);
				Call(main, "contextMenuLists_Opening", null, new CancelEventArgs());
				Assert.True(((ToolStripMenuItem)Field<ToolStripMenuItem>(main, "menuItemAudioTracks").DropDownItems[1]).Checked);
				main.Close();
			});
		}
	}
}
