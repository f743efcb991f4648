/*
 * A stand-in for the maker's WtSqlTool.exe, written from the installer's calls (MainForm writes a
 * .wql file, starts "WtSqlTool.exe <name>.wql", waits for it and scans the log the .wql names). It
 * runs the installer's .wql files over System.Data.SqlClient on one connection: first the [Files]
 * scripts from the current directory in File1..FileN order, then each [begin script] block, split
 * into batches at lines holding only GO. The log carries what MainForm looks for: the
 * "data source=" line written before connecting, an "Execute:" line before each batch, result sets
 * as '|'-terminated header and row lines, server messages, and errors as
 * "<exception type>: <message>".
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text;

namespace WtSqlTool
{
    internal static class Program
    {
        private static StreamWriter m_Log;

        private static int Main(string[] args)
        {
            // [Connection] and [Output] values by key, the [Files] entries in order, and the scripts.
            Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            List<string> files = new List<string>();
            List<string> scripts = new List<string>();
            string sSection = "";
            StringBuilder sbScript = null;
            foreach (string sLine in File.ReadAllLines(args[0], Encoding.GetEncoding(437)))
            {
                string sTrim = sLine.Trim();
                if (sbScript != null)
                {
                    if (sTrim.Equals("[end script]", StringComparison.OrdinalIgnoreCase))
                    {
                        scripts.Add(sbScript.ToString());
                        sbScript = null;
                    }
                    else
                        sbScript.Append(sLine).Append('\n');
                }
                else if (sTrim.Equals("[begin script]", StringComparison.OrdinalIgnoreCase))
                    sbScript = new StringBuilder();
                else if (sTrim.StartsWith("["))
                    sSection = sTrim.ToLower();
                else if (sTrim.Contains("="))
                {
                    string sKey = sTrim.Substring(0, sTrim.IndexOf('=')).Trim();
                    string sValue = sLine.Substring(sLine.IndexOf('=') + 1);
                    if (sSection == "[files]")
                        files.Add(sValue.Trim());
                    else
                        settings[sSection + sKey] = sKey.Equals("password", StringComparison.OrdinalIgnoreCase) ? sValue : sValue.Trim();
                }
            }

            // Code page 1252, as the installer reads it; written as it goes.
            using (m_Log = new StreamWriter(settings["[output]file"], false, Encoding.GetEncoding(1252)))
            {
                m_Log.AutoFlush = true;
                Run(settings, files, scripts);
            }
            return 0;
        }

        private static string Get(Dictionary<string, string> settings, string sKey)
        {
            string sValue;
            return settings.TryGetValue("[connection]" + sKey, out sValue) ? sValue : "";
        }

        /// <summary>
        /// Writes the connection line, connects once, then runs the files and the script blocks.
        /// The connection line names the server and the login but never the database, because the
        /// installer looks for 'master' after it as an answer from sp_databases.
        /// </summary>
        private static void Run(Dictionary<string, string> settings, List<string> files, List<string> scripts)
        {
            SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder();
            csb.DataSource = Get(settings, "server");
            csb.InitialCatalog = Get(settings, "database");
            if (Get(settings, "integrated").ToUpper() == "YES")
                csb.IntegratedSecurity = true;
            else
            {
                csb.UserID = Get(settings, "logon");
                csb.Password = Get(settings, "password");
            }
            csb.ConnectTimeout = 15;
            csb.Pooling = false;
            WriteLog("data source=" + csb.DataSource + "; user id=" + csb.UserID);

            using (SqlConnection conn = new SqlConnection(csb.ConnectionString))
            {
                conn.InfoMessage += delegate(object sender, SqlInfoMessageEventArgs e)
                {
                    foreach (SqlError err in e.Errors)
                        WriteLog(err.Message);
                };
                try
                {
                    conn.Open();
                }
                catch (Exception ex)
                {
                    LogException(ex);
                    return;
                }

                foreach (string sFile in files)
                {
                    if (!File.Exists(sFile))
                        LogException(new FileNotFoundException("Could not find file '" + Path.GetFullPath(sFile) + "'.", sFile));
                    else
                        RunBatches(conn, sFile, File.ReadAllText(sFile));
                }
                foreach (string sScript in scripts)
                    RunBatches(conn, "script", sScript);
            }
        }

        /// <summary>
        /// Splits the text at lines that hold only GO (any case) and runs each batch that holds
        /// more than blank and '--' comment lines. An error is logged and the run goes on.
        /// </summary>
        private static void RunBatches(SqlConnection conn, string sSource, string sText)
        {
            StringBuilder sb = new StringBuilder();
            bool bStatements = false;
            foreach (string sLine in (sText + "\nGO").Replace("\r\n", "\n").Split('\n'))
            {
                if (!sLine.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase))
                {
                    sb.Append(sLine).Append("\r\n");
                    bStatements |= sLine.Trim().Length > 0 && !sLine.Trim().StartsWith("--");
                    continue;
                }
                if (bStatements)
                {
                    // The line names the source, not the batch text, so that script text never
                    // matches what the installer looks for in the log.
                    WriteLog("Execute: " + sSource);
                    try
                    {
                        RunBatch(conn, sb.ToString());
                    }
                    catch (Exception ex)
                    {
                        LogException(ex);
                    }
                }
                sb.Length = 0;
                bStatements = false;
            }
        }

        /// <summary>Runs one batch and logs each result set; server messages arrive in between.</summary>
        private static void RunBatch(SqlConnection conn, string sBatch)
        {
            SqlCommand cmd = new SqlCommand(sBatch, conn);
            cmd.CommandTimeout = 0;
            using (SqlDataReader rd = cmd.ExecuteReader())
            {
                do
                {
                    if (rd.FieldCount == 0)
                        continue;
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < rd.FieldCount; i++)
                        sb.Append(rd.GetName(i)).Append('|');
                    WriteLog(sb.ToString());
                    while (rd.Read())
                    {
                        sb.Length = 0;
                        for (int i = 0; i < rd.FieldCount; i++)
                            sb.Append(Convert.ToString(rd.GetValue(i), System.Globalization.CultureInfo.InvariantCulture)).Append('|');
                        WriteLog(sb.ToString());
                    }
                }
                while (rd.NextResult());
            }
        }

        /// <summary>
        /// The exception's full type name, ": " and its message. A SqlException's message is built
        /// from its errors, one per line, since Mono's own message repeats a single error.
        /// </summary>
        private static void LogException(Exception ex)
        {
            string sMessage = ex.Message;
            SqlException sqlEx = ex as SqlException;
            if (sqlEx != null && sqlEx.Errors.Count > 0)
            {
                List<string> errors = new List<string>();
                foreach (SqlError err in sqlEx.Errors)
                    errors.Add(err.Message);
                sMessage = string.Join("\n", errors);
            }
            WriteLog(ex.GetType().FullName + ": " + sMessage);
        }

        private static void WriteLog(string sText)
        {
            foreach (string sLine in sText.Replace("\r\n", "\n").Split('\n'))
                m_Log.WriteLine(sLine);
        }
    }
}
