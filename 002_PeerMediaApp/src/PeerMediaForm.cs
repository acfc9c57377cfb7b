using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;

/*
 * This application monitors the PeerMedia Application.
 * 
 * Once PeerMedia Application closes, this exits.
 */
namespace PeerMediaApp
{
    /// <summary>
    /// Hidden tray helper whose only periodic work is the static timer check that ends the message
    /// loop once no desktop streamer instance is counted as running.
    /// </summary>
    public class PeerMediaForm : System.Windows.Forms.Form
    {
        //main ui
        private System.ComponentModel.IContainer components;

        //ui
        private System.ComponentModel.Container containerPeerMedia;
        private System.Windows.Forms.NotifyIcon notifyIconPeerMedia;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripPeerMedia;

        //private vars
        private PeerMediaManager.PeerMediaManagement mPeerMedia = null;

        //check interval - 5 sec.
        private static System.Windows.Forms.Timer theTimer = new System.Windows.Forms.Timer();

        //constants
        private static int ID_APP_DESKTOP_STREAMER = 3;
        /// <summary>
        /// Milliseconds, so 5000 means one check every 5 seconds.
        /// </summary>
        private static int TIMEOUT_CHECK = 5000;

        /// <summary>
        /// The returned count is only compared against zero; any value of zero or below ends the
        /// helper.
        /// </summary>
        [DllImport("PeerMediaWrapper.dll", EntryPoint = "SystemAppRunningCount")]
        private static extern int SystemAppRunningCount
        (
            int iAppID
        );

        /// <summary>
        /// Only disposes components, the tray icon's container and the loaded icon when called
        /// with disposing true; base.Dispose runs in every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing && (containerPeerMedia != null))
            {
                notifyIconPeerMedia.Icon.Dispose();
                containerPeerMedia.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            //suspend layout until done
            this.SuspendLayout();

            // 
            // PeerMediaForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(111, 26);
            this.ControlBox = false;
            this.Name = "PeerMediaForm";
            this.ShowInTaskbar = false;
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;

            //resume layout
            this.ResumeLayout(false);
        }

        //handle the interval timer
        private static void TimerEventProcessor(Object myObject,
                                               EventArgs myEventArgs)
        {
            //stop the timer while checking
            theTimer.Stop();

            //bail out if app is still running
            if (SystemAppRunningCount(ID_APP_DESKTOP_STREAMER) > 0)
            {
                // Re-enabling restarts the interval, so the next check comes a full interval after
                // this one finishes and checks never overlap.
                theTimer.Enabled = true;
                return;
            }

            //close the app and exit
            //user aborted or done running.
            System.Windows.Forms.Application.Exit();
        }

        public PeerMediaForm()
        {
            InitializeComponent();

            //setup ui
            this.containerPeerMedia = new System.ComponentModel.Container();
            // Owned by containerPeerMedia, which the Dispose override releases.
            this.notifyIconPeerMedia = new System.Windows.Forms.NotifyIcon(this.containerPeerMedia);
            this.contextMenuStripPeerMedia = new System.Windows.Forms.ContextMenuStrip(this.containerPeerMedia);

            //notify icon
            this.notifyIconPeerMedia.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.notifyIconPeerMedia.BalloonTipTitle = "PeerMedia";

            //context menu
            this.notifyIconPeerMedia.ContextMenuStrip = this.contextMenuStripPeerMedia;

            //app icon
            this.notifyIconPeerMedia.Icon = new System.Drawing.Icon("resource/PeerMedia.ico");

            // Kept hidden, so the tray icon and its menu never appear unless made visible
            // elsewhere.
            this.notifyIconPeerMedia.Visible = false;

            // 
            // contextMenuStrip1
            // 
            this.contextMenuStripPeerMedia.Name = "contextMenuStrip1";

            //system tray app
            this.Text = string.Empty;
            this.ControlBox = false;
            this.WindowState = FormWindowState.Minimized;

            //instantiate
            this.mPeerMedia = PeerMediaManager.PeerMediaManagement.Instance;

            //check the desktop streamer every TIMEOUT_CHECK ms
            theTimer.Tick += new EventHandler(TimerEventProcessor);
            theTimer.Interval = TIMEOUT_CHECK;
            theTimer.Start();
        }
    }
}
