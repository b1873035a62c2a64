// Stand-ins for the toolbar offer (an ad) and for shutting the computer down: both only log that
// they were asked.
using DVDVideoSoft.AppFx;

namespace DVDVideoSoft.Utils
{
	public static partial class Functions
	{
		static Logger Log
		{
			get { return Logger.ForProgram(typeof(Functions).Assembly.GetName().Name); }
		}

		public static void LaunchToolbarOffer()
		{
			Log.Info(@"toolbar offer requested (stand-in: nothing is shown)");
		}

		public static void Shoot(bool restart, bool force)
		{
			Log.Info(string.Format(@"shutdown requested, restart={0}, force={1} (stand-in: nothing is powered off)", restart, force));
		}
	}
}
