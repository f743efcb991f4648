/*
 * Asks for the access code of a product: the code is typed twice, and OK accepts it only when it
 * is not empty and both entries match. The caller reads Password after an OK result.
 */
using System;
using System.Windows.Forms;
using Pelmevia.Resources;

namespace Pelmevia.DBInstaller
{
    /// <summary>
    /// Form to ask for the access code.
    /// </summary>
    public partial class AskForPasswordDialog : Form
    {
        private string m_sProduct;

        public AskForPasswordDialog(string sProduct)
        {   InitializeComponent();
            m_sProduct = sProduct;
        }

        /// <summary>
        /// The code entered, valid once the dialog closed with OK.
        /// </summary>
        public string Password
        {
            get { return tbPassword.Text; }
        }

        private void AskForPasswordDialog_Load(object sender, EventArgs e)
        {
            Text = WtLanguageStrings.TITLE_ASK_PASSWORD;
            Icon = WtIcons.App;
            lblInstruction.Text = string.Format(WtLanguageStrings.INSTRUCTION_ENTER_PASSWORD, m_sProduct);
            lblPassword.Text = WtLanguageStrings.LABEL_PASSWORD;
            lblPasswordConfirm.Text = WtLanguageStrings.LABEL_PASSWORD_CONFIRM;
            btnOK.Text = WtLanguageStrings.BTN_OK;
            btnCancel.Text = WtLanguageStrings.BTN_CANCEL;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (tbPassword.Text.Length == 0)
            {
                MessageBox.Show(this, WtLanguageStrings.ERROR_ASK_PASSWORD_NO_EMPTY_PSWD, WtLanguageStrings.TITLE_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (tbPassword.Text != tbPasswordConfirm.Text)
            {
                MessageBox.Show(this, WtLanguageStrings.ERROR_ASK_PASSWORD_INCONSISTENT_ENTRY, WtLanguageStrings.TITLE_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
