// Stand-in for the office server (shared/server.md): answers shared/protocol.md on 127.0.0.1 over
// a SQLite database made from seed.sql. Every reply is computed from the database and the request.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace ScanOrders.Server
{
    public sealed class OfficeServer : IDisposable
    {
        readonly string _dataDir;
        readonly TcpListener _listener;
        readonly object _dbLock = new object();

        /// <param name="dataDir">Folder of the database files (nursery.db is made from seed.sql).</param>
        /// <param name="port">Loopback port; 0 takes a free one.</param>
        public OfficeServer(string dataDir, int port)
        {
            _dataDir = dataDir;
            Directory.CreateDirectory(dataDir);
            string seeded = Path.Combine(dataDir, "nursery.db");
            if (!File.Exists(seeded))
            {
                using var db = new SqliteConnection("Data Source=" + seeded);
                db.Open();
                using var cmd = db.CreateCommand();
                cmd.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.sql"));
                cmd.ExecuteNonQuery();
            }
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public string DataDir => _dataDir;

        public void Start()
        {
            _listener.Start();
            Task.Run(AcceptLoop);
        }

        readonly List<TcpClient> _clients = new List<TcpClient>();

        public void Dispose()
        {
            _listener.Stop();
            lock (_clients)
                _clients.ForEach(c => c.Dispose());
        }

        async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = await _listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                lock (_clients)
                    _clients.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>One connection: LOGIN first, then any number of requests.</summary>
        void Serve(TcpClient client)
        {
            try
            {
                ServeRequests(client);
            }
            finally
            {
                lock (_clients)
                    _clients.Remove(client);
            }
        }

        void ServeRequests(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                Session session = null;
                while (true)
                {
                    List<string> request;
                    try { request = ReadRequest(stream); }
                    catch (Exception) { return; }
                    var reply = new Reply();
                    bool keep = true;
                    try
                    {
                        if (request[0] == "LOGIN")
                            keep = (session = Login(request, reply)) != null;
                        else if (session == null)
                        {
                            reply.Fail("Not logged in.");
                            keep = false;
                        }
                        else
                            lock (_dbLock)
                                session.Handle(request, reply);
                    }
                    catch (Exception e)
                    {
                        reply.Fail(e.Message);
                    }
                    try { reply.WriteTo(stream); }
                    catch (Exception) { return; }
                    if (!keep)
                        return;
                }
            }
        }

        static List<string> ReadRequest(NetworkStream stream)
        {
            byte[] len = new byte[4];
            stream.ReadExactly(len, 0, 4);
            byte[] body = new byte[(len[0] << 24) | (len[1] << 16) | (len[2] << 8) | len[3]];
            stream.ReadExactly(body, 0, body.Length);
            var parts = new List<string>();
            int start = 0;
            for (int i = 0; i < body.Length; i++)
            {
                if (body[i] == 0)
                {
                    parts.Add(Encoding.UTF8.GetString(body, start, i - start));
                    start = i + 1;
                }
            }
            return parts;
        }

        Session Login(List<string> request, Reply reply)
        {
            string database = Arg(request, 1);
            string path = Path.Combine(_dataDir, database + ".db");
            if (database.Length == 0 || database.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !File.Exists(path))
            {
                reply.Fail("Unknown database: " + database);
                return null;
            }
            var db = new SqliteConnection("Data Source=" + path);
            db.Open();
            object found;
            lock (_dbLock)
                found = Scalar(db, "SELECT count(*) FROM users WHERE username=$1 AND password=$2", Arg(request, 2), Arg(request, 3));
            if (Convert.ToInt32(found) != 1)
            {
                db.Dispose();
                reply.Fail("Invalid username or password.");
                return null;
            }
            return new Session(this, db, Arg(request, 2));
        }

        static string Arg(List<string> request, int i)
        {
            return i < request.Count ? request[i] : "";
        }

        internal static object Scalar(SqliteConnection db, string sql, params object[] args)
        {
            using var cmd = Command(db, sql, args);
            return cmd.ExecuteScalar();
        }

        internal static SqliteCommand Command(SqliteConnection db, string sql, IEnumerable<object> args)
        {
            var cmd = db.CreateCommand();
            cmd.CommandText = sql;
            int n = 1;
            foreach (var a in args)
                cmd.Parameters.AddWithValue("$" + n++, a ?? DBNull.Value);
            return cmd;
        }

        /// <summary>Turns each '?' outside quotes into $1, $2 ... for SQLite.</summary>
        internal static string NumberPlaceholders(string sql)
        {
            var sb = new StringBuilder();
            char quote = '\0';
            int n = 0;
            foreach (char c in sql)
            {
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                    sb.Append(c);
                }
                else if (c == '\'' || c == '"' || c == '`')
                {
                    quote = c;
                    sb.Append(c);
                }
                else if (c == '?')
                    sb.Append('$').Append(++n);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>A reply: status, error text, then the body the command names.</summary>
        internal sealed class Reply
        {
            public int Status;
            public string Error = "";
            public readonly MemoryStream Body = new MemoryStream();

            public void Fail(string error)
            {
                Status = -1;
                Error = error;
                Body.SetLength(0);
            }

            public void Int(int value)
            {
                Body.Write(BigEndian(value), 0, 4);
            }

            public void Short(int value)
            {
                Body.WriteByte((byte)(value >> 8));
                Body.WriteByte((byte)value);
            }

            public void Byte(int value)
            {
                Body.WriteByte((byte)value);
            }

            public void String(string value)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(value ?? "");
                Body.Write(bytes, 0, bytes.Length);
                Body.WriteByte(0);
            }

            public void Text(string value)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(value);
                Body.Write(bytes, 0, bytes.Length);
            }

            public void WriteTo(Stream stream)
            {
                var all = new MemoryStream();
                all.Write(BigEndian(Status), 0, 4);
                byte[] error = Encoding.UTF8.GetBytes(Error);
                all.Write(error, 0, error.Length);
                all.WriteByte(0);
                Body.WriteTo(all);
                byte[] frame = all.ToArray();
                stream.Write(BigEndian(frame.Length), 0, 4);
                stream.Write(frame, 0, frame.Length);
            }

            static byte[] BigEndian(int v)
            {
                return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
            }
        }
    }
}
