/*
 * Entry point: starts the application through the bootstrapper on a single-threaded apartment
 * thread.
 */
using System;

namespace FreeVideoToApp
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Startup.Bootstrapper.StartApplication();
		}
	}
}
