/*
 * Connection details for a direct SqlClient connection, as MainForm.IsSysAdminForSqlServer fills
 * them; ConnectionString joins them into a SqlClient connection string.
 */
using System.Data.SqlClient;

namespace Pelmevia.DBConnection
{
    public class WtConnectionInfo
    {
        public bool Integrated;
        public string LogonId = "";
        public string Password = "";
        public string Database = "";
        public string Server = "";

        public string ConnectionString
        {
            get
            {
                SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder();
                sb.DataSource = Server;
                sb.InitialCatalog = Database;
                if (Integrated)
                    sb.IntegratedSecurity = true;
                else
                {
                    sb.UserID = LogonId;
                    sb.Password = Password;
                }
                return sb.ToString();
            }
        }
    }
}
