using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace DesktopLauncherPrime.Tests
{
    public class SupportServer : IDisposable
    {
        public readonly Process Process;

        public SupportServer()
        {
            // The stubs folder sits four levels above the test output directory.
            string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
            // Arguments are port, exe path, title and the support id the stub accepts.
            Process = Process.Start(new ProcessStartInfo("python3",
                $"\"{stubs}/support_server.py\" 8795 \"{typeof(Program).Assembly.Location}\" \"Fernwartung Test\" 4711")
            { UseShellExecute = false, RedirectStandardOutput = true });
            Assert.Equal("ready", Process.StandardOutput.ReadLine());
        }

        public void Dispose() => Process.Kill();
    }

    public class ClientConnectFormTests : IClassFixture<SupportServer>
    {
        private readonly ClientConnectForm _form = new ClientConnectForm();

        public ClientConnectFormTests(SupportServer server)
        {
            // Sets Program's static _mainForm to this form, so the tests can read its label,
            // button and timer.
            typeof(Program).GetField("_mainForm", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, _form);
            _form.Show();
        }

        private static void Connect(string supportId)
        {
            Task task = Program.CreateAndConnectToSessionAsync(supportId);
            // Pumping messages lets continuations queued to the UI thread run; Wait then only
            // rethrows a failure.
            while (!task.IsCompleted)
                Application.DoEvents();
            task.Wait();
        }

        [Fact]
        public void Start_TakesTitleFromPayload()
        {
            Assert.Equal("Fernwartung Test", _form.Text);
        }

        [Fact]
        public void Connect_EmptyId_ShowsNotFound()
        {
            Connect("");
            Assert.Equal("Support-Id nicht gefunden.", _form.lbl_status.Text);
            Assert.Equal(Color.Red, _form.lbl_status.ForeColor);
            Assert.True(_form.btn_connect.Enabled);
            Assert.False(_form.timer1.Enabled);
        }

        [Fact]
        public void Connect_ServerDown_ShowsErrorAndReenables()
        {
            // Nothing should listen on port 1; the next form's Load rereads the URL from the
            // payload.
            Properties.Settings.Default.Url = "http://localhost:1";
            Connect("4711");
            Assert.Equal("Support-Server nicht erreichbar.", _form.lbl_status.Text);
            Assert.True(_form.btn_connect.Enabled);
            Assert.False(_form.timer1.Enabled);
        }

        [Fact]
        public void Connect_OpenId_LaunchesAndClosesAfterTenSeconds()
        {
            Connect("4711");
            Assert.False(_form.btn_connect.Enabled);
            Assert.True(_form.timer1.Enabled);
            // Backdating startTime lets the next tick close the form without a ten-second wait.
            _form.startTime = DateTime.Now.AddSeconds(-10);
            for (var clock = Stopwatch.StartNew(); _form.Visible && clock.ElapsedMilliseconds < 5000;)
                Application.DoEvents();
            Assert.False(_form.Visible);
        }
    }
}
