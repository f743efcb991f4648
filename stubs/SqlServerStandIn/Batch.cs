// A stand-in for SQL Server for this installer's tests and trials: speaks the part of TDS 7.4 that Mono's System.Data.SqlClient uses, and keeps tables in SQLite. Not a SQL Server.
//
// Batch.cs: one SQL batch. A lexer and a small parser for the T-SQL the installer sends (DECLARE,
// SET, PRINT, IF/ELSE, BEGIN/END, USE, EXEC of a few procedures, BACKUP DATABASE, CREATE
// DATABASE), and everything else (SELECT, INSERT, UPDATE, DELETE, CREATE TABLE ...) handed to
// SQLite for the current database after small rewrites: N'..' to '..', [x] to "x", dbo. dropped,
// X..t and X.dbo.t to an attached database, + next to text to ||, and @variables bound as SQLite
// parameters.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Run lexes and parses the whole batch before anything runs, so a syntax error anywhere sends
    /// back only an error, and no statement takes effect. After that, each statement runs in turn
    /// through Exec, and a failing statement is reported while the rest still run. Variables live
    /// in one dictionary for the whole batch and reach SQLite as bound parameters. One SQLite
    /// connection is opened on first use and closed when the batch ends or when USE switches
    /// database.
    /// </summary>
    enum K { Word, QuotedId, Str, Num, Var, Op }

    class Tok
    {
        public K Kind;
        public string Text;    // as written
        public string Value;   // string or identifier without quotes
        public string Space;   // whitespace before it (a comment counts as one space)
        public int Line;
        public bool Is(string word) => (Kind == K.Word) && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        public bool IsOp(string op) => Kind == K.Op && Text == op;
        public bool IsName => Kind == K.Word || Kind == K.QuotedId;
    }

    // ---- statements ----
    abstract class Stmt { public int Line; }
    class BlockStmt : Stmt { public List<Stmt> Body = new List<Stmt>(); }
    class IfStmt : Stmt { public List<Tok> Cond; public Stmt Then, Else; }
    class DeclareStmt : Stmt { public List<(string Name, List<Tok> Init)> Vars = new List<(string, List<Tok>)>(); }
    class SetStmt : Stmt { public string Name; public List<Tok> Expr; }   // Name null: SET option ON|OFF
    class PrintStmt : Stmt { public List<Tok> Expr; }
    class UseStmt : Stmt { public string Db; }
    class ExecStmt : Stmt { public string RcVar, Proc; public List<(string Name, Tok Value, bool Out)> Args = new List<(string, Tok, bool)>(); }
    class BackupStmt : Stmt { public string Db; public Tok Disk; public Dictionary<string, Tok> With = new Dictionary<string, Tok>(StringComparer.OrdinalIgnoreCase); }
    class CreateDbStmt : Stmt { public string Db; }
    class SqlStmt : Stmt { public string Kind; public List<Tok> Toks; }

    class Var
    {
        public string Name;   // as declared, e.g. @Instance
        public string Type;   // lower case, e.g. nvarchar, int
        public int Length;    // for text types; 0 = no limit
        public object Value;
        public bool IsText => Type.Contains("char") || Type == "text" || Type == "ntext" || Type == "sysname";
    }

    class Batch
    {
        // Words that start a statement; an expression or a passed-through statement ends before one.
        static readonly HashSet<string> Starts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "ALTER", "DROP", "TRUNCATE", "DECLARE", "SET", "PRINT",
            "IF", "ELSE", "BEGIN", "END", "EXEC", "EXECUTE", "USE", "BACKUP", "RESTORE", "RETURN", "WHILE", "GRANT",
            "REVOKE", "DENY", "RAISERROR", "COMMIT", "ROLLBACK", "GOTO", "BREAK", "CONTINUE", "WAITFOR"
        };
        static readonly HashSet<string> Passed = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "ALTER", "DROP", "TRUNCATE", "WITH"
        };

        readonly Session ses;
        readonly TokenWriter w;
        readonly Dictionary<string, Var> vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string> attached = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        SqliteConnection con;
        List<Tok> toks;
        int p;

        public Batch(Session session, TokenWriter writer)
        {
            ses = session;
            w = writer;
        }

        public void Run(string text)
        {
            List<Stmt> stmts;
            try
            {
                toks = Lex(text);
                p = 0;
                stmts = new List<Stmt>();
                while (p < toks.Count)
                {
                    if (Peek().IsOp(";")) { p++; continue; }
                    stmts.Add(ParseStmt(p == 0));
                }
            }
            catch (SqlError e)
            {
                Error(e, p < toks?.Count ? toks[p].Line : 1);
                w.Done(0x02, 0, 0);
                return;
            }
            try
            {
                foreach (Stmt s in stmts)
                    Exec(s);
            }
            finally
            {
                Close();
            }
            w.Done(w.HadError ? 0x02 : 0, 0, 0);
        }

        void Info(int number, int cls, string text, int line) => w.Message(false, number, 1, cls, text, line);

        void Error(SqlError e, int line)
        {
            w.Message(true, e.Number, 1, e.Class, e.Message, line);
            if (e.Follow != null)
                w.Message(true, e.FollowNumber, 1, e.Class, e.Follow, line);
        }

        // ================= lexer =================

        static List<Tok> Lex(string s)
        {
            var list = new List<Tok>();
            int i = 0, line = 1, n = s.Length;
            var space = new StringBuilder();
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c))
                {
                    if (c == '\n') line++;
                    space.Append(c);
                    i++;
                    continue;
                }
                if (c == '-' && i + 1 < n && s[i + 1] == '-')
                {
                    while (i < n && s[i] != '\n') i++;
                    space.Append(' ');
                    continue;
                }
                if (c == '/' && i + 1 < n && s[i + 1] == '*')
                {
                    int depth = 0;
                    do
                    {
                        if (i + 1 < n && s[i] == '/' && s[i + 1] == '*') { depth++; i += 2; }
                        else if (i + 1 < n && s[i] == '*' && s[i + 1] == '/') { depth--; i += 2; }
                        else { if (s[i] == '\n') line++; i++; }
                    } while (depth > 0 && i < n);
                    if (depth > 0)
                        throw new SqlError(113, 15, "Missing end comment mark '*/'.");
                    space.Append(' ');
                    continue;
                }
                var t = new Tok { Space = space.ToString(), Line = line };
                space.Clear();
                int start = i;
                if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\''))
                {
                    if (c != '\'') i++;
                    i++;
                    var sb = new StringBuilder();
                    while (true)
                    {
                        if (i >= n)
                            throw new SqlError(105, 15, "Unclosed quotation mark after the character string '" + sb + "'.");
                        if (s[i] == '\'')
                        {
                            if (i + 1 < n && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                            i++;
                            break;
                        }
                        if (s[i] == '\n') line++;
                        sb.Append(s[i++]);
                    }
                    t.Kind = K.Str;
                    t.Value = sb.ToString();
                }
                else if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    i++;
                    var sb = new StringBuilder();
                    while (true)
                    {
                        if (i >= n)
                            throw new SqlError(105, 15, "Unclosed quotation mark after the character string '" + sb + "'.");
                        if (s[i] == close)
                        {
                            if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(s[i++]);
                    }
                    t.Kind = K.QuotedId;
                    t.Value = sb.ToString();
                }
                else if (c == '@')
                {
                    i++;
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                    t.Kind = K.Var;
                }
                else if (char.IsLetter(c) || c == '_' || c == '#')
                {
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                    t.Kind = K.Word;
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    // A 0x literal reaches SQLite as written, and SQLite reads it as a 64-bit
                    // integer, while SQL Server reads it as varbinary, so comparisons and
                    // DATALENGTH on it can differ.
                    if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
                    {
                        i += 2;
                        while (i < n && Uri.IsHexDigit(s[i])) i++;
                    }
                    else
                    {
                        while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                        if (i < n && (s[i] == 'e' || s[i] == 'E'))
                        {
                            i++;
                            if (i < n && (s[i] == '+' || s[i] == '-')) i++;
                            while (i < n && char.IsDigit(s[i])) i++;
                        }
                    }
                    t.Kind = K.Num;
                }
                else
                {
                    string two = i + 1 < n ? s.Substring(i, 2) : "";
                    i += (two == "<>" || two == "!=" || two == ">=" || two == "<=" || two == "!<" || two == "!>" || two == "||") ? 2 : 1;
                    t.Kind = K.Op;
                }
                t.Text = s.Substring(start, i - start);
                if (t.Value == null)
                    t.Value = t.Text;
                list.Add(t);
            }
            return list;
        }

        // ================= parser =================

        Tok Peek(int ahead = 0) => p + ahead < toks.Count ? toks[p + ahead] : null;
        bool PeekIs(string word, int ahead = 0) => Peek(ahead)?.Is(word) == true;
        bool PeekOp(string op, int ahead = 0) => Peek(ahead)?.IsOp(op) == true;
        bool AtStop(Tok t) => t == null || t.IsOp(";") || (t.Kind == K.Word && Starts.Contains(t.Text));

        SqlError Syntax()
        {
            Tok t = Peek();
            return t == null
                ? new SqlError(102, 15, "Incorrect syntax near the end of the batch.")
                : new SqlError(102, 15, "Incorrect syntax near '" + t.Text + "'.");
        }

        Tok Next()
        {
            Tok t = Peek() ?? throw Syntax();
            p++;
            return t;
        }

        void Expect(string word)
        {
            if (!PeekIs(word)) throw Syntax();
            p++;
        }

        string Name()
        {
            Tok t = Peek();
            if (t == null || !t.IsName) throw Syntax();
            p++;
            return t.Value;
        }

        Stmt ParseStmt(bool first)
        {
            while (PeekOp(";")) p++;
            Tok t = Peek() ?? throw Syntax();
            Stmt s = ParseStmtBody(t, first);
            s.Line = t.Line;
            return s;
        }

        Stmt ParseStmtBody(Tok t, bool first)
        {
            if (t.Kind != K.Word)
                throw Syntax();
            string word = t.Text.ToUpperInvariant();
            switch (word)
            {
                case "BEGIN":
                    {
                        if (PeekIs("TRAN", 1) || PeekIs("TRANSACTION", 1))
                            return Passthrough(word);
                        p++;
                        var block = new BlockStmt();
                        while (true)
                        {
                            while (PeekOp(";")) p++;
                            if (PeekIs("END")) { p++; break; }
                            if (Peek() == null) throw Syntax();
                            block.Body.Add(ParseStmt(false));
                        }
                        return block;
                    }
                case "IF":
                    {
                        p++;
                        var s = new IfStmt { Cond = Expr(false) };
                        if (s.Cond.Count == 0) throw Syntax();
                        s.Then = ParseStmt(false);
                        int save = p;
                        while (PeekOp(";")) p++;
                        if (PeekIs("ELSE")) { p++; s.Else = ParseStmt(false); }
                        else p = save;
                        return s;
                    }
                case "DECLARE":
                    {
                        p++;
                        var s = new DeclareStmt();
                        while (true)
                        {
                            Tok v = Next();
                            if (v.Kind != K.Var) { p--; throw Syntax(); }
                            if (PeekIs("AS")) p++;
                            var type = new Var { Name = v.Text, Type = Name().ToLowerInvariant() };
                            if (PeekOp("("))
                            {
                                p++;
                                Tok len = Next();
                                // A text type declared without a length, such as DECLARE @x
                                // varchar, keeps Length 0 here and so has no limit, while SQL
                                // Server gives it a length of 1 and cuts assigned values to one
                                // character.
                                if (len.Kind == K.Num) int.TryParse(len.Text, out type.Length);
                                while (!PeekOp(")")) Next();
                                p++;
                            }
                            if (vars.ContainsKey(v.Text))
                                throw new SqlError(134, 15, "The variable name '" + v.Text + "' has already been declared. Variable names must be unique within a query batch or stored procedure.");
                            vars[v.Text] = type;   // declared for the whole batch, as in T-SQL
                            List<Tok> init = null;
                            if (PeekOp("=")) { p++; init = Expr(true); }
                            s.Vars.Add((v.Text, init));
                            if (!PeekOp(",")) break;
                            p++;
                        }
                        return s;
                    }
                case "SET":
                    {
                        p++;
                        Tok v = Next();
                        if (v.Kind == K.Var)
                        {
                            if (!PeekOp("=")) throw Syntax();
                            p++;
                            var s = new SetStmt { Name = v.Text, Expr = Expr(false) };
                            if (s.Expr.Count == 0) throw Syntax();
                            return s;
                        }
                        // SET NOCOUNT ON, SET ANSI_NULLS OFF ...: accepted and ignored
                        while (!v.Is("ON") && !v.Is("OFF"))
                        {
                            if (v.Kind != K.Word && !v.IsOp(",")) { p--; throw Syntax(); }
                            v = Next();
                        }
                        // Because the options are ignored, SET NOCOUNT ON still leaves row counts
                        // in each DONE token, where SQL Server would leave them out.
                        return new SetStmt();
                    }
                case "PRINT":
                    {
                        p++;
                        var s = new PrintStmt { Expr = Expr(false) };
                        if (s.Expr.Count == 0) throw Syntax();
                        return s;
                    }
                case "USE":
                    p++;
                    return new UseStmt { Db = Name() };
                case "EXEC":
                case "EXECUTE":
                    p++;
                    return ParseExec();
                case "BACKUP":
                    {
                        p++;
                        Expect("DATABASE");
                        var s = new BackupStmt { Db = Name() };
                        Expect("TO");
                        Expect("DISK");
                        if (!PeekOp("=")) throw Syntax();
                        p++;
                        s.Disk = Next();
                        if (PeekIs("WITH"))
                        {
                            p++;
                            while (true)
                            {
                                Tok option = Next();
                                if (option.Kind != K.Word) { p--; throw Syntax(); }
                                Tok value = null;
                                if (PeekOp("=")) { p++; value = Next(); }
                                s.With[option.Text] = value;
                                if (!PeekOp(",")) break;
                                p++;
                            }
                        }
                        return s;
                    }
                case "CREATE":
                    if (PeekIs("DATABASE", 1))
                    {
                        p += 2;
                        var s = new CreateDbStmt { Db = Name() };
                        if (!AtStop(Peek()))
                            throw new SqlError(102, 15, "Incorrect syntax near '" + Peek().Text + "': the stand-in makes only plain CREATE DATABASE [name].");
                        return s;
                    }
                    return Passthrough(word);
            }
            if (word == "ELSE" || word == "END")
                throw Syntax();
            // WHILE, RAISERROR, RETURN, GOTO and GRANT reach SQLite as written, and SQLite has no
            // such statements, so they fail here where SQL Server runs them.
            if (Passed.Contains(word) || Starts.Contains(word))   // the rest is SQLite's to accept or refuse
                return Passthrough(word);
            // A bare procedure name: T-SQL allows it as a batch's first statement.
            if (first || word.StartsWith("SP_") || word.StartsWith("XP_"))
                return ParseExec();
            throw Syntax();
        }

        ExecStmt ParseExec()
        {
            var s = new ExecStmt();
            if (Peek()?.Kind == K.Var && PeekOp("=", 1))
            {
                s.RcVar = Next().Text;
                p++;
            }
            s.Proc = Name();
            while (PeekOp("."))   // master.dbo.xp_regread, master..xp_regread
            {
                p++;
                if (PeekOp(".")) continue;
                s.Proc = Name();
            }
            if (AtStop(Peek()))
                return s;
            while (true)
            {
                string name = null;
                if (Peek()?.Kind == K.Var && PeekOp("=", 1))
                {
                    name = Next().Text;
                    p++;
                }
                Tok value = Next();
                if (value.IsOp("-") && Peek()?.Kind == K.Num)
                    value = new Tok { Kind = K.Num, Text = "-" + Next().Text, Line = value.Line };
                else if (value.Kind == K.Op)
                {
                    p--;
                    throw Syntax();
                }
                bool output = false;
                if (PeekIs("OUT") || PeekIs("OUTPUT")) { p++; output = true; }
                s.Args.Add((name, value, output));
                if (!PeekOp(",")) break;
                p++;
            }
            return s;
        }

        /// <summary>
        /// Tokens of an expression or condition: up to a statement's first word, a ';', or a
        /// comma (when asked) outside parentheses and CASE ... END.
        /// </summary>
        List<Tok> Expr(bool stopAtComma)
        {
            var list = new List<Tok>();
            int depth = 0, cases = 0;
            while (p < toks.Count)
            {
                Tok t = toks[p];
                if (depth == 0 && cases == 0 && (AtStop(t) || (stopAtComma && t.IsOp(","))))
                    break;
                Track(t, ref depth, ref cases);
                if (depth < 0) break;
                list.Add(t);
                p++;
            }
            return list;
        }

        static void Track(Tok t, ref int depth, ref int cases)
        {
            if (t.IsOp("(")) depth++;
            else if (t.IsOp(")")) depth--;
            else if (t.Is("CASE")) cases++;
            else if (t.Is("END") && cases > 0) cases--;
        }

        /// <summary>A statement for SQLite: up to the next statement's first word at the outer
        /// level, allowing the words that continue this kind of statement.</summary>
        SqlStmt Passthrough(string kind)
        {
            var s = new SqlStmt { Kind = kind, Toks = new List<Tok> { Next() } };
            int depth = 0, cases = 0;
            bool sawSet = false, sawRows = false;
            while (p < toks.Count)
            {
                Tok t = toks[p], prev = toks[p - 1];
                if (depth == 0 && cases == 0)
                {
                    if (t.IsOp(";")) break;
                    if (t.Kind == K.Word && Starts.Contains(t.Text))
                    {
                        string u = t.Text.ToUpperInvariant();
                        bool goesOn =
                            (u == "SELECT" && (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT") || prev.Is("AS")
                                               || ((kind == "INSERT" || kind == "WITH") && !sawRows)))
                            || ((u == "INSERT" || u == "UPDATE" || u == "DELETE") && kind == "WITH" && !sawRows)
                            || (u == "SET" && kind == "UPDATE" && !sawSet)
                            || ((u == "DELETE" || u == "UPDATE") && prev.Is("ON"))
                            || ((u == "DROP" || u == "ALTER") && kind == "ALTER")
                            || (u == "IF" && (kind == "DROP" || kind == "CREATE") && (PeekIs("EXISTS", 1) || PeekIs("NOT", 1)));
                        if (!goesOn) break;
                        if (u == "SET") sawSet = true;
                        if (u != "SET") sawRows = true;
                    }
                    if (t.Is("VALUES")) sawRows = true;
                }
                Track(t, ref depth, ref cases);
                if (depth < 0) break;
                s.Toks.Add(t);
                p++;
            }
            return s;
        }

        // ================= execution =================

        void Exec(Stmt stmt)
        {
            try
            {
                switch (stmt)
                {
                    case BlockStmt b:
                        foreach (Stmt s in b.Body)
                            Exec(s);
                        break;
                    case IfStmt f:
                        if (Condition(f.Cond))
                            Exec(f.Then);
                        else if (f.Else != null)
                            Exec(f.Else);
                        break;
                    case DeclareStmt d:
                        foreach (var (name, init) in d.Vars)
                            if (init != null)
                                Assign(name, Eval(init));
                        break;
                    case SetStmt s:
                        if (s.Name != null)
                            Assign(s.Name, Eval(s.Expr));
                        break;
                    case PrintStmt pr:
                        Info(0, 0, TokenWriter.Text(Eval(pr.Expr)) ?? "", pr.Line);
                        break;
                    case UseStmt u:
                        Use(u);
                        break;
                    case ExecStmt e:
                        Procedure(e);
                        break;
                    case BackupStmt b:
                        Backup(b);
                        break;
                    case CreateDbStmt c:
                        ses.Instance.Create(c.Db);
                        w.Done(0x01, 0, 0);
                        break;
                    case SqlStmt q:
                        Passthrough(q);
                        break;
                }
            }
            catch (SqlError e)
            {
                Error(e, stmt.Line);
                w.Done(0x03, 0, 0);
            }
            catch (Exception e) when (!(e is SqlError))
            {
                // SQLite's own errors (SqliteException), and file errors, come back with their message.
                Error(new SqlError(50000, 16, e.Message), stmt.Line);
                w.Done(0x03, 0, 0);
            }
        }

        // ---- the SQLite connection for this batch: the current database, with master attached ----

        SqliteConnection Con
        {
            get
            {
                if (con != null)
                    return con;
                DbInfo db = ses.Instance.Find(ses.Database)
                    ?? throw new SqlError(911, 16, "Database '" + ses.Database + "' does not exist. Make sure that the name is entered correctly.");
                string path = Instance.Os(db.Mdf);
                if (!File.Exists(path))
                    throw new SqlError(5120, 16, "Unable to open the physical file \"" + db.Mdf + "\". Operating system error 2: \"2(The system cannot find the file specified.)\".");
                con = Instance.Open(path);
                if (db.DbId != 1)
                    Attach("master", ses.Instance.MasterFile);
                Login login = ses.Login;
                con.CreateFunction("IS_SRVROLEMEMBER", (string role) => Role(login, role), true);
                con.CreateFunction("IS_SRVROLEMEMBER", (string role, string name) =>
                    ses.Instance.Logins.TryGetValue(name ?? "", out Login other) ? Role(other, role) : null, true);
                con.CreateFunction("DATALENGTH", (object v) => DataLength(v), true);
                Instance.Run(con, "CREATE TEMP TABLE sysfiles (fileid INTEGER, groupid INTEGER, size INTEGER, maxsize INTEGER, growth INTEGER, status INTEGER, perf INTEGER, name TEXT, filename TEXT)");
                Instance.Run(con, "INSERT INTO sysfiles VALUES (1, 1, $size, -1, 128, 2, 0, $name, $file)",
                    ("$size", new FileInfo(path).Length / 8192), ("$name", db.Name == "master" ? "master" : db.Name + "_Data"), ("$file", db.Mdf));
                if (db.Ldf != null)
                    Instance.Run(con, "INSERT INTO sysfiles VALUES (2, 0, 0, -1, 10, 66, 0, $name, $file)",
                        ("$name", db.Name == "master" ? "mastlog" : db.Name + "_Log"), ("$file", db.Ldf));
                Instance.Run(con, "CREATE TEMP VIEW sysobjects AS SELECT name, CASE type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' WHEN 'trigger' THEN 'TR' ELSE 'K' END AS xtype FROM main.sqlite_master");
                return con;
            }
        }

        static long? Role(Login login, string role)
        {
            if (string.Equals(role, "sysadmin", StringComparison.OrdinalIgnoreCase)) return login.SysAdmin ? 1 : 0;
            if (string.Equals(role, "public", StringComparison.OrdinalIgnoreCase)) return 1;
            // Only sysadmin and public are known, so any other fixed server role, such as
            // dbcreator, gives null here, where SQL Server gives 0 or 1.
            return null;
        }

        static long? DataLength(object v)
        {
            switch (v)
            {
                // Every string counts as nvarchar, so a varchar value gives twice what SQL
                // Server's DATALENGTH returns. Integers are sized by their value, so a bigint that
                // fits in an int gives 4, not 8.
                case string s: return 2L * s.Length;   // nvarchar: two bytes a character
                case byte[] b: return b.Length;
                case long l: return l >= int.MinValue && l <= int.MaxValue ? 4 : 8;
                case double _: return 8;
                default: return null;
            }
        }

        void Attach(string name, string file)
        {
            Instance.Run(con, "ATTACH DATABASE $file AS " + Quote(name), ("$file", file));
            attached[name] = name;
        }

        void Close()
        {
            con?.Dispose();
            con = null;
            attached.Clear();
        }

        /// <summary>The SQLite schema for a database named in X..t or X.dbo.t.</summary>
        string Schema(string db)
        {
            if (string.Equals(db, ses.Database, StringComparison.OrdinalIgnoreCase))
                return "main";
            SqliteConnection c = Con;
            if (!attached.ContainsKey(db))
            {
                DbInfo info = ses.Instance.Find(db)
                    ?? throw new SqlError(911, 16, "Database '" + db + "' does not exist. Make sure that the name is entered correctly.");
                Attach(info.Name, Instance.Os(info.Mdf));
            }
            return Quote(attached[db]);
        }

        static string Quote(string identifier) => "\"" + identifier.Replace("\"", "\"\"") + "\"";

        bool IsText(Tok t) => t != null && (t.Kind == K.Str || (t.Kind == K.Var && vars.TryGetValue(t.Text, out Var v) && v.IsText));

        /// <summary>SQLite text for T-SQL tokens; used variables and AS aliases are collected.</summary>
        string Rewrite(List<Tok> list, HashSet<string> used, HashSet<string> aliases)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < list.Count; i++)
            {
                Tok t = list[i], prev = i > 0 ? list[i - 1] : null;
                string space = i == 0 ? "" : t.Space;
                Tok At(int k) => i + k < list.Count ? list[i + k] : null;
                bool afterDot = prev != null && prev.IsOp(".");
                bool Dbo(Tok x) => x != null && x.IsName && string.Equals(x.Value, "dbo", StringComparison.OrdinalIgnoreCase);
                if (!afterDot && t.IsName && At(1)?.IsOp(".") == true)
                {
                    // X..t, X.dbo.t, dbo.t
                    if (At(2)?.IsOp(".") == true && At(3)?.IsName == true)
                    {
                        sb.Append(space).Append(Schema(t.Value)).Append('.').Append(Ident(At(3)));
                        i += 3;
                        continue;
                    }
                    if (Dbo(At(2)) && At(3)?.IsOp(".") == true && At(4)?.IsName == true)
                    {
                        sb.Append(space).Append(Schema(t.Value)).Append('.').Append(Ident(At(4)));
                        i += 4;
                        continue;
                    }
                    if (Dbo(t) && At(2)?.IsName == true)
                    {
                        sb.Append(space).Append(Ident(At(2)));
                        i += 2;
                        continue;
                    }
                }
                bool alias = prev != null && prev.Is("AS");
                switch (t.Kind)
                {
                    case K.Str:
                        if (alias) { aliases.Add(t.Value); sb.Append(space).Append(Quote(t.Value)); }
                        else sb.Append(space).Append('\'').Append(t.Value.Replace("'", "''")).Append('\'');
                        break;
                    case K.QuotedId:
                    case K.Word:
                        if (alias) aliases.Add(t.Value);
                        sb.Append(space).Append(Ident(t));
                        break;
                    case K.Var:
                        // An undeclared variable is found only when its statement runs, so the
                        // statements before it in the batch have already run, while SQL Server
                        // refuses the whole batch when it compiles it.
                        if (!vars.ContainsKey(t.Text))
                            throw new SqlError(137, 15, "Must declare the scalar variable \"" + t.Text + "\".");
                        used.Add(vars[t.Text].Name);
                        sb.Append(space).Append(vars[t.Text].Name);
                        break;
                    case K.Op:
                        // Only a neighbouring string literal or text variable turns + into ||. Two
                        // text columns added together stay +, which SQLite treats as numeric
                        // addition rather than concatenation.
                        sb.Append(space).Append(t.IsOp("+") && (IsText(prev) || IsText(At(1))) ? "||" : t.Text);
                        break;
                    default:
                        sb.Append(space).Append(t.Text);
                        break;
                }
            }
            return sb.ToString();
        }

        static string Ident(Tok t) => t.Kind == K.QuotedId ? Quote(t.Value) : t.Text;

        SqliteCommand Command(List<Tok> list, string before, string after, HashSet<string> aliases)
        {
            var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            string sql = before + Rewrite(list, used, aliases) + after;
            SqliteCommand cmd = Con.CreateCommand();
            cmd.CommandText = sql;
            foreach (string v in used)
                cmd.Parameters.AddWithValue(v, vars[v].Value ?? DBNull.Value);
            return cmd;
        }

        object Eval(List<Tok> expr)
        {
            using (SqliteCommand cmd = Command(expr, "SELECT ", "", new HashSet<string>()))
            {
                object v = cmd.ExecuteScalar();
                return v is DBNull ? null : v;
            }
        }

        bool Condition(List<Tok> cond)
        {
            using (SqliteCommand cmd = Command(cond, "SELECT CASE WHEN (", ") THEN 1 ELSE 0 END", new HashSet<string>()))
                return (long)cmd.ExecuteScalar() == 1;
        }

        void Assign(string name, object value)
        {
            Var v = vars[name];
            if (value != null && v.IsText)
            {
                string s = TokenWriter.Text(value);
                value = v.Length > 0 && s.Length > v.Length ? s.Substring(0, v.Length) : s;
            }
            else if (value is string s && (v.Type.EndsWith("int") || v.Type == "bit"))
            {
                if (!long.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long l))
                    throw new SqlError(245, 16, "Conversion failed when converting the nvarchar value '" + s + "' to data type " + v.Type + ".");
                value = l;
            }
            v.Value = value;
        }

        object ArgValue(Tok t)
        {
            switch (t.Kind)
            {
                case K.Str: return t.Value;
                case K.Num:
                    if (long.TryParse(t.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l)) return l;
                    return double.Parse(t.Text, CultureInfo.InvariantCulture);
                case K.Var:
                    if (!vars.TryGetValue(t.Text, out Var v))
                        throw new SqlError(137, 15, "Must declare the scalar variable \"" + t.Text + "\".");
                    return v.Value;
                default:
                    return t.Is("NULL") ? null : t.Value;
            }
        }

        // ---- statements ----

        void Passthrough(SqlStmt q)
        {
            var aliases = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (SqliteCommand cmd = Command(q.Toks, "", "", aliases))
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                if (r.FieldCount > 0)
                {
                    var rs = new ResultSet();
                    for (int c = 0; c < r.FieldCount; c++)
                    {
                        string name = r.GetName(c);
                        // An unnamed expression has no name in SQL Server.
                        bool plain = name.Length > 0 && (char.IsLetter(name[0]) || name[0] == '_') && name.All(ch => char.IsLetterOrDigit(ch) || ch == '_');
                        rs.Names.Add(plain || aliases.Contains(name) ? name : "");
                        string declared = "";
                        try { declared = r.GetDataTypeName(c) ?? ""; } catch (Exception) { }
                        rs.EmptyTypes.Add(declared.IndexOf("INT", StringComparison.OrdinalIgnoreCase) >= 0 ? 'i' : 'n');
                    }
                    while (r.Read())
                    {
                        var row = new object[r.FieldCount];
                        r.GetValues(row);
                        rs.Rows.Add(row);
                    }
                    w.Rows(rs);
                    w.Done(0x11, 0xC1, rs.Rows.Count);
                }
                else
                {
                    r.Read();
                    int cmdCode = q.Kind == "INSERT" ? 0xC3 : q.Kind == "DELETE" ? 0xC4 : q.Kind == "UPDATE" ? 0xC5 : 0;
                    if (cmdCode != 0)
                        w.Done(0x11, cmdCode, Math.Max(0, r.RecordsAffected));
                    else
                        w.Done(0x01, 0, 0);
                }
            }
        }

        void Use(UseStmt u)
        {
            DbInfo db;
            string old = ses.Database;
            lock (ses.Instance.Gate)
            {
                db = ses.Instance.Find(u.Db)
                    ?? throw new SqlError(911, 16, "Database '" + u.Db + "' does not exist. Make sure that the name is entered correctly.");
                ses.SetDatabase(db.Name);
            }
            Close();
            w.EnvChange(1, db.Name, old);
            Info(5701, 0, "Changed database context to '" + db.Name + "'.", u.Line);
            w.Done(0x01, 0, 0);
        }

        void Procedure(ExecStmt e)
        {
            string proc = e.Proc.ToLowerInvariant();
            object[] args = e.Args.Select(a => ArgValue(a.Value)).ToArray();
            string Arg(int i) => i < args.Length ? TokenWriter.Text(args[i]) : null;
            switch (proc)
            {
                case "sp_databases":
                    {
                        var rs = new ResultSet();
                        rs.Names.AddRange(new[] { "DATABASE_NAME", "DATABASE_SIZE", "REMARKS" });
                        rs.EmptyTypes.AddRange(new[] { 'n', 'i', 'n' });
                        foreach (DbInfo db in ses.Instance.List())
                        {
                            long bytes = 0;
                            foreach (string f in new[] { db.Mdf, db.Ldf })
                                if (f != null && File.Exists(Instance.Os(f)))
                                    bytes += new FileInfo(Instance.Os(f)).Length;
                            rs.Rows.Add(new object[] { db.Name, bytes / 1024, null });
                        }
                        w.Rows(rs);
                        w.Done(0x11, 0xC1, rs.Rows.Count);
                        break;
                    }
                case "xp_regread":
                    {
                        string value = RegRead(Arg(0), Arg(1), Arg(2));
                        int outArg = e.Args.FindIndex(a => a.Out);
                        if (outArg >= 0 && e.Args[outArg].Value.Kind == K.Var)
                        {
                            if (value != null)
                                Assign(e.Args[outArg].Value.Text, value);
                        }
                        else
                        {
                            var rs = new ResultSet();
                            rs.Names.AddRange(new[] { "Value", "Data" });
                            rs.EmptyTypes.AddRange(new[] { 'n', 'n' });
                            if (value != null)
                                rs.Rows.Add(new object[] { Arg(2), value });
                            w.Rows(rs);
                            w.Done(0x11, 0xC1, rs.Rows.Count);
                        }
                        break;
                    }
                case "sp_detach_db":
                    {
                        string name = Arg(0) ?? throw new SqlError(201, 16, "Procedure or function 'sp_detach_db' expects parameter '@dbname', which was not supplied.");
                        if (attached.ContainsKey(name))
                        {
                            Instance.Run(con, "DETACH DATABASE " + Quote(attached[name]));
                            attached.Remove(name);
                        }
                        ses.Instance.Detach(name);
                        break;
                    }
                case "sp_attach_db":
                    {
                        if (Arg(0) == null || Arg(1) == null)
                            throw new SqlError(201, 16, "Procedure or function 'sp_attach_db' expects parameters '@dbname' and '@filename1', which were not supplied.");
                        // Only the first two file names are passed on, while sp_attach_db in SQL
                        // Server takes up to sixteen.
                        ses.Instance.Attach(Arg(0), Arg(1), Arg(2), (number, text) => Info(number, 10, text, e.Line));
                        break;
                    }
                default:
                    throw new SqlError(2812, 16, "Could not find stored procedure '" + e.Proc + "'.");
            }
            if (e.RcVar != null)
            {
                if (!vars.ContainsKey(e.RcVar))
                    throw new SqlError(137, 15, "Must declare the scalar variable \"" + e.RcVar + "\".");
                Assign(e.RcVar, 0L);
            }
            w.Done(0x01, 0, 0);
        }

        /// <summary>The few registry values a SQL Server setup has that the installer reads.</summary>
        string RegRead(string hive, string key, string value)
        {
            Instance inst = ses.Instance;
            bool Is(string a, string b) => string.Equals(a?.TrimEnd('\\'), b, StringComparison.OrdinalIgnoreCase);
            const string sqlKey = "SOFTWARE\\Microsoft\\Microsoft SQL Server\\";
            if (!Is(hive, "HKEY_LOCAL_MACHINE"))
                return null;
            if (Is(key, sqlKey + "Instance Names\\SQL") && Is(value, inst.InstanceName))
                return inst.InstanceFolder;
            if (Is(key, sqlKey + inst.InstanceFolder + "\\MSSQLServer") && Is(value, "BackupDirectory"))
                return inst.Root + "\\Backup";
            if (Is(key, sqlKey + inst.InstanceFolder + "\\Setup") && Is(value, "SQLDataRoot"))
                return inst.Root;
            return null;
        }

        void Backup(BackupStmt b)
        {
            const string abnormal = "BACKUP DATABASE is terminating abnormally.";
            DbInfo db = ses.Instance.Find(b.Db)
                ?? throw new SqlError(911, 16, "Database '" + b.Db + "' does not exist. Make sure that the name is entered correctly.", 3013, abnormal);
            string device = TokenWriter.Text(ArgValue(b.Disk)) ?? "";
            string target = Instance.Os(device);
            string folder = Path.GetDirectoryName(Path.GetFullPath(target.Length == 0 ? "." : target));
            if (target.Length == 0 || !Directory.Exists(folder))
                throw new SqlError(3201, 16, "Cannot open backup device '" + device + "'. Operating system error 3(The system cannot find the path specified.).", 3013, abnormal);

            var clock = Stopwatch.StartNew();
            string temp = target + ".standin-tmp";
            try
            {
                using (var source = Instance.Open(Instance.Os(db.Mdf)))
                using (var copy = Instance.Open(temp, true))
                    source.BackupDatabase(copy);
                // The device always gets a SQLite copy of the database file, replacing any file
                // already there. SQL Server writes its own backup format and, without WITH INIT,
                // appends a new backup set to an existing device.
                File.Move(temp, target, true);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is SqliteException)
            {
                try { File.Delete(temp); } catch (Exception) { }
                throw new SqlError(3201, 16, "Cannot open backup device '" + device + "'. Operating system error 5(" + ex.Message + ").", 3013, abnormal);
            }
            clock.Stop();

            long bytes = new FileInfo(target).Length;
            long pages = Math.Max(1, (bytes + 8191) / 8192);
            b.With.TryGetValue("STATS", out Tok statsTok);
            int stats = b.With.ContainsKey("STATS") ? (statsTok != null && int.TryParse(statsTok.Text, out int st) && st > 0 ? st : 10) : 0;
            // All the percent messages are sent after the copy has finished, not while it runs as
            // in SQL Server.
            if (stats > 0)
                for (int pct = stats; pct <= 100; pct += stats)
                    Info(3211, 0, pct + " percent processed.", b.Line);
            // Only the data file is reported here, while SQL Server also reports the pages of the
            // log file.
            Info(4035, 0, "Processed " + pages + " pages for database '" + db.Name + "', file '" + db.Name + "_Data' on file 1.", b.Line);
            double seconds = Math.Max(clock.Elapsed.TotalSeconds, 0.001);
            Info(3014, 0, string.Format(CultureInfo.InvariantCulture,
                "BACKUP DATABASE successfully processed {0} pages in {1:0.000} seconds ({2:0.000} MB/sec).",
                pages, seconds, bytes / 1048576.0 / seconds), b.Line);
            w.Done(0x01, 0, 0);
        }
    }
}
