namespace Pelmevia.DBInstaller
{
	partial class AskForPasswordDialog
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label lblInstruction;
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.TextBox tbPassword;
		private System.Windows.Forms.Label lblPasswordConfirm;
		private System.Windows.Forms.TextBox tbPasswordConfirm;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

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
			this.lblInstruction = new System.Windows.Forms.Label();
			this.lblPassword = new System.Windows.Forms.Label();
			this.tbPassword = new System.Windows.Forms.TextBox();
			this.lblPasswordConfirm = new System.Windows.Forms.Label();
			this.tbPasswordConfirm = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblInstruction
			// 
			this.lblInstruction.Location = new System.Drawing.Point( 12, 9 );
			this.lblInstruction.Name = "lblInstruction";
			this.lblInstruction.Size = new System.Drawing.Size( 336, 48 );
			this.lblInstruction.TabIndex = 0;
			this.lblInstruction.Text = "label1";
			// 
			// lblPassword
			// 
			this.lblPassword.Location = new System.Drawing.Point( 12, 64 );
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size( 244, 17 );
			this.lblPassword.TabIndex = 1;
			this.lblPassword.Text = "label1";
			// 
			// tbPassword
			// 
			this.tbPassword.Location = new System.Drawing.Point( 35, 84 );
			this.tbPassword.Name = "tbPassword";
			this.tbPassword.Size = new System.Drawing.Size( 304, 20 );
			this.tbPassword.TabIndex = 2;
			this.tbPassword.UseSystemPasswordChar = true;
			// 
			// lblPasswordConfirm
			// 
			this.lblPasswordConfirm.Location = new System.Drawing.Point( 12, 114 );
			this.lblPasswordConfirm.Name = "lblPasswordConfirm";
			this.lblPasswordConfirm.Size = new System.Drawing.Size( 244, 17 );
			this.lblPasswordConfirm.TabIndex = 3;
			this.lblPasswordConfirm.Text = "label1";
			// 
			// tbPasswordConfirm
			// 
			this.tbPasswordConfirm.Location = new System.Drawing.Point( 35, 134 );
			this.tbPasswordConfirm.Name = "tbPasswordConfirm";
			this.tbPasswordConfirm.Size = new System.Drawing.Size( 304, 20 );
			this.tbPasswordConfirm.TabIndex = 4;
			this.tbPasswordConfirm.UseSystemPasswordChar = true;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point( 192, 172 );
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size( 75, 23 );
			this.btnOK.TabIndex = 5;
			this.btnOK.Text = "** OK";
			this.btnOK.Click += new System.EventHandler( this.btnOK_Click );
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point( 273, 172 );
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size( 75, 23 );
			this.btnCancel.TabIndex = 6;
			this.btnCancel.Text = "** &Cancel";
			// 
			// AskForPasswordDialog
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size( 360, 207 );
			this.Controls.Add( this.lblInstruction );
			this.Controls.Add( this.lblPassword );
			this.Controls.Add( this.tbPassword );
			this.Controls.Add( this.lblPasswordConfirm );
			this.Controls.Add( this.tbPasswordConfirm );
			this.Controls.Add( this.btnOK );
			this.Controls.Add( this.btnCancel );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AskForPasswordDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "AskForPasswordDialog";
			this.Load += new System.EventHandler( this.AskForPasswordDialog_Load );
			this.ResumeLayout( false );
			this.PerformLayout();

		}

		#endregion
	}
}
