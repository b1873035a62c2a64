/*
 * Plays a system sound when a run ends, the asterisk for success and the hand for stopped, and
 * ignores any exception from playing it.
 */
using System.Media;

namespace DVDVideoSoft.Utils
{
	public enum FinishSound
	{
		Success,
		Stopped
	}

	public static partial class Functions
	{
		public static void PlayFinishSound(FinishSound sound)
		{
			try
			{
				(sound == FinishSound.Success ? SystemSounds.Asterisk : SystemSounds.Hand).Play();
			}
			catch (System.Exception)
			{
			}
		}
	}
}
