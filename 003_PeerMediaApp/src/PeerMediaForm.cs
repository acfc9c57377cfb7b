using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using PeerMediaManager;



namespace PeerMediaApp
{
	/// <summary>
	/// Hidden tray form that starts one media stream from its command-line arguments and then hides
	/// its icon.
	/// </summary>
	public class PeerMediaForm : System.Windows.Forms.Form
	{
        [DllImport("PeerMediaWrapper.dll")]
        static extern int SystemAppRunningCount(int iAppID);

		private System.ComponentModel.Container containerPeerMedia;
		private System.Windows.Forms.NotifyIcon notifyIconPeerMedia;
		private System.Windows.Forms.ContextMenuStrip contextMenuStripPeerMedia;

        private PeerMediaManagement mPeerMedia;
		
        private static int ID_APP_DESKTOP_STREAMER = 3;

        private static int TIMEOUT_CHECK = 2000;
        private System.Windows.Forms.Timer theTimer;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// One-shot handler: the timer is stopped on its first tick, so the icon is hidden once,
        /// TIMEOUT_CHECK ms (2000) after the stream starts.
        /// </summary>
        private void TimerEventProcessor(Object myObject,
                                            EventArgs myEventArgs)
        {
            theTimer.Stop();
            notifyIconPeerMedia.Visible = false;
        }

		public PeerMediaForm(String[] args)
		{
			InitializeComponent();

            this.containerPeerMedia = new System.ComponentModel.Container();
            this.notifyIconPeerMedia = new System.Windows.Forms.NotifyIcon(this.containerPeerMedia);
            this.contextMenuStripPeerMedia = new System.Windows.Forms.ContextMenuStrip(this.containerPeerMedia);
			
			this.notifyIconPeerMedia.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
			this.notifyIconPeerMedia.BalloonTipText = "Streamming Enabled";
			this.notifyIconPeerMedia.BalloonTipTitle = "PeerMedia";
			this.notifyIconPeerMedia.ContextMenuStrip = this.contextMenuStripPeerMedia;
            // The relative path resolves against the current working directory, so the process
            // must start where the resource folder is reachable.
            this.notifyIconPeerMedia.Icon = new System.Drawing.Icon("resource/PeerMedia.ico");
			this.notifyIconPeerMedia.Text = "PeerMedia";
			this.notifyIconPeerMedia.Visible = true;
            this.contextMenuStripPeerMedia.Name = "contextMenuStrip1";
            this.contextMenuStripPeerMedia.Items.Add("Exit", null, new System.EventHandler(this.miExit_Click));

			this.Text = String.Empty;
			this.ControlBox = false;
			this.WindowState = FormWindowState.Minimized;

			// Arguments are positional. Fewer than six, or a non-numeric value, throws here,
			// before StartMedia is called.
			uint ip = Convert.ToUInt32(args[0]);
			int port = Convert.ToInt32(args[1]);
			int iFramerate = Convert.ToInt32(args[2]);
			int iBitrate = Convert.ToInt32(args[3]);
			int iOSversion = Convert.ToInt32(args[4]);
			int iAudioEnabled = Convert.ToInt32(args[5]);

            mPeerMedia = PeerMediaManagement.Instance;
			
			mPeerMedia.StartMedia(ip, port, iFramerate, iBitrate, iOSversion, iAudioEnabled);

            theTimer = new System.Windows.Forms.Timer();
            theTimer.Tick += new EventHandler(TimerEventProcessor);
            theTimer.Interval = TIMEOUT_CHECK;
            theTimer.Start();
		}

		private void miExit_Click(object sender, System.EventArgs e)
		{
			// Hiding the icon before exiting keeps it from lingering in the notification area.
			this.notifyIconPeerMedia.Visible = false;
			Application.Exit();
		}

		private void miStart_Click(object sender, System.EventArgs e)
		{
		}

		private void miStop_Click(object sender, System.EventArgs e)
		{
		}
		
        private void PeerMediaForm_Load(object sender, System.EventArgs e)
        {
            // The 1000 ms value is only a hint; Windows may apply its own display time.
            this.notifyIconPeerMedia.ShowBalloonTip(1000);
        }

        #region Windows Form Designer generated code
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) {
                components.Dispose();
            }
            if (disposing && containerPeerMedia != null) {
                notifyIconPeerMedia.Icon.Dispose();
                containerPeerMedia.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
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
            this.Load += new System.EventHandler(this.PeerMediaForm_Load);
            this.ResumeLayout(false);

        }
        #endregion
    }
	
}
