using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using PeerMedia;
using Xunit;

// The library's singletons and the console are shared by every test in this process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PeerMediaManager.Tests
{
    /// <summary>
    /// Watch never removes its handler, so lists from earlier tests keep collecting. Each assertion
    /// reads only Last(), Single() or a list made in the same test.
    /// </summary>
    public class LibraryTests
    {
        private static NotificationManagerManaged Notifications
        {
            get { return NotificationManagerManaged.defaultNotificationManager(); }
        }

        /// <summary>
        /// Collects what is posted under one name from now on, as any other handler receives it.
        /// </summary>
        private static List<Dictionary<string, Object>> Watch(string name)
        {
            List<Dictionary<string, Object>> posted = new List<Dictionary<string, Object>>();
            // The heartbeat and checkpoint threads dispatch from the background, so the list is
            // locked against the test thread.
            Notifications.AddNotification(name, theData => { lock (posted) posted.Add(theData); });
            return posted;
        }

        private static void Post(string name, string key, Object value)
        {
            Dictionary<string, Object> theData = new Dictionary<string, Object>();
            theData.Add(key, value);
            Notifications.PostNotification(name, theData);
        }

        /// <summary>
        /// Standard output, where the stand-in player writes, captured for the length of a test.
        /// </summary>
        private sealed class ConsoleOutput : IDisposable
        {
            private readonly TextWriter original = Console.Out;
            private readonly StringWriter written = new StringWriter();
            private readonly TextWriter synchronized;

            public ConsoleOutput()
            {
                synchronized = TextWriter.Synchronized(written);
                Console.SetOut(synchronized);
            }

            public int Count(string text)
            {
                // The synchronized wrapper locks on itself for each write, so taking the same lock
                // gives a snapshot without a half-written line.
                lock (synchronized)
                {
                    return Regex.Matches(written.ToString(), Regex.Escape(text)).Count;
                }
            }

            public void Dispose()
            {
                Console.SetOut(original);
            }
        }

        [Fact]
        public void ReceiverGreetsAndSharesTheEncoderOptionsOfManagement()
        {
            List<Dictionary<string, Object>> oem = Watch("PM_VS_VideoEncoder_OptionSet_OEM");
            PeerMediaCmdReceiver receiver = new PeerMediaCmdReceiver();

            Assert.Equal("Hello, go x", receiver.Greeting("x"));
            Assert.Equal(2u, receiver.SetProfile(2));
            // The bitrate is set through management, but the OEM post checked below is expected to
            // carry it together with the receiver's profile.
            Assert.Equal(2500000u, PeerMediaManagement.Instance.PeerMediaConfig_SetBitrate(2500000));

            Assert.Equal(2, oem.Last()["PM_VS_VideoEncoder_Option_Profile"]);
            Assert.Equal(2500000, oem.Last()["PM_VS_VideoEncoder_Option_BitRate"]);
            // The whole flags word is compared, so any extra bit left set by an earlier test fails
            // here.
            Assert.Equal(0x4002u, oem.Last()["PM_VS_VideoEncoder_Option_Flags"]);
        }

        [Fact]
        public void EncoderOptionsPostTheirFlagsAndNames()
        {
            List<Dictionary<string, Object>> oem = Watch("PM_VS_VideoEncoder_OptionSet_OEM");
            List<Dictionary<string, Object>> encoder = Watch("PM_VSP_VSVideoEncoder_Name");
            List<Dictionary<string, Object>> filter = Watch("PM_VSP_VSPFilter_Name");
            List<Dictionary<string, Object>> aero = Watch("Desktop_Win_Options_DisableAero");
            EncoderOption options = EncoderOption.Instance;

            Assert.Equal(7u, options.setProfile(7));
            Assert.False(oem.Last().ContainsKey("PM_VS_VideoEncoder_Option_Profile"));
            // Only bit 0x4000 is checked because other bits may differ after earlier tests.
            Assert.Equal(0x4000u, (uint)oem.Last()["PM_VS_VideoEncoder_Option_Flags"] & 0x4000u);

            Assert.Equal(0u, options.setEnableWin7Aero(0));
            // The notification disables Aero, so enabling with 0 posts true and 1 posts false.
            Assert.Equal(true, aero.Last()["VALUE"]);
            Assert.Equal(1u, options.setEnableWin7Aero(1));
            Assert.Equal(false, aero.Last()["VALUE"]);

            options.setHardwareEncoder(1);
            Assert.Equal("VideoStream_Encoder_Video_MFX264", encoder.Last()["VALUE"]);
            Assert.Equal("VSP_Filter_IPPNV12", filter.Last()["VALUE"]);
            options.setHardwareEncoder(2);
            Assert.Equal("Default", encoder.Last()["VALUE"]);
            Assert.Equal("Default", filter.Last()["VALUE"]);
        }

        [Fact]
        public void LanLoginPlaysOncePerStartMedia()
        {
            List<Dictionary<string, Object>> fps = Watch("PM_Feature_Video_FPS");
            using (ConsoleOutput output = new ConsoleOutput())
            {
                PeerMediaManagement.Instance.StartMedia(3232235777, 5000, 25, 1000000, 0, 0);
                Assert.True(Wait.For(() => output.Count("playing to 192.168.1.1:5000") == 1, 5000));
                Assert.Equal(25, fps.Single()["VALUE"]);

                // Two more logins of the heartbeat play nothing more.
                Thread.Sleep(2500);
                Assert.Equal(1, output.Count("playing to"));

                // Signed in by now, StartMedia plays before it returns.
                new PeerMediaCmdReceiver().StartMedia(2130706433, 6000);
                Assert.Equal(1, output.Count("playing to 127.0.0.1:6000"));
                // The second start must not post the frame rate again.
                Assert.Single(fps);
            }
        }

        [Fact]
        public void JingleLoginSetsIsLoginedAndDomainStopStopsTheScan()
        {
            PeerMediaService service = PeerMediaService.Instance;
            using (ConsoleOutput output = new ConsoleOutput())
            {
                // PostNotification runs handlers on the calling thread, so the state can be
                // asserted with no wait.
                Post(service.PM_NOTIFICATION_JINGLEDOMAIN_STATUS_CHANGE, "STATE", PMDomainStatus.PMDomainStatus_SuccessLogIn);
                Assert.True(PeerMediaService.isLogined);
                Assert.Equal(1, output.Count("start scan belongings"));

                Post(service.PM_NOTIFICATION_JINGLEDOMAIN_STATUS_CHANGE, "STATE", PMDomainStatus.PMDomainStatus_FailureLogIn);
                Assert.False(PeerMediaService.isLogined);

                Post(service.PM_NOTIFICATION_JINGLEDOMAIN_STATUS_CHANGE, "STATE", PMDomainStatus.PMDomainStatus_DomainIsStop);
                Post(service.PM_NOTIFICATION_DOMAIN_STATUS_CHANGE, "STATE", PMDomainStatus.PMDomainStatus_DomainIsStop);
                // Output is counted from the start of capture. The two stops come from
                // DomainIsStop on each status notification, and FailureLogIn must add none.
                Assert.Equal(2, output.Count("stop scan belongings"));
            }
        }

        [Fact]
        public async Task PlayingCheckpointSendsTheReasonToTheFeedbackPipe()
        {
            PeerMediaService service = PeerMediaService.Instance;

            // With no server the checkpoint gives up and the notification thread goes on.
            Task unanswered = Task.Run(() => Post("Notification_CheckPoints", "CHECKPOINT", PMCheckPointType.PMCheckPointType_PMPlayerPlaying));
            Assert.Same(unanswered, await Task.WhenAny(unanswered, Task.Delay(10000)));

            // The name must be the pipe the checkpoint handler opens, or this server never sees a
            // connection.
            using (NamedPipeServerStream server = new NamedPipeServerStream("streaming_feedback", PipeDirection.InOut))
            {
                Task connected = server.WaitForConnectionAsync();
                _ = Task.Run(() => Post("Notification_CheckPoints", "CHECKPOINT", PMCheckPointType.PMCheckPointType_PMPlayerPlaying));
                Assert.Same(connected, await Task.WhenAny(connected, Task.Delay(10000)));

                byte[] reason = new byte[4];
                Assert.Equal(4, server.Read(reason, 0, reason.Length));
                // BitConverter reads the four bytes in this machine's byte order.
                Assert.Equal((uint)PMFeedbackReason.PMFeedbackReason_CannotConnectA, BitConverter.ToUInt32(reason, 0));
            }
        }
    }
}
