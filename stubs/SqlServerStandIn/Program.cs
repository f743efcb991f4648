// A stand-in for SQL Server for this installer's tests and trials: speaks the part of TDS 7.4 that Mono's System.Data.SqlClient uses, and keeps tables in SQLite. Not a SQL Server.
//
// Program.cs: the command line, the instance (its folders and its catalog of databases, kept in
// root/Data/master.mdf) and the listener that starts one thread per client connection.
//
//   dotnet SqlServerStandIn.dll <port> <root folder> <server version number> <login>:<password>:<sysadmin|user> [more logins...]
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    class Login
    {
        public string Name, Password;
        public bool SysAdmin;
    }

    /// <summary>One row of the catalog. Mdf and Ldf are the paths as the server reports them.</summary>
    class DbInfo
    {
        public string Name, Mdf, Ldf;
        public long DbId, Version;
    }

    /// <summary>An error that SQL Server would send as an ERROR token.</summary>
    class SqlError : Exception
    {
        public int Number, Class;
        public int FollowNumber;    // a second error that SQL Server sends after this one, e.g. 3013
        public string Follow;
        public SqlError(int number, int cls, string message, int followNumber = 0, string follow = null) : base(message)
        {
            Number = number;
            Class = cls;
            FollowNumber = followNumber;
            Follow = follow;
        }
    }

    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 4 || !int.TryParse(args[0], out int port) || !int.TryParse(args[2], out int version))
            {
                Console.Error.WriteLine("usage: SqlServerStandIn <port> <root folder> <server version number> <login>:<password>:<sysadmin|user> [more logins...]");
                return 2;
            }
            var logins = new Dictionary<string, Login>(StringComparer.OrdinalIgnoreCase);
            for (int i = 3; i < args.Length; i++)
            {
                int first = args[i].IndexOf(':'), last = args[i].LastIndexOf(':');
                string role = last > first ? args[i].Substring(last + 1) : "";
                if (first <= 0 || (role != "sysadmin" && role != "user"))
                {
                    Console.Error.WriteLine("bad login (want name:password:sysadmin|user): " + args[i]);
                    return 2;
                }
                logins[args[i].Substring(0, first)] = new Login
                {
                    Name = args[i].Substring(0, first),
                    Password = args[i].Substring(first + 1, last - first - 1),
                    SysAdmin = role == "sysadmin"
                };
            }

            var instance = new Instance(args[1], version, logins);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + port);
            Console.Out.Flush();

            int nextSpid = 51;
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                var session = new Session(client, instance, Interlocked.Increment(ref nextSpid));
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>
    /// The one instance this process serves: root (a folder whose name ends in MSSQL) with Data
    /// and Backup under it, the version number it writes into database files, its logins, and
    /// the catalog in root/Data/master.mdf (tables sysdatabases and sysaltfiles, as in SQL
    /// Server's master). Catalog changes are made under Gate.
    /// </summary>
    class Instance
    {
        public readonly string Root;
        public readonly int Version;
        public readonly Dictionary<string, Login> Logins;
        public readonly string InstanceName, InstanceFolder;
        public readonly int Major, Minor, Build;
        public readonly object Gate = new object();
        public string MasterFile => Path.Combine(Os(Root), "Data", "master.mdf");

        // Which database each connection (by spid) is using; a database in use cannot be detached.
        readonly ConcurrentDictionary<int, string> inUse = new ConcurrentDictionary<int, string>();

        public Instance(string root, int version, Dictionary<string, Login> logins)
        {
            Root = Path.GetFullPath(Os(root)).TrimEnd('/');
            Version = version;
            Logins = logins;

            // Product version and registry folder from the database version number, e.g. 661 is
            // SQL Server 2008 R2, 10.50.1600, folder MSSQL10_50.
            int[][] versions = {
                new[] { 539, 8, 0, 194 }, new[] { 612, 9, 0, 1399 }, new[] { 655, 10, 0, 1600 },
                new[] { 661, 10, 50, 1600 }, new[] { 706, 11, 0, 2100 }, new[] { 782, 12, 0, 2000 },
                new[] { 852, 13, 0, 1601 }, new[] { 869, 14, 0, 1000 }, new[] { 904, 15, 0, 2000 },
                new[] { int.MaxValue, 16, 0, 1000 } };
            foreach (int[] v in versions)
                if (version <= v[0]) { Major = v[1]; Minor = v[2]; Build = v[3]; break; }

            // A parent folder named like MSSQL10_50.SQLEXPRESS gives the instance folder and name.
            string parent = Path.GetFileName(Path.GetDirectoryName(Root) ?? "") ?? "";
            if (parent.StartsWith("MSSQL", StringComparison.OrdinalIgnoreCase) && parent.IndexOf('.') > 0)
            {
                InstanceFolder = parent;
                InstanceName = parent.Substring(parent.IndexOf('.') + 1);
            }
            else
            {
                InstanceName = "MSSQLSERVER";
                InstanceFolder = (Major == 9 ? "MSSQL.1" : "MSSQL" + Major + (Minor > 0 ? "_" + Minor : "")) + "." + InstanceName;
            }

            Directory.CreateDirectory(Path.Combine(Root, "Data"));
            Directory.CreateDirectory(Path.Combine(Root, "Backup"));
            using (var con = Open(MasterFile, true))
            {
                Run(con, "CREATE TABLE IF NOT EXISTS sysdatabases (name TEXT COLLATE NOCASE PRIMARY KEY, dbid INTEGER, crdate TEXT, version INTEGER, filename TEXT)");
                Run(con, "CREATE TABLE IF NOT EXISTS sysaltfiles (dbid INTEGER, fileid INTEGER, name TEXT, filename TEXT)");
                if (Find(con, "master") == null)
                    Register(con, "master", 1, Reported("master.mdf"), Reported("mastlog.ldf"), "master", "mastlog");
                Run(con, "UPDATE sysdatabases SET version = $v WHERE name = 'master'", ("$v", version));
                SetFileVersion(con, version);
            }
            if (!File.Exists(Path.Combine(Root, "Data", "mastlog.ldf")))
                File.WriteAllBytes(Path.Combine(Root, "Data", "mastlog.ldf"), new byte[0]);
        }

        /// <summary>A path as the stand-in opens it: either separator is accepted.</summary>
        public static string Os(string path) => path.Replace('\\', '/');

        /// <summary>A file under root\Data as a Windows server reports it.</summary>
        public string Reported(string fileName) => Root + "\\Data\\" + fileName;

        public static SqliteConnection Open(string path, bool create = false)
        {
            var con = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = path,
                Mode = create ? SqliteOpenMode.ReadWriteCreate : SqliteOpenMode.ReadWrite,
                Pooling = false,
                DefaultTimeout = 30
            }.ToString());
            con.Open();
            return con;
        }

        public static int Run(SqliteConnection con, string sql, params (string, object)[] parameters)
        {
            using (var cmd = con.CreateCommand())
            {
                cmd.CommandText = sql;
                foreach (var (name, value) in parameters)
                    cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
                return cmd.ExecuteNonQuery();
            }
        }

        public static long FileVersion(SqliteConnection con)
        {
            using (var cmd = con.CreateCommand())
            {
                cmd.CommandText = "PRAGMA user_version";
                return (long)cmd.ExecuteScalar();
            }
        }

        // PRAGMA takes no parameters; the value is an int, never text from a client.
        public static void SetFileVersion(SqliteConnection con, long version) =>
            Run(con, "PRAGMA user_version = " + version.ToString(System.Globalization.CultureInfo.InvariantCulture));

        public DbInfo Find(string name)
        {
            using (var con = Open(MasterFile))
                return Find(con, name);
        }

        static DbInfo Find(SqliteConnection con, string name)
        {
            using (var cmd = con.CreateCommand())
            {
                cmd.CommandText = "SELECT d.name, d.dbid, d.version, " +
                    "(SELECT filename FROM sysaltfiles f WHERE f.dbid = d.dbid AND f.fileid = 1), " +
                    "(SELECT filename FROM sysaltfiles f WHERE f.dbid = d.dbid AND f.fileid = 2) " +
                    "FROM sysdatabases d WHERE d.name = $name";
                cmd.Parameters.AddWithValue("$name", name);
                using (var r = cmd.ExecuteReader())
                {
                    if (!r.Read())
                        return null;
                    return new DbInfo
                    {
                        Name = r.GetString(0), DbId = r.GetInt64(1), Version = r.GetInt64(2),
                        Mdf = r.IsDBNull(3) ? null : r.GetString(3), Ldf = r.IsDBNull(4) ? null : r.GetString(4)
                    };
                }
            }
        }

        public List<DbInfo> List()
        {
            var list = new List<DbInfo>();
            using (var con = Open(MasterFile))
            using (var cmd = con.CreateCommand())
            {
                cmd.CommandText = "SELECT name FROM sysdatabases ORDER BY name";
                var names = new List<string>();
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                        names.Add(r.GetString(0));
                foreach (string n in names)
                    list.Add(Find(con, n));
            }
            return list;
        }

        void Register(SqliteConnection con, string name, long dbid, string mdf, string ldf, string mdfName, string ldfName)
        {
            Run(con, "INSERT INTO sysdatabases (name, dbid, crdate, version, filename) VALUES ($n, $id, $cr, $v, $f)",
                ("$n", name), ("$id", dbid), ("$cr", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")), ("$v", Version), ("$f", mdf));
            Run(con, "INSERT INTO sysaltfiles (dbid, fileid, name, filename) VALUES ($id, 1, $n, $f)", ("$id", dbid), ("$n", mdfName), ("$f", mdf));
            if (ldf != null)
                Run(con, "INSERT INTO sysaltfiles (dbid, fileid, name, filename) VALUES ($id, 2, $n, $f)", ("$id", dbid), ("$n", ldfName), ("$f", ldf));
        }

        void Register(string name, string mdf, string ldf)
        {
            using (var con = Open(MasterFile))
            using (var cmd = con.CreateCommand())
            {
                cmd.CommandText = "SELECT max(max(dbid), 4) + 1 FROM sysdatabases";
                long dbid = (long)cmd.ExecuteScalar();
                Register(con, name, dbid, mdf, ldf, name + "_Data", name + "_Log");
            }
        }

        /// <summary>CREATE DATABASE [name]: new files under root\Data, registered in the catalog.</summary>
        public void Create(string name)
        {
            if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.Contains("\\"))
                throw new SqlError(1801, 16, "The stand-in cannot make files for a database named '" + name + "'.");
            lock (Gate)
            {
                if (Find(name) != null)
                    throw new SqlError(1801, 16, "Database '" + name + "' already exists. Choose a different database name.");
                // SQL Server's CREATE DATABASE names the default files name.mdf and name_log.ldf,
                // with logical names name and name_log. This stub uses name_Data.MDF and
                // name_Log.LDF instead, and Register gives them the logical names name_Data and
                // name_Log.
                string mdf = Reported(name + "_Data.MDF"), ldf = Reported(name + "_Log.LDF");
                foreach (string f in new[] { mdf, ldf })
                    if (File.Exists(Os(f)))
                        throw new SqlError(5170, 16, "Cannot create file '" + f + "' because it already exists. Change the file path or the file name, and retry the operation.",
                            1802, "CREATE DATABASE failed. Some file names listed could not be created. Check related errors.");
                // The new data file is an empty SQLite database that holds only the version in
                // user_version, and the log file has zero bytes. SQL Server instead builds the new
                // database from model and writes a real transaction log.
                using (var con = Open(Os(mdf), true))
                    SetFileVersion(con, Version);
                File.WriteAllBytes(Os(ldf), new byte[0]);
                Register(name, mdf, ldf);
            }
        }

        /// <summary>
        /// sp_attach_db: registers existing files. A file written by an older version is
        /// converted: the messages go to info, and this server's version is recorded in it.
        /// </summary>
        public void Attach(string name, string mdf, string ldf, Action<int, string> info)
        {
            string aborted = "Could not open new database '" + name + "'. CREATE DATABASE is aborted.";
            lock (Gate)
            {
                if (Find(name) != null)
                    throw new SqlError(1801, 16, "Database '" + name + "' already exists. Choose a different database name.");
                foreach (string f in new[] { mdf, ldf })
                    if (f != null && !File.Exists(Os(f)))
                        throw new SqlError(5120, 16, "Unable to open the physical file \"" + f + "\". Operating system error 2: \"2(The system cannot find the file specified.)\".", 1813, aborted);
                // Only the data file is opened; the log file only has to exist. SQL Server also
                // reads the log file's header and rejects a log that does not belong to the data
                // file.
                using (var con = Open(Os(mdf)))
                {
                    long fileVersion;
                    try { fileVersion = FileVersion(con); }
                    catch (SqliteException)
                    {
                        throw new SqlError(5172, 16, "The header for file '" + mdf + "' is not a valid database file header.", 1813, aborted);
                    }
                    if (fileVersion > Version)
                        throw new SqlError(948, 16, "The database '" + name + "' cannot be opened because it is version " + fileVersion +
                            ". This server supports version " + Version + " and earlier. A downgrade path is not supported.", 1813, aborted);
                    if (fileVersion < Version)
                    {
                        info(946, "Converting database '" + name + "' from version " + fileVersion + " to the current version " + Version + ".");
                        for (long v = fileVersion; v < Version; v++)
                            info(951, "Database '" + name + "' running the upgrade step from version " + v + " to version " + (v + 1) + ".");
                        SetFileVersion(con, Version);
                    }
                }
                Register(name, mdf, ldf);
            }
        }

        /// <summary>sp_detach_db: removes the database from the catalog and leaves its files.</summary>
        public void Detach(string name)
        {
            lock (Gate)
            {
                DbInfo db = Find(name);
                if (db == null)
                    throw new SqlError(15010, 16, "The database '" + name + "' does not exist. Supply a valid database name. To see available databases, use sys.databases.");
                // Only master is refused here as a system database. SQL Server also refuses to
                // detach model, msdb and tempdb, which this stub does not register by itself.
                if (db.DbId == 1)
                    throw new SqlError(3703, 16, "Cannot detach the database 'master' because it is a system database.");
                foreach (string used in inUse.Values)
                    if (string.Equals(used, db.Name, StringComparison.OrdinalIgnoreCase))
                        throw new SqlError(3703, 16, "Cannot detach the database '" + db.Name + "' because it is currently in use.");
                using (var con = Open(MasterFile))
                {
                    Run(con, "DELETE FROM sysaltfiles WHERE dbid = $id", ("$id", db.DbId));
                    Run(con, "DELETE FROM sysdatabases WHERE dbid = $id", ("$id", db.DbId));
                }
                SqliteConnection.ClearAllPools();
            }
        }

        public void Use(int spid, string db)
        {
            if (db == null) inUse.TryRemove(spid, out _);
            else inUse[spid] = db;
        }
    }
}
