// A stand-in for SQL Server for this installer's tests and trials: speaks the part of TDS 7.4 that Mono's System.Data.SqlClient uses, and keeps tables in SQLite. Not a SQL Server.
//
// Tds.cs: one client connection (packets, PRELOGIN, LOGIN7, SQL_BATCH, ATTENTION) and the writer
// of the response tokens (ENVCHANGE, LOGINACK, INFO, ERROR, COLMETADATA, ROW, DONE).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    class Session
    {
        const byte SqlBatch = 1, Attention = 6, Login7 = 0x10, PreLogin = 0x12, Reply = 4;

        readonly TcpClient client;
        readonly NetworkStream stream;
        public readonly Instance Instance;
        public readonly int Spid;
        public Login Login;
        public string Database;      // the current database, as the catalog spells it
        string loginDatabase;
        int packetSize = 4096;
        byte packetId;

        public Session(TcpClient client, Instance instance, int spid)
        {
            this.client = client;
            stream = client.GetStream();
            Instance = instance;
            Spid = spid;
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    byte type, status;
                    byte[] payload = ReadMessage(out type, out status);
                    if (payload == null)
                        break;
                    var w = new TokenWriter();
                    switch (type)
                    {
                        case PreLogin:
                            Send(PreLoginResponse());
                            continue;
                        case Login7:
                            if (!DoLogin(payload, w))
                            {
                                Send(w.ToArray());
                                return;
                            }
                            break;
                        case SqlBatch:
                            if (Login == null)
                                return;
                            // SQL Server's connection reset also clears SET options, temporary
                            // tables and open transactions. This stub only returns to the login's
                            // database.
                            if ((status & 0x18) != 0)   // RESETCONNECTION: back to the login's database
                                SetDatabase(loginDatabase);
                            new Batch(this, w).Run(BatchText(payload));
                            break;
                        case Attention:
                            w.Done(0x20, 0, 0);
                            break;
                        default:
                            // SQL Server executes other request types such as RPC, which carries
                            // parameterized commands. This stub answers every such request with
                            // error 50000.
                            w.Message(true, 50000, 1, 16, "The stand-in does not handle TDS request type " + type + "; send plain SQL batches.", 1);
                            w.Done(0x02, 0, 0);
                            break;
                    }
                    Send(w.ToArray());
                    if (type == Login7)
                        packetSize = w.NewPacketSize;
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (Exception e)
            {
                Console.Error.WriteLine("session " + Spid + ": " + e);
            }
            finally
            {
                Instance.Use(Spid, null);
                client.Close();
            }
        }

        public void SetDatabase(string name)
        {
            Database = name;
            Instance.Use(Spid, name);
        }

        // ---- packets ----

        /// <summary>Reads packets up to the one marked end of message; null when the client has gone.</summary>
        byte[] ReadMessage(out byte type, out byte status)
        {
            var message = new MemoryStream();
            type = 0;
            status = 0;
            var header = new byte[8];
            while (true)
            {
                if (!ReadFully(header, 8))
                    return null;
                type = header[0];
                status = header[1];
                int length = (header[2] << 8) | header[3];
                if (length < 8)
                    return null;
                var body = new byte[length - 8];
                if (!ReadFully(body, body.Length))
                    return null;
                message.Write(body, 0, body.Length);
                if ((status & 0x01) != 0)
                    return message.ToArray();
            }
        }

        bool ReadFully(byte[] buffer, int count)
        {
            int done = 0;
            while (done < count)
            {
                int n = stream.Read(buffer, done, count - done);
                if (n <= 0)
                    return false;
                done += n;
            }
            return true;
        }

        /// <summary>Sends a reply message split into packets of the agreed size.</summary>
        void Send(byte[] data)
        {
            int offset = 0;
            do
            {
                int chunk = Math.Min(packetSize - 8, data.Length - offset);
                bool last = offset + chunk >= data.Length;
                var packet = new byte[chunk + 8];
                packet[0] = Reply;
                packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((chunk + 8) >> 8);
                packet[3] = (byte)(chunk + 8);
                packet[4] = (byte)(Spid >> 8);
                packet[5] = (byte)Spid;
                packet[6] = ++packetId;
                Array.Copy(data, offset, packet, 8, chunk);
                stream.Write(packet, 0, packet.Length);
                offset += chunk;
            } while (offset < data.Length);
            stream.Flush();
        }

        // ---- PRELOGIN ----

        byte[] PreLoginResponse()
        {
            // option token, data: VERSION, ENCRYPTION = ENCRYPT_NOT_SUP, INSTOPT, THREADID, MARS off
            var options = new List<(byte, byte[])>
            {
                (0, new byte[] { (byte)Instance.Major, (byte)Instance.Minor, (byte)(Instance.Build >> 8), (byte)Instance.Build, 0, 0 }),
                (1, new byte[] { 0x02 }),
                (2, new byte[] { 0 }),
                (3, BitConverter.GetBytes(Spid)),
                (4, new byte[] { 0 })
            };
            // The reply always declines encryption (0x02) and turns MARS off, whereas a SQL Server
            // set up with a certificate can offer encryption.
            var ms = new MemoryStream();
            int offset = options.Count * 5 + 1;
            foreach (var (token, data) in options)
            {
                ms.WriteByte(token);
                ms.WriteByte((byte)(offset >> 8)); ms.WriteByte((byte)offset);
                ms.WriteByte((byte)(data.Length >> 8)); ms.WriteByte((byte)data.Length);
                offset += data.Length;
            }
            ms.WriteByte(0xFF);
            foreach (var (_, data) in options)
                ms.Write(data, 0, data.Length);
            return ms.ToArray();
        }

        // ---- LOGIN7 ----

        static string LoginString(byte[] p, int at, bool password = false)
        {
            int offset = BitConverter.ToUInt16(p, at), chars = BitConverter.ToUInt16(p, at + 2);
            if (offset + chars * 2 > p.Length)
                return "";
            var bytes = new byte[chars * 2];
            Array.Copy(p, offset, bytes, 0, bytes.Length);
            if (password)   // each byte was nibble-swapped, then XORed with 0xA5
                for (int i = 0; i < bytes.Length; i++)
                {
                    int b = bytes[i] ^ 0xA5;
                    bytes[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
                }
            return Encoding.Unicode.GetString(bytes);
        }

        bool DoLogin(byte[] p, TokenWriter w)
        {
            if (p.Length < 94)
                return false;
            int requestedPacketSize = BitConverter.ToInt32(p, 8);
            string user = LoginString(p, 40), password = LoginString(p, 44, true), database = LoginString(p, 68);
            if (database.Length == 0)
                database = "master";

            Login login;
            // Only the SQL logins given on the command line are checked here. An integrated
            // Windows login carries no user name, so it fails with 18456, whereas SQL Server can
            // accept it through SSPI.
            if (!Instance.Logins.TryGetValue(user, out login) || login.Password != password)
            {
                w.Message(true, 18456, 1, 14, "Login failed for user '" + user + "'.", 1);
                w.Done(0x02, 0, 0);
                return false;
            }
            DbInfo db;
            lock (Instance.Gate)
            {
                db = Instance.Find(database);
                if (db != null)
                    SetDatabase(db.Name);
            }
            if (db == null)
            {
                w.Message(true, 4060, 1, 11, "Cannot open database \"" + database + "\" requested by the login. The login failed.", 1);
                w.Done(0x02, 0, 0);
                return false;
            }
            Login = login;
            loginDatabase = db.Name;

            int size = requestedPacketSize <= 0 ? 4096 : Math.Max(512, Math.Min(32767, requestedPacketSize));
            w.EnvChange(1, db.Name, "master");
            w.Message(false, 5701, 2, 0, "Changed database context to '" + db.Name + "'.", 1);
            w.EnvCollation();
            w.LoginAck(Instance.Major, Instance.Minor, Instance.Build);
            w.EnvChange(4, size.ToString(CultureInfo.InvariantCulture), "4096");
            w.NewPacketSize = size;
            w.Done(0, 0, 0);
            return true;
        }

        // ---- SQL_BATCH ----

        static string BatchText(byte[] p)
        {
            int start = 0;
            if (p.Length >= 4)
            {
                int headers = BitConverter.ToInt32(p, 0);   // ALL_HEADERS, TDS 7.2 and later
                if (headers >= 4 && headers <= p.Length)
                    start = headers;
            }
            return Encoding.Unicode.GetString(p, start, (p.Length - start) & ~1);
        }
    }

    /// <summary>A result set: column names, rows of SQLite values, and for each column the type
    /// to use when it has no values ('i' int, 'n' nvarchar).</summary>
    class ResultSet
    {
        public List<string> Names = new List<string>();
        public List<char> EmptyTypes = new List<char>();
        public List<object[]> Rows = new List<object[]>();
    }

    /// <summary>Builds the tokens of one reply message.</summary>
    class TokenWriter
    {
        // SQL_Latin1_General_CP1_CI_AS: LCID 0x0409, case/kana/width insensitive, sort id 52.
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly string ServerName = Environment.MachineName;

        readonly MemoryStream ms = new MemoryStream();
        public int NewPacketSize;
        public bool HadError;

        public byte[] ToArray() => ms.ToArray();

        void Byte(int b) => ms.WriteByte((byte)b);
        void U16(int v) { Byte(v); Byte(v >> 8); }
        void I32(int v) { U16(v); U16(v >> 16); }
        void I64(long v) { I32((int)v); I32((int)(v >> 32)); }
        void Chars(string s) { var b = Encoding.Unicode.GetBytes(s); ms.Write(b, 0, b.Length); }
        void BVarchar(string s) { Byte(s.Length); Chars(s); }
        void UsVarchar(string s) { U16(s.Length); Chars(s); }

        public void EnvChange(int type, string newValue, string oldValue)
        {
            Byte(0xE3);
            U16(3 + 2 * (newValue.Length + oldValue.Length));
            Byte(type);
            BVarchar(newValue);
            BVarchar(oldValue);
        }

        public void EnvCollation()
        {
            Byte(0xE3);
            U16(3 + Collation.Length);
            Byte(7);
            Byte(Collation.Length);
            ms.Write(Collation, 0, Collation.Length);
            Byte(0);
        }

        public void LoginAck(int major, int minor, int build)
        {
            const string prog = "Microsoft SQL Server";
            Byte(0xAD);
            U16(1 + 4 + 1 + 2 * prog.Length + 4);
            Byte(1);
            // TDS 7.4 is acknowledged whatever version the client asked for, even when the
            // reported product is SQL Server 2000, which speaks at most TDS 7.1. SQL Server
            // answers with the lower of its own version and the client's.
            Byte(0x74); Byte(0x00); Byte(0x00); Byte(0x04);   // TDS 7.4, high byte first
            BVarchar(prog);
            Byte(major); Byte(minor); Byte(build >> 8); Byte(build);
        }

        /// <summary>An ERROR (error = true) or INFO token.</summary>
        public void Message(bool error, int number, int state, int cls, string text, int line)
        {
            if (text.Length > 4000)
                text = text.Substring(0, 4000);
            if (error)
                HadError = true;
            Byte(error ? 0xAA : 0xAB);
            U16(4 + 1 + 1 + 2 + 2 * text.Length + 1 + 2 * ServerName.Length + 1 + 4);
            I32(number);
            Byte(state);
            Byte(cls);
            UsVarchar(text);
            BVarchar(ServerName);
            BVarchar("");
            I32(line);
        }

        /// <summary>DONE: status 0x01 more, 0x02 error, 0x10 count valid, 0x20 attention.</summary>
        public void Done(int status, int curCmd, long count)
        {
            Byte(0xFD);
            U16(status);
            U16(curCmd);
            I64(count);
        }

        /// <summary>COLMETADATA and ROW tokens. A column is int (bigint if needed) when all its
        /// values are integers, else nvarchar with the values as text.</summary>
        public void Rows(ResultSet rs)
        {
            int n = rs.Names.Count;
            var types = new char[n];
            for (int c = 0; c < n; c++)
            {
                bool any = false, allInt = true, small = true;
                foreach (object[] row in rs.Rows)
                {
                    object v = row[c];
                    if (v == null || v is DBNull)
                        continue;
                    any = true;
                    if (v is long l)
                        small &= l >= int.MinValue && l <= int.MaxValue;
                    else
                        allInt = false;
                }
                types[c] = !any ? rs.EmptyTypes[c] : !allInt ? 'n' : small ? 'i' : 'b';
            }

            Byte(0x81);
            U16(n);
            for (int c = 0; c < n; c++)
            {
                I32(0);          // user type
                U16(0x0001);     // nullable
                // Only int, bigint and nvarchar(4000) are ever described, all nullable and with
                // the fixed Latin1 collation, and text is cut to 4000 characters. SQL Server
                // reports each column's real type, such as datetime, bit or nvarchar(max), in its
                // own collation.
                if (types[c] == 'n')
                {
                    Byte(0xE7);
                    U16(8000);
                    ms.Write(Collation, 0, Collation.Length);
                }
                else
                {
                    Byte(0x26);
                    Byte(types[c] == 'i' ? 4 : 8);
                }
                string name = rs.Names[c];
                BVarchar(name.Length > 128 ? name.Substring(0, 128) : name);
            }
            foreach (object[] row in rs.Rows)
            {
                Byte(0xD1);
                for (int c = 0; c < n; c++)
                {
                    object v = row[c];
                    bool isNull = v == null || v is DBNull;
                    if (types[c] == 'n')
                    {
                        if (isNull) { U16(0xFFFF); continue; }
                        string s = Text(v);
                        if (s.Length > 4000)
                            s = s.Substring(0, 4000);
                        U16(2 * s.Length);
                        Chars(s);
                    }
                    else if (isNull)
                        Byte(0);
                    else if (types[c] == 'i')
                    {
                        Byte(4);
                        I32((int)(long)v);
                    }
                    else
                    {
                        Byte(8);
                        I64((long)v);
                    }
                }
            }
        }

        public static string Text(object v)
        {
            if (v == null || v is DBNull)
                return null;
            if (v is byte[] bytes)
                return "0x" + BitConverter.ToString(bytes).Replace("-", "");
            if (v is double d)
                return d.ToString("R", CultureInfo.InvariantCulture);
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }
    }
}
