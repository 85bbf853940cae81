/*
 * Sets up one updater run that all tests share, then checks what it did. The fixture puts a local
 * zlib1.dll and a placeholder application into a fresh temp folder. It serves stubs/site over
 * loopback with python's http.server, runs sao_updater.exe under mono with that folder as working
 * directory, and keeps its standard output. IClassFixture builds the run once for all three facts,
 * and Dispose deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// One run of the built updater under mono, in a new folder, against the stand-in host serving stubs/site.
public class UpdaterRun : IDisposable
{
    /// <summary>
    /// The trailing slash matters: Substring(Site.Length) then gives a relative path, and Site +
    /// App forms a full path.
    /// </summary>
    public static readonly string Site = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/site/"));
    public readonly string Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    /// <summary>
    /// Single throws unless stubs/site holds exactly one .exe.
    /// </summary>
    public readonly string App = Path.GetFileName(Directory.GetFiles(Site, "*.exe").Single());
    public readonly string Output;

    public UpdaterRun()
    {
        Directory.CreateDirectory(Dir);
        File.WriteAllText(Path.Combine(Dir, "zlib1.dll"), "mine");
        File.WriteAllText(Path.Combine(Dir, App), "old");
        // Port 0 makes the OS pick a free port, and the listener is stopped so python can bind it.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        using (var host = Process.Start(new ProcessStartInfo("python3", $"-m http.server {port} --bind 127.0.0.1 --directory \"{Site}\"") { UseShellExecute = false, RedirectStandardError = true }))
            try
            {
                // Tries to connect up to 51 times, 200 ms apart; at i = 50 the filter fails and
                // the SocketException propagates.
                for (int i = 0; ; i++)
                    try { new TcpClient("127.0.0.1", port).Close(); break; }
                    catch (SocketException) when (i < 50) { Thread.Sleep(200); }
                var updater = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(AppContext.BaseDirectory, "sao_updater.exe")}\" http://127.0.0.1:{port}/") { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Dir });
                // Reading all output before WaitForExit stops a full pipe from blocking the
                // updater.
                Output = updater.StandardOutput.ReadToEnd();
                updater.WaitForExit();
            }
            finally { host.Kill(); }
    }

    public void Dispose() => Directory.Delete(Dir, true);
}

public class JobsTests : IClassFixture<UpdaterRun>
{
    readonly UpdaterRun run;

    public JobsTests(UpdaterRun run) { this.run = run; }

    [Fact]
    public void FetchesMissingDependenciesAndKeepsPresentOnes()
    {
        foreach (var dll in Directory.GetFiles(UpdaterRun.Site, "*.dll", SearchOption.AllDirectories))
            Assert.True(File.Exists(Path.Combine(run.Dir, dll.Substring(UpdaterRun.Site.Length))), dll);
        // The file held "mine" before the run, so this proves it was not overwritten.
        Assert.Equal("mine", File.ReadAllText(Path.Combine(run.Dir, "zlib1.dll")));
    }

    [Fact]
    public void ReplacesTheApplication() =>
        Assert.Equal(File.ReadAllBytes(UpdaterRun.Site + run.App), File.ReadAllBytes(Path.Combine(run.Dir, run.App)));

    [Fact]
    public void StartsTheApplication() => Assert.Contains("The application started.", run.Output);
}
