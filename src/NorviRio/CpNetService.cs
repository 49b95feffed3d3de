using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace NorviRio
{
    /// <summary>
    /// Client of the office server (shared/protocol.md). A call outside a transaction opens a
    /// connection, logs in, asks and closes; StartTransaction keeps one logged-in connection until
    /// StopTransaction. Requests from several threads are serialised on the one connection.
    /// </summary>
    public class CpNetService
    {
        private readonly ICPConnectSettings _settings;
        private readonly object _lock = new object();
        private TcpClient _client;
        private NetworkStream _stream;
        private string _transaction;

        public string LastError { get; private set; } = "";

        public LicenseState LicenseState { get; private set; } = LicenseState.Unknown;

        public CpNetService(ICPConnectSettings settings)
        {
            _settings = settings;
        }

        public bool StartTransaction(string name)
        {
            lock (_lock)
            {
                if (_stream == null && open() != 0)
                    return false;
                _transaction = name;
                LastError = "";
                return true;
            }
        }

        public void StopTransaction()
        {
            lock (_lock)
            {
                _transaction = null;
                close();
            }
        }

        /// <summary>Drops an open connection, so the next call uses the current settings.</summary>
        public void Reset()
        {
            StopTransaction();
        }

        /// <summary>0 when the server can be reached and logged into, else a negative code.</summary>
        public int CanConnect()
        {
            lock (_lock)
            {
                if (_transaction != null && _stream != null)
                    return 0;
                int rc = open();
                close();
                return rc;
            }
        }

        /// <summary>
        /// Logs in, then asks the server whether this device holds the mobile licence for the
        /// app. OK only when logged in and licensed.
        /// </summary>
        public EError TestConnection()
        {
            lock (_lock)
            {
                int rc = open();
                if (rc != 0)
                {
                    if (rc == -3)
                    {
                        setLicenseState(LicenseState.Unknown);
                        return EError.LoginFailed;
                    }
                    setLicenseState(LicenseState.NoConnection);
                    return rc == -1 ? EError.NotSetup : EError.NoConnection;
                }
                PacketParser reply = request("LICENSE");
                if (_transaction == null)
                    close();
                if (reply == null)
                {
                    setLicenseState(LicenseState.Unknown);
                    return EError.ServerError;
                }
                if (reply.get_int() != 1)
                {
                    setLicenseState(LicenseState.NoLicense);
                    LastError = "This device does not hold a mobile licence for " + _settings.AppName + ".";
                    return EError.NoLicense;
                }
                setLicenseState(LicenseState.Licensed);
                return EError.OK;
            }
        }

        private void setLicenseState(LicenseState state)
        {
            LicenseState = state;
            _settings.MobLicenseState = state;
        }

        /// <summary>The rows of a SELECT, or null (reason in LastError).</summary>
        public CP_RESULT Query(string sql, params string[] args)
        {
            PacketParser reply = call("QUERY", prepend(sql, args));
            if (reply == null)
                return null;
            CP_RESULT result = new CP_RESULT();
            string error = result.ParseQuery(reply);
            if (error.Length > 0)
            {
                LastError = error;
                return null;
            }
            return result;
        }

        /// <summary>The number of rows affected, or -1 (reason in LastError).</summary>
        public int Sql(string sql, params string[] args)
        {
            PacketParser reply = call("SQL", prepend(sql, args));
            return reply == null ? -1 : reply.get_int();
        }

        /// <summary>
        /// The report's tables, or null when the request failed; a report that answered ERROR
        /// gives a ReportResult with its ErrorMessage.
        /// </summary>
        public ReportResult RunReport(string language, string name, string options, Dictionary<string, string> parms)
        {
            List<string> args = new List<string> { language, name, options };
            foreach (var p in parms)
            {
                args.Add(p.Key);
                args.Add(p.Value ?? "");
            }
            PacketParser reply = call("REPORT", args.ToArray());
            if (reply == null)
                return null;
            ReportResult result = new ReportResult();
            result.ParseReport(reply);
            return result;
        }

        /// <summary>The next key of a server sequence, or "" (reason in LastError).</summary>
        public string GetSeqFileKey(string name)
        {
            PacketParser reply = call("SEQKEY", name);
            return reply == null ? "" : (reply.get_string() ?? "");
        }

        public ProcessResult RunProcess(string cmd)
        {
            PacketParser reply = call("PROCESS", cmd);
            if (reply == null)
                return null;
            ProcessResult result = new ProcessResult();
            result.GetProcessResult(reply);
            return result;
        }

        private static string[] prepend(string first, string[] rest)
        {
            string[] all = new string[rest.Length + 1];
            all[0] = first;
            rest.CopyTo(all, 1);
            return all;
        }

        /// <summary>One request, inside the transaction or on a connection of its own.</summary>
        private PacketParser call(string command, params string[] args)
        {
            lock (_lock)
            {
                bool own = _stream == null;
                if (own && open() != 0)
                    return null;
                try
                {
                    return request(command, args);
                }
                finally
                {
                    if (own)
                        close();
                }
            }
        }

        /// <summary>
        /// Connects and logs in: 0, or -1 (settings not filled in), -2 (server not reached),
        /// -3 (login refused), with the reason in LastError. A failure leaves no connection open.
        /// </summary>
        private int open()
        {
            if (_stream != null)
                return 0;
            if (!_settings.IsSetup)
            {
                LastError = "The server settings are not filled in. Enter them in the Settings screen.";
                return -1;
            }
            try
            {
                _client = new TcpClient();
                if (!_client.ConnectAsync(_settings.ServerAddress, _settings.ServerPort).Wait(TimeSpan.FromSeconds(10)))
                    throw new IOException("timed out");
                _client.ReceiveTimeout = 60000;
                _stream = _client.GetStream();
            }
            catch (Exception e)
            {
                close();
                LastError = "Cannot reach " + _settings.ServerAddress + ":" + _settings.ServerPort + ": " + (e.InnerException ?? e).Message;
                return -2;
            }
            if (request("LOGIN", _settings.DatabaseName, _settings.Username, _settings.Password, _settings.AppName ?? "", _settings.DeviceId ?? "") == null)
            {
                bool reached = _stream != null;
                close();
                return reached ? -3 : -2;
            }
            return 0;
        }

        private void close()
        {
            _stream?.Dispose();
            _client?.Dispose();
            _stream = null;
            _client = null;
        }

        /// <summary>
        /// Sends one request on the open connection and reads its reply. Null when the server
        /// refused it (its error text in LastError) or the connection failed (then dropped).
        /// </summary>
        private PacketParser request(string command, params string[] args)
        {
            try
            {
                MemoryStream msg = new MemoryStream();
                foreach (string part in prepend(command, args))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(part ?? "");
                    msg.Write(bytes, 0, bytes.Length);
                    msg.WriteByte(0);
                }
                writeFrame(msg.ToArray());
                PacketParser reply = new PacketParser(readFrame());
                int status = reply.get_int();
                string error = reply.get_string() ?? "";
                if (status < 0)
                {
                    LastError = error.Length > 0 ? error : command + " failed with status " + status + ".";
                    return null;
                }
                LastError = "";
                return reply;
            }
            catch (Exception e)
            {
                LastError = "Lost the connection to " + _settings.ServerAddress + ":" + _settings.ServerPort + ": " + e.Message;
                close();
                return null;
            }
        }

        private void writeFrame(byte[] body)
        {
            byte[] len = { (byte)(body.Length >> 24), (byte)(body.Length >> 16), (byte)(body.Length >> 8), (byte)body.Length };
            _stream.Write(len, 0, 4);
            _stream.Write(body, 0, body.Length);
        }

        private byte[] readFrame()
        {
            byte[] len = readExactly(4);
            return readExactly((len[0] << 24) | (len[1] << 16) | (len[2] << 8) | len[3]);
        }

        private byte[] readExactly(int count)
        {
            byte[] buf = new byte[count];
            _stream.ReadExactly(buf, 0, count);
            return buf;
        }
    }
}
