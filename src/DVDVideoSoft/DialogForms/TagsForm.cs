/*
 * Lets the user edit the metadata tags of one or more conversion items at once. ShowModal fills
 * seven text boxes from the first item's BasicInfo. After OK, it writes into every item only the
 * fields whose text differs from what was shown, so untouched fields keep each item's own value.
 * The box order is fixed and is shared by the label list, the TagNames resource split on '|', and
 * the indices used when storing.
 */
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
		/// Shows the first item's tags; OK stores the fields that were changed into every item.
		/// </summary>
		public bool ShowModal(IWin32Window owner, IList<ConversionItem> items)
		{
			// An empty list returns false without showing the dialog.
			if (items.Count == 0)
				return false;
			// The cast assumes every item's Info is a BasicInfo; the same cast is repeated for
			// each item when storing.
			var first = (BasicInfo)items[0].Info;
			var boxes = new[] { title, artist, album, year, track, genre, comment };
			var shown = new[] { first.TagTitle, first.TagArtist, first.TagAlbum, first.TagYear, first.TagTrack, first.TagGenreName, first.TagComment };
			for (var i = 0; i < boxes.Length; i++)
				boxes[i].Text = shown[i];
			if (ShowDialog(owner) != DialogResult.OK)
				return false;
			// A field counts as edited when its text differs from what was shown, with a null
			// shown value treated as empty. If the title was null and the box is left empty, each
			// item keeps its own title. Typing "Live" gives every item "Live", and clearing a
			// shown "Rock" sets "" in every item.
			System.Func<int, string, string> edited = (i, value) => boxes[i].Text == (shown[i] ?? "") ? value : boxes[i].Text;
			foreach (var item in items)
			{
				var info = (BasicInfo)item.Info;
				info.TagTitle = edited(0, info.TagTitle);
				info.TagArtist = edited(1, info.TagArtist);
				info.TagAlbum = edited(2, info.TagAlbum);
				info.TagYear = edited(3, info.TagYear);
				info.TagTrack = edited(4, info.TagTrack);
				info.TagGenreName = edited(5, info.TagGenreName);
				info.TagComment = edited(6, info.TagComment);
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
			// The loop stops at the shorter of the two lists, so a resource with fewer names
			// leaves the remaining labels unchanged.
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
