/*
 * Starts the desktop app: it sets visual styles, tries to show a splash image, builds the main
 * form and hands it the splash, and runs the message loop only if the form was built. If building
 * the form fails, the splash is closed. Any exception other than CaughtAndHandledException also
 * shows an error report dialog.
 */
using System;
using System.Windows.Forms;
using DVDVideoSoft.PresetEditor;
using DVDVideoSoft.AppFxApi;

namespace Startup
{
    internal static class Bootstrapper
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void StartApplication()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            string appName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;

            Form form = null;
            DVDVideoSoft.Utils.Splash splash = null;
            // Any splash failure is swallowed so startup continues, and splash stays null.
            try
            {
                splash = DVDVideoSoft.Utils.Splash.ShowSplash(appName, new System.Drawing.Bitmap(
                   typeof(FreeVideoToApp.Main).Assembly.GetManifestResourceStream(Commander.MobilePhonesConverter + Commander.ButtonYes)));
            }
            catch
            {
            }
            try
            {
                form = new FreeVideoToApp.Main();
                ((FreeVideoToApp.Main)form).SetSplash(splash);
            }
            catch (CaughtAndHandledException)
            {
                // This exception type gets no dialog; only the splash is closed before form is
                // cleared.
                if (splash != null)
                {
                    splash.Close();
                }
                form = null;
            }
            catch (Exception e)
            {
                if (splash != null)
                {
                    splash.Close();
                }
                // The report shows the display name derived from the assembly name, plus the
                // exception message.
                DVDVideoSoft.DialogForms.ErrorReportForm f = new DVDVideoSoft.DialogForms.ErrorReportForm(DVDVideoSoft.Utils.Programs.GetHumanName(appName), e.Message);
                f.ProgramPageUrlSubstring = DVDVideoSoft.Utils.Programs.GetProgramPageUrlSubstring(appName);
                f.Icon = FreeVideoToApp.Properties.Resources.FormIcon;
                f.ShowModal(null);
                form = null;
            }

            // A null form here means construction failed, so no message loop starts.
            if (form != null)
            {
                Application.Run(form);
            }
            else
            {
                if (splash != null)
                {
                    splash.Close();
                }
            }
        }
    }
}
