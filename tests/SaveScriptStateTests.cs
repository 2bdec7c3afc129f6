/*
 * Runs SaveScriptState against throwaway script trees under a unique temp folder and checks the
 * state.ini files it writes, the progress events it raises and how it settles on a project. The
 * constructor points LOCALAPPDATA into that folder so all output stays inside it, and Dispose
 * removes it. Windows opened during SaveState are handled by WinForms timers, whose ticks run
 * while those windows pump messages, so each dialog is answered from inside the blocking SaveState
 * call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SaveScriptState.Tests
{
	public class SaveScriptStateTests : IDisposable
	{
		readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		readonly string localAppData;
		public SaveScriptStateTests()
		{
			localAppData = Path.Combine(root, "local");
			// Set for the whole process and left uncreated, so a test can tell whether anything
			// was written at all.
			Environment.SetEnvironmentVariable("LOCALAPPDATA", localAppData);
		}
		public void Dispose()
		{
			Directory.Delete(root, true);
		}
		/// <summary>
		/// Returns the file's folder, e.g. root/W/Projects/P1 for its script.project, which is the
		/// path form SaveScriptState is given.
		/// </summary>
		string Write(string path, params string[] lines)
		{
			path = Path.Combine(root, path);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllLines(path, lines);
			return Path.GetDirectoryName(path);
		}
		string WriteProject(string dir, string name)
		{
			return Write(Path.Combine(dir, "script.project"), "[Main]", "Selected=True", "[Variables]", "%ProjectName%=" + name);
		}
		/// <summary>
		/// Projects/P1 with one script, a sibling Projects/Tools holding a .link to Shared/s.script.
		/// </summary>
		string WriteDemo()
		{
			string project = Write("W/Projects/P1/script.project", "[Main]", "Title=Demo", "Selected=True", "[Variables]", "%ProjectName%=Demo", "%API_TYPE%=2", "[Interface]", "pText=a");
			Write("W/Projects/P1/Apps/a.script", "[Main]", "Title=A", "Selected=False", " Mandatory = True", "[Variables]", "%x%=1",
				"[Interface]", "// comment", "## comment", "box=1", "", "[Page2]", "c=3", "[Process]",
				"IniWrite,%ScriptFile%,Main,Interface,Page2", "IniWrite,%ScriptFile%,Main,Interface,Int%API_TYPE% x", "[Int2]", "d=4", "[Other]", "e=5");
			Write("W/Projects/Tools/t.link", "[Main]", "Selected=True", "Link=Shared\\s.script");
			Write("W/Shared/s.script", "[Main]", "Selected=None", "[Interface]", "s=1");
			return project;
		}
		/// <summary>
		/// Single throws unless exactly one state.ini sits in a folder named after the project.
		/// </summary>
		string[] StateOf(string projectName)
		{
			return File.ReadAllLines(Directory.GetFiles(localAppData, "state.ini", SearchOption.AllDirectories)
				.Single(f => Path.GetFileName(Path.GetDirectoryName(f)) == projectName));
		}
		/// <summary>
		/// Once the dialog is shown, records the names it lists, selects "Second" and answers it.
		/// </summary>
		List<string> AnswerDialog(Timer timer, Action<SelectProject> answer)
		{
			// Returned at once but filled only on the tick, so callers read it after SaveState
			// returns; stopping the timer first makes the answer run only once.
			var listed = new List<string>();
			timer.Tick += (s, e) =>
			{
				var sp = Application.OpenForms.OfType<SelectProject>().FirstOrDefault();
				if (sp != null && sp.Visible)
				{
					timer.Stop();
					var lstProjects = sp.Controls.OfType<ListBox>().Single();
					listed.AddRange(lstProjects.Items.Cast<object>().Select(p => p.ToString()));
					// IndexOf yields -1 when "Second" is absent, which leaves nothing selected.
					lstProjects.SelectedIndex = listed.IndexOf("Second");
					answer(sp);
				}
			};
			timer.Start();
			return listed;
		}

		[Fact]
		public void SavesTheKeptSectionsOfEachScript()
		{
			new SaveScriptState(new[] { WriteDemo() }).SaveState();
			string a = Path.Combine("Apps", "a.script");
			string link = Path.Combine("Projects", "Tools", "t.link");
			// Project first, then its scripts, then the link and the file it names. Titles,
			// comments, the blank line, [Process], [Other] and a.script's [Variables] are dropped,
			// the padded Mandatory line comes back trimmed, and [Page2] and [Int2] are kept
			// because the IniWrite lines name them, Int%API_TYPE% resolving through %API_TYPE%=2.
			Assert.Equal(new[]
			{
				"[script.project,Main]", "Selected=True",
				"[script.project,Variables]", "%ProjectName%=Demo", "%API_TYPE%=2",
				"[script.project,Interface]", "pText=a",
				"[" + a + ",Main]", "Selected=False", "Mandatory = True",
				"[" + a + ",Interface]", "box=1",
				"[" + a + ",Page2]", "c=3",
				"[" + a + ",Int2]", "d=4",
				"[" + link + ",Main]", "Selected=True",
				"[Shared\\s.script,Main]", "Selected=None",
				"[Shared\\s.script,Interface]", "s=1",
			}, StateOf("Demo"));
		}

		[Fact]
		public void ReportsProgressForEachSavedFileInOrder()
		{
			var sss = new SaveScriptState(new[] { WriteDemo() });
			var events = new List<string>();
			sss.StartProgress += (s, e) => events.Add("start");
			sss.Progress += (s, e) => events.Add(e.ScriptName);
			sss.EndProgress += (s, e) => events.Add("end");
			sss.SaveState();
			Assert.Equal(new[] { "start", "script.project", "a.script", "t.link", "s.script", "end" }, events);
			// A script that cannot be read still ends the progress, and the error is shown.
			events.Clear();
			var shown = new List<string>();
			// Holding s.script open with no sharing makes its read fail partway through the run.
			using (new FileStream(Path.Combine(root, "W/Shared/s.script"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
			using (var timer = new Timer { Interval = 50 })
			{
				timer.Tick += (s, e) =>
				{
					// Records and closes every open form; the assertion below expects exactly one,
					// the error box.
					foreach (var box in Application.OpenForms.Cast<Form>().ToList())
					{
						shown.Add(box.Text);
						box.Close();
					}
				};
				timer.Start();
				sss.SaveState();
			}
			Assert.Equal(new[] { "start", "script.project", "a.script", "t.link", "end" }, events);
			Assert.Equal(new[] { "Save Script State" }, shown);
		}

		[Fact]
		public void TakesTheOnlyNamedProjectFromTheFolderHoldingProjects()
		{
			WriteProject("W/Projects/P1", "Solo");
			// An empty %ProjectName% is passed over, leaving Solo as the only choice, so the run
			// needs no dialog.
			Write("W/Projects/Unnamed/script.project", "[Variables]", "%ProjectName%=");
			new SaveScriptState(new[] { Path.Combine(root, "W") }).SaveState();
			Assert.Equal(new[] { "[script.project,Main]", "Selected=True", "[script.project,Variables]", "%ProjectName%=Solo" }, StateOf("Solo"));
		}

		[Fact]
		public void SavesTheProjectPickedInTheDialog()
		{
			WriteProject("W/Projects/P1", "First");
			WriteProject("W/Projects/P2", "Second");
			using (var timer = new Timer { Interval = 50 })
			{
				var listed = AnswerDialog(timer, sp => sp.Controls.OfType<Button>().Single().PerformClick());
				new SaveScriptState(new[] { Path.Combine(root, "W") }).SaveState();
				// Listing order is not checked, hence the sort.
				Assert.Equal(new[] { "First", "Second" }, listed.OrderBy(n => n));
			}
			Assert.Contains("%ProjectName%=Second", StateOf("Second"));
		}

		[Fact]
		public void WritesNothingWithoutAProject()
		{
			// A script.project outside any Projects folder, and later a dialog closed without a
			// choice, must both leave LOCALAPPDATA uncreated.
			WriteProject("Loose", "Loose");
			new SaveScriptState(new[] { Path.Combine(root, "Loose") }).SaveState();
			WriteProject("W/Projects/P1", "First");
			WriteProject("W/Projects/P2", "Second");
			using (var timer = new Timer { Interval = 50 })
			{
				AnswerDialog(timer, sp => sp.Close());
				new SaveScriptState(new[] { Path.Combine(root, "W") }).SaveState();
			}
			Assert.False(Directory.Exists(localAppData));
		}
	}
}
