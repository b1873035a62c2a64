/*
 * Checks what Main shows when started: the shipped categories and presets, the category remembered
 * between starts, and recovery from a user preset file that cannot be parsed.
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
	public class StartupTests
	{
		public StartupTests()
		{
			Reset();
		}

		static string[] Presets(Main main)
		{
			return Field<ComboBox>(main, "doubleCombo").Items.Cast<CustomListItem<CustomListItemRow>>().Select(i => ((Preset)i.Object).Name).ToArray();
		}

		[Fact]
		public void MainShowsTheShippedCategoriesAndPresets()
		{
			OnUiThread(() =>
			{
				var main = Start();
				var categories = Field<ComboBox>(main, "comboBoxPresetCategories");
				Assert.Equal(new[] { "Phones", "Players", "Audio", "Ringtones" }, categories.Items.Cast<string>());
				Assert.Equal(0, categories.SelectedIndex);
				// With the list empty, Start and the list-editing buttons are all disabled.
				Assert.All(new[] { "buttonStart", "buttonDelSelected", "buttonMoveUp", "buttonMoveDown", "buttonTags" }, b => Assert.False(Field<Button>(main, b).Enabled));
				Assert.Equal(new[] { "Smartphone MP4", "Phone 3GP" }, Presets(main));
				Assert.EndsWith(@"FreeVideoToApp\", Field<TextBox>(main, "textBoxOutputFolder").Text);
				main.Close();
			});
		}

		[Fact]
		public void ChoosingACategoryListsItsPresetsAndTheNextStartSelectsIt()
		{
			OnUiThread(() =>
			{
				var main = Start();
				Field<ComboBox>(main, "comboBoxPresetCategories").SelectedIndex = 2;
				Assert.Equal(new[] { "MP3" }, Presets(main));
				main.Close();

				main = Start();
				// The category chosen before closing is selected again on the next start, together
				// with its presets.
				Assert.Equal(2, Field<ComboBox>(main, "comboBoxPresetCategories").SelectedIndex);
				Assert.Equal(new[] { "MP3" }, Presets(main));
				main.Close();
			});
		}

		[Fact]
		public void BrokenUserPresetFileIsSetAsideAndTheInstallCopyTaken()
		{
			Directory.CreateDirectory(DataDir);
			// Truncated XML is placed as the user preset file before start. It must be moved aside
			// unchanged as FreeVideoToApp_old (1).xml and replaced by a file holding the shipped
			// presets, which gives four categories.
			File.WriteAllText(Path.Combine(DataDir, "FreeVideoToApp.xml"), "<Presets><broken");
			OnUiThread(() =>
			{
				var main = Start();
				Assert.Equal(4, Field<ComboBox>(main, "comboBoxPresetCategories").Items.Count);
				main.Close();
			});
			Assert.Equal("<Presets><broken", File.ReadAllText(Path.Combine(DataDir, "FreeVideoToApp_old (1).xml")));
			Assert.Contains("Smartphone MP4", File.ReadAllText(Path.Combine(DataDir, "FreeVideoToApp.xml")));
		}
	}
}
