/*
 * These tests drive the updater's Program through reflection and through a real Windows Forms
 * message loop. Each test gets a fresh temporary HOME, so downloads land in its Downloads folder
 * and fake setups are written there. The download tests serve a body from a local HttpListener and
 * invoke the non-public Main with its URL. The installer tests write a shell script as the setup,
 * let a timer click a button on the frmMessageBox that RunInstaller opens, and check for the
 * marker file the script touches.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using AutoUpdatePlugin;
using Xunit;

public class ProgramTests : IDisposable
{
    private readonly string home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    public ProgramTests()
    {
        Directory.CreateDirectory(home);
        // HOME is set for the whole process, and the constructor runs once per test, so each test
        // points the code under test at its own folder.
        Environment.SetEnvironmentVariable("HOME", home);
    }

    public void Dispose() => Directory.Delete(home, true);

    [Fact]
    public void DownloadsSetupIntoDownloadsAndWritesProgress()
    {
        string progress = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Program).Assembly.CodeBase).LocalPath), "downloadprogress.txt");
        // The progress file sits beside the Program assembly, so a leftover "100" from an earlier
        // run is deleted first.
        File.Delete(progress);
        // The 200000 bytes cycle through 0 to 255, so any truncated or shifted copy compares
        // unequal.
        byte[] setup = Enumerable.Range(0, 200000).Select(i => (byte)i).ToArray();

        Assert.True(RunMain("Other.exe", 200, setup), "the download did not end, or a dialog opened");
        Assert.Equal(setup, File.ReadAllBytes(Path.Combine(home, "Downloads", "Other.exe")));
        Assert.Equal("100", File.ReadAllText(progress));
    }

    [Fact]
    public void FailedDownloadDoesNotAskToStartTheSetup()
    {
        Assert.True(RunMain("SeldedexAutoCADSetup.exe", 404, new byte[0]), "a dialog opened for a setup that was not downloaded");
    }

    // Serves the setup once from 127.0.0.1 and runs Main on its URL; false if Main did not end.
    private static bool RunMain(string name, int status, byte[] setup)
    {
        // Binding to port 0 lets the system pick a free port; stopping the probe releases it for
        // the HttpListener.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using (HttpListener listener = new HttpListener())
        {
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // Only the first request is answered; with status 404 the body is empty.
            listener.GetContextAsync().ContinueWith(t =>
            {
                t.Result.Response.StatusCode = status;
                t.Result.Response.ContentLength64 = setup.Length;
                t.Result.Response.OutputStream.Write(setup, 0, setup.Length);
                t.Result.Response.Close();
            });

            MethodInfo main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            // The URL array is wrapped in object[] so that Invoke passes it as Main's single
            // string[] argument. Wait returns false after 30 seconds, for example when a modal
            // dialog keeps Main from returning.
            return Task.Run(() => main.Invoke(null, new object[] { new[] { $"http://127.0.0.1:{port}/{name}" } })).Wait(TimeSpan.FromSeconds(30));
        }
    }

    [Theory]
    [InlineData("btnYes", true)]
    [InlineData("btnClose", false)]
    public void AsksBeforeStartingTheSetup(string answer, bool started)
    {
        string setup = WriteSetup("AutoCAD");
        Form dialog = RunInstallerAnswering(setup, answer, () => { });

        Assert.Equal("Setup - Seldedex AutoCAD Plugin", dialog.Text);
        Assert.Equal("Are you sure you want to update Seldedex AutoCAD Plugin and all of its components?", dialog.Controls.Find("lblMessage", true)[0].Text);
        // The script creates its marker within about 3 seconds if it was started; after btnClose
        // the wait times out and yields false.
        Assert.Equal(started, SpinWait.SpinUntil(() => File.Exists(setup + ".ran"), 3000));
    }

    [Theory]
    [InlineData("acad", "AutoCAD")]
    [InlineData("Revit", "Revit")]
    public void WaitsForTheHostToCloseBeforeAskingOrStarting(string hostName, string plugin)
    {
        string hostPath = Path.Combine(home, hostName);
        // The copied sleep runs under the host's name for 3 seconds, and whenAsked records its
        // state at the moment the dialog appears.
        File.Copy("/bin/sleep", hostPath);
        string setup = WriteSetup(plugin);
        using (Process host = Process.Start(hostPath, "3"))
        {
            bool closedAndNotStartedWhenAsked = false;
            RunInstallerAnswering(setup, "btnClose", () => closedAndNotStartedWhenAsked = host.HasExited && !File.Exists(setup + ".ran"));
            Assert.True(closedAndNotStartedWhenAsked);
        }
    }

    private string WriteSetup(string plugin)
    {
        string setup = Path.Combine(home, $"Seldedex{plugin}Setup.sh");
        File.WriteAllText(setup, "#!/bin/sh\ntouch \"$0.ran\"\n");
        Process.Start("chmod", $"+x \"{setup}\"").WaitForExit();
        return setup;
    }

    // Runs RunInstaller on this thread; a timer in the dialog's loop clicks the answer's button.
    private static Form RunInstallerAnswering(string setup, string answer, Action whenAsked)
    {
        Form dialog = null;
        // RunInstaller blocks this thread in the dialog's loop, and this timer ticks on that same
        // loop; it polls every 100 ms and stops before clicking, so it answers only once.
        using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
        {
            timer.Tick += (s, e) =>
            {
                dialog = Application.OpenForms.OfType<frmMessageBox>().FirstOrDefault();
                if (dialog == null)
                    return;
                timer.Stop();
                whenAsked();
                ((Button)dialog.Controls.Find(answer, false)[0]).PerformClick();
            };
            timer.Start();
            new Program().RunInstaller(setup);
        }
        Assert.NotNull(dialog);
        return dialog;
    }
}
