/*
 * Entry point of the installer. The first argument names the product (a MainForm.Products name),
 * the others are name=value settings named after the fields below, plus Edition=STD|PRO|ENT.
 * MainForm reads the settings directly and writes some of them back (SqlInstance, SqlUser,
 * SqlDatabaseName, TrialDbScript), so every string setting starts as a non-null string. The process
 * ends with the exit code that MainForm_FormClosing sets.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Pelmevia.Resources;

namespace Pelmevia.DBInstaller
{
    /// <summary>
    /// Settings of the run and the entry point.
    /// </summary>
    public static class Program
    {
        public static string SqlInstance = "";
        /// <summary>"YES" or "NO".</summary>
        public static string SqlIntegrated = "NO";
        public static string SqlUser = "sa";
        public static string SqlPassword = "";
        public static string SqlDatabaseName = "";
        public static string AutoUpgradeFromInstance = "";
        public static string TrialDbScript = "";
        public static string License1 = "";
        public static string License2 = "";
        public static bool BypassVersionCheck = false;
        public static bool BypassAccessCode = false;

        [STAThread]
        public static int Main(string[] args)
        {
            WtResourceInternal.InitializeResources();

            MainForm.Products product;
            if (args.Length == 0 || !Enum.TryParse(args[0], true, out product))
            {
                MessageBox.Show(WtLanguageStrings.ERROR_MUST_PASS_IN_PRODUCT_NAME_AS_PARAMETER, WtLanguageStrings.TITLE_INSTALLER,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.ExitCode = 1;
                return Environment.ExitCode;
            }

            int edition = MainForm.EDITION_STD;
            for (int i = 1; i < args.Length; i++)
            {
                int nEquals = args[i].IndexOf('=');
                if (nEquals <= 0)
                    continue;
                string sName = args[i].Substring(0, nEquals);
                string sValue = args[i].Substring(nEquals + 1);

                if (sName.Equals("Edition", StringComparison.OrdinalIgnoreCase))
                {
                    if (sValue.ToUpper() == "PRO")
                        edition = MainForm.EDITION_PRO;
                    else if (sValue.ToUpper() == "ENT")
                        edition = MainForm.EDITION_ENT;
                    continue;
                }

                FieldInfo fi = typeof(Program).GetField(sName, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                if (fi == null)
                    continue;
                if (fi.FieldType == typeof(bool))
                    fi.SetValue(null, sValue.ToUpper() == "YES" || sValue.ToUpper() == "TRUE");
                else
                    fi.SetValue(null, sValue);
            }

            Application.EnableVisualStyles();
            Application.Run(new MainForm(edition, product));
            return Environment.ExitCode;
        }
    }
}
