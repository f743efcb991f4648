namespace Pelmevia.DBInstaller
{
	partial class ProvideInfo
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Panel panelServerLogin;
		private System.Windows.Forms.GroupBox grpDbInfo;
		private System.Windows.Forms.TextBox tbPassword;
		private System.Windows.Forms.TextBox tbLogin;
		private System.Windows.Forms.Label lblDBPassword;
		private System.Windows.Forms.Label lblDBLogin;
		private System.Windows.Forms.ComboBox cbInstance;
		private System.Windows.Forms.Label lblInstance;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.GroupBox WtSeparator;
		private System.Windows.Forms.Button btnNext;
		private System.Windows.Forms.CheckBox chkIntegratedSecurity;
		private System.Windows.Forms.Label lblInstruction;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.panelServerLogin = new System.Windows.Forms.Panel();
			this.lblInstruction = new System.Windows.Forms.Label();
			this.grpDbInfo = new System.Windows.Forms.GroupBox();
			this.chkIntegratedSecurity = new System.Windows.Forms.CheckBox();
			this.tbPassword = new System.Windows.Forms.TextBox();
			this.tbLogin = new System.Windows.Forms.TextBox();
			this.lblDBPassword = new System.Windows.Forms.Label();
			this.lblDBLogin = new System.Windows.Forms.Label();
			this.cbInstance = new System.Windows.Forms.ComboBox();
			this.lblInstance = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.WtSeparator = new System.Windows.Forms.GroupBox();
			this.btnNext = new System.Windows.Forms.Button();
			this.panelServerLogin.SuspendLayout();
			this.grpDbInfo.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelServerLogin
			// 
			this.panelServerLogin.BackColor = System.Drawing.Color.Transparent;
			this.panelServerLogin.Controls.Add( this.lblInstruction );
			this.panelServerLogin.Controls.Add( this.grpDbInfo );
			this.panelServerLogin.Location = new System.Drawing.Point( 12, 12 );
			this.panelServerLogin.Name = "panelServerLogin";
			this.panelServerLogin.Size = new System.Drawing.Size( 361, 300 );
			this.panelServerLogin.TabIndex = 19;
			// 
			// lblInstruction
			// 
			this.lblInstruction.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.lblInstruction.Location = new System.Drawing.Point( 3, 9 );
			this.lblInstruction.Name = "lblInstruction";
			this.lblInstruction.Size = new System.Drawing.Size( 350, 65 );
			this.lblInstruction.TabIndex = 5;
			this.lblInstruction.Text = "label1";
			// 
			// grpDbInfo
			// 
			this.grpDbInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.grpDbInfo.Controls.Add( this.chkIntegratedSecurity );
			this.grpDbInfo.Controls.Add( this.tbPassword );
			this.grpDbInfo.Controls.Add( this.tbLogin );
			this.grpDbInfo.Controls.Add( this.lblDBPassword );
			this.grpDbInfo.Controls.Add( this.lblDBLogin );
			this.grpDbInfo.Controls.Add( this.cbInstance );
			this.grpDbInfo.Controls.Add( this.lblInstance );
			this.grpDbInfo.Location = new System.Drawing.Point( 3, 77 );
			this.grpDbInfo.Name = "grpDbInfo";
			this.grpDbInfo.Size = new System.Drawing.Size( 355, 210 );
			this.grpDbInfo.TabIndex = 4;
			this.grpDbInfo.TabStop = false;
			// 
			// chkIntegratedSecurity
			// 
			this.chkIntegratedSecurity.Location = new System.Drawing.Point( 35, 176 );
			this.chkIntegratedSecurity.Name = "chkIntegratedSecurity";
			this.chkIntegratedSecurity.Size = new System.Drawing.Size( 261, 24 );
			this.chkIntegratedSecurity.TabIndex = 7;
			this.chkIntegratedSecurity.Text = "** Security";
			this.chkIntegratedSecurity.UseVisualStyleBackColor = true;
			// 
			// tbPassword
			// 
			this.tbPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.tbPassword.Location = new System.Drawing.Point( 35, 141 );
			this.tbPassword.Name = "tbPassword";
			this.tbPassword.Size = new System.Drawing.Size( 304, 20 );
			this.tbPassword.TabIndex = 5;
			this.tbPassword.UseSystemPasswordChar = true;
			// 
			// tbLogin
			// 
			this.tbLogin.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.tbLogin.Location = new System.Drawing.Point( 35, 90 );
			this.tbLogin.Name = "tbLogin";
			this.tbLogin.Size = new System.Drawing.Size( 304, 20 );
			this.tbLogin.TabIndex = 4;
			// 
			// lblDBPassword
			// 
			this.lblDBPassword.Location = new System.Drawing.Point( 6, 121 );
			this.lblDBPassword.Name = "lblDBPassword";
			this.lblDBPassword.Size = new System.Drawing.Size( 244, 17 );
			this.lblDBPassword.TabIndex = 3;
			this.lblDBPassword.Text = "label1";
			// 
			// lblDBLogin
			// 
			this.lblDBLogin.Location = new System.Drawing.Point( 6, 70 );
			this.lblDBLogin.Name = "lblDBLogin";
			this.lblDBLogin.Size = new System.Drawing.Size( 244, 17 );
			this.lblDBLogin.TabIndex = 2;
			this.lblDBLogin.Text = "label1";
			// 
			// cbInstance
			// 
			this.cbInstance.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.cbInstance.FormattingEnabled = true;
			this.cbInstance.Location = new System.Drawing.Point( 35, 39 );
			this.cbInstance.Name = "cbInstance";
			this.cbInstance.Size = new System.Drawing.Size( 304, 21 );
			this.cbInstance.TabIndex = 1;
			// 
			// lblInstance
			// 
			this.lblInstance.Location = new System.Drawing.Point( 6, 19 );
			this.lblInstance.Name = "lblInstance";
			this.lblInstance.Size = new System.Drawing.Size( 244, 17 );
			this.lblInstance.TabIndex = 0;
			this.lblInstance.Text = "label1";
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point( 298, 323 );
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size( 75, 23 );
			this.btnCancel.TabIndex = 22;
			this.btnCancel.Text = "** &Cancel";
			this.btnCancel.Click += new System.EventHandler( this.btnCancel_Click );
			// 
			// WtSeparator
			// 
			this.WtSeparator.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.WtSeparator.Location = new System.Drawing.Point( 2, 314 );
			this.WtSeparator.Name = "WtSeparator";
			this.WtSeparator.Size = new System.Drawing.Size( 387, 3 );
			this.WtSeparator.TabIndex = 21;
			this.WtSeparator.TabStop = false;
			// 
			// btnNext
			// 
			this.btnNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnNext.Location = new System.Drawing.Point( 217, 323 );
			this.btnNext.Name = "btnNext";
			this.btnNext.Size = new System.Drawing.Size( 75, 23 );
			this.btnNext.TabIndex = 20;
			this.btnNext.Text = "** Next";
			this.btnNext.Click += new System.EventHandler( this.btnNext_Click );
			// 
			// ProvideInfo
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size( 391, 356 );
			this.Controls.Add( this.btnCancel );
			this.Controls.Add( this.WtSeparator );
			this.Controls.Add( this.btnNext );
			this.Controls.Add( this.panelServerLogin );
			this.MinimumSize = new System.Drawing.Size( 348, 360 );
			this.Name = "ProvideInfo";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "ProvideInfo";
			this.Load += new System.EventHandler( this.ProvideInfo_Load );
			this.panelServerLogin.ResumeLayout( false );
			this.grpDbInfo.ResumeLayout( false );
			this.grpDbInfo.PerformLayout();
			this.ResumeLayout( false );

		}

		#endregion
	}
}
