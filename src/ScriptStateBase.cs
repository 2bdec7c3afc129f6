/*
 * Works out which project folder to scan and raises the progress events used by SaveScriptState.
 * The constructor sets searchDir to the project's folder and projectDir to the folder holding
 * Projects, asking the user through SelectProject when there are several projects. FoundProject
 * becomes true only when every step succeeds.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace SaveScriptState
{
	public class ScriptStateBase
	{
		protected string searchDir;
		protected string projectDir;
		protected bool FoundProject { get; set; }
		public event EventHandler StartProgress;
		public event EventHandler<ProgressEventHandler> Progress;
		public event EventHandler EndProgress;
		public ScriptStateBase(string[] args)
		{
			FoundProject = false;
			if (args.Length == 0)
			{
				// Use default of parent directory of executable
				DirectoryInfo di = Directory.GetParent(Assembly.GetExecutingAssembly().Location);
				searchDir = di.FullName;
			}
			else
			{
				searchDir = args[0];
			}
			// Dropping a trailing backslash keeps the prefix tests and Substring(Length + 1) in
			// FormatFileName aligned.
			if (searchDir.EndsWith("\\"))
			{
				searchDir = searchDir.Substring(0, searchDir.Length - 1);
			}
			// Allow for either a "Script" directory containing a "Projects" directory
			// Or a "Projects" directory containing multiple projects
			DirectoryInfo di2 = Directory.GetParent(searchDir);
			// For C:\WB\Projects\P the parent is Projects, so projectDir becomes C:\WB.
			if (di2.Name.Equals("Projects", StringComparison.OrdinalIgnoreCase))
			{
				projectDir = di2.Parent.FullName;
			}
			else
			{
				string pDir = Path.Combine(searchDir, "Projects");
				if (!Directory.Exists(pDir))
				{
					// Without a Projects folder FoundProject stays false and SaveState does
					// nothing.
					return;
				}
				projectDir = searchDir;
				searchDir = SelectProjectDir(pDir);
				if (string.IsNullOrEmpty(searchDir))
				{
					return;
				}
			}
			string scriptProject = Path.Combine(searchDir, "script.project");
			StringBuilder buf = new StringBuilder(5);
			Win32.GetPrivateProfileString("Variables", "%API_TYPE%", "", buf, buf.Capacity, scriptProject);
			// Set as API_TYPE so that LoadFile can expand %API_TYPE% in interface section names.
			Environment.SetEnvironmentVariable("API_TYPE", buf.ToString());
			FoundProject = true;
		}
		public ScriptStateBase()
		{
		}
		/// <summary>
		/// Returns the only project without showing the dialog; otherwise returns the user's
		/// choice, or an empty string if the dialog is not confirmed.
		/// </summary>
		protected string SelectProjectDir(string projectDir)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			using (SelectProject sp = new SelectProject())
			{
				// If only one project.
				string dir = sp.FindProjects(projectDir);
				if (!string.IsNullOrEmpty(dir))
				{
					return dir;
				}
				if (sp.ShowDialog() != DialogResult.OK)
				{
					return string.Empty;
				}
				return sp.ProjectDir;
			}
		}
		protected virtual void OnStartProgress()
		{
			// Copying the delegate first avoids calling a handler list that turns null between the
			// check and the call.
			EventHandler handler = StartProgress;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
		protected virtual void OnProgress (string scriptName)
		{
			EventHandler<ProgressEventHandler> handler = Progress;
			if (handler != null)
			{
				ProgressEventHandler e = new ProgressEventHandler();
				e.ScriptName = scriptName;
				// Invoke the event
				handler(this, e);
			}
		}
		protected virtual void OnEndProgress()
		{
			EventHandler handler = EndProgress;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}
	/// <summary>
	/// Event data carrying the file name of the script being saved.
	/// </summary>
	public class ProgressEventHandler : EventArgs
	{
		public string ScriptName { get; set; }
	}
}
