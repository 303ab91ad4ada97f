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
        Environment.SetEnvironmentVariable("HOME", home);
    }

    public void Dispose() => Directory.Delete(home, true);

    [Fact]
    public void DownloadsSetupIntoDownloadsAndWritesProgress()
    {
        string progress = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Program).Assembly.CodeBase).LocalPath), "downloadprogress.txt");
        File.Delete(progress);
        byte[] setup = Enumerable.Range(0, 200000).Select(i => (byte)i).ToArray();
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using (HttpListener listener = new HttpListener())
        {
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            listener.GetContextAsync().ContinueWith(t =>
            {
                t.Result.Response.ContentLength64 = setup.Length;
                t.Result.Response.OutputStream.Write(setup, 0, setup.Length);
                t.Result.Response.Close();
            });

            MethodInfo main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            Task run = Task.Run(() => main.Invoke(null, new object[] { new[] { $"http://127.0.0.1:{port}/Other.exe" } }));
            Assert.True(run.Wait(TimeSpan.FromSeconds(30)), "the download did not end, or a dialog opened");
        }

        Assert.Equal(setup, File.ReadAllBytes(Path.Combine(home, "Downloads", "Other.exe")));
        Assert.Equal("100", File.ReadAllText(progress));
    }

    [Theory]
    [InlineData("button1", true)]
    [InlineData("btnClose", false)]
    public void AsksBeforeStartingTheSetup(string answer, bool started)
    {
        string setup = WriteSetup();
        Form dialog = RunInstallerAnswering(setup, answer, () => { });

        Assert.Equal("Setup - Seldedex AutoCAD Plugin", dialog.Text);
        Assert.Equal("Are you sure you want to update Seldedex AutoCAD Plugin and all of its components?", dialog.Controls.Find("label1", true)[0].Text);
        Assert.Equal(started, SpinWait.SpinUntil(() => File.Exists(setup + ".ran"), 3000));
    }

    [Fact]
    public void WaitsForAutoCADToCloseBeforeAsking()
    {
        string acad = Path.Combine(home, "acad");
        File.Copy("/bin/sleep", acad);
        using (Process host = Process.Start(acad, "3"))
        {
            bool closedWhenAsked = false;
            RunInstallerAnswering(WriteSetup(), "btnClose", () => closedWhenAsked = host.HasExited);
            Assert.True(closedWhenAsked);
        }
    }

    private string WriteSetup()
    {
        string setup = Path.Combine(home, "SeldedexAutoCADSetup.sh");
        File.WriteAllText(setup, "#!/bin/sh\ntouch \"$0.ran\"\n");
        Process.Start("chmod", $"+x \"{setup}\"").WaitForExit();
        return setup;
    }

    // Runs RunInstaller on this thread; a timer in the dialog's loop clicks the answer's button.
    private static Form RunInstallerAnswering(string setup, string answer, Action whenAsked)
    {
        Form dialog = null;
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
