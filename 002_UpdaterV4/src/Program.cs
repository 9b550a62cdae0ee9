/*
 * Starts the WinForms updater, sends unhandled exceptions from the UI thread and the AppDomain to
 * the error log, logs startup with the assembly version, then runs the main form, logging and
 * rethrowing any failure and logging shutdown either way.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using UpdaterV4.Helpers;

namespace UpdaterV4
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // CatchException sends UI-thread exceptions to the ThreadException handler below
            // instead of ending the app, and it must be set before any form is created.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += (s, e) =>
            {
                Log.HataLoguYaz(e.Exception != null ? e.Exception.ToString() : "bilinmeyen UI hatası", "Application.ThreadException");
            };
            // This handler only logs; the process still ends afterwards.
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
            {
                Log.HataLoguYaz((e.ExceptionObject as Exception)?.ToString() ?? "bilinmeyen hata", "AppDomain.UnhandledException");
            };
            Log.CalismaLogu("Updater başlatıldı (v" + Assembly.GetExecutingAssembly().GetName().Version?.ToString() + ")", "Program.Main");
            try { Application.Run(new frmUpdaterv3()); }
            catch (Exception ex) { Log.HataLoguYaz(ex.ToString(), "Program.Main"); throw; }
            finally { Log.CalismaLogu("Updater kapandı", "Program.Main"); }
        }
    }
}
