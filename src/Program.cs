/*
 * Starts the application by running frmMAIN's message loop with visual styles enabled.
 */
using System;
using System.Windows.Forms;

namespace cctalk_Config
{
	internal static class Program
	{
		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new frmMAIN());
		}
	}
}
