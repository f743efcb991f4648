/*
 * Collects a SQL Server instance name and login, tests them by opening a connection to the master
 * database, and accepts them only if that login holds the sysadmin server role. The caller's
 * PassInData object fills the fields on load and receives the entered values when OK succeeds, so
 * the caller reads the results through that same object. btnNext_Click calls ConnectToServer
 * first, which leaves m_Connection open, and IsSysAdminForSqlServer then queries over that
 * connection, so this order is required. Cancelling leaves the passed data untouched.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;
using Pelmevia.Resources;

namespace Pelmevia.DBInstaller
{
    /// <summary>
    /// Form to provide the server login information.
    /// </summary>
    public partial class ProvideInfo : Form
	{
        /// <summary>
        /// Class to pass in data
        /// </summary>
        public class PassInData
        {
            /// <summary>
            /// SetupUI reads the Length of UseServer and Login. Callers must therefore set both to
            /// non-null strings, even if those strings are empty.
            /// </summary>
            public string UseServer;
            /// <summary>
            /// Any nonzero value disables the instance box, locking it to the server that was
            /// passed in.
            /// </summary>
            public int UseSQLVersion = 0;
            public string Login;
            public string Password;
            public bool IntegratedSecurity;
            /// <summary>
            /// When this is empty, the localized default instruction text is shown instead.
            /// </summary>
            public string Instruction = "";
        }

        // object containing the server login information
        private PassInData m_PassInData = new PassInData();

        /// <summary>
        /// Opened by ConnectToServer and reused by IsSysAdminForSqlServer. It is replaced on every
        /// connection attempt.
        /// </summary>
        private SqlConnection m_Connection;

		public ProvideInfo(PassInData pid)
		{	InitializeComponent();
            // The caller's object replaces the default one, so the writes in btnNext_Click change
            // the caller's data directly.
            m_PassInData = pid;
		}

        private void ProvideInfo_Load(object sender, EventArgs e)
		{	SetupUI();
		}

        /// <summary>
        /// Setup the form.
        /// </summary>
        private void SetupUI() 
		{	Text = WtLanguageStrings.TITLE_SERVER_LOGIN;
			Icon = WtIcons.App;
			lblDBLogin.Text = WtLanguageStrings.LABEL_DB_LOGIN;
			lblDBPassword.Text = WtLanguageStrings.LABEL_DB_PSWD;
			lblInstance.Text = WtLanguageStrings.LABEL_DB_INSTANCE;
			chkIntegratedSecurity.Text = WtLanguageStrings.LABEL_DB_SECURITY;
			btnCancel.Text = WtLanguageStrings.BTN_CANCEL;
			btnNext.Text = WtLanguageStrings.BTN_OK;
            if (m_PassInData.Instruction.Length == 0)
				lblInstruction.Text = WtLanguageStrings.LABEL_GROUP_DB_INFO;
            else
                lblInstruction.Text = m_PassInData.Instruction;
            cbInstance.DropDownStyle = ComboBoxStyle.DropDown;
			cbInstance.Items.Clear();
            // The server is added only if it is not already listed, so IndexOf finds exactly one
            // entry. With an empty UseServer the box stays empty and editable.
            if (m_PassInData.UseServer.Length > 0)
            {
                if (!cbInstance.Items.Contains(m_PassInData.UseServer))
                    cbInstance.Items.Add(m_PassInData.UseServer);
                cbInstance.SelectedIndex = cbInstance.Items.IndexOf(m_PassInData.UseServer);
                cbInstance.Enabled = m_PassInData.UseSQLVersion == 0;
            }

            // The password and the security flag are restored only when a login name was passed
            // in.
            if (m_PassInData.Login.Length > 0)
            {
                tbLogin.Text = m_PassInData.Login;
                tbPassword.Text = m_PassInData.Password;
                chkIntegratedSecurity.Checked = m_PassInData.IntegratedSecurity;
            }
		}

        /// <summary>
        /// Public interface to get the server login information.
        /// </summary>
        /// <returns>(PassInData) The server login information.</returns>
        public PassInData GetServerLoginInfo()
		{
            return m_PassInData;
		}

        /// <summary>
        /// Checks the server connection and login information
        /// by connecting to the master database of the chosen server.
        /// </summary>
        /// <returns>(bool) True - server connection successful.</returns>
        bool ConnectToServer()
        {
            // A connection left over from an earlier attempt is closed first, so a retry after an
            // error starts fresh.
            if (m_Connection != null)
            { m_Connection.Close();
                m_Connection = null;
            }
            bool bResult = true;
            SqlConnectionStringBuilder sbConnectString = new SqlConnectionStringBuilder();
            sbConnectString.DataSource = cbInstance.Text;
            sbConnectString.InitialCatalog = "master";   // connect to the master database
            sbConnectString.PersistSecurityInfo = false;
            sbConnectString.UserID = tbLogin.Text;
            sbConnectString.Password = tbPassword.Text;
            sbConnectString.PacketSize = 4096;
            // Checking integrated security adds it to the connection string. The user ID and
            // password are written into the string either way.
            if (chkIntegratedSecurity.Checked)
                sbConnectString.IntegratedSecurity = true;
            // The timeout is 20 seconds, so an unreachable instance holds the UI thread with the
            // wait cursor for up to that long.
            sbConnectString.ConnectTimeout = 20;
            try
            {   Cursor = Cursors.WaitCursor;
                m_Connection = new SqlConnection(sbConnectString.ToString());
                m_Connection.Open();
                Cursor = Cursors.Default;
            }
            catch (Exception e)
            {   Cursor = Cursors.Default;
                // When an inner exception exists, its message is appended on a second line.
                string sError = e.Message;
                if (e.InnerException != null)
                    sError += Environment.NewLine + e.InnerException.Message;
                MessageBox.Show(this, sError, "Connection Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                bResult = false;
            }
            return bResult;
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            // IsSysAdminForSqlServer runs on the connection opened here, so this call must come
            // first.
            if (!ConnectToServer()) //attempt connection
                return;
            if (!IsSysAdminForSqlServer())
            {
                MessageBox.Show(this, string.Format("Login account does not have {1} privileges to the Sql Database Server {0}!",
                    cbInstance.Text.ToUpper(), "SysAdmin"), "Security Error", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error); 
                return;
            }
            // Values are copied back only after both checks pass, so a failed attempt leaves the
            // caller's data unchanged.
            m_PassInData.IntegratedSecurity = chkIntegratedSecurity.Checked;
            m_PassInData.Login = tbLogin.Text;
            m_PassInData.Password = tbPassword.Text;
            m_PassInData.UseServer = cbInstance.Text;
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Check that the login has SysAdmin privileges.
        /// </summary>
        /// <returns>(bool) True - yes.</returns>
        public bool IsSysAdminForSqlServer()
        {
            // query for rights
            int nSysAdmin = 0; // default to no sys admin rights
            try
            {
                SqlCommand cmd = m_Connection.CreateCommand();
                // IS_SRVROLEMEMBER returns 1 when the current login is in the role and 0 when it
                // is not. Any other outcome, including an exception, leaves nSysAdmin at 0, and
                // the check fails.
                cmd.CommandText = "select IS_SRVROLEMEMBER('sysadmin')";
                SqlDataReader reader = cmd.ExecuteReader();
                if (reader.HasRows)
                {
                    reader.Read();
                    nSysAdmin = reader.GetInt32(0);
                }
                reader.Close();
            }
            catch (Exception exc)
            {   MessageBox.Show(this, exc.Message, "Check For Admin Rights", MessageBoxButtons.OK, MessageBoxIcon.Error); }
            return (nSysAdmin == 1);
        }

        /// <summary>
        /// The designer also gives this button DialogResult.Cancel, so the modal result is Cancel
        /// when the dialog closes.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// However the dialog closes, the connection to master is closed with it; the next OK
        /// opens a new one.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (m_Connection != null)
                m_Connection.Close();
            base.OnFormClosed(e);
        }
	}
}
