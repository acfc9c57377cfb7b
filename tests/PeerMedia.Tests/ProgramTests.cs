/*
 * Integration tests that start the PeerMedia programs as real processes under Mono and judge them
 * only by their standard output and exit codes. RunningProgram starts each process, gathers its
 * output on a background thread and kills it on Dispose, while Wait.For polls that output.
 * WithPeerMediaApp brings up the stubs/DesktopStreamer program together with 002, and Command runs
 * 004 to its end so that its command reaches 002 through the IPC channel 002 serves. All paths are
 * derived from the test output folder, so the other projects must be built for the same
 * configuration.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace PeerMediaManager.Tests
{
    /// <summary>
    /// A process started by a test from its folder, its standard output collected, and ended with
    /// the test. The display is the one the tests run under.
    /// </summary>
    sealed class RunningProgram : IDisposable
    {
        // The tests' output folder is tests/PeerMedia.Tests/bin/<configuration>/net48; each
        // program's lies at the same place in its own project.
        private static readonly string TestFolder = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Both Mono and DesktopStreamer expect this path inside TestFolder; if IndexOf finds no
        /// match it returns -1, and Substring then throws.
        /// </summary>
        private static readonly string TestProject = Path.Combine("tests", "PeerMedia.Tests");

        public readonly Process Process = new Process();
        private readonly StringBuilder output = new StringBuilder();

        public static RunningProgram Mono(string project, string program, string arguments)
        {
            // Replaces the test project part of the path with the target project, so
            // tests/PeerMedia.Tests/bin/Debug/net48 becomes 004_PeerMediaCmdApp/bin/Debug/net48.
            // The program runs from that folder, so its bare file name resolves there.
            return new RunningProgram(TestFolder.Replace(TestProject, project), "mono", program + " " + arguments);
        }

        public static RunningProgram DesktopStreamer()
        {
            // The repository root is everything before the first occurrence of the test project
            // path.
            string root = TestFolder.Substring(0, TestFolder.IndexOf(TestProject));
            return new RunningProgram(root, Path.Combine(root, "stubs", "DesktopStreamer"), "");
        }

        private RunningProgram(string folder, string fileName, string arguments)
        {
            // UseShellExecute must be false for RedirectStandardOutput to be allowed.
            Process.StartInfo = new ProcessStartInfo(fileName, arguments)
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            Process.Start();
            // Read on one thread of its own: Mono may drop lines given to OutputDataReceived.
            new Thread(() =>
            {
                string line;
                // ReadLine returns null once the process closes its output, which ends the thread.
                // The lock keeps Output from reading the builder while a line is being appended.
                while ((line = Process.StandardOutput.ReadLine()) != null)
                {
                    lock (output) output.AppendLine(line);
                }
            }) { IsBackground = true }.Start();
        }

        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        public bool WaitForOutput(string text)
        {
            return Wait.For(() => Output.Contains(text), 15000);
        }

        public void Dispose()
        {
            // Kill throws on a process that has already exited, hence the check. The bounded wait
            // lets the kill take effect before the handle is disposed.
            if (!Process.HasExited)
            {
                Process.Kill();
                Process.WaitForExit(5000);
            }
            Process.Dispose();
        }
    }

    public class ProgramTests
    {
        // 002 checks for the desktop streamer every 5 s.
        private const int TIMEOUT_CHECK = 5000;

        /// <summary>
        /// Runs the test with the stand-in desktop streamer and 002 started, 002 given time to
        /// start Mono and serve the command object.
        /// </summary>
        private static void WithPeerMediaApp(Action<RunningProgram, RunningProgram> test)
        {
            using (RunningProgram streamer = RunningProgram.DesktopStreamer())
            using (RunningProgram app = RunningProgram.Mono("002_PeerMediaApp", "PeerMediaApp.exe", ""))
            {
                // A fixed delay so 002 can register its IPC channel first; a command sent earlier
                // would find no server.
                Thread.Sleep(4000);
                test(streamer, app);
            }
        }

        private static void Command(string arguments)
        {
            using (RunningProgram cmd = RunningProgram.Mono("004_PeerMediaCmdApp", "PeerMediaCmdApp.exe", arguments))
            {
                // A bounded wait makes a hanging command fail the test instead of blocking it.
                // Exit code 0 is required even when no 002 answers.
                Assert.True(cmd.Process.WaitForExit(15000));
                Assert.Equal(0, cmd.Process.ExitCode);
            }
        }

        [Fact]
        public void PeerMediaAppRunsUntilTheDesktopStreamerEnds()
        {
            WithPeerMediaApp((streamer, app) =>
            {
                // After one full check period with the streamer alive, 002 must still run. After
                // the kill it gets two periods, which covers a check already in progress.
                Thread.Sleep(TIMEOUT_CHECK);
                Assert.False(app.Process.HasExited);

                streamer.Process.Kill();
                Assert.True(app.Process.WaitForExit(2 * TIMEOUT_CHECK));
            });
        }

        [Fact]
        public void PeerMediaAppStreamsFromItsArguments()
        {
            using (RunningProgram app = RunningProgram.Mono("003_PeerMediaApp", "PeerMediaApp.exe", "2130772483 5001 25 1000000 0 0"))
            {
                Assert.True(app.WaitForOutput("PMPlayer: playing to 127.1.2.3:5001, wanted feature 4, feature options 514"));
                Assert.Contains("PM_Feature_Video_FPS VALUE=25", app.Output);
                Assert.Contains("PM_VS_VideoEncoder_Option_BitRate=1000000, PM_VS_VideoEncoder_Option_Flags=2", app.Output);
            }
        }

        [Fact]
        public void PeerMediaCmdAppSetsTheProfileInPeerMediaApp()
        {
            // With no 002 to answer, the command still ends cleanly.
            Command("1 2 0");

            WithPeerMediaApp((streamer, app) =>
            {
                Command("1 2 0");
                Assert.True(app.WaitForOutput("PM_VS_VideoEncoder_OptionSet_OEM PM_VS_VideoEncoder_Option_Profile=2"));
            });
        }

        [Fact]
        public void PeerMediaCmdAppStartsAndStopsTheStreamInPeerMediaApp()
        {
            WithPeerMediaApp((streamer, app) =>
            {
                Command("6 2130706433 5000");
                Assert.True(app.WaitForOutput("PMPlayer: playing to 127.0.0.1:5000"));

                Command("7 0 0");
                Assert.True(app.WaitForOutput("PMPlayer: stopped"));
            });
        }
    }
}
