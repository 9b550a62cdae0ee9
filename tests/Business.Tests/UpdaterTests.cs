using System.Diagnostics;
using Xunit;

namespace Business.Tests;

/// <summary>
/// Jobs 16 and 17: the built UpdaterV4.exe run by Mono under Xvfb, as on a desktop.
/// </summary>
public class UpdaterTests
{
    private static readonly string Exe = Path.Combine(Root(new DirectoryInfo(AppContext.BaseDirectory)), "002_UpdaterV4", "bin",
        new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name, "net48", "UpdaterV4.exe");
    private static readonly string Logs = Path.Combine(Path.GetDirectoryName(Exe)!, "Logs");

    private static string Root(DirectoryInfo dir) => File.Exists(Path.Combine(dir.FullName, "Backend.slnx")) ? dir.FullName : Root(dir.Parent!);

    private static Process Run(string script)
    {
        if (Directory.Exists(Logs)) Directory.Delete(Logs, true);
        var start = new ProcessStartInfo("xvfb-run", ["-a", "bash", "-c", script, Exe]) { RedirectStandardError = true, RedirectStandardOutput = true };
        return Process.Start(start)!;
    }

    private static string WaitForLog(string file, string text)
    {
        string path = Path.Combine(Logs, file);
        for (var until = DateTime.Now.AddSeconds(60); DateTime.Now < until; Thread.Sleep(200))
            if (File.Exists(path) && File.ReadAllText(path).Contains(text)) return File.ReadAllText(path);
        throw new TimeoutException(text + " is not in " + path);
    }

    [Fact]
    public void Job16_UpdaterOpensItsWindowAndLogsTheStart()
    {
        using var updater = Run("exec mono \"$0\"");
        try
        {
            Assert.Matches(@"\[Program.Main\] Updater başlatıldı \(v\d+\.\d+\.\d+\.\d+\)", WaitForLog("CalismaLogu.txt", "Updater başlatıldı (v"));
            Thread.Sleep(1000);
            Assert.False(updater.HasExited, updater.HasExited ? updater.StandardError.ReadToEnd() : "");
        }
        finally
        {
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
            Assert.Matches(@"\[(Application\.ThreadException|Program\.Main)\] System\.Windows\.Forms\.XplatUIX11\+XException: \s+Error: BadWindow",
                WaitForLog("HataLogu.txt", "BadWindow"));
        }
        finally
        {
            updater.Kill(entireProcessTree: true);
        }
    }
}
