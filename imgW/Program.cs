using System;
using System.Windows.Forms;

namespace imgW
{
	static class Program
	{
		/// <summary>
		/// Opens the main window with each file named on the command line.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			MainForm f = new MainForm();
			foreach (string file in args) {
				f.OpenFile(file);
			}
			Application.Run(f);
		}
	}
}
