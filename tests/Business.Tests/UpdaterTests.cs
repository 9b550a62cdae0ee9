/*
 * Finds the built updater from the test's own build folder and runs it under a virtual X display
 * through a bash script. It then watches the updater's log files for the lines written at start,
 * at close and on an unhandled error. Run starts the process, WaitForLog polls the Logs folder
 * until a line appears, and Close sends the close request a window manager would. Each test kills
 * the whole process tree in finally, so no display or Mono process outlives it.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using Xunit;

namespace Business.Tests;

/// <summary>
/// Jobs 16 and 17: the built UpdaterV4.exe run by Mono under Xvfb, as on a desktop.
/// </summary>
public class UpdaterTests
{
    /// <summary>
    /// The configuration folder is the parent of the test's base directory. A base of
    /// bin/Release/net8.0 gives 002_UpdaterV4/bin/Release/net48/UpdaterV4.exe under the folder
    /// holding Backend.slnx.
    /// </summary>
    private static readonly string Exe = Path.Combine(Root(new DirectoryInfo(AppContext.BaseDirectory)), "002_UpdaterV4", "bin",
        new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name, "net48", "UpdaterV4.exe");
    private static readonly string Logs = Path.Combine(Path.GetDirectoryName(Exe)!, "Logs");

    /// <summary>
    /// Climbs one parent at a time from the base directory until a folder holds Backend.slnx.
    /// </summary>
    private static string Root(DirectoryInfo dir) => File.Exists(Path.Combine(dir.FullName, "Backend.slnx")) ? dir.FullName : Root(dir.Parent!);

    private static Process Run(string script)
    {
        // Old logs are removed so WaitForLog matches only this run's lines.
        if (Directory.Exists(Logs)) Directory.Delete(Logs, true);
        // xvfb-run -a takes a free display number. Bash runs the script with the exe path as $0,
        // and stdout is redirected so the test can read what the script echoes.
        var start = new ProcessStartInfo("xvfb-run", ["-a", "-s", "-ac -screen 0 1280x1024x24", "bash", "-c", script, Exe]) { RedirectStandardError = true, RedirectStandardOutput = true };
        return Process.Start(start)!;
    }

    private static string WaitForLog(string file, string text)
    {
        string path = Path.Combine(Logs, file);
        // Polls every 200 ms for up to 60 seconds and returns the whole file once it holds the
        // text.
        for (var until = DateTime.Now.AddSeconds(60); DateTime.Now < until; Thread.Sleep(200))
            if (File.Exists(path) && File.ReadAllText(path).Contains(text)) return File.ReadAllText(path);
        throw new TimeoutException(text + " is not in " + path);
    }

    [StructLayout(LayoutKind.Sequential, Size = 192)]
    private struct XClientMessageEvent
    {
        public int Type; public IntPtr Serial; public int SendEvent; public IntPtr Display, Window, MessageType; public int Format; public IntPtr Data0, Data1;
    }

    [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(string name);
    [DllImport("libX11.so.6")] private static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
    [DllImport("libX11.so.6")] private static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, ref XClientMessageEvent e);
    [DllImport("libX11.so.6")] private static extern int XCloseDisplay(IntPtr display);

    /// <summary>Asks the window to close, as a desktop's close button does (WM_DELETE_WINDOW).</summary>
    private static void Close(string displayName, string window)
    {
        IntPtr display = XOpenDisplay(displayName);
        // The window id is the decimal number xdotool prints. WM_PROTOCOLS as the message type,
        // with WM_DELETE_WINDOW in the first data word, makes the close request.
        var e = new XClientMessageEvent { Type = 33, Display = display, Window = (IntPtr)long.Parse(window), MessageType = XInternAtom(display, "WM_PROTOCOLS", false), Format = 32, Data0 = XInternAtom(display, "WM_DELETE_WINDOW", false) };
        // With an empty event mask, X delivers the event to the client that made the window, which
        // is the updater.
        XSendEvent(display, e.Window, false, IntPtr.Zero, ref e);
        XCloseDisplay(display);
    }

    [Fact]
    public void Job16_UpdaterOpensItsWindowAndLogsTheStartAndTheClose()
    {
        // Prints the display and, once the window is up, its id; then waits for the updater.
        using var updater = Run("mono \"$0\" & echo $DISPLAY; timeout 60 xdotool search --sync --name UpdaterV4; wait");
        try
        {
            Assert.Matches(@"\[Program.Main\] Updater başlatıldı \(v\d+\.\d+\.\d+\.\d+\)", WaitForLog("CalismaLogu.txt", "Updater başlatıldı (v"));
            // The script prints the display first and the window id only once the window exists,
            // so the two reads come in that order.
            string display = updater.StandardOutput.ReadLine()!, window = updater.StandardOutput.ReadLine()!;
            Thread.Sleep(1000);
            // A second later the updater must still be running; if it is not, its stderr becomes
            // the failure message.
            Assert.False(updater.HasExited, updater.HasExited ? updater.StandardError.ReadToEnd() : "");
            Close(display, window);
            WaitForLog("CalismaLogu.txt", "[Program.Main] Updater kapandı");
            // After the close log line, the process has 10 seconds to exit, and the bash wait ends
            // with it.
            Assert.True(updater.WaitForExit(10000));
        }
        finally
        {
            // Kills xvfb-run along with Xvfb, bash and Mono, also when an assert failed midway.
            updater.Kill(entireProcessTree: true);
        }
    }

    [Fact]
    public void Job17_UnhandledExceptionLandsInTheErrorLog()
    {
        // Another X client destroys the window; Mono then raises the X error as an exception, on
        // the UI thread's message dispatch or out of Application.Run, whichever meets it first.
        using var updater = Run("MONO_XEXCEPTIONS=1 mono \"$0\" & xdotool search --sync --name UpdaterV4 windowclose; wait");
        try
        {
            // Either logger may catch the error, and \s+ lets the exception name and Error: be
            // split across lines.
            Assert.Matches(@"\[(Application\.ThreadException|Program\.Main)\] System\.Windows\.Forms\.XplatUIX11\+XException: \s+Error: BadWindow",
                WaitForLog("HataLogu.txt", "BadWindow"));
        }
        finally
        {
            updater.Kill(entireProcessTree: true);
        }
    }
}
