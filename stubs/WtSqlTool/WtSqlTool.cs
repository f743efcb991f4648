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
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Text;

namespace WtSqlTool
{
    /// <summary>
    /// The settings of one .wql file: [Connection], [Output], [Files] and the [begin script] ...
    /// [end script] blocks. Section names and keys are case-insensitive; values are trimmed except
    /// the password, which is taken as written.
    /// </summary>
    internal class WqlFile
    {
        public string Server = "";
        public string Database = "";
        public string Logon = "";
        public string Password = "";
        public bool bIntegrated = false;
        public bool bSilent = false;
        public bool bTimestamp = false;
        public string LogFile = "";
        public List<string> Files = new List<string>();
        public List<string> Scripts = new List<string>();

        /// <summary>
        /// Reads a .wql file written in code page 437. Lines outside a script block that are blank,
        /// start with ';' or hold no '=' are ignored. Text after [end script] is parsed as usual, so
        /// a file may hold several blocks; an unterminated block runs to the end of the file.
        /// </summary>
        public static WqlFile Load(string sPath)
        {
            WqlFile wql = new WqlFile();
            string[] lines = File.ReadAllLines(sPath, GetEncoding(437));
            string sSection = "";
            StringBuilder sbScript = null;
            List<int> fileNumbers = new List<int>();

            foreach (string sLine in lines)
            {
                string sTrim = sLine.Trim();

                if (sbScript != null)
                {
                    if (sTrim.Equals("[end script]", StringComparison.OrdinalIgnoreCase))
                    {
                        wql.Scripts.Add(sbScript.ToString());
                        sbScript = null;
                    }
                    else
                    {
                        sbScript.Append(sLine).Append('\n');
                    }
                    continue;
                }

                if (sTrim.Length == 0 || sTrim.StartsWith(";"))
                {
                    continue;
                }

                if (sTrim.Equals("[begin script]", StringComparison.OrdinalIgnoreCase))
                {
                    sbScript = new StringBuilder();
                    continue;
                }

                if (sTrim.StartsWith("[") && sTrim.EndsWith("]"))
                {
                    sSection = sTrim.Substring(1, sTrim.Length - 2).Trim().ToLowerInvariant();
                    continue;
                }

                int nEq = sLine.IndexOf('=');
                if (nEq < 0)
                {
                    continue;
                }
                string sKey = sLine.Substring(0, nEq).Trim().ToLowerInvariant();
                string sRaw = sLine.Substring(nEq + 1);
                string sValue = sRaw.Trim();

                if (sSection == "connection")
                {
                    switch (sKey)
                    {
                        case "server":
                            wql.Server = sValue;
                            break;
                        case "database":
                            wql.Database = sValue;
                            break;
                        case "logon":
                            wql.Logon = sValue;
                            break;
                        case "password":
                            wql.Password = sRaw;
                            break;
                        case "integrated":
                            wql.bIntegrated = IsYes(sValue);
                            break;
                        case "silent":
                            wql.bSilent = IsYes(sValue);
                            break;
                        case "timestamp":
                            wql.bTimestamp = IsYes(sValue);
                            break;
                    }
                }
                else if (sSection == "output")
                {
                    if (sKey == "file")
                    {
                        wql.LogFile = sValue;
                    }
                }
                else if (sSection == "files")
                {
                    if (sValue.Length == 0)
                    {
                        continue;
                    }
                    // FileN entries run in the order of N; anything else keeps its place after them.
                    int nNumber;
                    if (!sKey.StartsWith("file") || !int.TryParse(sKey.Substring(4), NumberStyles.None, CultureInfo.InvariantCulture, out nNumber))
                    {
                        nNumber = int.MaxValue;
                    }
                    int nPos = fileNumbers.Count;
                    while (nPos > 0 && fileNumbers[nPos - 1] > nNumber)
                    {
                        nPos--;
                    }
                    fileNumbers.Insert(nPos, nNumber);
                    wql.Files.Insert(nPos, sValue);
                }
            }

            if (sbScript != null)
            {
                wql.Scripts.Add(sbScript.ToString());
            }
            return wql;
        }

