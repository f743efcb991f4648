/*
 * Shows a modal choice between backing up the database now, backing it up to another location, or
 * skipping the backup, and reports that choice as a DialogResult. Each static Show overload builds
 * a new dialog, sets the title, the instruction text and sometimes the button captions, shows it
 * modally and then disposes it. The three button handlers store Yes, No or Cancel in the static
 * Result property before closing, and Show returns that property once ShowDialog comes back.
 * Result is static; each new dialog resets it to Cancel, so closing the window any other way
 * skips the backup instead of returning an earlier choice.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Pelmevia.Resources;

namespace Pelmevia.DBInstaller
{
    /// <summary>
    /// Class to provide a Yes No Cancel dialog box interface for
    /// backing up the database.
    /// </summary>
	public partial class BackupDialog : Form
	{
		/// <summary>
		/// Only the designer controls are laid out here, and Result starts as Cancel. Callers
		/// normally go through a Show overload, which fills in the text before the dialog is
		/// displayed.
		/// </summary>
		public BackupDialog()
		{	InitializeComponent();
			Result = DialogResult.Cancel;
		}

		/// <summary>
		/// The first button always yields Yes, even when the five-argument Show gives it a
		/// different caption.
		/// </summary>
		private void btnDoBackup_Click(object sender, EventArgs e)
		{	Result = DialogResult.Yes;
			Close();
		}

		private void btnSelectLocation_Click(object sender, EventArgs e)
		{
			// The middle button yields No, whatever caption a Show overload gives it.
			Result = DialogResult.No;
			Close();
		}

		/// <summary>
		/// The right button yields Cancel. The five-argument Show focuses it first unless 1 is
		/// passed.
		/// </summary>
		private void btnSkipBackup_Click(object sender, EventArgs e)
		{	Result = DialogResult.Cancel;
			Close();
		}

        /// <summary>
        /// Gets and sets the result of the dialog box.
        /// </summary>
		public static DialogResult Result { get; set; }

		/// <summary>
        /// A public static method to show the dialog box. The <paramref name="sInstructions"/>
		/// will have bracketed words such as "[instance]" changed to 
		/// Courier New Blue Bold. The brackets will be removed.
		/// </summary>
        /// <param name="sInstructions">(string) The instructions and values to show in the instruction box.</param>
        /// <param name="sTitle">(string) The title for the dialog box.</param>
        /// <returns>(DialogResult) The result of the dialog box.</returns>
		public static DialogResult Show(string sInstructions, string sTitle)
		{
			// Only this overload restyles bracketed text. The other overloads show the
			// instructions plain and set a white background.
			BackupDialog dlg = new BackupDialog();
			// Any exception raised while formatting is shown in a message box. The dialog still
			// opens with the text as it stands at that point.
			try
			{	// Set the title
				// Only the first "[" and the first "]" found after it are handled. Find selects
				// the character it matches, and assigning an empty SelectedText deletes that
				// selection. For "Back up [SQL1] now", "[" is found at 8 and removed, then "]" is
				// found at 12 and removed, leaving "Back up SQL1 now" before the span between
				// those positions is restyled. Text without both brackets is shown as it is.
				dlg.Text = sTitle;
				// Set the instructions
				dlg.lblInstructions.Text = sInstructions;
				// Find the start of the bracket
				int nStartBracket = dlg.lblInstructions.Find("[", RichTextBoxFinds.MatchCase);
				// Remove the bracket
				dlg.lblInstructions.SelectedText = "";
				// Find the end of the bracket
				int nEndBracket = dlg.lblInstructions.Find("]", RichTextBoxFinds.MatchCase);
				// Remove the bracket
				dlg.lblInstructions.SelectedText = "";
				if (nStartBracket >= 0 && nEndBracket >= 0)
				{	// Select the text between
					dlg.lblInstructions.Select(nStartBracket, nEndBracket - nStartBracket);
					// change it's look
					dlg.lblInstructions.SelectionFont = new Font("Courier New", 10, FontStyle.Bold);
					dlg.lblInstructions.SelectionColor = Color.Blue;
				}
			}
			catch (Exception e)
			{	MessageBox.Show(e.ToString()); }
			// This is outside the try, so the box becomes read-only even when formatting failed.
			dlg.lblInstructions.ReadOnly = true;
			// ShowDialog blocks until a button handler or the window close ends the dialog. The
			// handlers set Result before they close it.
			dlg.ShowDialog();
			dlg.Dispose();
			// Result is static, so it can still be read after the instance is disposed.
			return Result;
		}

        /// <summary>
        /// A public static method to show the dialog box.
        /// </summary>
        /// <param name="sInstructions">(string) The instructions and values to show in the instruction box.</param>
        /// <param name="sTitle">(string) The title for the dialog box.</param>
        /// <param name="sButton1Yes">(string) The text for the yes button.</param>
        /// <param name="sButton2No">(string) The text for the no button.</param>
        /// <param name="sButton3Cancel">(string) The text for the cancel button.</param>
        /// <returns>(DialogResult) The result of the dialog box.</returns>
		public static DialogResult Show(string sInstructions, 
			string sTitle, 				// the title for the dialog box
			string sButton1Yes,			// Button 1 (Yes) specific text
			string sButton2No,			// Button 2 (No) specific text
			string sButton3Cancel)		// Button3 (Cancel) specific text
		{
			// Works like the two-argument overload, but replaces all three captions and skips the
			// bracket styling. The buttons keep their Yes, No and Cancel meanings.
			BackupDialog dlg = new BackupDialog();
			// ShowDialog and Dispose sit inside this try, so an exception raised before showing
			// skips the dialog and returns the previous Result.
			try
			{	// Set the title
				dlg.Text = sTitle;
				// Set the Instructions
				dlg.lblInstructions.Text = sInstructions;
				// Set the buttons
				dlg.btnDoBackup.Text = sButton1Yes;
				dlg.btnSelectLocation.Text = sButton2No;
				dlg.btnSkipBackup.Text = sButton3Cancel;
				dlg.lblInstructions.ReadOnly = true;

				dlg.lblInstructions.BackColor = Color.White;
				dlg.ShowDialog();
				dlg.Dispose();
			}
			catch (Exception e)
			{	MessageBox.Show(e.ToString()); }
			return Result;
		}

        /// <summary>
        /// A public static method to show the dialog box.
        /// </summary>
        /// <param name="sInstructions">(string) The instructions and values to show in the instruction box.</param>
        /// <param name="sTitle">(string) The title for the dialog box.</param>
        /// <param name="sButton2No">(string) The text for the no button.</param>
        /// <param name="sButton3Cancel">(string) The text for the cancel button.</param>
        /// <returns>(DialogResult) The result of the dialog box.</returns>
		public static DialogResult Show(string sInstructions, 
			string sTitle, 				// the title for the dialog box
			string sButton2No,			// Button 2 (No) specific text
			string sButton3Cancel)		// Button3 (Cancel) specific text
		{
			// The first button is hidden here, so the buttons can only produce No or Cancel.
			BackupDialog dlg = new BackupDialog();
			try
			{	// Set the title
				dlg.Text = sTitle;
				// Set the Instructions
				dlg.lblInstructions.Text = sInstructions;
				// Set the buttons
				dlg.btnDoBackup.Visible = false;
				dlg.btnSelectLocation.Text = sButton2No;
				dlg.btnSkipBackup.Text = sButton3Cancel;
				dlg.lblInstructions.ReadOnly = true;

				dlg.lblInstructions.BackColor = Color.White;
				dlg.ShowDialog();
				dlg.Dispose();
			}
			catch (Exception e)
			{	MessageBox.Show(e.ToString()); }
			return Result;
		}

		/// <summary>
        /// A public static method to show the dialog box.
		/// </summary>
        /// <param name="sInstructions">(string) The instructions and values to show in the instruction box.</param>
        /// <param name="sTitle">(string) The title for the dialog box.</param>
        /// <param name="sButton2No">(string) The text for the no button.</param>
        /// <param name="sButton3Cancel">(string) The text for the cancel button.</param>
        /// <param name="nDefaultButton">(integer) The input param to set the decfault button position.</param>
        /// <returns>(DialogResult) The result of the dialog box.</returns>
		public static DialogResult Show(string sInstructions, 
			string sTitle, 				// the title for the dialog box
			string sButton2No,			// Button 2 (No) specific text
			string sButton3Cancel,		// Button3 (Cancel) specific text
			int nDefaultButton)			// 1 == button2, else default is button3
		{
			BackupDialog dlg = new BackupDialog();
			try
			{	// Set the title
				dlg.Text = sTitle;
				// Set the Instructions
				dlg.lblInstructions.Text = sInstructions;
				// Set the buttons
				dlg.btnDoBackup.Visible = false;
				dlg.btnSelectLocation.Text = sButton2No;
				dlg.btnSkipBackup.Text = sButton3Cancel;
				dlg.lblInstructions.ReadOnly = true;

				dlg.lblInstructions.BackColor = Color.White;
				// An nDefaultButton of 1 gives the middle (No) button the initial focus, so
				// pressing Enter picks it. Any other value, including 0 or a negative number,
				// focuses Cancel instead.
				if (nDefaultButton == 1)
					dlg.ActiveControl = dlg.btnSelectLocation;
				else
					dlg.ActiveControl = dlg.btnSkipBackup;
				dlg.ShowDialog();
				dlg.Dispose();

			}
			catch (Exception e)
			{	MessageBox.Show(e.ToString()); }
			return Result;
		}

		private void lblInstructions_Click(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// The window icon is set on load from the shared WtIcons resource.
		/// </summary>
		private void BackupDialog_Load(object sender, EventArgs e)
		{	Icon = WtIcons.App;
		}
	}
}
