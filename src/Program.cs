/*
 * Runs the save for the folder given on the command line and links its three progress events to a
 * progress window. The window is created when saving starts, shows each script's name, and is
 * closed at the end.
 */
using System;
using System.Windows.Forms;

namespace SaveScriptState
{
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			SaveScriptState sss = new SaveScriptState(args);
			sss.StartProgress += State_StartProgress;
			sss.Progress += State_Progress;
			sss.EndProgress += State_EndProgress;
			sss.SaveState();
		}
		static void State_StartProgress(object sender, EventArgs e)
		{
			Progress = new frmProgress();
			Progress.SetTitle("Save Script State");
			Progress.Show();
		}
		static void State_Progress(object sender, ProgressEventHandler e)
		{
			Progress.SetScript(e.ScriptName);
		}
		static void State_EndProgress(object sender, EventArgs e)
		{
			Progress.Close();
		}
		static frmProgress Progress { get; set; }
	}
}
