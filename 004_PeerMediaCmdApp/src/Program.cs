using System;
using System.Windows.Forms;

namespace PeerMediaCmdApp
{
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			try
			{
				Application.Run(new HintForm(args));
			}
			// Under Mono, Application.Exit() in HintForm_Load disposes the form before Run shows it.
			catch (ObjectDisposedException)
			{
			}
		}
	}
}
