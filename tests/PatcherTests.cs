using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using Zenlefen.Utilities;

/// <summary>
/// Runs the built ZenlefenPatcher.exe under mono from a folder of its own, with TEMP and TMPDIR
/// (the log, the service state and the IPC socket) pointed into it.
/// </summary>
public class PatcherTests : IDisposable
{
    static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
    /// <summary>
    /// Set per instance, and xunit builds a new instance for each test, so each test works in its
    /// own empty folder.
    /// </summary>
    readonly string Dir = Path.Combine(Path.GetTempPath(), "zlfp" + Guid.NewGuid().ToString("N"));
    readonly List<Process> Started = new List<Process>();
    readonly List<string> Output = new List<string>();

    public PatcherTests()
    {
        Directory.CreateDirectory(Dir);
        foreach (string f in new[] { "ZenlefenPatcher.exe", "ZenlefenPatcherData.dll", "Newtonsoft.Json.dll", "ServiceControllerStandIn.dll", "HiPatchService.exe.config" })
            File.Copy(Path.Combine(Bin, f), Path.Combine(Dir, f));
    }

    public void Dispose()
    {
        foreach (Process p in Started)
        {
            // Kill throws if the process has already exited. The exception is swallowed so the
            // loop goes on and the folder is still deleted.
            try { p.Kill(); p.WaitForExit(); } catch { }
        }
        Directory.Delete(Dir, true);
    }

    string Config { get { return Path.Combine(Dir, "HiPatchService.exe.config"); } }
    /// <summary>
    /// Read from disk on each access, so it reflects the latest run. It throws if the patcher has
    /// not written the log yet.
    /// </summary>
    string Log { get { return File.ReadAllText(Path.Combine(Dir, "ZenleFenUpdateInstallLog.txt")); } }
    string ServiceState { get { return File.ReadAllText(Path.Combine(Dir, "HiPatchService.service-state")); } }