        private static bool IsYes(string s)
        {
            return s.Equals("yes", StringComparison.OrdinalIgnoreCase)
                || s.Equals("y", StringComparison.OrdinalIgnoreCase)
                || s.Equals("true", StringComparison.OrdinalIgnoreCase)
                || s == "1";
        }

        /// <summary>The code page, or UTF-8 where the runtime lacks it.</summary>
        public static Encoding GetEncoding(int nCodePage)
        {
            try
            {
                return Encoding.GetEncoding(nCodePage);
            }
            catch (Exception)
            {
                return new UTF8Encoding(false);
            }
        }
    }

    /// <summary>
    /// Runs one .wql file. Exit code 0 once the log is open, whatever the server said; 1 when the
    /// .wql cannot be read or the log cannot be created.
    /// </summary>
    internal static class Program
    {
        private static StreamWriter m_Log = null;
        private static bool m_bEcho = false;

        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: WtSqlTool.exe <file>.wql");
                return 1;
            }

            WqlFile wql;
            try
            {
                wql = WqlFile.Load(args[0]);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.GetType().FullName + ": " + ex.Message);
                return 1;
            }

            // Nothing goes to the console when silent: the installer redirects standard output
            // without reading it, so a full pipe would block this process.
            m_bEcho = !wql.bSilent;

            string sLogFile = wql.LogFile.Length > 0 ? wql.LogFile : Path.ChangeExtension(args[0], ".log");
            try
            {
                // Code page 1252, as the installer reads it; written as it goes.
                FileStream fs = new FileStream(sLogFile, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                m_Log = new StreamWriter(fs, WqlFile.GetEncoding(1252));
                m_Log.NewLine = "\r\n";
                m_Log.AutoFlush = true;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.GetType().FullName + ": " + ex.Message);
                return 1;
            }

            try
            {
                Run(wql);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            finally
            {
                if (wql.bTimestamp)
                {
                    WriteLog("Finished: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
                }
                m_Log.Close();
            }
            return 0;
        }

        /// <summary>
        /// Writes the connection line, connects once, then runs the files and the script blocks.
        /// The connection line names the server and the login but never the database, because the
        /// installer looks for 'master' after it as an answer from sp_databases.
        /// </summary>
        private static void Run(WqlFile wql)
        {
            if (wql.bIntegrated)
            {
                WriteLog("data source=" + wql.Server + "; integrated security=SSPI");
            }
            else
            {
                WriteLog("data source=" + wql.Server + "; user id=" + wql.Logon);
            }
            if (wql.bTimestamp)
            {
                WriteLog("Started: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            }

            SqlConnection conn = null;
            try
            {
                SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder();
                csb.DataSource = wql.Server;
                if (wql.Database.Length > 0)
                {
                    csb.InitialCatalog = wql.Database;
                }
                if (wql.bIntegrated)
                {
                    csb.IntegratedSecurity = true;
                }
                else
                {
                    csb.UserID = wql.Logon;
                    csb.Password = wql.Password;
                }
                csb.ConnectTimeout = 15;
                csb.Pooling = false;
                csb.ApplicationName = "WtSqlTool";

                conn = new SqlConnection(csb.ConnectionString);
                conn.InfoMessage += new SqlInfoMessageEventHandler(OnInfoMessage);
                conn.Open();
            }
            catch (Exception ex)
            {
                LogException(ex);
                if (conn != null)
                {
                    conn.Dispose();
                }
                return;
            }

            try
            {
                foreach (string sFile in wql.Files)
                {
                    if (!RunFile(conn, sFile))
                    {
                        return;
                    }
                }
                int n = 0;
                foreach (string sScript in wql.Scripts)
                {
                    n++;
                    string sName = wql.Scripts.Count > 1 ? "script " + n.ToString(CultureInfo.InvariantCulture) : "script";
                    if (!RunBatches(conn, sName, sScript))
                    {
                        return;
                    }
                }
            }
            finally
            {
                conn.Dispose();
            }
        }

        /// <summary>
        /// Runs one [Files] entry from the current directory. A missing file is logged as a
        /// FileNotFoundException and the run goes on; false means the connection is gone.
        /// </summary>
        private static bool RunFile(SqlConnection conn, string sFile)
        {
            string sPath = sFile;
            if (!File.Exists(sPath) && Path.DirectorySeparatorChar != '\\')
            {
                // Windows-style relative paths, e.g. 'InstallNew\x.sql', under Mono.
                string sAlt = sFile.Replace('\\', Path.DirectorySeparatorChar);
                if (File.Exists(sAlt))
                {
                    sPath = sAlt;
                }
            }

            string sText;
            try
            {
                if (!File.Exists(sPath))
                {
                    string sFull = Path.GetFullPath(sPath);
                    throw new FileNotFoundException("Could not find file '" + sFull + "'.", sFull);
                }
                sText = ReadScriptFile(sPath);
            }
            catch (Exception ex)
            {
                LogException(ex);
                return true;
            }
            return RunBatches(conn, sFile, sText);
        }

        /// <summary>
        /// Script text: a byte order mark decides; without one, UTF-8 when the bytes are valid UTF-8,
        /// otherwise code page 1252.
        /// </summary>
        private static string ReadScriptFile(string sPath)
        {
            byte[] b = File.ReadAllBytes(sPath);
            if (b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF)
            {
                return new UTF8Encoding(false).GetString(b, 3, b.Length - 3);
            }
            if (b.Length >= 2 && b[0] == 0xFF && b[1] == 0xFE)
            {
                return Encoding.Unicode.GetString(b, 2, b.Length - 2);
            }
            if (b.Length >= 2 && b[0] == 0xFE && b[1] == 0xFF)
            {
                return Encoding.BigEndianUnicode.GetString(b, 2, b.Length - 2);
            }
            try
            {
                return new UTF8Encoding(false, true).GetString(b);
            }
            catch (DecoderFallbackException)
            {
                return WqlFile.GetEncoding(1252).GetString(b);
            }
        }

        /// <summary>
        /// Splits the text at lines that hold only GO (any case, surrounding whitespace allowed)
        /// and runs each batch. False means the connection is gone and the run must stop.
        /// </summary>
        private static bool RunBatches(SqlConnection conn, string sSource, string sText)
        {
            string[] lines = sText.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            StringBuilder sb = new StringBuilder();
            int nBatch = 0;
            int nStartLine = 1;

            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].Trim().Equals("GO", StringComparison.OrdinalIgnoreCase))
                {
                    if (!IsEmptyBatch(sb.ToString()))
                    {
                        nBatch++;
                        if (!RunBatch(conn, sSource, nBatch, nStartLine, sb.ToString()))
                        {
                            return false;
                        }
                    }
                    sb.Length = 0;
                    nStartLine = i + 2;
                }
                else
                {
                    sb.Append(lines[i]).Append("\r\n");
                }
            }
            if (!IsEmptyBatch(sb.ToString()))
            {
                nBatch++;
                return RunBatch(conn, sSource, nBatch, nStartLine, sb.ToString());
            }
            return true;
        }

        /// <summary>
        /// True when the batch holds only whitespace, '--' comments and '/* */' comments.
        /// </summary>
        private static bool IsEmptyBatch(string sBatch)
        {
            int i = 0;
            int n = sBatch.Length;
            while (i < n)
            {
                char c = sBatch[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '-' && i + 1 < n && sBatch[i + 1] == '-')
                {
                    while (i < n && sBatch[i] != '\n')
                    {
                        i++;
                    }
                }
                else if (c == '/' && i + 1 < n && sBatch[i + 1] == '*')
                {
                    int nDepth = 1;
                    i += 2;
                    while (i < n && nDepth > 0)
                    {
                        if (sBatch[i] == '/' && i + 1 < n && sBatch[i + 1] == '*')
                        {
                            nDepth++;
                            i += 2;
                        }
                        else if (sBatch[i] == '*' && i + 1 < n && sBatch[i + 1] == '/')
                        {
                            nDepth--;
                            i += 2;
                        }
                        else
                        {
                            i++;
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs one batch and logs its result sets; server messages arrive through OnInfoMessage
        /// in between. The "Execute:" line names the source and the batch, not the batch text, so
        /// that script text never matches what the installer looks for in the log. An error is
        /// logged and the run goes on; false only when the connection is no longer open.
        /// </summary>
        private static bool RunBatch(SqlConnection conn, string sSource, int nBatch, int nLine, string sBatch)
        {
            WriteLog("Execute: " + sSource + ", batch " + nBatch.ToString(CultureInfo.InvariantCulture)
                + " (line " + nLine.ToString(CultureInfo.InvariantCulture) + ")");
            try
            {
                using (SqlCommand cmd = new SqlCommand(sBatch, conn))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = 0;
                    using (SqlDataReader rd = cmd.ExecuteReader())
                    {
                        do
                        {
                            if (rd.FieldCount > 0)
                            {
                                StringBuilder sb = new StringBuilder();
                                for (int i = 0; i < rd.FieldCount; i++)
                                {
                                    sb.Append(rd.GetName(i)).Append('|');
                                }
                                WriteLog(sb.ToString());
                                while (rd.Read())
                                {
                                    sb.Length = 0;
                                    for (int i = 0; i < rd.FieldCount; i++)
                                    {
                                        sb.Append(FormatValue(rd, i)).Append('|');
                                    }
                                    WriteLog(sb.ToString());
                                }
                            }
                        }
                        while (rd.NextResult());
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return conn.State == ConnectionState.Open;
        }

        /// <summary>
        /// One value of the current row: NULL as empty, binary as 0x hex, dates as
        /// yyyy-MM-dd HH:mm:ss.fff, bit as 1 or 0, numbers in the invariant culture, line breaks
        /// as spaces so that a row stays on one line.
        /// </summary>
        private static string FormatValue(SqlDataReader rd, int i)
        {
            object o;
            try
            {
                if (rd.IsDBNull(i))
                {
                    return "";
                }
                o = rd.GetValue(i);
            }
            catch (Exception ex)
            {
                return "<" + ex.GetType().Name + ">";
            }

            string s;
            if (o is byte[])
            {
                byte[] b = (byte[])o;
                StringBuilder sb = new StringBuilder("0x", 2 + b.Length * 2);
                foreach (byte x in b)
                {
                    sb.Append(x.ToString("X2", CultureInfo.InvariantCulture));
                }
                s = sb.ToString();
            }
            else if (o is DateTime)
            {
                s = ((DateTime)o).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            }
            else if (o is bool)
            {
                s = (bool)o ? "1" : "0";
            }
            else if (o is IFormattable)
            {
                s = ((IFormattable)o).ToString(null, CultureInfo.InvariantCulture);
            }
            else
            {
                s = o.ToString();
            }
            return s.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
        }

        /// <summary>PRINT output, progress and other information messages, one line each.</summary>
        private static void OnInfoMessage(object sender, SqlInfoMessageEventArgs e)
        {
            if (e.Errors != null && e.Errors.Count > 0)
            {
                foreach (SqlError err in e.Errors)
                {
                    WriteLog(err.Message);
                }
            }
            else
            {
                WriteLog(e.Message);
            }
        }

        /// <summary>
        /// The exception's full type name, ": " and its message. A SqlException's message is built
        /// from its errors, one per line, as .NET Framework does; under Mono the message shows a
        /// single error twice.
        /// </summary>
        private static void LogException(Exception ex)
        {
            string sMessage = ex.Message;
            SqlException sqlEx = ex as SqlException;
            if (sqlEx != null && sqlEx.Errors != null && sqlEx.Errors.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (SqlError err in sqlEx.Errors)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append('\n');
                    }
                    sb.Append(err.Message);
                }
                sMessage = sb.ToString();
            }
            WriteLog(ex.GetType().FullName + ": " + sMessage);
        }

        /// <summary>
        /// Writes text to the log, one log line per line of text, and echoes it to the console
        /// unless the .wql asked for silence.
        /// </summary>
        private static void WriteLog(string sText)
        {
            if (sText == null)
            {
                sText = "";
            }
            string[] lines = sText.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            foreach (string sLine in lines)
            {
                if (m_Log != null)
                {
                    m_Log.WriteLine(sLine);
                }
                if (m_bEcho)
                {
                    Console.WriteLine(sLine);
                }
            }
        }
    }
}
