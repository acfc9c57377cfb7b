using System;
using System.Windows.Forms;

namespace PeerMediaApp
{
	static class Program
	{
		/// <summary>
		/// Windows Forms expects its UI thread to run in a single-threaded apartment.
		/// </summary>
		[STAThread]
		static void Main(String[] args)
		{
			Application.Run(new PeerMediaForm(args));
		}
	}
}
