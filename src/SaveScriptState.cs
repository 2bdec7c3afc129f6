/*
 * Writes a snapshot of a project's script choices and interface settings to a state.ini file.
 * SaveState() opens the output and brackets the work with progress events. SaveState(StreamWriter)
 * handles script.project first, then walks folders with ScanDirectory, which processes each
 * .script file and follows each .link file to its target. The per-file SaveState reads lines
 * through LoadFile and writes only chosen entries, under headers of the form [relative
 * path,section]. searchDir and projectDir come from the base constructor.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace SaveScriptState
{
	public class SaveScriptState : ScriptStateBase
	{
		/// <summary>
		/// Prefix of a script line that names an extra interface section; the text after it, up to
		/// a space or comma, is the section name.
		/// </summary>
		const string AlternateInterface = "IniWrite,%ScriptFile%,Main,Interface,";
		public SaveScriptState(string[] args)
			:base(args)
		{
		}
		public SaveScriptState()
		{
		}
		/// <summary>
		/// Returns every line of the file and adds to sections, upper-cased and without duplicates,
		/// each name found after AlternateInterface. For example
		/// 'IniWrite,%ScriptFile%,Main,Interface,Interface2 x' adds INTERFACE2. A name containing %
		/// is expanded first, for instance with the API_TYPE variable set by the base constructor.
		/// </summary>
		List<string> LoadFile(string path, ref Dictionary<string, int> sections)
		{
			List<string> lines = new List<string>();
			using (StreamReader sr = new StreamReader(path))
			{
				string line;
				while ((line = sr.ReadLine()) != null)
				{
					lines.Add(line);
					int startPos = line.IndexOf(AlternateInterface, StringComparison.CurrentCultureIgnoreCase);
					if (startPos >= 0)
					{
						startPos += AlternateInterface.Length;
						int endPos = line.IndexOfAny(new char[] {' ', ','}, startPos);
						string intName;
						if (endPos < 0)
						{
							intName = line.Substring(startPos);
						}
						else
						{
							intName = line.Substring(startPos, endPos - startPos);
						}
						startPos = intName.IndexOf('%');
						if (startPos >= 0)
						{
							intName = Environment.ExpandEnvironmentVariables(intName);
						}
						if (!sections.ContainsKey(intName.ToUpper()))
						{
							sections.Add(intName.ToUpper(), 0);
						}
					}
				}
				sr.Close();
			}
			return lines;
		}
		public void ScanDirectory(DirectoryInfo di, StreamWriter sw)
		{
			Dictionary<string, int> sections = new Dictionary<string,int>();
			foreach (var fi in di.GetFiles())
			{
				bool script = fi.Extension.Equals(".script", StringComparison.OrdinalIgnoreCase);
				if (script || fi.Extension.Equals(".link", StringComparison.OrdinalIgnoreCase))
				{
					// The raw lines are returned so that a .link file's link= entry can be read
					// below.
					var list = SaveState(fi.FullName, sections, sw, false);
					if (!script)
					{
						var linkLine = list.FirstOrDefault(f => f.StartsWith("link=", StringComparison.OrdinalIgnoreCase));
						if (linkLine != null)
						{
							// Text after 'link='. A value whose second character is not a colon
							// counts as relative and is joined to projectDir, so Projects\a.script
							// becomes projectDir\Projects\a.script.
							string scriptFile = linkLine.Substring(5);
							if (scriptFile.Length < 2 || !scriptFile.Substring(1,1).Equals(":"))
							{
								scriptFile = Path.Combine(projectDir, scriptFile);
							}
							if (File.Exists(scriptFile))
							{
								SaveState(scriptFile, sections, sw);
							}
						}
					}
				}
			}
			foreach (var di2 in di.GetDirectories())
			{
				ScanDirectory(di2, sw);
			}
		}
		/// <summary>
		/// Shortens a path for the section header, trying searchDir before projectDir. With
		/// searchDir C:\WB\Projects\P, C:\WB\Projects\P\Build\a.script becomes Build\a.script; a
		/// path under neither folder stays whole.
		/// </summary>
		string FormatFileName(string filename)
		{
			if (filename.StartsWith(searchDir + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
			{
				return filename.Substring(searchDir.Length + 1);
			}
			else if (filename.StartsWith(projectDir + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
			{
				return filename.Substring(projectDir.Length + 1);
			}
			return filename;
		}
		public List<string> SaveState(string filename, Dictionary<string, int> dict, StreamWriter sw, bool saveVariables = false)
		{
			Trace.WriteLine(filename);
			// The dictionary is shared across files, so it is reset here; INTERFACE is always kept
			// along with the names LoadFile finds in this file.
			dict.Clear();
			dict.Add("Interface".ToUpper(), 0);
			List<string> lines = LoadFile(filename, ref dict);
			string member = FormatFileName(filename);
			var fi = new FileInfo(filename);
			OnProgress(fi.Name);
			IN_SECTION status = IN_SECTION.None;
			for (int i = 0; i < lines.Count; ++i)
			{
				string tLine = lines[i].Trim();
				if (tLine.StartsWith("["))
				{
					// Treats the last character of the trimmed header as the closing bracket; the
					// original case goes to the output, while the upper-case copy drives matching.
					string rawSection = tLine.Substring(1, tLine.Length - 2);
					string section = rawSection.ToUpper();
					if (section == "MAIN")
					{
						sw.WriteLine("[" + member + "," + rawSection + "]");
						status = IN_SECTION.InMain;
					}
					else if (section == "VARIABLES")
					{
						if (saveVariables)
						{
							sw.WriteLine("[" + member + "," + rawSection + "]");
							status = IN_SECTION.InVariables;
						}
						else
						{
							status = IN_SECTION.None;
						}
					}
					else if (dict.ContainsKey(section))
					{
						sw.WriteLine("[" + member + "," + rawSection + "]");
						status = IN_SECTION.InInterface;
					}
					else
					{
						status = IN_SECTION.None;
					}
				}
				else
				{
					// Blank lines, and lines under skipped sections, write nothing.
					if (status != IN_SECTION.None && tLine.Length > 0)
					{
						switch (status)
						{
							case IN_SECTION.InMain:
								ProcessMainElement(tLine, sw);
								break;
							case IN_SECTION.InVariables:
								ProcessVariablesElement(tLine, sw);
								break;
							case IN_SECTION.InInterface:
								ProcessInterfaceElement(tLine, sw);
								break;
						}
					}
				}
			}
			return lines;
		}
		void ProcessMainElement(string line, StreamWriter sw)
		{
			// From Main only the Selected and Mandatory keys are copied, matched by key name
			// without regard to case.
			string element = line.Split('=')[0].Trim();
			string eUp = element.ToUpper();
			if ((eUp == "SELECTED") || eUp == "MANDATORY")
			{
				sw.WriteLine(line);
			}
		}
		void ProcessVariablesElement(string line, StreamWriter sw)
		{
			sw.WriteLine(line);
		}
		void ProcessInterfaceElement(string line, StreamWriter sw)
		{
			// Lines starting with // or ## are dropped from interface sections.
			if (line.StartsWith("//") || line.StartsWith("##"))
			{
				return;
			}
			sw.WriteLine(line);
		}
		public void SaveState()
		{
			if (!FoundProject)
			{
				return;
			}
			try
			{
				StringBuilder buf = new StringBuilder(255);
				// Output goes to %LOCALAPPDATA%\Winbuilder\<ProjectName>\state.ini, where
				// ProjectName is read from the Variables section of script.project; an existing
				// state.ini is overwritten.
				string winbuilderDir = Path.Combine(Environment.GetEnvironmentVariable("LOCALAPPDATA"), "Winbuilder");
				string scriptProject = Path.Combine(searchDir, "script.project");
				Win32.GetPrivateProfileString("Variables", "%ProjectName%", "", buf, buf.Capacity, scriptProject);
				string dir = Path.Combine(winbuilderDir, buf.ToString());
				if (!Directory.Exists(dir))
				{
					Directory.CreateDirectory(dir);
				}
				using (StreamWriter sw = new StreamWriter(Path.Combine(dir, "state.ini")))
				{
					OnStartProgress();
					// EndProgress runs in finally so the progress window closes even when scanning
					// throws; the exception then reaches the message box below.
					try
					{
						SaveState(sw);
					}
					finally
					{
						OnEndProgress();
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Save Script State", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		public void SaveState(StreamWriter sw)
		{
			string scriptProject = Path.Combine(searchDir, "script.project");
			DirectoryInfo di = new DirectoryInfo(searchDir);
			// script.project is the only file saved together with its Variables section.
			SaveState(scriptProject, new Dictionary<string, int>(), sw, true);
			ScanDirectory(di, sw);
			// Sibling folders of searchDir are scanned as well, skipping searchDir itself because
			// it was scanned above.
			foreach (var di2 in di.Parent.GetDirectories())
			{
				if (!di2.Name.Equals(di.Name, StringComparison.OrdinalIgnoreCase))
				{
					ScanDirectory(di2, sw);
				}
			}
		}
		/// <summary>
		/// Kind of section the current line belongs to; None skips lines until the next header.
		/// </summary>
		enum IN_SECTION
		{
			InMain,
			InVariables,
			InInterface,
			None
		}
	}
}
