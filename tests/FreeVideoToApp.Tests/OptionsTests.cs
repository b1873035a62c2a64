/*
 * Covers the Options dialog. A language or theme change reaches the open window and the next
 * start. OK writes settings to the registry while Cancel leaves them. The update check reports
 * either failure or a newer version. The Options helper arms the dialog callback before clicking
 * the button that opens it, and Stored reads a value under the harness registry key.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DVDVideoSoft.DialogForms;
using Microsoft.Win32;
using Xunit;
using static FreeVideoToApp.Tests.AppHarness;

namespace FreeVideoToApp.Tests
{
	public class OptionsTests
	{
		public OptionsTests()
		{
			Reset();
		}

		static T Control<T>(Form form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}

		/// <summary>Opens Options, lets the action change it, and closes it with the given button.</summary>
		static void Options(Main main, System.Action<Form> change, bool ok = true)
		{
			WhenShown(f => f is OptionsForm, f =>
			{
				change(f);
				((Button)(ok ? f.AcceptButton : f.CancelButton)).PerformClick();
			});
			Click(main, "buttonOptions_Click");
		}

		static object Stored(string name)
		{
			// Registry.GetValue gives the null default when the value is absent and null when the
			// key is absent.
			return Registry.GetValue(@"HKEY_CURRENT_USER\" + RegKey, name, null);
		}

		[Fact]
		public void ChangedLanguageReachesTitleAndCategoriesAndIsKept()
		{
			OnUiThread(() =>
			{
				var main = Start();
				Assert.StartsWith("Free Video To App Converter", main.Text);
				Options(main, f => Control<ComboBox>(f, "languageCombo").SelectedItem = "Deutsch");
				Assert.StartsWith("Kostenloser Video-zu-App-Konverter", main.Text);
				Assert.Equal("Handys", Field<ComboBox>(main, "comboBoxPresetCategories").Items[0]);
				main.Close();

				main = Start();
				// A new Main shows German category names and button text, so the language choice
				// outlives the window.
				Assert.Equal("Klingeltöne", Field<ComboBox>(main, "comboBoxPresetCategories").Items[3]);
				Assert.Equal("Konvertieren", Field<Button>(main, "buttonStart").Text);
				main.Close();
			});
		}

		[Fact]
		public void BorderlessThemeIsAppliedAndKept()
		{
			OnUiThread(() =>
			{
				var main = Start();
				var list = Field<ListView>(main, "listView");
				var box = Field<TextBox>(main, "textBoxOutputFolder");
				Assert.Equal(BorderStyle.FixedSingle, list.BorderStyle);
				var bordered = box.Location;
				Options(main, f => Control<ComboBox>(f, "themeCombo").SelectedItem = "Flat");
				Assert.Equal(BorderStyle.None, list.BorderStyle);
				// The flat theme drops the list border and shifts the output box 5 pixels right of
				// its bordered position.
				Assert.Equal(bordered.X + 5, box.Location.X);
				main.Close();

				main = Start();
				Assert.Equal(BorderStyle.None, Field<ListView>(main, "listView").BorderStyle);
				main.Close();
			});
			Assert.Equal("Flat", Stored("CurrentTheme"));
		}

		[Fact]
		public void OkStoresTheOptionsAndCancelKeepsThem()
		{
			OnUiThread(() =>
			{
				var main = Start();
				Options(main, f =>
				{
					Assert.False(Control<CheckBox>(f, "iTunesCheck").Enabled);
					Control<CheckBox>(f, "shutdownCheck").Checked = true;
				});
				// OK writes the shutdown option to the registry as 1 before Options returns.
				Assert.Equal(1, Stored("ConvertShutdown"));
				Options(main, f =>
				{
					Assert.True(Control<CheckBox>(f, "shutdownCheck").Checked);
					Control<CheckBox>(f, "shutdownCheck").Checked = false;
					Control<ComboBox>(f, "themeCombo").SelectedItem = "Flat";
				}, false);
				main.Close();
			});
			Assert.Equal(1, Stored("ConvertShutdown"));
			Assert.Equal("Classic", Stored("CurrentTheme"));
		}

		[Fact]
		public void CheckForUpdatesTellsOfANewerVersionOrThatItCouldNotCheck()
		{
			OnUiThread(() =>
			{
				var main = Start();
				var answers = new System.Collections.Generic.List<System.Func<string>>();
				Options(main, f =>
				{
					// Each DismissMessage is armed before its click. With no version file the
					// check fails, and after 9.9.9 is written into DataDir it reports that
					// version.
					answers.Add(DismissMessage());
					Control<Button>(f, "checkUpdatesButton").PerformClick();
					File.WriteAllText(Path.Combine(DataDir, "latest-version.txt"), "9.9.9");
					answers.Add(DismissMessage());
					Control<Button>(f, "checkUpdatesButton").PerformClick();
				});
				Assert.Contains("Could not check for updates.", answers[0]());
				Assert.Contains("A newer version is available: 9.9.9", answers[1]());
				main.Close();
			});
		}
	}
}
