/*
 * Exercises the preset editor opened from the main window: adding a preset, deleting down to the
 * last one, and refusing a non-numeric size. Edits run in a WhenShown callback that finds controls
 * by name. Results are checked in the main combo boxes, in the user preset file under DataDir and
 * in converted output.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DVDVideoSoft.Controls;
using DVDVideoSoft.PresetEditor;
using Xunit;
using static FreeVideoToApp.Tests.AppHarness;

namespace FreeVideoToApp.Tests
{
	public class PresetEditorTests
	{
		readonly string userPresets = Path.Combine(DataDir, "FreeVideoToApp.xml");

		public PresetEditorTests()
		{
			Reset();
		}

		static void Set(Form editor, string field, string text)
		{
			editor.Controls.Find(field, true)[0].Text = text;
		}

		static void Press(Form editor, string button)
		{
			((Button)editor.Controls.Find(button, true)[0]).PerformClick();
		}

		static string SelectedPreset(Main main)
		{
			// Each doubleCombo item wraps a Preset in CustomListItem, and the selected Preset's
			// Name is returned.
			return ((Preset)((CustomListItem<CustomListItemRow>)Field<ComboBox>(main, "doubleCombo").SelectedItem).Object).Name;
		}

		[Fact]
		public void AddedPresetIsSavedSelectedListedAfterRestartAndConvertsAsEdited()
		{
			ClearOutput();
			OnUiThread(() =>
			{
				var main = Start();
				WhenShown(f => f is PresetEditorForm, f =>
				{
					Press(f, "addButton");
					Set(f, "name", "My Phone");
					Set(f, "width", "320");
					Set(f, "height", "180");
					Press(f, "okButton");
				});
				Click(main, "openCustomPresetEdit_Click");
				Assert.Equal("My Phone", SelectedPreset(main));
				main.Close();

				main = Start();
				var names = Field<ComboBox>(main, "doubleCombo").Items.Cast<CustomListItem<CustomListItemRow>>().Select(i => i.ToString());
				// After a restart the new preset follows the two shipped ones. Selecting it at
				// index 2 and converting must produce a 320x180 video.
				Assert.Equal(new[] { "Smartphone MP4", "Phone 3GP", "My Phone" }, names);
				Field<ComboBox>(main, "doubleCombo").SelectedIndex = 2;
				SetOutputFolder(main, Output);
				main.AddFileToList(Media("clip.mp4"));
				Convert(main);
				main.Close();
			});
			Assert.Equal("320,180", Probe(Path.Combine(Output, "clip.mp4"), "stream=width,height -select_streams v"));
		}

		[Fact]
		public void TheLastPresetCannotBeDeletedAndAnEmptiedCategoryIsNotSaved()
		{
			OnUiThread(() =>
			{
				var main = Start();
				WhenShown(f => f is PresetEditorForm, f =>
				{
					var delete = (Button)f.Controls.Find("deleteButton", true)[0];
					// Delete is pressed until it turns disabled, so the loop stops at whatever the
					// editor refuses to remove. Only Ringtones remains as a category, and the
					// saved file holds a single Category element.
					while (delete.Enabled)
						delete.PerformClick();
					Press(f, "okButton");
				});
				Click(main, "openCustomPresetEdit_Click");
				Assert.Equal(new[] { "Ringtones" }, Field<ComboBox>(main, "comboBoxPresetCategories").Items.Cast<string>());
				main.Close();
			});
			Assert.Single(System.Text.RegularExpressions.Regex.Matches(File.ReadAllText(userPresets), "<Category"));
		}

		[Fact]
		public void ASizeThatIsNotANumberIsRefusedAndNothingIsSaved()
		{
			string before = null, message = null;
			OnUiThread(() =>
			{
				var main = Start();
				before = File.ReadAllText(userPresets);
				WhenShown(f => f is PresetEditorForm, f =>
				{
					Set(f, "width", "wide");
					// The message is armed before OK. The refused OK leaves the editor visible,
					// Cancel closes it, and the preset file must match its text from before.
					var text = DismissMessage();
					Press(f, "okButton");
					message = text();
					Assert.True(f.Visible);
					((Button)f.CancelButton).PerformClick();
				});
				Click(main, "openCustomPresetEdit_Click");
				main.Close();
			});
			Assert.Contains("must be a whole number", message);
			Assert.Equal(before, File.ReadAllText(userPresets));
		}
	}
}
