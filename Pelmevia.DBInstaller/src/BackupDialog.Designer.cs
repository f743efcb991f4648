namespace Pelmevia.DBInstaller
{
	partial class BackupDialog
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button btnDoBackup;
		private System.Windows.Forms.Button btnSelectLocation;
		private System.Windows.Forms.Button btnSkipBackup;
		private System.Windows.Forms.RichTextBox lblInstructions;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnDoBackup = new System.Windows.Forms.Button();
			this.btnSelectLocation = new System.Windows.Forms.Button();
			this.btnSkipBackup = new System.Windows.Forms.Button();
			this.lblInstructions = new System.Windows.Forms.RichTextBox();
			this.SuspendLayout();
			// 
			// btnDoBackup
			// 
			this.btnDoBackup.Location = new System.Drawing.Point(44, 217);
			this.btnDoBackup.Name = "btnDoBackup";
			this.btnDoBackup.Size = new System.Drawing.Size(89, 60);
			this.btnDoBackup.TabIndex = 0;
			this.btnDoBackup.Text = "Backup Database Now";
			this.btnDoBackup.UseVisualStyleBackColor = true;
			this.btnDoBackup.Click += new System.EventHandler(this.btnDoBackup_Click);
			// 
			// btnSelectLocation
			// 
			this.btnSelectLocation.Location = new System.Drawing.Point(184, 217);
			this.btnSelectLocation.Name = "btnSelectLocation";
			this.btnSelectLocation.Size = new System.Drawing.Size(89, 60);
			this.btnSelectLocation.TabIndex = 1;
			this.btnSelectLocation.Text = "Backup to Different Location";
			this.btnSelectLocation.UseVisualStyleBackColor = true;
			this.btnSelectLocation.Click += new System.EventHandler(this.btnSelectLocation_Click);
			// 
			// btnSkipBackup
			// 
			this.btnSkipBackup.Location = new System.Drawing.Point(324, 217);
			this.btnSkipBackup.Name = "btnSkipBackup";
			this.btnSkipBackup.Size = new System.Drawing.Size(89, 60);
			this.btnSkipBackup.TabIndex = 2;
			this.btnSkipBackup.Text = "Skip Backup";
			this.btnSkipBackup.UseVisualStyleBackColor = true;
			this.btnSkipBackup.Click += new System.EventHandler(this.btnSkipBackup_Click);
			// 
			// lblInstructions
			// 
			this.lblInstructions.Location = new System.Drawing.Point(12, 12);
			this.lblInstructions.Name = "lblInstructions";
			this.lblInstructions.Size = new System.Drawing.Size(429, 199);
			this.lblInstructions.TabIndex = 4;
			this.lblInstructions.Text = "";
			// 
			// BackupDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(453, 290);
			this.Controls.Add(this.lblInstructions);
			this.Controls.Add(this.btnSkipBackup);
			this.Controls.Add(this.btnSelectLocation);
			this.Controls.Add(this.btnDoBackup);
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(461, 324);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(461, 324);
			this.Name = "BackupDialog";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "BackupDialog";
			this.Load += new System.EventHandler(this.BackupDialog_Load);
			this.ResumeLayout(false);

		}

		#endregion

	}
}
