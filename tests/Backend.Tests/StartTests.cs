/*
 * Starts the installer without a product and with passwords that don't work, and drives
 * AskForPasswordDialog and BackupDialog directly while message boxes are recorded. The dialog
 * tests call WtResourceInternal.InitializeResources first, where the run tests start with
 * Driver.NewWorkFolder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Pelmevia.DBInstaller;
using Pelmevia.Resources;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Starting the installer, and the access-code and backup dialogs, with no server.</summary>
    public class StartTests
    {
        [Fact]
        public void Start_WithoutProduct_ShowsTheMessageAndEndsNonZero()
        {
            Driver.NewWorkFolder();
            // The handler answers nothing. The only shown message must be the missing-product
            // error, with any exit code but 0.
            Run run = Driver.RunProgram(false, f => false);

            Assert.NotEqual(0, run.ExitCode);
            Assert.Equal(new[] { WtLanguageStrings.ERROR_MUST_PASS_IN_PRODUCT_NAME_AS_PARAMETER }, run.Shown);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Start_WithNoWorkingPassword_EndsOnFinalScreenWithNoValidPassword(bool bServerRunning)
        {
            string p = Driver.NewWorkFolder();
            // With no server, sql stays null, which using accepts and skips disposing, and the
            // instance is given as port 1 of the local address. Either way the run must report no
            // valid password, never click Next, exit with 0 and write ERROR to the results log.
            using (StandIn sql = bServerRunning ? new StandIn(661, "sa:Secret1:sysadmin") : null)
            {
                Run run = Driver.RunProgram(true, f => false, "INVENTORYCONTROL7",
                    "SqlInstance=" + (bServerRunning ? sql.Server : "127.0.0.1,1"), "SqlPassword=Wrong");

                Assert.Contains(WtLanguageStrings.ERROR_NO_VALID_PASSWORD, run.Errors);
                Assert.False(run.NextClicked);
                Assert.Equal(0, run.ExitCode);
                Assert.Equal("ERROR", File.ReadAllText(Path.Combine(p, "ResultsForInstaller.log")).Trim());
            }
        }

        [Fact]
        public void AskForPassword_RefusesEmptyAndMismatchedEntries_AndReturnsAMatchingOne()
        {
            WtResourceInternal.InitializeResources();
            List<string> shown = new List<string>();
            using (Timer timer = Driver.AnswerMessageBoxes(shown))
            using (AskForPasswordDialog dlg = new AskForPasswordDialog("MobileAsset"))
            {
                dlg.Show();
                TextBox tbPassword = Driver.Get<TextBox>(dlg, "tbPassword");
                TextBox tbConfirm = Driver.Get<TextBox>(dlg, "tbPasswordConfirm");
                Button btnOK = Driver.Get<Button>(dlg, "btnOK");

                // The first click has both boxes empty and the second has them differ. Each must
                // show its own error and leave DialogResult at None; only the matching pair closes
                // with OK.
                btnOK.PerformClick();
                tbPassword.Text = "Code1";
                tbConfirm.Text = "Code2";
                btnOK.PerformClick();
                Assert.Equal(DialogResult.None, dlg.DialogResult);

                tbConfirm.Text = "Code1";
                btnOK.PerformClick();
                Assert.Equal(new[] { WtLanguageStrings.TITLE_ERROR + ": " + WtLanguageStrings.ERROR_ASK_PASSWORD_NO_EMPTY_PSWD,
                    WtLanguageStrings.TITLE_ERROR + ": " + WtLanguageStrings.ERROR_ASK_PASSWORD_INCONSISTENT_ENTRY }, shown);
                Assert.Equal(DialogResult.OK, dlg.DialogResult);
                Assert.Equal("Code1", dlg.Password);
            }
        }

        [Fact]
        public void BackupDialog_ShowsTextWithoutBrackets_AndItsCloseBoxSkipsAfterAnEarlierBackup()
        {
            WtResourceInternal.InitializeResources();
            List<string> shown = new List<string>();
            HashSet<Form> handled = new HashSet<Form>();
            bool bCloseBox = false;
            using (Timer messages = Driver.AnswerMessageBoxes(shown))
            using (Timer timer = new Timer())
            {
                timer.Interval = 100;
                // Every 100 ms, each BackupDialog not yet in handled is answered once, because
                // HashSet.Add returns false for forms already seen. ToList ends the enumeration
                // before any click or close changes the open forms.
                timer.Tick += delegate
                {
                    foreach (BackupDialog dlg in Application.OpenForms.OfType<BackupDialog>().Where(handled.Add).ToList())
                    {
                        if (bCloseBox)
                            dlg.BeginInvoke((MethodInvoker)dlg.Close);
                        else
                            Driver.Click(dlg, "btnDoBackup");
                    }
                };
                timer.Start();

                Assert.Equal(DialogResult.Yes, BackupDialog.Show("Back up the database now?", "Backup"));
                bCloseBox = true;
                Assert.Equal(DialogResult.Cancel, BackupDialog.Show("Back up to [C:\\Backup] now?", "Backup"));
            }
            // Neither prompt may raise a message box.
            Assert.Empty(shown);
        }
    }
}
