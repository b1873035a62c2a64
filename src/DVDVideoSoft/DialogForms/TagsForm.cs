using System.Collections.Generic;
using System.Windows.Forms;
using DVDVideoSoft.AppFx;
using DVDVideoSoft.AppFxApi;
using DVDVideoSoft.Resources;
using DVDVideoSoft.VideoUtils;

namespace DVDVideoSoft.DialogForms
{
	/// <summary>
	/// Edits the tags that are written into the converted files of the items it is given.
	/// </summary>
	public class TagsForm : Form, ILocalizable
	{
		readonly Logger log;
		readonly TextBox title = new TextBox { Name = @"title" }, artist = new TextBox { Name = @"artist" }, album = new TextBox { Name = @"album" },
			year = new TextBox { Name = @"year" }, track = new TextBox { Name = @"track" }, genre = new TextBox { Name = @"genre" }, comment = new TextBox { Name = @"comment" };
		readonly List<Label> labels = new List<Label>();
		readonly Button[] buttons;

		public TagsForm(Logger log)
		{
			this.log = log;
			var table = DialogLayout.Begin(this, "", 360);
			foreach (var box in new[] { title, artist, album, year, track, genre, comment })
				labels.Add(DialogLayout.AddRow(table, "", box));
			buttons = DialogLayout.AddButtons(this, table);
			SetCulture(null);
		}

		/// <summary>
		/// Shows the first item's tags; OK stores the edited ones into every item.
		/// </summary>
		public bool ShowModal(IWin32Window owner, IList<ConversionItem> items)
		{
			if (items.Count == 0)
				return false;
			var first = (BasicInfo)items[0].Info;
			title.Text = first.TagTitle;
			artist.Text = first.TagArtist;
			album.Text = first.TagAlbum;
			year.Text = first.TagYear;
			track.Text = first.TagTrack;
			genre.Text = first.TagGenreName;
			comment.Text = first.TagComment;
			if (ShowDialog(owner) != DialogResult.OK)
				return false;
			foreach (var item in items)
			{
				var info = (BasicInfo)item.Info;
				info.TagTitle = title.Text;
				info.TagArtist = artist.Text;
				info.TagAlbum = album.Text;
				info.TagYear = year.Text;
				info.TagTrack = track.Text;
				info.TagGenreName = genre.Text;
				info.TagComment = comment.Text;
			}
			log.Info(@"tags edited for " + items.Count + @" file(s)");
			return true;
		}

		public void BeforeSetCulture()
		{
		}

		public void SetCulture(string culture)
		{
			Text = CommonData.Tags;
			var names = CommonData.TagNames.Split('|');
			for (var i = 0; i < labels.Count && i < names.Length; i++)
				labels[i].Text = names[i];
			buttons[0].Text = CommonData.OK;
			buttons[1].Text = CommonData.Cancel;
		}

		public void AfterSetCulture()
		{
		}

		public void OnSystemThemeChanged(bool visualStylesEnabled)
		{
		}
	}
}
