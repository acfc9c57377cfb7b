using System;
using System.Windows.Forms;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace PeerMediaApp
{
    static class Program
    {
        /// <summary>
        /// The form is built first, so the service signs in once before other processes can reach
        /// the command object at ipc://ServerChannel/RemoteObject.
        /// </summary>
        [STAThread]
        static void Main()
        {
            PeerMediaForm form = new PeerMediaForm();

            ChannelServices.RegisterChannel(new IpcServerChannel("ServerChannel"), false);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(PeerMediaManager.PeerMediaCmdReceiver), "RemoteObject", WellKnownObjectMode.Singleton);

            Application.Run(form);
        }
    }
}
