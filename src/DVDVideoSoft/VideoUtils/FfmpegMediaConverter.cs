/*
 * Converts media files by running ffprobe to read them and ffmpeg once per queued item. Open
 * probes a file into a flat key map, which Duration, FirstVideoTrackIndex and GetAudioTracks read,
 * and Close drops it. SetPreset must come before Convert, which captures the preset and converts
 * the items in order on a BackgroundWorker. Progress, per-item results and completion are reported
 * through the events and the optional IProgress. Cancel asks the worker to stop and kills the
 * running ffmpeg, whose output the worker then deletes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;
using DVDVideoSoft.AppFx;
using DVDVideoSoft.AppFxApi;
using DVDVideoSoft.PresetEditor;
using DVDVideoSoft.Utils;

namespace DVDVideoSoft.VideoUtils
{
	/// <summary>
	/// The converter code object: ffprobe reads the files, one ffmpeg run converts each item.
	/// </summary>
	public class FfmpegMediaConverter : IMediaConverter
	{
		public event ProgressChangedEventHandler progressChangedEvent;
		public event RunWorkerCompletedEventHandler completedEvent;
		public event EventHandler<ItemProcessedEventArgs> itemProcessedEvent;

		Logger log;
		IMediaTagsWriter tagsWriter;
		string tempPath;
		IProgress progress;
		Preset preset;
		Dictionary<string, string> probe;
		BackgroundWorker worker;
		Process current;
		/// <summary>
		/// Guards current, which the worker thread sets and clears while Cancel reads it from the
		/// caller's thread.
		/// </summary>
		readonly object sync = new object();
		/// <summary>
		/// After Convert starts, this holds one entry per item: null when the item succeeded or was
		/// never reached, otherwise the error message.
		/// </summary>
		List<string> errorInfos = new List<string>();

		public void SetLogger(Logger log)
		{
			this.log = log;
		}

		public void Init(IMediaTagsWriter tagsWriter, string name)
		{
			this.tagsWriter = tagsWriter;
			Log(@"converter initialized for " + name);
		}

		public void SetTempPath(string path)
		{
			tempPath = path;
		}

		// The converter's messages come from CommonData, so it needs neither resource manager.
		public void SetResourceManagers(ResourceManager resman, ResourceManager presetsResman)
		{
		}

		public void SetIProgress(IProgress progress)
		{
			this.progress = progress;
		}

		public void Open(string fileName)
		{
			try
			{
				probe = VideoFunctions.Probe(fileName);
			}
			catch (Exception e)
			{
				// Any probe failure becomes a CannotOpen error carrying the original message, and
				// the previous probe map is left in place.
				throw new FileAdditionException(e.Message, FileAdditionException.ErrorTypeEnum.CannotOpen);
			}
		}

		public void Close()
		{
			probe = null;
		}

		public double Duration
		{
			get
			{
				string value;
				double seconds;
				// Reads format.duration in seconds with the invariant culture, so "2.000000" gives
				// 2.0. It gives -1 when the key is missing or unparsable, and it needs Open first,
				// because probe is null after Close.
				return probe.TryGetValue(@"format.duration", out value) && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) ? seconds : -1;
			}
		}

		IEnumerable<int> Streams(string codecType)
		{
			// Walks stream numbers 0, 1, 2 and so on until one has no index key. It yields those
			// of the given codec type whose attached_pic flag is not 1, reading keys such as
			// streams.stream.1.codec_type.
			for (var i = 0; probe.ContainsKey(@"streams.stream." + i + @".index"); i++)
			{
				if (StreamValue(i, @"codec_type") == codecType && StreamValue(i, @"disposition.attached_pic") != @"1")
					yield return i;
			}
		}

		string StreamValue(int index, string key)
		{
			string value;
			return probe.TryGetValue(@"streams.stream." + index + @"." + key, out value) ? value : null;
		}

		public int FirstVideoTrackIndex
		{
			// The first video stream's number, or -1 when there is none.
			get { return Streams(@"video").DefaultIfEmpty(-1).First(); }
		}

		public object GetAudioTracks()
		{
			var set = new TrackSet();
			foreach (var i in Streams(@"audio"))
			{
				// An untitled track is named by its position in the set, and language is shown
				// only when present. For example, "Second (eng, aac)" or "Track 1 (aac)".
				var name = StreamValue(i, @"tags.title") ?? string.Format(@"Track {0}", set.Tracks.Count + 1);
				var language = StreamValue(i, @"tags.language");
				set.Tracks.Add(new Track
				{
					Name = string.Format(@"{0} ({1}{2})", name, language == null ? "" : language + @", ", StreamValue(i, @"codec_name")),
					InternalIndex = i
				});
			}
			return set;
		}

		public void SetPreset(Preset preset)
		{
			this.preset = preset;
		}

		public IList<string> ErrorInfos
		{
			get { return errorInfos; }
		}

		public string[] SupportedVideoFormats
		{
			get { return new[] { @"mp4", @"3gp", @"avi", @"matroska", @"mov", @"webm", @"mp3", @"ipod" }; }
		}

		public string[] SupportedVideoCodecs
		{
			get { return new[] { @"libx264", @"mpeg4", @"h263", @"libvpx", @"mjpeg" }; }
		}

		public string[] VideoExtensions
		{
			get { return new[] { @".mp4", @".3gp", @".avi", @".mkv", @".mov", @".webm", @".mp3", @".m4r" }; }
		}

		/// <summary>
		/// Converts the items one after another in the background with the preset set before.
		/// </summary>
		public void Convert(IList<ConversionItem> items, bool saveItunesPlaylist)
		{
			// One null per item, so ErrorInfos lines up with items by index.
			errorInfos = items.Select(i => (string)null).ToList();
			// Captured on the calling thread so that itemProcessedEvent is posted back to it; the
			// default context runs the handler on a thread-pool thread instead.
			var context = SynchronizationContext.Current ?? new SynchronizationContext();
			// Copied so that a later SetPreset does not change the items still waiting in this
			// run.
			var convertPreset = preset;
			worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
			// BackgroundWorker raises these on the context that was current at RunWorkerAsync; the
			// forwarders resend them with this converter as sender.
			worker.ProgressChanged += (s, e) => { if (progressChangedEvent != null) progressChangedEvent(this, e); };
			worker.RunWorkerCompleted += (s, e) => { if (completedEvent != null) completedEvent(this, e); };
			worker.DoWork += (s, e) =>
			{
				var self = (BackgroundWorker)s;
				// Once cancel is requested, the loop does not start another item.
				for (var i = 0; i < items.Count && !self.CancellationPending; i++)
				{
					var item = items[i];
					var output = FileUtils.ToNativePath(item.OutFileName);
					if (progress != null)
						progress.StartItem(item.FileName, i, items.Count);
					string error = null;
					try
					{
						ConvertItem(self, convertPreset, item, output, i, items.Count);
						// Tags are written only when a writer was given and the output's
						// lower-cased extension is .mp3.
						if (!self.CancellationPending && tagsWriter != null && Path.GetExtension(output).ToLowerInvariant() == AudioFormat.GetFormatExt(AudioFormat.ID.MP3))
							tagsWriter.Write(output, (BasicInfo)item.Info);
						if (!self.CancellationPending && saveItunesPlaylist)
							iTunesHelper.AddToPlaylist(output);
					}
					catch (Exception ex)
					{
						error = ex.Message;
					}
					// A cancelled or failed item's output is deleted. On cancel the loop then
					// breaks, so that item gets no result, log line, IProgress call or event.
					if (self.CancellationPending || error != null)
						File.Delete(output);
					if (self.CancellationPending)
						break;
					errorInfos[i] = error;
					Log(error == null ? @"converted " + output : @"failed " + item.FileName + @": " + error);
					if (progress != null)
						progress.ItemDone(item.FileName, error);
					context.Post(state => { if (itemProcessedEvent != null) itemProcessedEvent(this, new ItemProcessedEventArgs(state)); }, item);
				}
				// Marks the run as cancelled for RunWorkerCompleted whenever a cancel was
				// requested, even one that came after the last item.
				e.Cancel = self.CancellationPending;
			};
			worker.RunWorkerAsync();
		}

		void ConvertItem(BackgroundWorker self, Preset preset, ConversionItem item, string output, int index, int count)
		{
			var info = (ConversionInfo)item.Info;
			var tracks = ((TrackSet)item.TrackSet).Tracks;
			// -progress pipe:1 makes ffmpeg write key=value progress lines to standard output,
			// which the loop below reads. -nostdin keeps it from reading input, and -y overwrites
			// an existing output.
			var args = new List<string> { @"-y", @"-nostdin", @"-v", @"error", @"-progress", @"pipe:1", @"-i", FileUtils.ToNativePath(item.FileName) };
			// Video is kept only when the preset names a video codec and a stream is chosen;
			// otherwise -vn drops it.
			if (!string.IsNullOrEmpty(preset.VideoCodec) && info.SelectedVideoTrackId >= 0)
			{
				args.AddRange(new[] { @"-map", @"0:" + info.SelectedVideoTrackId, @"-c:v", preset.VideoCodec, @"-pix_fmt", @"yuv420p" });
				// Size and bitrate are passed only when positive, and the bitrate is in kbit/s, so
				// 800 gives -b:v 800k.
				if (preset.VideoWidth > 0 && preset.VideoHeight > 0)
					args.AddRange(new[] { @"-s", preset.VideoWidth + @"x" + preset.VideoHeight });
				if (preset.VideoBitrate > 0)
					args.AddRange(new[] { @"-b:v", preset.VideoBitrate + @"k" });
			}
			else
			{
				args.Add(@"-vn");
			}
			// Only the first chosen audio track is used, and it maps through Tracks to the stream
			// number; choice 1 maps the second audio stream. A choice beyond the list, or a preset
			// without an audio codec, gives -an.
			if (info.SelectedAudioTrackIds.Count > 0 && info.SelectedAudioTrackIds[0] < tracks.Count && !string.IsNullOrEmpty(preset.AudioCodec))
			{
				args.AddRange(new[] { @"-map", @"0:" + tracks[info.SelectedAudioTrackIds[0]].InternalIndex, @"-c:a", preset.AudioCodec });
				if (preset.AudioBitrate > 0)
					args.AddRange(new[] { @"-b:a", preset.AudioBitrate + @"k" });
			}
			else
			{
				args.Add(@"-an");
			}
			if (!string.IsNullOrEmpty(preset.Format))
				args.AddRange(new[] { @"-f", preset.Format });
			args.Add(output);

			var startInfo = VideoFunctions.StartInfo(@"ffmpeg", args.ToArray());
			if (!string.IsNullOrEmpty(tempPath))
				startInfo.WorkingDirectory = FileUtils.ToNativePath(tempPath);
			Log(@"ffmpeg " + startInfo.Arguments);
			using (var p = Process.Start(startInfo))
			{
				// Published under the lock so that Cancel can find and kill this process.
				lock (sync)
					current = p;
				// Standard error is drained in the background while standard output is read here,
				// so neither full pipe can stall ffmpeg.
				var error = p.StandardError.ReadToEndAsync();
				string line;
				while ((line = p.StandardOutput.ReadLine()) != null)
				{
					long microseconds;
					// 12 is the length of "out_time_us=". Without a positive duration, no progress
					// is reported.
					if (line.StartsWith(@"out_time_us=") && long.TryParse(line.Substring(12), out microseconds) && item.Duration > 0)
					{
						// The item's percent is microseconds / 10000 / seconds, so 1,000,000 µs of
						// a 2 s file gives 50, clamped to 0–100.
						var percent = Math.Min(100.0, Math.Max(0.0, microseconds / 10000.0 / item.Duration));
						if (progress != null)
							progress.SetProgress(percent, (index + percent / 100) * 100 / count);
						self.ReportProgress((int)((index + percent / 100) * 100 / count), percent);
					}
				}
				p.WaitForExit();
				lock (sync)
					current = null;
				// A non-zero exit after a cancel comes from the kill and is not reported;
				// otherwise ffmpeg's error text becomes the item's error.
				if (p.ExitCode != 0 && !self.CancellationPending)
					throw new InvalidOperationException(error.Result.Trim());
			}
		}

		/// <summary>
		/// Stops the run: the current ffmpeg is ended and its partial output removed.
		/// </summary>
		public void Cancel()
		{
			// Does nothing when no run is active.
			if (worker == null || !worker.IsBusy)
				return;
			worker.CancelAsync();
			lock (sync)
			{
				// Checked under the lock, which the worker takes to clear current before the
				// process is disposed.
				if (current != null && !current.HasExited)
					current.Kill();
			}
		}

		void Log(string message)
		{
			if (log != null)
				log.Info(message);
		}
	}
}
