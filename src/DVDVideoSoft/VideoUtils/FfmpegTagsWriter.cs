/*
 * Reads and writes a file's tags with the ffmpeg tools. Init sets Initialized from whether both
 * ffmpeg and ffprobe are found on PATH. Read takes the format-level tags from an ffprobe run and
 * leaves missing ones null. Write copies every stream unchanged into a sibling file with the new
 * tags, then replaces the original with it.
 */
using System.Collections.Generic;
using System.IO;
using DVDVideoSoft.AppFx;
using DVDVideoSoft.AppFxApi;
using DVDVideoSoft.Utils;

namespace DVDVideoSoft.VideoUtils
{
	/// <summary>
	/// The tags code object: ffprobe reads a file's tags, ffmpeg writes them by copying the file.
	/// </summary>
	public class FfmpegTagsWriter : IMediaTagsWriter, IMediaTagsReader
	{
		Logger log;

		public bool Initialized { get; private set; }

		public void Init(string name)
		{
			Initialized = VideoFunctions.CheckForAVConverter();
		}

		public void SetLogger(Logger log)
		{
			this.log = log;
		}

		public BasicInfo Read(string fileName)
		{
			var probe = VideoFunctions.Probe(fileName);
			System.Func<string, string> tag = name =>
			{
				string value;
				return probe.TryGetValue(@"format.tags." + name, out value) ? value : null;
			};
			return new BasicInfo
			{
				TagTitle = tag(@"title"),
				TagArtist = tag(@"artist"),
				TagAlbum = tag(@"album"),
				TagYear = tag(@"date"),
				TagTrack = tag(@"track"),
				TagGenreName = tag(@"genre"),
				TagComment = tag(@"comment")
			};
		}

		public void Write(string fileName, BasicInfo tags)
		{
			fileName = FileUtils.ToNativePath(fileName);
			// For example, song.mp3 becomes song.tags.mp3, which keeps the extension that ffmpeg
			// uses to choose the output format.
			var temp = Path.ChangeExtension(fileName, @".tags" + Path.GetExtension(fileName));
			var args = new List<string> { @"-y", @"-nostdin", @"-v", @"error", @"-i", fileName, @"-map", @"0", @"-c", @"copy" };
			var values = new Dictionary<string, string>
			{
				{ @"title", tags.TagTitle }, { @"artist", tags.TagArtist }, { @"album", tags.TagAlbum }, { @"date", tags.TagYear },
				{ @"track", tags.TagTrack }, { @"genre", tags.TagGenreName }, { @"comment", tags.TagComment }
			};
			// an empty value removes the tag that the copy would keep
			foreach (var pair in values)
				args.AddRange(new[] { @"-metadata", pair.Key + @"=" + pair.Value });
			args.Add(temp);
			VideoFunctions.Run(@"ffmpeg", args.ToArray());
			// The original is deleted only after ffmpeg succeeded, because Run throws on a
			// non-zero exit.
			File.Delete(fileName);
			File.Move(temp, fileName);
			if (log != null)
				log.Info(@"tags written to " + fileName);
		}
	}
}
