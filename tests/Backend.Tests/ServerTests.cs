/*
 * Checks the server login rules two ways: ProvideInfo is driven directly while
 * Driver.AnswerMessageBoxes records its messages, and the whole program is run to read the
 * password list it kept. Logins for each StandIn are given as login:password:role strings.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Pelmevia.DBInstaller;
using Pelmevia.Resources;
using Xunit;

namespace Backend.Tests
{
    /// <summary>The server login checks, against a running stand-in.</summary>
    public class ServerTests
    {
        /// <summary>
        /// Three attempts in order: a wrong password, a login without the sysadmin role, then the
        /// sysadmin login. The first two each add one message and leave DialogResult at None, and
        /// the third closes with OK and fills pid.
        /// </summary>
        [Fact]
        public void ProvideInfo_AcceptsASysadminLogin_AndRefusesAWrongPasswordOrAnotherLogin()
        {
            WtResourceInternal.InitializeResources();
            List<string> shown = new List<string>();
            ProvideInfo.PassInData pid = new ProvideInfo.PassInData();
            pid.UseServer = "";
            pid.Login = "";
            using (StandIn sql = new StandIn(661, "sa:Secret1:sysadmin", "clerk:Secret2:user"))
            using (Timer timer = Driver.AnswerMessageBoxes(shown))
            using (ProvideInfo dlg = new ProvideInfo(pid))
            {
                dlg.Show();
                Button btnNext = Driver.Get<Button>(dlg, "btnNext");
                Driver.Get<ComboBox>(dlg, "cbInstance").Text = sql.Server;
                Driver.Get<TextBox>(dlg, "tbLogin").Text = "sa";
                Driver.Get<TextBox>(dlg, "tbPassword").Text = "Wrong";
                btnNext.PerformClick();
                Driver.Get<TextBox>(dlg, "tbLogin").Text = "clerk";
                Driver.Get<TextBox>(dlg, "tbPassword").Text = "Secret2";
                btnNext.PerformClick();
                Assert.Equal(DialogResult.None, dlg.DialogResult);

                Driver.Get<TextBox>(dlg, "tbLogin").Text = "sa";
                Driver.Get<TextBox>(dlg, "tbPassword").Text = "Secret1";
                btnNext.PerformClick();
                Assert.Equal(2, shown.Count);
                Assert.StartsWith("Connection Error: Login failed for user 'sa'.", shown[0]);
                Assert.Equal("Security Error: Login account does not have SysAdmin privileges to the Sql Database Server " + sql.Server + "!", shown[1]);
                Assert.Equal(DialogResult.OK, dlg.DialogResult);
                Assert.Equal(new[] { sql.Server, "sa", "Secret1" }, new[] { pid.UseServer, pid.Login, pid.Password });
            }
        }

        [Fact]
        public void Start_KeepsTheWorkingPassword_WaitsOnWelcome_AndCancelEndsWithCode2()
        {
            Driver.NewWorkFolder();
            ArrayList passwords = null;
            bool bNextEnabled = false;
            List<string> shown = new List<string>();
            using (StandIn sql = new StandIn(661, "sa:Secret1:sysadmin"))
            {
                Run run = Driver.RunProgram(false, f =>
                {
                    // passwords == null lets this branch run just once. The private m_DB_To object
                    // is read, and its public saPassword list is copied at that moment, before
                    // Cancel.
                    if (f is MainForm && f.Visible && passwords == null)
                    {
                        object to = Driver.Get<object>(f, "m_DB_To");
                        passwords = new ArrayList((ArrayList)to.GetType().GetField("saPassword").GetValue(to));
                        bNextEnabled = Driver.Get<Button>(f, "btnNext").Enabled;
                        // Next still being enabled shows the run waited on the welcome page.
                        // Cancel raises the close confirmation, answered Yes below, after which
                        // the exit code must be 2.
                        Driver.Click(f, "btnCancel");
                        return true;
                    }
                    if (Driver.MessageText(f) == null)
                        return false;
                    shown.Add(Driver.MessageText(f));
                    Driver.Answer(f, "Yes");
                    return true;
                }, "INVENTORYCONTROL7", "SqlInstance=" + sql.Server, "SqlPassword=Secret1");

                Assert.Equal(new[] { "Secret1" }, passwords.ToArray());
                Assert.True(bNextEnabled);
                Assert.Equal(new[] { WtLanguageStrings.MSG_CONFIRM_FORM_CLOSE }, shown);
                Assert.Equal(2, run.ExitCode);
            }
        }
    }
}
