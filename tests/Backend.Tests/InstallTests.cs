/*
 * Runs the installer program through Driver.RunProgram against StandIn servers, with a handler per
 * test that answers the forms the run raises. Each test then checks the run's final instruction,
 * the databases' rows and the files left on disk. Backups builds the handler for backup prompts
 * that most tests share or wrap. MakeDatabase seeds a database at a chosen version, which
 * VERSION_QUERY reads back as a single row such as { "7.3" }.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Pelmevia.DBInstaller;
using Pelmevia.Resources;
using Xunit;

namespace Backend.Tests
{
    /// <summary>The installer's jobs run end to end against stand-in instances.</summary>
    public class InstallTests
    {
        private const string VERSION_QUERY = "select option_value from app_options where code = '101'";

        /// <summary>
        /// Answers each backup dialog with the next button (the last one repeats), recording what it
        /// said; the save dialog that "another location" opens gets sSaveAs.
        /// </summary>
        private static Func<Form, bool> Backups(List<string> said, string sSaveAs, params string[] buttons)
        {
            // The handler returns true only for forms it answered and false for any other, so a
            // test's own handler can fall back to it for the forms it doesn't handle itself.
            return f =>
            {
                // The save dialog is checked first, so it gets sSaveAs and is never added to said,
                // which keeps the button index tied to backup prompts alone.
                SaveFileDialog save = Driver.DialogOf(f) as SaveFileDialog;
                if (save != null)
                {
                    Driver.Get<ComboBox>(save, "fileNameComboBox").Text = sSaveAs;
                    Driver.Click(f, save, "openSaveButton");
                    return true;
                }
                if (!(f is BackupDialog))
                    return false;
                said.Add(Driver.Get<RichTextBox>(f, "lblInstructions").Text);
                // said.Count already includes this prompt. With { btnDoBackup, btnSelectLocation }
                // the first prompt gets index 0 and the second index 1, and a third gets
                // Math.Min(3, 2) - 1 = 1, so the last button repeats.
                Driver.Click(f, buttons[Math.Min(said.Count, buttons.Length) - 1]);
                return true;
            };
        }

        /// <summary>Makes a database as an older or current install left it.</summary>
        private static void MakeDatabase(StandIn sql, string sName, string sVersion)
        {
            // The database is created from master; the app_options table then goes into it with
            // one row, code '101', holding sVersion.
            sql.Query("master", "CREATE DATABASE [" + sName + "]");
            sql.Query(sName, "CREATE TABLE app_options (code nvarchar(10), option_value nvarchar(50))\nINSERT INTO app_options (code, option_value) VALUES ('101', '" + sVersion + "')");
        }

        /// <summary>
        /// A fresh install whose one backup prompt is answered with btnDoBackup. The prompt must
        /// name Stock1_73_Blank.bak in the server's Backup folder, that file must exist, and Stock1
        /// must be listed at 7.3. The results log must read OK, and no .wql file may remain in the
        /// work folder.
        /// </summary>
        [Fact]
        public void Install_Inventory7_UnderAChosenName_WithTheBlankBackup()
        {
            string p = Driver.NewWorkFolder();
            List<string> said = new List<string>();
            using (StandIn sql = new StandIn(661, "sa:Secret1:sysadmin"))
            {
                Run run = Driver.RunProgram(true, Backups(said, null, "btnDoBackup"),
                    "INVENTORYCONTROL7", "SqlInstance=" + sql.Server, "SqlPassword=Secret1", "SqlDatabaseName=Stock1");

                string sBackup = sql.Root + "\\Backup\\Stock1_73_Blank.bak";
                Assert.Equal(WtLanguageStrings.LABEL_FINISH_OK, run.Instruction);
                Assert.Contains(sBackup, said.Single());
                Assert.True(File.Exists(sBackup.Replace('\\', '/')));
                // Query rows come back as column values joined by '|', so "Stock1|" matches that
                // name exactly and not a longer one such as Stock10.
                Assert.Contains(sql.Query("master", "sp_databases"), r => r.StartsWith("Stock1|"));
                Assert.Equal(new[] { "7.3" }, sql.Query("Stock1", VERSION_QUERY));
                Assert.Equal("OK", File.ReadAllText(Path.Combine(p, "ResultsForInstaller.log")).Trim());
                Assert.Empty(Directory.GetFiles(p, "*.wql"));
            }
        }

        /// <summary>
        /// The backup prompt is skipped. TrialDbScript=SampleCompany must register Assets1 in
        /// application_databases with demo flag T and that script name as its description, at
        /// version 7.1.
        /// </summary>
        [Fact]
        public void Install_MobileAsset7Trial_RegistersTheDemoDatabaseInPelmeviaConfig()
        {
            Driver.NewWorkFolder();
            using (StandIn sql = new StandIn(661, "sa:Secret1:sysadmin"))
            {
                Run run = Driver.RunProgram(true, Backups(new List<string>(), null, "btnSkipBackup"), "MOBILEASSET7",
                    "SqlInstance=" + sql.Server, "SqlPassword=Secret1", "SqlDatabaseName=Assets1", "TrialDbScript=SampleCompany");

                Assert.Equal(WtLanguageStrings.LABEL_FINISH_OK, run.Instruction);
                Assert.Equal(new[] { "7.1" }, sql.Query("Assets1", VERSION_QUERY));
                Assert.Equal(new[] { "Assets1|T|SampleCompany" },
                    sql.Query("PelmeviaConfig", "select db_database_name, db_is_demo, db_description from application_databases"));
            }
        }

        [Fact]
        public void Upgrade_OlderDatabase_RaisesItsVersion_WithBackupsBeforeAndAfter()
        {
            Driver.NewWorkFolder();
            List<string> said = new List<string>();
            string sElsewhere = Path.Combine(Driver.NewFolder(), "Stock2_after.bak");
            using (StandIn sql = new StandIn(661, "sa:Secret1:sysadmin"))
            {
                MakeDatabase(sql, "Stock2", "6.3.5");
                // The pre-conversion prompt gets btnDoBackup and the post-conversion prompt gets
                // btnSelectLocation, whose save dialog receives sElsewhere; a third prompt would
                // repeat btnSelectLocation.
                Run run = Driver.RunProgram(true, Backups(said, sElsewhere, "btnDoBackup", "btnSelectLocation"),
                    "INVENTORYCONTROL7", "SqlInstance=" + sql.Server, "SqlPassword=Secret1", "SqlDatabaseName=Stock2");

                Assert.Equal(WtLanguageStrings.LABEL_FINISH_OK, run.Instruction);
                Assert.Equal(new[] { "7.3" }, sql.Query("Stock2", VERSION_QUERY));
                Assert.Contains("Stock2_73_PreConversion_", said[0]);
                Assert.Contains("Stock2_73_PostConversion_", said[1]);
                // Only file names are compared. Exactly one pre-conversion file must be in Backup,
                // while the post-conversion prompt still names its default file even though the
                // backup is saved to sElsewhere.
                string[] backups = Directory.GetFiles(Path.Combine(sql.Root, "Backup")).Select(Path.GetFileName).ToArray();
                Assert.Single(backups, b => b.StartsWith("Stock2_73_PreConversion_"));
                Assert.True(File.Exists(sElsewhere));
            }
        }

        /// <summary>
        /// A database already at 7.3 must end with the up-to-date label, raise no backup prompt and
        /// write no scripts log, while the results log still reads OK.
        /// </summary>
        [Fact]
        public void UpToDate_DatabaseAtTheNewestVersion_IsLeftAlone()
        {
            string p = Driver.NewWorkFolder();
            List<string> said = new List<string>();
            using (StandIn sql = new StandIn(661, "sa:Secret1:sysadmin"))
            {
                MakeDatabase(sql, "Stock3", "7.3");
                Run run = Driver.RunProgram(true, Backups(said, null, "btnDoBackup"),
                    "INVENTORYCONTROL7", "SqlInstance=" + sql.Server, "SqlPassword=Secret1", "SqlDatabaseName=Stock3");

                Assert.Equal(WtLanguageStrings.LABEL_FINISH_DB_UP_TO_DATE, run.Instruction);
                Assert.Empty(said);
                Assert.False(File.Exists(Path.Combine(p, "Stock3_DatabaseScripts.log")));
                Assert.Equal("OK", File.ReadAllText(Path.Combine(p, "ResultsForInstaller.log")).Trim());
            }
        }

        /// <summary>From an older server, from one of the same version, and to the "(local)" instance.</summary>
        [Theory]
        [InlineData(655, false)]
        [InlineData(661, false)]
        [InlineData(655, true)]
        public void Migrate_FromAnotherInstance_DetachesThere_AttachesAndUpgradesHere(int nSourceVersion, bool bLocalTarget)
        {
            // Login strings read login:password:role, so the source's sa login has an empty
            // password. In the third case the target StandIn gets the extra 1433 argument and is
            // addressed as "(local)".
            Driver.NewWorkFolder();
            using (StandIn source = new StandIn(nSourceVersion, "sa::sysadmin"))
            using (StandIn target = bLocalTarget ? new StandIn(1433, 661, "sa:Secret1:sysadmin") : new StandIn(661, "sa:Secret1:sysadmin"))
            {
                MakeDatabase(source, "PelmeviaTrackInventory", "6.3.5");
                Run run = Driver.RunProgram(true, Backups(new List<string>(), null, "btnSkipBackup"), "INVENTORYCONTROL7",
                    "SqlInstance=" + (bLocalTarget ? "(local)" : target.Server), "SqlPassword=Secret1", "AutoUpgradeFromInstance=" + source.Server);

                Assert.Equal(WtLanguageStrings.LABEL_FINISH_OK, run.Instruction);
                // The database must be detached from the source, so it is gone from sp_databases
                // there. Its data file must sit in the target's Data folder, upgraded to 7.3.
                Assert.DoesNotContain(source.Query("master", "sp_databases"), r => r.StartsWith("PelmeviaTrackInventory|"));
                Assert.True(File.Exists(Path.Combine(target.Root, "Data", "PelmeviaTrackInventory_Data.MDF")));
                Assert.Equal(new[] { "7.3" }, target.Query("PelmeviaTrackInventory", VERSION_QUERY));
            }
        }

        [Fact]
        public void Migrate_SourceLoginFromTheDialog_WithoutTheDatabaseThere_InstallsNew()
        {
            Driver.NewWorkFolder();
            Func<Form, bool> backups = Backups(new List<string>(), null, "btnSkipBackup");
            using (StandIn source = new StandIn(655, "sa:Secret3:sysadmin"))
            using (StandIn target = new StandIn(661, "sa:Secret1:sysadmin"))
            {
                // The source's sa password differs from the one on the command line, so
                // ProvideInfo is answered with the source's password. The source has no such
                // database, yet the target must end with a new PelmeviaTrackInventory at 7.3,
                // though no SqlDatabaseName was given.
                Run run = Driver.RunProgram(true, f =>
                {
                    if (!(f is ProvideInfo))
                        return backups(f);
                    Driver.Get<TextBox>(f, "tbPassword").Text = "Secret3";
                    Driver.Click(f, "btnNext");
                    return true;
                }, "INVENTORYCONTROL7", "SqlInstance=" + target.Server, "SqlPassword=Secret1", "AutoUpgradeFromInstance=" + source.Server);

                Assert.Equal(WtLanguageStrings.LABEL_FINISH_OK, run.Instruction);
                Assert.Equal(new[] { "7.3" }, target.Query("PelmeviaTrackInventory", VERSION_QUERY));
            }
        }

        [Fact]
        public void AccessCode_ProAssetInstallWithoutOne_AsksForIt_AndStoresIt()
        {
            Driver.NewWorkFolder();
            bool bAsked = false;
            Func<Form, bool> backups = Backups(new List<string>(), null, "btnSkipBackup");
            using (StandIn sql = new StandIn(661, "sa:Secret1:sysadmin"))
            {
                // A PRO install given a license but no access code must raise
                // AskForPasswordDialog. Both boxes get the same code, and applications row 1 must
                // then hold that code, the License1 value and PRO.
                Run run = Driver.RunProgram(true, f =>
                {
                    if (!(f is AskForPasswordDialog))
                        return backups(f);
                    bAsked = true;
                    Driver.Get<TextBox>(f, "tbPassword").Text = "Code1";
                    Driver.Get<TextBox>(f, "tbPasswordConfirm").Text = "Code1";
                    Driver.Click(f, "btnOK");
                    return true;
                }, "MOBILEASSET7", "Edition=PRO", "SqlInstance=" + sql.Server, "SqlPassword=Secret1", "SqlDatabaseName=Assets2", "License1=SERIAL1");

                Assert.True(bAsked);
                Assert.Equal(WtLanguageStrings.LABEL_FINISH_OK, run.Instruction);
                Assert.Equal(new[] { "Code1|SERIAL1|PRO" }, sql.Query("PelmeviaConfig", "select access_code, license1, app_type from applications where app_id = 1"));
            }
        }

        [Theory]
        [InlineData("MOBILEASSET7", 13)]
        [InlineData("ASSETWEB", 9)]
        public void Tools_GenerateNewScripts_ForAnAssetProduct_NumbersThemInRunOrder(string sProduct, int nScripts)
        {
            Driver.NewWorkFolder();
            string sFolder = Driver.NewFolder();
            using (StandIn sql = new StandIn(661, "sa:Secret1:sysadmin"))
            {
                Run run = Driver.RunProgram(false, f =>
                {
                    // Acting only while the main form is the sole open form stops the menu item
                    // from being clicked again while the folder dialog or a message is up.
                    // BeginInvoke queues the click to run after this handler returns.
                    if (f is MainForm && f.Visible && Application.OpenForms.Count == 1)
                    {
                        ToolStripMenuItem item = Driver.Get<ToolStripMenuItem>(f, "tsmiGenerateNewScripts");
                        f.BeginInvoke((MethodInvoker)delegate { item.PerformClick(); });
                        return true;
                    }
                    FolderBrowserDialog folder = Driver.DialogOf(f) as FolderBrowserDialog;
                    if (folder == null)
                        return false;
                    folder.SelectedPath = sFolder;
                    Driver.Answer(f, "OK");
                    return true;
                }, sProduct, "SqlInstance=" + sql.Server, "SqlPassword=Secret1", "SqlDatabaseName=Assets3");

                // Only names starting with a digit are numbered scripts. Sorting by the integer
                // before the first '_' puts 10_ after 9_, where string order would put 10_ before
                // 2_.
                string[] numbered = Directory.GetFiles(sFolder).Select(Path.GetFileName).Where(n => char.IsDigit(n[0]))
                    .OrderBy(n => int.Parse(n.Substring(0, n.IndexOf('_')))).ToArray();
                Assert.Equal(nScripts, numbered.Length);
                Assert.Equal("1_New_CreatePelmeviaConfig.sql", numbered[0]);
                Assert.Equal(nScripts + "_New_SetDefaultDatabase.sql", numbered[nScripts - 1]);
                // Script 3 must target the named database and the last script must set it as the
                // default. The only message shown must be the success text formatted with the
                // chosen folder.
                Assert.Contains("USE [Assets3]", File.ReadAllText(Path.Combine(sFolder, "3_New_CreateAssetTables.sql")));
                Assert.Contains("db_database_name='Assets3'", File.ReadAllText(Path.Combine(sFolder, numbered[nScripts - 1])));
                Assert.Equal(new[] { string.Format(WtLanguageStrings.MSG_SCRIPTS_GENERATED_OK, sFolder) }, run.Shown);
            }
        }
    }
}
