/*
 * Test helpers: starts the SQL Server stand-in, prepares a working folder like the installer's
 * own, runs Program.Main and answers the windows that open, as a user would, from a timer on the
 * UI thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Pelmevia.DBInstaller;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    /// <summary>A stand-in SQL Server instance on 127.0.0.1, stopped on Dispose.</summary>
    public class StandIn : IDisposable
    {
        private static int s_nNextPort = 14400 + Process.GetCurrentProcess().Id % 500 * 10;
        private Process m_Process;
        public string Server;
        public string Root;
        private string m_sSaPassword;

        public StandIn(int nVersion, params string[] logins) : this(s_nNextPort++, nVersion, logins)
        {
        }

        /// <summary>An instance on a port of the test's choosing, e.g. 1433, which "(local)" reaches.</summary>
        public StandIn(int nPort, int nVersion, params string[] logins)
        {
            m_sSaPassword = logins[0].Split(':')[1];
            Server = "127.0.0.1," + nPort;
            Root = Path.Combine(Driver.NewFolder(), "MSSQL");
            string sDll = Path.Combine(Driver.RepoRoot, "stubs", "SqlServerStandIn", "bin", "Debug", "net10.0", "SqlServerStandIn.dll");
            ProcessStartInfo psi = new ProcessStartInfo("dotnet", "\"" + sDll + "\" " + nPort + " \"" + Root + "\" " + nVersion + " " + string.Join(" ", logins));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            m_Process = Process.Start(psi);
            string sLine;
            while ((sLine = m_Process.StandardOutput.ReadLine()) != null && !sLine.Contains("listening"))
            {
            }
        }

        /// <summary>Runs a batch on a database of this instance as sa and returns each row, its columns joined by '|'.</summary>
        public List<string> Query(string sDatabase, string sSql)
        {
            List<string> rows = new List<string>();
            using (System.Data.SqlClient.SqlConnection cn = new System.Data.SqlClient.SqlConnection("Data Source=" + Server + ";Initial Catalog=" + sDatabase + ";User ID=sa;Password=" + m_sSaPassword + ";Pooling=false"))
            {
                cn.Open();
                System.Data.SqlClient.SqlCommand cmd = cn.CreateCommand();
                cmd.CommandText = sSql;
                using (System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader())
                    while (reader.Read())
                    {
                        object[] values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        rows.Add(string.Join("|", values));
                    }
            }
            return rows;
        }

        public void Dispose()
        {
            if (!m_Process.HasExited)
                m_Process.Kill();
            m_Process.WaitForExit();
        }
    }

    /// <summary>What the installer's window showed when it ended, and its exit code.</summary>
    public class Run
    {
        public int ExitCode;
        public string Instruction = "";
        public string Errors = "";
        public bool NextClicked;
        public List<string> Shown = new List<string>();
    }

    public static class Driver
    {
        public static readonly string TestBin = Path.GetDirectoryName(new Uri(typeof(Driver).Assembly.CodeBase).LocalPath);
        public static readonly string RepoRoot = Path.GetFullPath(Path.Combine(TestBin, "..", "..", "..", "..", ".."));

        public static string NewFolder()
        {
            string p = Path.Combine(Path.GetTempPath(), "backend-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(p);
            return p;
        }

        /// <summary>
        /// A fresh folder holding what the installer's own folder holds, made the current
        /// directory, with Program's settings back at their start values.
        /// </summary>
        public static string NewWorkFolder()
        {
            string p = NewFolder();
            File.Copy(Path.Combine(TestBin, "WtSqlTool.exe"), Path.Combine(p, "WtSqlTool.exe"));
            foreach (string sFolder in new[] { "InstallNew", "Upgrade", "Trial" })
            {
                Directory.CreateDirectory(Path.Combine(p, sFolder));
                foreach (string f in Directory.GetFiles(Path.Combine(TestBin, sFolder)))
                    File.Copy(f, Path.Combine(p, sFolder, Path.GetFileName(f)));
            }
            Environment.CurrentDirectory = p;
            foreach (FieldInfo fi in typeof(Program).GetFields(BindingFlags.Public | BindingFlags.Static))
                fi.SetValue(null, fi.FieldType == typeof(bool) ? (object)false : "");
            Program.SqlIntegrated = "NO";
            Program.SqlUser = "sa";
            return p;
        }

        /// <summary>A private field of o, declared in its class or a base class.</summary>
        public static T Get<T>(object o, string sField)
        {
            Type t = o.GetType();
            while (t.GetField(sField, BindingFlags.Instance | BindingFlags.NonPublic) == null)
                t = t.BaseType;
            return (T)t.GetField(sField, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        /// <summary>Clicks a button of a form once the current event is done.</summary>
        public static void Click(Form f, string sButton)
        {
            Click(f, f, sButton);
        }

        /// <summary>Clicks a button that holder keeps for the window f.</summary>
        public static void Click(Form f, object holder, string sButton)
        {
            Button b = Get<Button>(holder, sButton);
            f.BeginInvoke((MethodInvoker)delegate { b.PerformClick(); });
        }

        /// <summary>The text of a message box, or null for another form.</summary>
        public static string MessageText(Form f)
        {
            FieldInfo fi = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            return fi == null ? null : (string)fi.GetValue(f);
        }

        /// <summary>
        /// Starts answering every message box with OK, each recorded as its caption, ': ' and its
        /// text.
        /// </summary>
        public static Timer AnswerMessageBoxes(List<string> shown)
        {
            HashSet<Form> handled = new HashSet<Form>();
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(x => MessageText(x) != null && handled.Add(x)).ToList())
                {
                    shown.Add(f.Text + ": " + MessageText(f));
                    Answer(f, "OK");
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>Presses the message box button with this caption.</summary>
        public static void Answer(Form f, string sButton)
        {
            Button b = f.Controls.OfType<Button>().First(x => x.Text == sButton);
            f.BeginInvoke((MethodInvoker)delegate { b.PerformClick(); });
        }

        /// <summary>The common dialog (folder, save) that a window shows, or null for another window.</summary>
        public static CommonDialog DialogOf(Form f)
        {
            FieldInfo fi = f.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic);
            return fi == null ? null : fi.GetValue(f) as CommonDialog;
        }

        /// <summary>
        /// Runs Program.Main with the arguments. Each tick, every open window not yet handled goes
        /// to answer first (true: handled). Left alone, the installer's window presses Next once on
        /// the welcome step when bNext, and Finish on the final step, where its texts are recorded;
        /// a message box is recorded and closed with its first button.
        /// </summary>
        public static Run RunProgram(bool bNext, Func<Form, bool> answer, params string[] args)
        {
            Run run = new Run();
            HashSet<Form> handled = new HashSet<Form>();
            DateTime giveUp = DateTime.Now.AddMinutes(3);
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                // A window nobody answers would hold the test run forever.
                if (DateTime.Now > giveUp)
                    Application.Exit();
                List<Form> forms = Application.OpenForms.Cast<Form>().ToList();
                foreach (Form f in forms.Where(x => !handled.Contains(x)))
                {
                    if (answer(f))
                        handled.Add(f);
                    else if (f is MainForm)
                    {
                        int nStep = Get<int>(f, "m_nCurrentStep");
                        if (forms.Count > 1 || !f.Visible)
                            continue;
                        if (nStep == 0 && bNext && !run.NextClicked)
                        {
                            run.NextClicked = true;
                            Click(f, "btnNext");
                        }
                        else if (nStep == 10)
                        {
                            run.Instruction = Get<Label>(f, "lblInstruction").Text;
                            run.Errors = Get<RichTextBox>(f, "rtbErrors").Text;
                            handled.Add(f);
                            Click(f, "btnCancel");
                        }
                    }
                    else if (MessageText(f) != null)
                    {
                        run.Shown.Add(MessageText(f));
                        handled.Add(f);
                        Answer(f, f.Controls.OfType<Button>().First().Text);
                    }
                }
            };
            timer.Start();
            try
            {
                run.ExitCode = Program.Main(args);
            }
            finally
            {
                timer.Dispose();
                Environment.ExitCode = 0;
            }
            return run;
        }
    }
}
