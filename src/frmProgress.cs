/*
 * Shows a fixed-size window whose caption is set once through SetTitle and whose single label
 * names the current script, so the caller can update it between steps while doing all the work on
 * its own thread.
 */
using System.Windows.Forms;

namespace SaveScriptState
{
	public class frmProgress : Form
	{
		System.ComponentModel.IContainer components = null;
		public frmProgress()
		{
			InitializeComponent();
		}
		public void SetTitle(string title)
		{
			Text = title;
		}
		/// <summary>
		/// Saving runs on this thread with no message loop, so the window is painted here.
		/// </summary>
		public void SetScript(string scriptName)
		{
			lblScript.Text = scriptName;
			Application.DoEvents();
		}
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
			this.lblScript = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblScript
			// 
			this.lblScript.Location = new System.Drawing.Point(24, 24);
			this.lblScript.Name = "lblScript";
			this.lblScript.Size = new System.Drawing.Size(250, 13);
			this.lblScript.TabIndex = 0;
			// 
			// frmProgress
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(298, 61);
			this.Controls.Add(this.lblScript);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmProgress";
			this.ResumeLayout(false);
		}
		private System.Windows.Forms.Label lblScript;
	}
}
