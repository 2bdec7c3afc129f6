/*
 * Dialog for choosing one project under a Projects folder. FindProjects must run before the dialog
 * is shown. It searches the folder recursively for script.project files, lists each one whose
 * %ProjectName% is non-empty, and returns that project's directory when exactly one is found.
 * Double-clicking an item or pressing Select confirms the choice, and FormClosing copies the
 * selected item's directory into ProjectDir.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace SaveScriptState
{
	public class SelectProject : Form
	{
		internal class Project
		{
			public Project(string name, string dir)
			{
				Name = name;
				Directory = dir;
			}
			/// <summary>
			/// The list box shows this text, so each item appears by its project name.
			/// </summary>
			public override string ToString()
			{
			    return Name;
			}
			public string Directory { get; set; }
			public string Name { get; set; }
		}
		System.ComponentModel.IContainer components = null;
		public SelectProject()
		{
			InitializeComponent();
			ProjectDir = string.Empty;
		}
		public string FindProjects(string dir)
		{
			ProjectsDir = dir;
			StringBuilder buf = new StringBuilder(255);
			string[] files = Directory.GetFiles(ProjectsDir, "script.project", SearchOption.AllDirectories);
			foreach (var file in files)
			{
				// A zero return means the name is missing or empty, so that file is not listed.
				if (Win32.GetPrivateProfileString("Variables", "%ProjectName%", "", buf, buf.Capacity, file) > 0)
				{
					lstProjects.Items.Add(new Project(buf.ToString(), Directory.GetParent(file).FullName));
				}
			}
			if (lstProjects.Items.Count == 1)
			{
				return (lstProjects.Items[0] as Project).Directory;
			}
			return string.Empty;
		}
		private void SelectProject_Load(object sender, EventArgs e)
		{

		}

		private void SelectProject_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (lstProjects.SelectedIndex != -1)
			{
				ProjectDir = (lstProjects.SelectedItem as Project).Directory;
			}
		}

		private void lstProjects_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			int index = lstProjects.IndexFromPoint(e.Location);
			if (index != -1)
			{
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		private void btnSelect_Click(object sender, EventArgs e)
		{
			// Setting DialogResult on a modal form closes it, which raises FormClosing.
			DialogResult = DialogResult.OK;
		}
		public string ProjectsDir { get; set; }
		public string ProjectDir { get; set; }
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.lstProjects = new System.Windows.Forms.ListBox();
			this.btnSelect = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(24, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(48, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Projects:";
			// 
			// lstProjects
			// 
			this.lstProjects.FormattingEnabled = true;
			this.lstProjects.Location = new System.Drawing.Point(78, 24);
			this.lstProjects.Name = "lstProjects";
			this.lstProjects.Size = new System.Drawing.Size(159, 108);
			this.lstProjects.TabIndex = 1;
			this.lstProjects.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lstProjects_MouseDoubleClick);
			// 
			// btnSelect
			// 
			this.btnSelect.Location = new System.Drawing.Point(116, 156);
			this.btnSelect.Name = "btnSelect";
			this.btnSelect.Size = new System.Drawing.Size(75, 23);
			this.btnSelect.TabIndex = 2;
			this.btnSelect.Text = "Select";
			this.btnSelect.UseVisualStyleBackColor = true;
			this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
			// 
			// SelectProject
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(298, 199);
			this.Controls.Add(this.btnSelect);
			this.Controls.Add(this.lstProjects);
			this.Controls.Add(this.label1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectProject";
			this.Text = "Select Winbuilder Project";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SelectProject_FormClosing);
			this.Load += new System.EventHandler(this.SelectProject_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListBox lstProjects;
		private System.Windows.Forms.Button btnSelect;
	}
}
