using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using System.Threading;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using PeerMediaManager;

namespace PeerMediaCmdApp
{
	public class HintForm : System.Windows.Forms.Form
	{
		const int NONE           = 0;
		const int CONFIG_PROFILE = 1;
		const int CONFIG_FRAMERATE = 2;
		const int CONFIG_BITRATE = 3;
		const int CONFIG_HW_ENCODER = 4;
		const int CONFIG_WIN7_AERO = 5;
		const int START_MEDIA    = 6;
		const int STOP_MEDIA     = 7;

		private System.ComponentModel.Container containerPeerMedia;
		private NotifyIcon notifyIconPeerMedia;
		private ContextMenuStrip contextMenuStripPeerMedia;

		private string strNotification = "N/A";
		int iAction;

		private System.ComponentModel.IContainer components;

		public HintForm(string[] args)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Add notify icon in System Tray
			containerPeerMedia = new System.ComponentModel.Container();
			notifyIconPeerMedia = new NotifyIcon(this.containerPeerMedia);
			contextMenuStripPeerMedia = new ContextMenuStrip(this.containerPeerMedia);
		
			// args must hold at least three entries; fewer throws IndexOutOfRangeException, and a
			// non-numeric or negative second value makes the conversion throw before any icon is
			// shown.
			int cmd = Convert.ToInt32(args[0]);
			uint val1 = Convert.ToUInt32(args[1]);
			int val2 = Convert.ToInt32(args[2]);
			
			// The command runs before the form loads, so the balloon text is already fixed when
			// HintForm_Load shows it.
			string notification = PeerMediaControl(cmd, val1, val2);
			iAction = cmd;
			
			notifyIconPeerMedia.BalloonTipIcon = ToolTipIcon.Info;
			notifyIconPeerMedia.BalloonTipText = notification;
			notifyIconPeerMedia.BalloonTipTitle = "Notification";
			notifyIconPeerMedia.ContextMenuStrip = this.contextMenuStripPeerMedia;
			notifyIconPeerMedia.Icon = new Icon("resource/PeerMedia.ico");
			notifyIconPeerMedia.Text = "PeerMedia";
			notifyIconPeerMedia.Visible = true;
			
			contextMenuStripPeerMedia.Name = "contextMenuStrip1";
			
			// Hide PeerMedia form.
			this.Text = string.Empty;
			this.ControlBox = false;
			this.WindowState = FormWindowState.Minimized;
			
			this.Load += new System.EventHandler(this.HintForm_Load);
		}

		/// <summary>
		/// Returns the balloon text for cmd; if the channel, proxy or remote call fails, or cmd is
		/// above 7, the text stays N/A.
		/// </summary>
		private string PeerMediaControl(int cmd, uint val1, int val2)
		{
			uint ret = 0; // result

			// Create IPC client for Remoting
			// Register an IpcChannel
			IpcClientChannel clientChannel = null;
			PeerMediaCmdReceiver recvCmd = null;
			try {
				clientChannel = new IpcClientChannel();
				// Registering with ensureSecurity false means the channel asks for no
				// authentication or encryption.
				ChannelServices.RegisterChannel(clientChannel, false);
		
				// create an instance of the remote object
				recvCmd = (PeerMediaCmdReceiver)Activator.GetObject(typeof(PeerMediaCmdReceiver), 
					"ipc://ServerChannel/RemoteObject");

				if (recvCmd != null) {
					// NONE is tested with its own if, so it falls through the else-if chain below
					// without matching anything else.
					if (cmd == NONE) {
						strNotification = "Nothing to do ..."; // Display hint in notify Icon
					}
					if (cmd == CONFIG_PROFILE) {
						ret = recvCmd.SetProfile(val1);	
						// The server's reply, not val1, picks the label: 1 to 4 map to Baseline, Main,
						// High and High10, and anything else shows N/A.
						if (ret == 1) {
							strNotification = "Profile: Baseline"; // Display hint in notify Icon
						} else if (ret == 2) {
							strNotification = "Profile: Main";
						} else if (ret == 3) {
							strNotification = "Profile: High";
						} else if (ret == 4) {
							strNotification = "Profile: High10";
						} else {
							strNotification = "Profile: N/A";
						}
					}
					else if (cmd == CONFIG_FRAMERATE) {
						ret = recvCmd.SetFramerate(val1);
						// ret is unsigned, so this test always passes and the N/A branch cannot be
						// reached.
						if (ret >= 0) {
							strNotification = string.Format("Framerate {0} fps", ret); // Display hint in notify Icon
						} else {
							strNotification = "Framerate: N/A";
						}
					}
					else if (cmd == CONFIG_BITRATE) {
						ret = recvCmd.SetBitrate(val1);
						if (ret >= 0) {
							// The 0,0 format adds group separators, so 2500000 shows as "2,500,000"
							// with the current culture's separator.
							strNotification = string.Format("Bitrate {0:0,0} bits/s", ret); // Display hint in notify Icon
						} else {
							strNotification = "Bitrate: N/A";
						}
					}
					else if (cmd == CONFIG_HW_ENCODER) {
						ret = recvCmd.SetHardwareEncoder(val1);
						// Any non-zero reply is shown as enabled.
						if (ret == 0) {
							strNotification = "H/W encoder: N/A"; // Display hint in notify Icon
						} else {
							strNotification = "Enable Intel H/W encoder"; // Display hint in notify Icon
						}
					}
					else if (cmd == CONFIG_WIN7_AERO) {
						ret = recvCmd.SetEnableWin7Aero(val1);
						if (ret == 0) {
							strNotification = "Disable Win7 Aero"; // Display hint in notify Icon
						} else {
							strNotification = "Enable Win7 Aero"; // Display hint in notify Icon
						}
					}
					else if (cmd == START_MEDIA) {
						recvCmd.StartMedia(val1, val2);
						strNotification = "Starting Streamer ..."; // Display hint in notify Icon
					}
					else if (cmd == STOP_MEDIA) {
						recvCmd.StopMedia();
						strNotification = "Stopping Streamer ..."; // Display hint in notify Icon
					}	
				}
			} catch (Exception ex) {
				Console.WriteLine(ex);
			}
			return strNotification;
		}
		
		private void HintForm_Load(object sender, System.EventArgs e)
		{
			// Start and stop keep the balloon up for 1000 ms, other commands for 500 ms.
			int millsecond = 500;
			// Notification UI for notification time ...
			if (iAction == START_MEDIA || iAction == STOP_MEDIA) {
				millsecond = 1000;
			}

			notifyIconPeerMedia.ShowBalloonTip(millsecond);
			// Sleep blocks the UI thread for the whole balloon time; hiding the icon afterwards
			// removes it from the tray before the process exits.
			Thread.Sleep(millsecond);
			notifyIconPeerMedia.Visible = false;
			Application.Exit();
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				if (containerPeerMedia != null)
				{
					notifyIconPeerMedia.Icon.Dispose();
					containerPeerMedia.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Text = "Form1";
		}
	}
}
