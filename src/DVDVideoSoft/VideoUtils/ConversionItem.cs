/*
 * Holds the data for one file in a conversion list: its tag fields, the chosen tracks, the
 * duration, the audio tracks that were read and the output name. It also defines the exception
 * raised when a file cannot be added.
 */
using System;
using System.Collections.Generic;

namespace DVDVideoSoft.VideoUtils
{
	public class BasicInfo
	{
		public string TagTitle, TagArtist, TagAlbum, TagYear, TagTrack, TagGenreName, TagComment;
		public byte[] TagArtWork;
	}

	/// <summary>
	/// A file's conversion settings: the tracks to use and the tags to write.
	/// </summary>
	public class ConversionInfo : BasicInfo
	{
		/// <summary>
		/// -1 means no video stream is chosen, and the converter then passes -vn. Any other value
		/// is an ffprobe stream number that is used directly in -map.
		/// </summary>
		public int SelectedVideoTrackId = -1;
		/// <summary>
		/// These are positions in TrackSet.Tracks, not stream numbers. The converter uses only the
		/// first entry, and the default picks the first audio track.
		/// </summary>
		public List<int> SelectedAudioTrackIds = new List<int> { 0 };
	}

	public class ConversionItem
	{
		public ConversionItem(string fileName, string name, ConversionInfo info, double duration, TrackSet trackSet)
		{
			FileName = fileName;
			Name = name;
			Info = info;
			Duration = duration;
			TrackSet = trackSet;
		}

		public string FileName { get; private set; }
		public string Name { get; private set; }
		/// <summary>
		/// Info and TrackSet are typed object; the converter casts them to ConversionInfo and
		/// TrackSet.
		/// </summary>
		public object Info { get; private set; }
		public double Duration { get; private set; }
		public object TrackSet { get; private set; }
		public string OutFileName { get; set; }
	}

	public class Track
	{
		public string Name { get; set; }
		/// <summary>
		/// The ffprobe stream number, which the converter passes to ffmpeg as -map 0:N.
		/// </summary>
		public int InternalIndex { get; set; }
	}

	public class TrackSet
	{
		public List<Track> Tracks = new List<Track>();
	}

	public class FileAdditionException : Exception
	{
		public enum ErrorTypeEnum
		{
			AlreadyExist,
			CannotOpen
		}

		public FileAdditionException(string message, ErrorTypeEnum errorType) : base(message)
		{
			ErrorType = errorType;
		}

		public ErrorTypeEnum ErrorType { get; private set; }
	}
}