    Process Start(string file, string args)
    {
        ProcessStartInfo info = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true };
        info.EnvironmentVariables["TEMP"] = Dir;
        info.EnvironmentVariables["TMPDIR"] = Dir;
        Process p = Process.Start(info);
        // The handler runs on another thread while WaitForOutput reads the list, hence the lock. A
        // null Data marks the end of the stream and is skipped. The handler is attached before
        // BeginOutputReadLine, so no early line is lost.
        p.OutputDataReceived += (s, e) => { if (e.Data != null) lock (Output) Output.Add(e.Data); };
        p.BeginOutputReadLine();
        return p;
    }

    int RunPatcher(params string[] args)
    {
        // Each argument is wrapped in double quotes so a path with spaces stays one argument.
        Process p = Start("mono", Path.Combine(Dir, "ZenlefenPatcher.exe") + " " + string.Join(" ", args.Select(a => "\"" + a + "\"")));
        Assert.True(p.WaitForExit(120000));
        // The cast maps an exit status of 255 back to -1, the value the tests expect for failed
        // runs.
        return (sbyte)p.ExitCode; // Unix gives -1 as 255
    }

    void WaitForOutput(string line, int times = 1)
    {
        // Polls 100 times with 100 ms sleeps, so it waits about ten seconds before giving up.
        for (int i = 0; i < 100; i++)
        {
            lock (Output) if (Output.Count(l => l == line) >= times) return;
            Thread.Sleep(100);
        }
        // Reached only on timeout, and it then fails with the expected and actual counts; for
        // example times = 2 with one match reports 2 against 1.
        Assert.Equal(times, Output.Count(l => l == line));
    }

    void StartStandIn(string args, string readyLine)
    {
        Started.Add(Start("mono", Path.Combine(Bin, "ZenlefenStandIns.exe") + " " + args));
        WaitForOutput(readyLine);
    }

    string StartDispatch()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        string url = "http://localhost:" + ((IPEndPoint)l.LocalEndpoint).Port + "/dispatch/";
        l.Stop();
        ZenlefenConfigSettings.WriteSetting(Config, "DispatchURL0", url);
        StartStandIn("dispatch " + url, "Dispatch stand-in listening on " + url);
        return url;
    }

    [Fact]
    public void ReportInstallSavesTheInstallIDThatReportUninstallSends()
    {
        StartDispatch();
        Assert.Equal(0, RunPatcher("reportinstall"));
        string id = ZenlefenConfigSettings.ReadSetting(Config, "InstallID");
        Assert.NotNull(id);
        WaitForOutput("REPORT_INSTALL " + id + " :: 5000");

        Assert.Equal(0, RunPatcher("reportuninstall"));
        WaitForOutput("REPORT_UNINSTALL " + id);
    }

    [Fact]
    public void ReportInstallFailuresAreLoggedAndNotFatal()
    {
        // Nothing listens on port 1, so every dispatch attempt fails and the failure should only
        // be logged.
        ZenlefenConfigSettings.WriteSetting(Config, "DispatchURL0", "http://localhost:1/dispatch/");
        Assert.Equal(0, RunPatcher("reportinstall"));
        Assert.Contains("TellDispatcherAboutInstall Fail: System.Exception: No dispatch server answered", Log);

        StartDispatch();
        // Renaming the key removes InstallSource from the config, so the patcher hits a null
        // argument instead of a network error.
        File.WriteAllText(Config, File.ReadAllText(Config).Replace("InstallSource", "OtherSetting"));
        Assert.Equal(0, RunPatcher("reportinstall"));
        Assert.Contains("TellDispatcherAboutInstall Fail: System.ArgumentNullException", Log);
        Thread.Sleep(500);
        Assert.DoesNotContain(Output, l => l.StartsWith("REPORT_INSTALL"));
    }

    string MakeTree(string name, params string[] files)
    {
        string root = Path.Combine(Dir, name);
        foreach (string f in files)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, f)));
            File.WriteAllText(Path.Combine(root, f), name + " " + f);
        }
        return root;
    }

    [Fact]
    public void UpdatePatcherCopiesOverDestAndRestartsTheService()
    {
        string src = MakeTree("src", "ZenlefenLauncher.exe", "HiPatchService.exe", "skins/new.png", "lib/a.dll");
        // Dest holds files that src lacks, so the asserts can show they survive the copy.
        string dest = MakeTree("dest", "ZenlefenLauncher.exe", "keep.txt", "skins/s.png", "audio/a.wav", "imageformats/i.dll", "platforms/p.dll", "userdata/u.txt");
        string temp = Directory.CreateDirectory(Path.Combine(Dir, "temp")).FullName;

        Assert.Equal(0, RunPatcher("updatepatcher=" + src + "|" + dest + "|" + temp));
        Assert.Equal("src ZenlefenLauncher.exe", File.ReadAllText(Path.Combine(dest, "ZenlefenLauncher.exe")));
        Assert.Equal("src lib/a.dll", File.ReadAllText(Path.Combine(dest, "lib/a.dll")));
        Assert.Equal("src skins/new.png", File.ReadAllText(Path.Combine(dest, "skins/new.png")));
        Assert.Equal("dest userdata/u.txt", File.ReadAllText(Path.Combine(dest, "userdata/u.txt")));
        Assert.True(File.Exists(Path.Combine(dest, "keep.txt")));
        Assert.Empty(Directory.GetDirectories(temp));
        // The run leaves a progress file reading 100 and an exit marker in the temp folder.
        Assert.Equal("100", File.ReadAllText(Path.Combine(temp, "HRUPPROG.TXT")));
        Assert.True(File.Exists(Path.Combine(temp, "HRUPPROG.EXIT")));
        Assert.Equal("Running", ServiceState);

        // every copy fails: the backup is put back and the run fails
        Assert.Equal(-1, RunPatcher("updatepatcher=" + src + "-missing|" + dest + "|" + temp));
        // After the failed run, dest still holds the first run's files.
        Assert.Equal("src ZenlefenLauncher.exe", File.ReadAllText(Path.Combine(dest, "ZenlefenLauncher.exe")));
        Assert.Equal("Running", ServiceState);
    }

    [Fact]
    public void UpdatePatcherRefusesWhileTheTrayRuns()
    {
        string src = MakeTree("src", "ZenlefenLauncher.exe");
        string dest = MakeTree("dest", "ZenlefenLauncher.exe");
        // A copy of sleep named like the tray executable without its extension, so a process with
        // that name is running during the patcher run.
        string tray = Path.Combine(Dir, Zenlefen.Patcher.PatcherConstants.TRAY_EXE.Replace(".exe", ""));
        File.Copy("/bin/sleep", tray);
        Started.Add(Start(tray, "60"));

        Assert.Equal(-1, RunPatcher("updatepatcher=" + src + "|" + dest + "|" + Dir));
        Assert.Equal("dest ZenlefenLauncher.exe", File.ReadAllText(Path.Combine(dest, "ZenlefenLauncher.exe")));
        Assert.Contains("Cannot update EXE still running ZenlefenTray.exe", Log);
    }

    [Fact]
    public void RestartLeavesTheServiceRunning()
    {
        Assert.Equal(0, RunPatcher("restart"));
        Assert.Equal("Running", ServiceState);
        Assert.Equal(0, RunPatcher("restart"));
        Assert.Equal("Running", ServiceState);
    }

    [Fact]
    public void UnknownCommandExitsAndSkipsTheRest()
    {
        // Restart follows the bad command, and the missing service-state file shows it never ran.
        Assert.Equal(-1, RunPatcher("bogus", "restart"));
        Assert.Contains("Bad command bogus", Log);
        Assert.False(File.Exists(Path.Combine(Dir, "HiPatchService.service-state")));
    }

    [Fact]
    public void BumpServiceReachesTheService()
    {
        Assert.Equal(0, RunPatcher("bumpservice"));
        Assert.Contains("Cannot connect to ZenleFen windows service", Log);

        StartStandIn("service", "Patcher service stand-in at ipc://HiPatchService/PatcherAPI");
        Assert.Equal(0, RunPatcher("bumpservice", "bumpservice"));
        WaitForOutput("CheckForUpdatesNow(-1)", 2);
        Assert.DoesNotContain("Bump Service Failed", Log);
    }
}
