/*
 * Holds the conversion presets and moves them between an XML file and memory. Load reads Category
 * elements in file order and gives each Preset its category's name; missing attributes become
 * empty strings or zero. Save writes the same shape back to the path last loaded, listing presets
 * under each entry of Categories. Clone produces a copy that can be edited independently: the
 * lists are new, and each Preset is copied field by field. That is enough because every Preset
 * field is a string or an int.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace DVDVideoSoft.PresetEditor
{
	/// <summary>
	/// A conversion target: the container (ffmpeg format), codecs, frame size and bitrates.
	/// </summary>
	public class Preset
	{
		public string Name = "", Description = "", Category = "", Extension = "", Format = "", VideoCodec = "", AudioCodec = "";
		public int VideoWidth, VideoHeight, VideoBitrate, AudioBitrate;

		public Preset Clone()
		{
			return (Preset)MemberwiseClone();
		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// The presets of an XML file, grouped by category in file order.
	/// </summary>
	public class PresetCollection
	{
		string path;

		public List<string> Categories = new List<string>();
		public List<Preset> Presets = new List<Preset>();
		public string DefaultCategory;

		public void Load(string path)
		{
			var root = XDocument.Load(path).Root;
			var categories = new List<string>();
			var presets = new List<Preset>();
			foreach (var category in root.Elements(@"Category"))
			{
				var name = (string)category.Attribute(@"Name");
				categories.Add(name);
				// AddRange enumerates the query at once. A non-integer size or bitrate attribute
				// therefore throws here, inside the loop.
				presets.AddRange(category.Elements(@"Preset").Select(e => new Preset
				{
					Category = name,
					Name = (string)e.Attribute(@"Name") ?? "",
					Description = (string)e.Attribute(@"Description") ?? "",
					Extension = (string)e.Attribute(@"Extension") ?? "",
					Format = (string)e.Attribute(@"Format") ?? "",
					VideoCodec = (string)e.Attribute(@"VideoCodec") ?? "",
					AudioCodec = (string)e.Attribute(@"AudioCodec") ?? "",
					VideoWidth = (int?)e.Attribute(@"VideoWidth") ?? 0,
					VideoHeight = (int?)e.Attribute(@"VideoHeight") ?? 0,
					VideoBitrate = (int?)e.Attribute(@"VideoBitrate") ?? 0,
					AudioBitrate = (int?)e.Attribute(@"AudioBitrate") ?? 0
				}));
			}
			// The fields are assigned only after the whole file has parsed, so a load that throws
			// leaves the collection as it was.
			this.path = path;
			Categories = categories;
			Presets = presets;
			// With no DefaultCategory attribute, the first category is used, or null when the file
			// has none.
			DefaultCategory = (string)root.Attribute(@"DefaultCategory") ?? categories.FirstOrDefault();
		}

		public void Save()
		{
			// A null DefaultCategory is written as an empty attribute. Load then reads it back as
			// "" instead of falling back to the first category.
			var root = new XElement(@"Presets", new XAttribute(@"DefaultCategory", DefaultCategory ?? ""));
			foreach (var category in Categories)
			{
				// Only presets whose Category appears in Categories are written, grouped in the
				// order of Categories.
				root.Add(new XElement(@"Category", new XAttribute(@"Name", category),
					Presets.Where(p => p.Category == category).Select(p => new XElement(@"Preset",
						new XAttribute(@"Name", p.Name), new XAttribute(@"Description", p.Description),
						new XAttribute(@"Extension", p.Extension), new XAttribute(@"Format", p.Format),
						new XAttribute(@"VideoCodec", p.VideoCodec), new XAttribute(@"AudioCodec", p.AudioCodec),
						new XAttribute(@"VideoWidth", p.VideoWidth), new XAttribute(@"VideoHeight", p.VideoHeight),
						new XAttribute(@"VideoBitrate", p.VideoBitrate), new XAttribute(@"AudioBitrate", p.AudioBitrate)))));
			}
			new XDocument(root).Save(path);
		}

		/// <summary>
		/// A copy whose presets can be edited without touching this collection.
		/// </summary>
		public PresetCollection Clone()
		{
			return new PresetCollection
			{
				path = path,
				Categories = new List<string>(Categories),
				Presets = Presets.Select(p => p.Clone()).ToList(),
				DefaultCategory = DefaultCategory
			};
		}
	}
}
